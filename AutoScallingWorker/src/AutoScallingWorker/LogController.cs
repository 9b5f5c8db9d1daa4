/*
 * Writes titled events to a log table through Utils.saveLogTableClient. The five-argument
 * publishEvent stores the connection string setting name in a static field, resolves the table
 * name and partition key into static fields, then logs. The two-argument form reuses those fields
 * and throws a plain Exception if any is empty, so the longer form must run first. The fields are
 * shared by every thread and are rewritten on each five-argument call.
 */
using System;

namespace AutoScallingWorker
{
    public class LogController
    {
        public const string LOG_TITLE_INFORMATION = "Information";
        public const string LOG_TITLE_ERROR = "Error";
        public const string LOG_TITLE_WARNING = "Warning";

        private static String ScallingConfigurationStorageConnectionStringTag;
        private static string LogTableName;
        private static string ScallingLogTableEntitiesPartionKey;


        public static void publishEvent(String scallingConfigurationStorageConnectionStringTag, String logTableNameTag, string scallingLogTableEntitiesPartionKeyTag, string eventTitle, string eventMessage)
        {
            LogTableName = Utils.getConfigurationValue(logTableNameTag);
            ScallingConfigurationStorageConnectionStringTag = scallingConfigurationStorageConnectionStringTag;
            ScallingLogTableEntitiesPartionKey = Utils.getConfigurationValue(scallingLogTableEntitiesPartionKeyTag);

            publishEvent(eventTitle, eventMessage);
        }

        public static void publishEvent(String eventTitle, String eventMessage)
        {
            if (String.IsNullOrEmpty(ScallingConfigurationStorageConnectionStringTag) || String.IsNullOrEmpty(LogTableName) || String.IsNullOrEmpty(ScallingLogTableEntitiesPartionKey))
            {
                throw new Exception();
            }


            Utils.saveLogTableClient(ScallingConfigurationStorageConnectionStringTag, LogTableName, ScallingLogTableEntitiesPartionKey, eventTitle, eventMessage);
        }
    }
}
