using System;
using System.Collections.Generic;

namespace XMLParser.Configuration {
    /// <summary>
    /// A role of a deployment and the schedules that set its instance count.
    /// </summary>
    public class RoleInfo {
        private string _name;
        private int _maxInstances;
        private List<Schedule> _schedules;

        public RoleInfo() {
            _schedules = new List<Schedule>();
        }

        public string Name {
            get { return _name; }
            set { _name = value; }
        }

        public int MaxInstances {
            get { return _maxInstances; }
            set { _maxInstances = value; }
        }

        public List<Schedule> Schedules {
            get { return _schedules; }
            set { _schedules = value; }
        }
    }
}
