using System;
using System.Collections.Generic;
using System.Linq;

namespace XMLParser.Configuration {
    /// <summary>
    /// A hosted service, known by its URL prefix, with the schedules its roles follow and its
    /// deployments.
    /// </summary>
    public class HostedServiceInfo {
        private string _name;
        private string _urlPrefix;
        private List<Schedule> _schedules;
        private List<DeploymentInfo> _deployments;

        public HostedServiceInfo() {
            _schedules = new List<Schedule>();
            _deployments = new List<DeploymentInfo>();
        }

        public string Name {
            get { return _name; }
            set { _name = value; }
        }

        public string UrlPrefix {
            get { return _urlPrefix; }
            set { _urlPrefix = value; }
        }

        public List<Schedule> Schedules {
            get { return _schedules; }
            set { _schedules = value; }
        }

        public List<DeploymentInfo> Deployments {
            get { return _deployments; }
            set { _deployments = value; }
        }

        public void addNewSchedule(Schedule schedule) {
            _schedules.Add(schedule);
        }

        /// <summary>
        /// Deployment names are unique within a hosted service.
        /// </summary>
        public bool addNewDeployment(DeploymentInfo deployment) {
            if (_deployments.Any(dep => dep.Name.Equals(deployment.Name))) return false;
            _deployments.Add(deployment);
            return true;
        }
    }
}
