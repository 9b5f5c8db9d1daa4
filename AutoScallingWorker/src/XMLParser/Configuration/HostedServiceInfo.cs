/*
 * Reads one HostedService element and its children from a positioned XmlReader, leaving the reader
 * on the element's end tag. Its children are a URL prefix element, whose text becomes UrlPrefix,
 * and deployment elements, each read by DeploymentInfo. Two deployments with the same Slot throw.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace XMLParser.Configuration
{
    public class HostedServiceInfo
    {
        private String urlPrefix;

        private List<DeploymentInfo> deployments;

        public HostedServiceInfo(XmlReader reader)
        {
            urlPrefix = "";
            deployments = new List<DeploymentInfo>();

            // Prints the first attribute's value to the console before any check.
            Console.WriteLine("  HostedService {0}", reader.HasAttributes ? reader.GetAttribute(0) : "");

            // The element must carry exactly one attribute, which this class does not otherwise
            // read.
            if (reader.NodeType != XmlNodeType.Element || reader.Name != "HostedService" || !reader.HasAttributes || reader.AttributeCount != 1) throw new XmlParserException();

            DeploymentInfo deployment;

            while (reader.Read())
            {
                // IsStartElement first skips whitespace, comments and processing instructions; an
                // empty child element or stray text throws below.
                if (reader.IsStartElement() && !reader.IsEmptyElement)
                {
                    switch (reader.Name)
                    {
                        case AppConstants.attributeUrlPrefix:
                            urlPrefix = reader.ReadString();
                            break;
                        case AppConstants.element_deployment:
                            deployment = new DeploymentInfo(reader);
                            foreach (DeploymentInfo deploymentToTest in deployments)
                            {
                                // Slots that differ only in case count as different.
                                if (deployment.Slot.CompareTo(deploymentToTest.Slot) == 0)
                                {
                                    throw new XmlParserException();
                                }
                            }

                            deployments.Add(deployment);

                            break;
                        default:
                            throw new XmlParserException();

                    }
                }
                else if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "HostedService")
                {
                    return;
                }
                else throw new XmlParserException();
            }

            // Input ended before the HostedService end tag.
            throw new XmlParserException();

        }

        public string UrlPrefix
        {
            get { return urlPrefix; }
        }

        public List<DeploymentInfo> Deployments
        {
            get { return deployments; }
        }
    }
}
