/*
 * Validates the scaling configuration XML against a schema embedded in the assembly while building
 * an AutoScallingConfiguration from it in the same read. Structure is checked by hand as the
 * reader moves: the root's children become SubscriptionInfo objects, which read their hosted
 * services in turn. Results and messages live in static fields, so parseXML must be called before
 * ParsedConfig or getXmlErrors, and each call replaces both.
 */
using System;
using System.Xml;
using System.Xml.Schema;

using System.IO;
using System.Reflection;
using XMLParser.Configuration;

namespace XMLParser
{
    // bug https://connect.microsoft.com/VisualStudio/feedbackdetail/view/526910/xml-schema-validation-for-namespaces-with-dots-cause-throwing-the-exception-cannot-find-the-declaration-of-element
    public class AutoScallingXmlParser
    {
        /// <summary>
        /// Collects every schema message and parse error from the last parseXML call; empty means
        /// success.
        /// </summary>
        static private String validationErrors;

        /// <summary>
        /// Parsed Configuration, Only will be valid with a success XML configuration file Parse
        /// </summary>
        static private AutoScallingConfiguration parsedConfiguration;

        /// <summary>
        /// Validates the XML Parsed file
        /// </summary>
        /// <param name="xml"> String extracted from file</param>
        /// <returns>true if parse success</returns>
        static public bool parseXML(string xml)
        {
            XmlReaderSettings settings = new XmlReaderSettings();
            // Cleared so messages from an earlier call do not fail this one.
            validationErrors = "";

            // Schemas.Add reads the schema at once, so both streams can be closed before the
            // document reader is created.
            using (Stream schema = Assembly.GetExecutingAssembly().GetManifestResourceStream(AppConstants.schemaResource))
            using (XmlReader schemaReader = XmlReader.Create(schema))
                settings.Schemas.Add(AppConstants.targetNamespace, schemaReader);
            settings.ValidationFlags |= XmlSchemaValidationFlags.ProcessInlineSchema;
            settings.ValidationFlags |= XmlSchemaValidationFlags.ProcessSchemaLocation;
            settings.ValidationType = ValidationType.Schema;
            // Validation problems go to the callback instead of being thrown, so reading continues
            // and they are judged at the end.
            settings.ValidationEventHandler += new ValidationEventHandler(validationCallBack);

            using XmlReader reader = XmlReader.Create(new StringReader(xml), settings);
            parsedConfiguration = new AutoScallingConfiguration();
            try
            {
                // At top level only the declaration, whitespace and the root element are accepted;
                // comments, processing instructions or another element throw.
                while (reader.Read())
                {
                    switch (reader.NodeType)
                    {
                        case XmlNodeType.DocumentType:
                        case XmlNodeType.Document:
                        case XmlNodeType.XmlDeclaration:
                        case XmlNodeType.Whitespace:

                            break;
                        // Root Element
                        case XmlNodeType.Element:
                            if (reader.LocalName == AppConstants.AutoScallingConfiguration)
                            {
                                parseAutoScallingConfigurationElement(reader);
                            }
                            else throw new XmlParserException();
                            break;
                        default:
                                throw new XmlParserException();
                        

                    }
                }

                
            }
            catch (Exception e) when (e is XmlParserException || e is XmlException)
            {
                // Exceptions of other types, such as ones from the configuration constructors, are
                // not caught here and reach the caller.
                validationErrors += "Error Parsing" + "\n";
                return false;
            }

            // Any collected message, warnings included, makes the result false.
            if (validationErrors.CompareTo("") != 0) return false;

            return true;
        }

        /// <summary>
        /// Parse element AutoScallingConfiguration
        /// </summary>
        /// <param name="reader"></param>
        private static void parseAutoScallingConfigurationElement(XmlReader reader)
        {
            // The root element must carry no attributes but namespace declarations.
            if (reader.NodeType != XmlNodeType.Element || reader.Name != AppConstants.AutoScallingConfiguration)
            {
                throw new XmlParserException();
            }
            while (reader.MoveToNextAttribute())
            {
                if (reader.NamespaceURI != "http://www.w3.org/2000/xmlns/") throw new XmlParserException();
            }
            // Back on the element so the next Read moves to its first child instead of continuing
            // from an attribute.
            reader.MoveToElement();

            SubscriptionInfo subscription;
            while (reader.Read())
            {
                switch (reader.NodeType)
                {

                    case XmlNodeType.Element:
                        if (reader.LocalName == AppConstants.Subscription)
                        {
                            // The constructor consumes the whole Subscription element up to its
                            // end tag.
                            subscription = new SubscriptionInfo(reader);
                            foreach(SubscriptionInfo subscriptionToTest in parsedConfiguration.Subscriptions)
                            {
                                if (subscription.Id.CompareTo(subscriptionToTest.Id) == 0)
                                {
                                    // Duplicate ids are recorded instead of thrown and the
                                    // subscription is still added, so reading goes on and parseXML
                                    // returns false at the end.
                                    validationErrors += "Error duplicate Subscription id\n" + "   " + subscriptionToTest.ToString() + "\n" + "   " + subscription.ToString() + "\n\n";
                                }

                            }
                            parsedConfiguration.addSubscriptionInfo(subscription);
                        }
                        else throw new XmlParserException();
                        break;
                    case XmlNodeType.EndElement:
                        if (reader.Name == AppConstants.AutoScallingConfiguration)
                        {
                            return;
                        }
                        break;
                    case XmlNodeType.Whitespace:
                        break;
                    default:
                        throw new XmlParserException();                        
                }

            }
            // Input ended before the root's end tag.
            throw new XmlParserException();
        }
        static private void validationCallBack(object sender, ValidationEventArgs e)
        {
            // Anything that is not a warning, ordinary errors included, is labelled Fatal Error.
            if (e.Severity == XmlSeverityType.Warning) validationErrors += "Warning: ";
            else validationErrors += "Fatal Error: ";

            validationErrors += e.Message + "\n";
        }


        static public string getXmlErrors()
        {
            return validationErrors;
        }

        static public AutoScallingConfiguration ParsedConfig
        {
            get { return AutoScallingXmlParser.parsedConfiguration; }
        }



    }
    /// <summary>
    /// Marks a structural error; parseXML catches it and reports a generic parse failure.
    /// </summary>
    internal class XmlParserException : Exception { };
}
