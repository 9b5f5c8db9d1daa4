/*
 * Holds the parsed subscriptions and checks them. A configuration is valid only when it has at
 * least one subscription and every subscription's own Validate passes.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace XMLParser.Configuration {
    public class AutoScallingConfiguration {
        private List<SubscriptionInfo> _subscriptions;

        public AutoScallingConfiguration() {
            _subscriptions = new List<SubscriptionInfo>();
        }

        public List<SubscriptionInfo> Subscriptions {
            get { return _subscriptions; }
            set { _subscriptions = value; }
        }

        public bool Validate() {
            // A null list, which the setter allows, fails in the same way as an empty one.
            if (_subscriptions == null || _subscriptions.Count <= 0) return false;
            else {
                foreach (SubscriptionInfo sub in _subscriptions) {
                    // Stops at the first invalid subscription.
                    if (!sub.Validate()) return false;
                }
                return true;
            }
        }

        /// <summary>
        /// Lists each subscription's text on its own line under a header.
        /// </summary>
        public override string ToString() {
            string subsString = "";
            foreach (SubscriptionInfo sub in _subscriptions) {
                subsString += sub.ToString() + "\n";
            }
            return "-----------Subscriptions-------------\n\n" + subsString;
        }
    }
}
