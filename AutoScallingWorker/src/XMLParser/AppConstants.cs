/*
 * Holds the names the reader-based parser compares element names against while walking the
 * configuration, and the manifest resource name of the embedded schema it validates with. Changing
 * a value here changes which documents are accepted.
 */
using System;

namespace XMLParser
{
    /// <summary>
    /// Names of the configuration document's elements and of its embedded schema.
    /// </summary>
    public static class AppConstants
    {
        /// <summary>
        /// The schema has no target namespace.
        /// </summary>
        public const string targetNamespace = "";
        /// <summary>
        /// Passed to GetManifestResourceStream on the executing assembly, so it must match the
        /// embedded schema's full resource name, or creating the schema reader throws.
        /// </summary>
        public const string schemaResource = "XMLParser.AutoScallingConfiguration.xsd";

        public const string AutoScallingConfiguration = "AutoScallingConfiguration";
        public const string Subscription = "Subscription";
        public const string attributeUrlPrefix = "UrlPrefix";
        public const string element_deployment = "Deployment";
        public const string element_slot = "Slot";
        public const string element_schedule = "Schedule";
        public const string element_default = "Default";
        public const string element_dayOfWeek = "DayOfWeek";
        public const string element_timeSchedule = "TimeSchedule";
        public const string element_hour = "Hour";
        public const string element_minute = "Minute";
        public const string element_instances = "Instances";
    }
}
