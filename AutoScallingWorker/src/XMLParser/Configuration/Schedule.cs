/*
 * Builds a schedule from an XmlReader positioned on its Schedule element, consuming nodes until
 * the matching end tag. Default, DayOfWeek and TimeSchedule children may come in any order. Any
 * other node, an empty child element included, throws XmlParserException. A schedule is returned
 * only once it applies to some day, through Default or at least one weekday, and holds at least
 * one time schedule. Callers then read the filled lists through the properties.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace XMLParser.Configuration
{
    /// <summary>
    /// A set of time schedules applying to given weekdays, or acting as the default when no weekday
    /// matches.
    /// </summary>
    public class Schedule
    {
        /// <summary>
        /// Defines day of the week this time schedule is valid
        /// </summary>
        private List<DayOfWeek> daysOfWeek;

        /// <summary>
        /// Defines true if this time schedule is a <Default>true</Default>
        /// </summary>
        private Boolean isDefault;

        /// <summary>
        /// Inside this Schedule Time restrictions
        /// </summary>
        private List<TimeSchedule> timeSchedules;

        /// <summary>
        /// Creates a Schedule Info
        /// </summary>
        /// <param name="reader"></param>
        public Schedule(XmlReader reader)
        {

            daysOfWeek = new List<DayOfWeek>();
            timeSchedules = new List<TimeSchedule>();
            isDefault = false;

            // The caller must leave the reader on the Schedule start tag; Name is compared, so a
            // prefixed element name does not match.
            if (reader.NodeType != XmlNodeType.Element || reader.Name != AppConstants.element_schedule) throw new XmlParserException();

            Console.WriteLine("   Schedule {0}", reader.HasAttributes ? reader.GetAttribute(0) : "");

            

            while (reader.Read())
            {
                // Empty child elements such as <Default/> skip this branch and, not being end
                // tags, reach the final throw of the loop.
                if (reader.IsStartElement() && !reader.IsEmptyElement)
                {
                    switch (reader.Name)
                    {
                        case AppConstants.element_default:
                            // Boolean.TryParse ignores case, so True and true both work, while
                            // text such as 1 or yes throws. A repeated Default element overwrites
                            // the earlier value.
                            if (!Boolean.TryParse(reader.ReadString(), out isDefault)) throw new XmlParserException();
                            break;
                        case AppConstants.element_dayOfWeek:
                            DayOfWeek day;
                            // Enum.TryParse is case-sensitive here, so Monday parses and monday
                            // throws.
                            if (Enum.TryParse<DayOfWeek>(reader.ReadString(),out day))
                            {
                                foreach (DayOfWeek dayOfWeek in daysOfWeek)
                                {
                                    if (day == dayOfWeek)
                                    {
                                        // A weekday listed twice is rejected.
                                        throw new XmlParserException();
                                    }
                                }

                                daysOfWeek.Add(day);
                            }
                            else throw new XmlParserException();
                            break;
                        case AppConstants.element_timeSchedule:
                            TimeSchedule timeSchedule = new TimeSchedule(reader);
                            // At most one default time schedule per schedule.
                            if (timeSchedule.IsDefault)
                            {
                                foreach (TimeSchedule timeScheduleToTest in timeSchedules)
                                {
                                    if (timeScheduleToTest.IsDefault)
                                    {
                                        throw new XmlParserException();
                                    }
                                }
                            }

                            timeSchedules.Add(timeSchedule);
                            break;
                        default: 
                            throw new XmlParserException();
                    }

            }
                else if (reader.NodeType == XmlNodeType.EndElement && reader.Name == AppConstants.element_schedule && (isDefault || daysOfWeek.Count > 0) && timeSchedules.Count > 0)
                { 
                    // Returns with the reader on the closing Schedule tag. Example: Default true
                    // with one TimeSchedule, or DayOfWeek Monday with one TimeSchedule, ends here.
                    // Default false with no weekday, or no TimeSchedule at all, makes the closing
                    // tag fall to the throw.
                    return;
                }
                else throw new XmlParserException();
            }

        // Input that ends before the closing Schedule tag is rejected.
        throw new XmlParserException();
    }

        /// <summary>
        /// Returns the stored list itself, so changes made by a caller alter this schedule.
        /// </summary>
        public List<TimeSchedule> TimeSchedules
        {
            get { return timeSchedules; }
        }

        public Boolean IsDefault
        {
            get { return isDefault; }
        }

        public List<DayOfWeek> DaysOfWeek
        {
            get { return daysOfWeek; }
        }
    }
}
