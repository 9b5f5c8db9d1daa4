/*
 * Reads one Subscription element, taking its single attribute as the id, and builds a
 * HostedServiceInfo for each child, leaving the reader on the Subscription end tag. Every child
 * must be a non-empty HostedService element with exactly one attribute. Two children with the same
 * UrlPrefix throw.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace XMLParser.Configuration
{
    public class SubscriptionInfo
    {
        private String id;

        private List<HostedServiceInfo> hostedServices;

        public SubscriptionInfo(XmlReader reader)
        {
            hostedServices = new List<HostedServiceInfo>();
            

            if (reader.NodeType != XmlNodeType.Element || reader.Name != "Subscription" || !reader.HasAttributes || reader.AttributeCount != 1) throw new XmlParserException();

            id = reader.GetAttribute(0);

            // IsStartElement skips whitespace and comments; text or an empty child element throws.
            while (reader.Read())
            {
                if (reader.IsStartElement() && !reader.IsEmptyElement)
                {
                    parseHostedServiceInfoElement(reader);
                }
                else if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "Subscription")
                {
                    return;
                }
                else throw new XmlParserException();
            }

            // Input ended before the Subscription end tag.
            throw new XmlParserException();

        }

        private void parseHostedServiceInfoElement(XmlReader reader)
        {

            if (reader.NodeType != XmlNodeType.Element || reader.Name != "HostedService" || !reader.HasAttributes || reader.AttributeCount != 1) throw new XmlParserException();

            HostedServiceInfo hostedService = new HostedServiceInfo(reader);


            foreach (HostedServiceInfo hostedServiceToTest in hostedServices)
            {
                // A hosted service without a URL prefix element keeps an empty prefix, so two such
                // services count as duplicates.
                if (hostedService.UrlPrefix.CompareTo(hostedServiceToTest.UrlPrefix) == 0)
                {
                    throw new XmlParserException();
                }
            }

            hostedServices.Add(hostedService);
        }

        public string Id
        {
            get { return id; }
        }

        public List<HostedServiceInfo> HostedServices
        {
            get { return hostedServices; }
        }
    }
}
