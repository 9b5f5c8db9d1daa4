using System;
using System.Xml;

namespace AutoScallingWorker
{
    /// <summary>
    /// A deployment's service configuration (.cscfg), read and changed one role's instance count
    /// at a time.
    /// </summary>
    public class DeploymentConfiguration
    {
        private XmlDocument _document;
        private XmlNamespaceManager _namespaces;
        private bool _edited;

        public DeploymentConfiguration(string xml)
        {
            _document = new XmlDocument();
            _document.LoadXml(xml);
            // The configuration's elements stand in its default namespace, which XPath reaches
            // through a prefix.
            _namespaces = new XmlNamespaceManager(_document.NameTable);
            _namespaces.AddNamespace(DeploymentConfigurationXmlInfo.Document_Root, _document.DocumentElement.NamespaceURI);
        }

        public bool Edited
        {
            get { return _edited; }
        }

        public int getInstances(string roleName)
        {
            return int.Parse(getInstancesCount(roleName).Value);
        }

        public void setInstances(int count, string roleName)
        {
            getInstancesCount(roleName).Value = count.ToString();
            _edited = true;
        }

        public string getXML()
        {
            return _document.OuterXml;
        }

        /// <summary>
        /// The count attribute of the role's Instances element; throws when the role is missing.
        /// </summary>
        private XmlAttribute getInstancesCount(string roleName)
        {
            string step = DeploymentConfigurationXmlInfo.Separator + DeploymentConfigurationXmlInfo.Document_Root + ":";
            string path = step + DeploymentConfigurationXmlInfo.Element_Service_Configuration
                + step + DeploymentConfigurationXmlInfo.Element_Role + "[@" + DeploymentConfigurationXmlInfo.Attribute_Role_Name + "='" + roleName + "']"
                + step + DeploymentConfigurationXmlInfo.Element_Instances;
            XmlAttribute count = ((XmlElement)_document.SelectSingleNode(path, _namespaces)).GetAttributeNode(DeploymentConfigurationXmlInfo.Attribute_Instances_Count);
            if (count == null) throw new Exception("No instance count for role " + roleName);
            return count;
        }
    }
}
