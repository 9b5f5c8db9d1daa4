using System;
using System.Collections.Generic;
using System.Xml;

namespace XMLParser.Configuration {
    /// <summary>
    /// A priority window of a deployment: it stops or deletes the deployment, sets every role's
    /// instance count, or, with a slot, moves the deployment to that slot.
    /// </summary>
    public class TopTimeSchedule {
        private int _initialHour;
        private int _initialMinute;
        private int _finalHour;
        private int _finalMinute;
        private int _instances;
        private bool _stopDeployment;
        private bool _deleteDeployment;
        private string _slotType;
        private List<DayOfWeek> _daysOfWeek;

        public TopTimeSchedule() {
            _daysOfWeek = new List<DayOfWeek>();
        }

        public int InitialHour {
            get { return _initialHour; }
            set { _initialHour = value; }
        }

        public int InitialMinute {
            get { return _initialMinute; }
            set { _initialMinute = value; }
        }

        public int FinalHour {
            get { return _finalHour; }
            set { _finalHour = value; }
        }

        public int FinalMinute {
            get { return _finalMinute; }
            set { _finalMinute = value; }
        }

        public int Instances {
            get { return _instances; }
            set { _instances = value; }
        }

        public bool StopDeployment {
            get { return _stopDeployment; }
            set { _stopDeployment = value; }
        }

        /// <summary>
        /// Sets StopDeployment from xs:boolean text.
        /// </summary>
        public string IsStopDeploymentString {
            set { _stopDeployment = XmlConvert.ToBoolean(value); }
        }

        public bool DeleteDeployment {
            get { return _deleteDeployment; }
            set { _deleteDeployment = value; }
        }

        /// <summary>
        /// Sets DeleteDeployment from xs:boolean text.
        /// </summary>
        public string IsDeleteDeploymentString {
            set { _deleteDeployment = XmlConvert.ToBoolean(value); }
        }

        /// <summary>
        /// "staging" or "production"; null when the window names no slot.
        /// </summary>
        public string SlotType {
            get { return _slotType; }
            set { _slotType = value; }
        }

        public List<DayOfWeek> DaysOfWeek {
            get { return _daysOfWeek; }
            set { _daysOfWeek = value; }
        }

        /// <summary>
        /// Takes the day's name in lower case, such as "monday".
        /// </summary>
        public void addDayOfWeek(string day) {
            _daysOfWeek.Add(Enum.Parse<DayOfWeek>(day, true));
        }
    }
}
