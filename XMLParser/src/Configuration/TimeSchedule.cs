using System;
using System.Xml;

namespace XMLParser.Configuration {
    /// <summary>
    /// The instance count from a time of day on, or the default one of its schedule.
    /// </summary>
    public class TimeSchedule {
        private bool _isDefault;
        private int _hour;
        private int _minutes;
        private int _instances;

        public bool IsDefault {
            get { return _isDefault; }
            set { _isDefault = value; }
        }

        /// <summary>
        /// Sets IsDefault from xs:boolean text.
        /// </summary>
        public string IsDefaultString {
            set { _isDefault = XmlConvert.ToBoolean(value); }
        }

        public int Hour {
            get { return _hour; }
            set { _hour = value; }
        }

        public int Minutes {
            get { return _minutes; }
            set { _minutes = value; }
        }

        public int Instances {
            get { return _instances; }
            set { _instances = value; }
        }
    }
}
