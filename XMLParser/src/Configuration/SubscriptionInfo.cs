/*
 * Holds a subscription with its storages and hosted services, and rejects a second storage with
 * the same name or a second service with the same URL prefix. Each add returns false instead of
 * adding, which leaves the caller to report the failure.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace XMLParser.Configuration {
    /// <summary>
    /// A subscription with its storage accounts and hosted services.
    /// </summary>
    public class SubscriptionInfo {
        private string _name;
        private string _id;
        private List<StorageInfo> _storages;
        private List<HostedServiceInfo> _hostedServices;

        public SubscriptionInfo() {
            _storages = new List<StorageInfo>();
            _hostedServices = new List<HostedServiceInfo>();
        }

        public string Name {
            get { return _name; }
            set { _name = value; }
        }

        public string Id {
            get { return _id; }
            set { _id = value; }
        }

        public List<StorageInfo> Storages {
            get { return _storages; }
            set { _storages = value; }
        }

        public List<HostedServiceInfo> HostedServices {
            get { return _hostedServices; }
            set { _hostedServices = value; }
        }

        /// <summary>
        /// Storage names are unique within a subscription.
        /// </summary>
        public bool addNewStorage(StorageInfo storage) {
            // string.Equals is ordinal and case-sensitive: 'Store' and 'store' are both accepted.
            if (_storages.Any(stg => stg.Name.Equals(storage.Name))) return false;
            _storages.Add(storage);
            return true;
        }

        public bool addNewService(HostedServiceInfo service) {
            // Keyed on UrlPrefix, not Name: two services with one name but different prefixes both
            // go in.
            if (_hostedServices.Any(srv => srv.UrlPrefix.Equals(service.UrlPrefix))) return false;
            _hostedServices.Add(service);
            return true;
        }

        /// <summary>
        /// True once at least one hosted service was added; storages may be empty.
        /// </summary>
        public bool Validate() {
            return _hostedServices.Count > 0;
        }

        /// <summary>
        /// Null parts print as empty: name 'Main' with id null gives 'Subscription Main ()'.
        /// </summary>
        public override string ToString() {
            return "Subscription " + _name + " (" + _id + ")";
        }
    }
}
