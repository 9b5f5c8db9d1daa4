/*
 * Holds one deployment: its name, the storage path and storage it uses, its roles and its priority
 * windows. The constructor starts both lists empty, so the add methods work at once. Unlike the
 * subscription and hosted service adds, these accept duplicates and return nothing.
 */
using System;
using System.Collections.Generic;

namespace XMLParser.Configuration {
    /// <summary>
    /// A deployment, the storage holding its package and configuration, its roles and its
    /// priority windows.
    /// </summary>
    public class DeploymentInfo {
        private string _name;
        /// <summary>
        /// A text path within the storage, kept apart from Storage, which holds the resolved
        /// StorageInfo object shared with the subscription's list.
        /// </summary>
        private string _storagePath;
        private StorageInfo _storage;
        private List<RoleInfo> _roles;
        private List<TopTimeSchedule> _topTimeSchedules;

        public DeploymentInfo() {
            _roles = new List<RoleInfo>();
            _topTimeSchedules = new List<TopTimeSchedule>();
        }

        public string Name {
            get { return _name; }
            set { _name = value; }
        }

        public string StoragePath {
            get { return _storagePath; }
            set { _storagePath = value; }
        }

        public StorageInfo Storage {
            get { return _storage; }
            set { _storage = value; }
        }

        public List<RoleInfo> Roles {
            get { return _roles; }
            set { _roles = value; }
        }

        public List<TopTimeSchedule> TopTimeSchedules {
            get { return _topTimeSchedules; }
            set { _topTimeSchedules = value; }
        }

        public void addNewRole(RoleInfo role) {
            _roles.Add(role);
        }

        public void addNewTopTimeSchedule(TopTimeSchedule topTimeSchedule) {
            _topTimeSchedules.Add(topTimeSchedule);
        }
    }
}
