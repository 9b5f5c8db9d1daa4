/*
 * Reads one Deployment element from an XmlReader, keeping its slot text and one Schedule per
 * schedule child, and throws XmlParserException on any other content or a missing end tag.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace XMLParser.Configuration
{
    /// <summary>
    /// Parsed Deployment element: the slot it runs in and the schedules that apply to it.
    /// </summary>
    public class DeploymentInfo : AbstractDeployment
    {
        private String slot;

        private List<Schedule> schedules;

        public DeploymentInfo(XmlReader reader)
        {
            // Stays empty when no slot child appears.
            slot = "";
            schedules = new List<Schedule>();

            // The reader must stand on the deployment start tag when the constructor is called.
            if (reader.NodeType != XmlNodeType.Element || reader.Name != AppConstants.element_deployment) throw new XmlParserException();

            while (reader.Read())
            {
                // An empty child such as <slot/> falls to the last else and throws, rather than
                // leaving the slot empty.
                if (reader.IsStartElement() && !reader.IsEmptyElement)
                {
                    switch (reader.Name)
                    {
                        case AppConstants.element_slot:
                            slot = reader.ReadString();
                            break;
                        case AppConstants.element_schedule:
                            schedules.Add(new Schedule(reader));
                            break;
                        default:
                            throw new XmlParserException();
                    }
                }
                else if (reader.NodeType == XmlNodeType.EndElement && reader.Name == AppConstants.element_deployment)
                {
                    return;
                }
                else throw new XmlParserException();
            }

            // Reached only when the input ends before the closing deployment tag.
            throw new XmlParserException();
        }

        public string Slot
        {
            get { return slot; }
        }

        public List<Schedule> Schedules
        {
            get { return schedules; }
        }
    }
}
