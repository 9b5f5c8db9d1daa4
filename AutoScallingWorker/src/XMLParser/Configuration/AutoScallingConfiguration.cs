/*
 * Collects the parsed subscriptions in the order addSubscriptionInfo receives them, starting from
 * an empty list.
 */
using System;
using System.Collections.Generic;

namespace XMLParser.Configuration
{
    /// <summary>
    /// Root of the parsed configuration: the subscriptions in document order.
    /// </summary>
    public class AutoScallingConfiguration
    {
        private List<SubscriptionInfo> subscriptions;

        public AutoScallingConfiguration()
        {
            subscriptions = new List<SubscriptionInfo>();
        }

        public void addSubscriptionInfo(SubscriptionInfo subscription)
        {
            subscriptions.Add(subscription);
        }

        /// <summary>
        /// Returns the list itself, not a copy, so changes made through it show in later reads.
        /// </summary>
        public List<SubscriptionInfo> Subscriptions
        {
            get { return subscriptions; }
        }
    }
}
