// Stand-in for the Service Management client's helper: the service takes and returns
// configurations as base64 text.
using System;
using System.Text;

namespace Microsoft.Samples.WindowsAzure.ServiceManagement
{
    public static class ServiceManagementHelper
    {
        public static string EncodeToBase64String(string original)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(original));
        }

        public static string DecodeFromBase64String(string original)
        {
            return Encoding.UTF8.GetString(Convert.FromBase64String(original));
        }
    }
}
