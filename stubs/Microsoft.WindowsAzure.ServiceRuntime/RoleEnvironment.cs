// Stand-in for the Azure role runtime's RoleEnvironment: settings come from the
// ServiceConfiguration.cscfg beside the running program, read on every call as Azure hands on
// a changed configuration.
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Microsoft.WindowsAzure.ServiceRuntime
{
    public static class RoleEnvironment
    {
        private const string ConfigurationFileName = "ServiceConfiguration.cscfg";

        /// <summary>
        /// The value of the named Setting; throws when the configuration has no such setting.
        /// </summary>
        public static string GetConfigurationSettingValue(string name)
        {
            XDocument configuration = XDocument.Load(Path.Combine(AppContext.BaseDirectory, ConfigurationFileName));
            XElement setting = configuration.Descendants(configuration.Root.Name.Namespace + "Setting")
                .FirstOrDefault(element => (string)element.Attribute("name") == name);
            if (setting == null) throw new ArgumentException("Unknown configuration setting: " + name);
            return (string)setting.Attribute("value");
        }
    }
}
