/*
 * Reads one TimeSchedule element whose child elements hold, as text, a default flag, an hour, a
 * minute and an instance count; an unknown or empty child, text that won't parse, or a missing end
 * tag throws XmlParserException.
 */
using System;
using System.Xml;

namespace XMLParser.Configuration
{
    /// <summary>
    /// Parsed TimeSchedule element: the instance count from a time of day on, or the default one
    /// of its schedule.
    /// </summary>
    public class TimeSchedule
    {
        private Boolean isDefault;

        /// <summary>
        /// Children that are left out keep zero, so a slot with no hour or minute starts at 0:00.
        /// </summary>
        private int hour;

        private int minutes;

        private int instances;

        public TimeSchedule(XmlReader reader)
        {
            isDefault = false;

            // Called with the reader on the timeschedule start tag.
            if (reader.NodeType != XmlNodeType.Element || reader.Name != AppConstants.element_timeSchedule) throw new XmlParserException();

            while (reader.Read())
            {
                if (reader.IsStartElement() && !reader.IsEmptyElement)
                {
                    switch (reader.Name)
                    {
                        case AppConstants.element_default:
                            // Boolean.TryParse takes "true" or "false" in any letter case, so "1"
                            // or "yes" throws.
                            if (!Boolean.TryParse(reader.ReadString(), out isDefault)) throw new XmlParserException();
                            break;
                        case AppConstants.element_hour:
                            hour = readInt(reader);
                            break;
                        case AppConstants.element_minute:
                            minutes = readInt(reader);
                            break;
                        case AppConstants.element_instances:
                            instances = readInt(reader);
                            break;
                        default:
                            throw new XmlParserException();
                    }
                }
                else if (reader.NodeType == XmlNodeType.EndElement && reader.Name == AppConstants.element_timeSchedule)
                {
                    // Returns at the matching end tag without reading past it.
                    return;
                }
                else throw new XmlParserException();
            }

            throw new XmlParserException();
        }

        /// <summary>
        /// Checks only that the text is an int; there is no range check, so an hour of 24 or -1 is
        /// kept.
        /// </summary>
        private static int readInt(XmlReader reader)
        {
            int value;
            if (!int.TryParse(reader.ReadString(), out value)) throw new XmlParserException();
            return value;
        }

        public Boolean IsDefault
        {
            get { return isDefault; }
        }

        public int Hour
        {
            get { return hour; }
        }

        public int Minutes
        {
            get { return minutes; }
        }

        public int Instances
        {
            get { return instances; }
        }
    }
}
