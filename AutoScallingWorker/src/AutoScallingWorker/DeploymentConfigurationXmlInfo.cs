/*
 * String constants naming XML elements and attributes (ServiceConfiguration, Role with name,
 * Instances with count), a document root key and a slash separator.
 */
namespace AutoScallingWorker
{
    public static class DeploymentConfigurationXmlInfo
    {
        public const string Document_Root = "documentRoot";
        public const string Element_Service_Configuration = "ServiceConfiguration";
        public const string Element_Role = "Role";
        public const string Attribute_Role_Name = "name";
        public const string Element_Instances = "Instances";
        public const string Attribute_Instances_Count = "count";
        public const string Separator = "/";


    }
}
