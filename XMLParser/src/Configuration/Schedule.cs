using System;
using System.Collections.Generic;
using System.Xml;

namespace XMLParser.Configuration {
    /// <summary>
    /// Time slots that apply on the given weekdays (every day when none is given), or by default.
    /// </summary>
    public class Schedule {
        private string _name;
        private string _description;
        private bool _isDefault;
        private List<DayOfWeek> _daysOfWeek;
        private List<TimeSchedule> _timeSchedules;

        public Schedule() {
            _daysOfWeek = new List<DayOfWeek>();
            _timeSchedules = new List<TimeSchedule>();
        }

        public string Name {
            get { return _name; }
            set { _name = value; }
        }

        public string Description {
            get { return _description; }
            set { _description = value; }
        }

        public bool IsDefault {
            get { return _isDefault; }
            set { _isDefault = value; }
        }

        /// <summary>
        /// Sets IsDefault from xs:boolean text ("true", "false", "1" or "0").
        /// </summary>
        public string IsDefaultString {
            set { _isDefault = XmlConvert.ToBoolean(value); }
        }

        public List<DayOfWeek> DaysOfWeek {
            get { return _daysOfWeek; }
            set { _daysOfWeek = value; }
        }

        public List<TimeSchedule> TimeSchedules {
            get { return _timeSchedules; }
            set { _timeSchedules = value; }
        }

        /// <summary>
        /// Takes the day's name in lower case, such as "monday".
        /// </summary>
        public void addDayOfWeek(string day) {
            _daysOfWeek.Add(Enum.Parse<DayOfWeek>(day, true));
        }

        public void addTimeSchedule(TimeSchedule timeSchedule) {
            _timeSchedules.Add(timeSchedule);
        }
    }
}
