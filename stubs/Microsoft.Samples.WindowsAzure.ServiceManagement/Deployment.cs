// Stand-in for a deployment as the Azure Service Management service describes it.
using System;

namespace Microsoft.Samples.WindowsAzure.ServiceManagement
{
    public class Deployment
    {
        public string Name { get; set; }

        /// <summary>
        /// The slot it runs in: "Staging" or "Production".
        /// </summary>
        public string DeploymentSlot { get; set; }

        /// <summary>
        /// "Running" or "Suspended".
        /// </summary>
        public string Status { get; set; }

        /// <summary>
        /// The service configuration (.cscfg) text, base64-encoded.
        /// </summary>
        public string Configuration { get; set; }

        internal Deployment Copy()
        {
            return (Deployment)MemberwiseClone();
        }
    }
}
