/*
 * Turns an XML configuration string into an AutoScallingConfiguration and keeps it in a static
 * property. The nested XsdValidator first checks the string against a schema. The string is then
 * loaded into an XmlDocument and walked from the top: subscriptions, their storages and hosted
 * services, each service's schedules, and then deployments with their roles and top schedules.
 * Storages and schedules are built before the deployments and roles that look them up by name. Any
 * exception during the walk ends the parse, clears ParsedConfig and returns false; getXmlErrors
 * reports only messages from the schema stage.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Schema;
using XMLParser.Configuration;

namespace XMLParser {

    public class AutoScallingXmlParser {

        /// <summary>
        /// Static result shared by all callers, replaced on each attempt that passes schema
        /// validation. It is null before any parse and after a walk that throws, and keeps its old
        /// value when schema validation fails.
        /// </summary>
        private static AutoScallingConfiguration _parsedConfig = null;

        public static AutoScallingConfiguration ParsedConfig {
            get { return _parsedConfig; }
        }

        /// <summary>
        /// The string is read twice: once as UTF-8 bytes for the validator, then as text for the
        /// document.
        /// </summary>
        public static bool parseXML(string xml) {
            if (XsdValidator.validate(new MemoryStream(Encoding.UTF8.GetBytes(xml)))) {
                XmlDocument doc = new XmlDocument();
                // With no resolver, Load fetches no external entities or DTDs.
                doc.XmlResolver = null;
                doc.Load(new StringReader(xml));
                return parseXML(doc.DocumentElement);
            } else return false;
        }

        /// <summary>
        /// Returns the messages from the most recent validate call, or an empty string if none has
        /// run; errors found while walking the document are not recorded here.
        /// </summary>
        public static string getXmlErrors() { return XsdValidator.getErrors(); }

        private static bool parseXML(XmlElement root) {
            try {
                
                // The object is published at once, so a walk that completes but fails Validate
                // leaves a filled yet invalid configuration in ParsedConfig, while an exception
                // resets it to null.
                _parsedConfig = new AutoScallingConfiguration();

                // <subscriptions>
                foreach (XmlNode subNode in root.SelectNodes("/root/subscriptions/subscription")) {                    
                    // The query is absolute, so subscriptions are found only under a document
                    // element named root.
                    _parsedConfig.Subscriptions.Add(getSubscription(subNode));
                }

                return _parsedConfig.Validate();

            } catch (Exception e) {
                _parsedConfig = null;
                return false;
            }
        }

        /// <summary>
        /// A missing required attribute makes .Value throw NullReferenceException, which parseXML
        /// catches just like the explicit throws.
        /// </summary>
        private static SubscriptionInfo getSubscription(XmlNode subNode) {

            if (subNode == null) throw new Exception();

            SubscriptionInfo sub = new SubscriptionInfo();

            // <subscription ...>
            sub.Name = parseValue(subNode.Attributes["name"].Value);
            sub.Id = parseValue(subNode.Attributes["id"].Value);

            // <storages>
            foreach (XmlNode storageNode in subNode.SelectNodes("storages/storage")) {
                // Storages must be read before services because each deployment resolves its
                // storage by name from sub.Storages; a false return from addNewStorage aborts the
                // whole parse.
                if(!sub.addNewStorage(getStorage(storageNode))) throw new Exception();
            }

            // <hostedservices>
            foreach (XmlNode serviceNode in subNode.SelectNodes("services/hostedservice")) {
                if (!sub.addNewService(getHostedService(serviceNode, sub.Storages))) throw new Exception();
            }

            return sub;
        }


        private static StorageInfo getStorage(XmlNode storageNode) {

            StorageInfo storage = new StorageInfo();

            // <storage ...>
            storage.Name = parseValue(storageNode.Attributes["name"].Value);
            storage.Key = parseValue(storageNode.Attributes["key"].Value);

            return storage;
        }


        /// <summary>
        /// Schedules are read before deployments because roles resolve schedule names against
        /// service.Schedules.
        /// </summary>
        private static HostedServiceInfo getHostedService(XmlNode serviceNode, List<StorageInfo> storages) {

            HostedServiceInfo service = new HostedServiceInfo();

            // <hostedservice ...>
            service.Name = parseValue(serviceNode.Attributes["name"].Value);
            service.UrlPrefix = parseValue(serviceNode.Attributes["urlprefix"].Value);
            

            // <schedules>
            foreach (XmlNode scheduleNode in serviceNode.SelectNodes("schedules/schedule")) {
                // Unlike the other add calls, the return value of addNewSchedule is not checked.
                service.addNewSchedule(getSchedule(scheduleNode));
            }

            // <deployments>
            foreach (XmlNode deploymentNode in serviceNode.SelectNodes("deployments/deployment")) {
                if(!service.addNewDeployment(getDeployment(deploymentNode, storages, service.Schedules))) throw new Exception();
            }

            return service;
        }


        private static DeploymentInfo getDeployment(XmlNode deploymentNode, List<StorageInfo> storages, List<Schedule> schedules) {

            DeploymentInfo deployment = new DeploymentInfo();

            // <deployment ...>
            deployment.Name = parseValue(deploymentNode.Attributes["name"].Value);
            deployment.StoragePath = parseValue(deploymentNode.Attributes["storagerelativepath"].Value);

            string storageName = parseValue(deploymentNode.Attributes["storage"].Value);
            // First throws InvalidOperationException when no storage has that name, which fails
            // the parse; if names repeat, the first listed storage wins.
            deployment.Storage = storages.Where(stg => stg.Name.Equals(storageName)).First();

            // <roles>
            XmlNodeList rolesNodeList = deploymentNode.SelectNodes("roles/role");
            // A deployment needs at least one role, while topschedules may be absent.
            if (rolesNodeList == null || rolesNodeList.Count <= 0) throw new Exception();
            foreach (XmlNode roleNode in rolesNodeList) {
                deployment.addNewRole(getRole(roleNode, schedules));
            }

            // <topschedules>
            XmlNodeList topschedulesNodeList = deploymentNode.SelectNodes("topschedules/topschedule");
            if (topschedulesNodeList != null) {
                foreach (XmlNode topscheduleNode in topschedulesNodeList) {
                    deployment.addNewTopTimeSchedule(getTopTimeSchedule(topscheduleNode));
                }
            }

            return deployment;
        }

        private static TopTimeSchedule getTopTimeSchedule(XmlNode timeScheduleNode) {

            TopTimeSchedule timeSchedule = new TopTimeSchedule();

            // <topschedule ...>
            timeSchedule.InitialHour = int.Parse(parseValue(timeScheduleNode.Attributes["initialhour"].Value));
            foreach (XmlNode day in timeScheduleNode.SelectNodes("daysofweek/dayofweek")) timeSchedule.addDayOfWeek(parseValue(day.Attributes["name"].Value).ToLower());
            // When finalhour is absent, both final fields become -1 and finalminute is not read;
            // when finalhour is present but finalminute is not, FinalMinute is 0. For example,
            // initialhour="8" finalhour="17" gives 8:00 to 17:00.
            try { timeSchedule.FinalHour = int.Parse(parseValue(timeScheduleNode.Attributes["finalhour"].Value)); try { timeSchedule.FinalMinute = int.Parse(parseValue(timeScheduleNode.Attributes["finalminute"].Value)); } catch (Exception e) { timeSchedule.FinalMinute = 0; } } catch (Exception e) { timeSchedule.FinalHour = -1; timeSchedule.FinalMinute = -1; }
            try { timeSchedule.InitialMinute = int.Parse(parseValue(timeScheduleNode.Attributes["initialminute"].Value)); } catch (Exception e) { timeSchedule.InitialMinute = 0; } 
            try { timeSchedule.Instances = int.Parse(parseValue(timeScheduleNode.Attributes["instances"].Value)); } catch (Exception e) { timeSchedule.Instances = -1; }
            // The raw stop and delete strings go to the setters; when either attribute is absent,
            // the matching flag is set to false.
            try { timeSchedule.IsStopDeploymentString = parseValue(timeScheduleNode.Attributes["stop"].Value); } catch (Exception e) { timeSchedule.StopDeployment = false; }
            try { timeSchedule.IsDeleteDeploymentString = parseValue(timeScheduleNode.Attributes["delete"].Value); } catch (Exception e) { timeSchedule.DeleteDeployment = false; }
            // If slot is absent, SlotType keeps the value the new object started with.
            try { timeSchedule.SlotType = parseValue(timeScheduleNode.Attributes["slot"].Value); } catch (Exception e) { }
            
            return timeSchedule;
        }

        private static RoleInfo getRole(XmlNode roleNode, List<Schedule> schedules) {

            RoleInfo role = new RoleInfo();

            // <role ...>
            role.Name = parseValue(roleNode.Attributes["name"].Value);
            // A missing or non-numeric maxinstances is stored as -1.
            try { role.MaxInstances = int.Parse(parseValue(roleNode.Attributes["maxinstances"].Value)); } catch (Exception e) {role.MaxInstances = -1;}
            
            // Every child node of the role is read as a schedule reference through its name
            // attribute, whatever the element is called.
            XmlNodeList schedulesNameList = roleNode.ChildNodes;
            // A role must reference at least one schedule.
            if (!(schedulesNameList.Count > 0)) throw new Exception();
            foreach (XmlNode scheduleNameNode in schedulesNameList) {
                string scheduleName = parseValue(scheduleNameNode.Attributes["name"].Value);
                // First throws when no schedule in this service has that name, failing the parse.
                Schedule schedule = schedules.Where(sch => sch.Name.Equals(scheduleName)).First();
                // A role that lists the same schedule twice is rejected.
                if (schedule == null || role.Schedules.Contains(schedule)) throw new Exception();
                role.Schedules.Add(schedule);
            }

            return role;
        }

        private static Schedule getSchedule(XmlNode scheduleNode) { 
            
            // A null node gives a null schedule rather than an exception.
            if (scheduleNode == null) return null;

            Schedule schedule = new Schedule();

            // <schedule ...>
            schedule.Name = parseValue(scheduleNode.Attributes["name"].Value);
            try { schedule.IsDefaultString = parseValue(scheduleNode.Attributes["default"].Value); }
            catch (Exception e) { schedule.IsDefault = false; }
            // Description is an empty string unless a description child exists, in which case it
            // holds that child's trimmed inner text.
            try { schedule.Description = ""; XmlNode descrNode = scheduleNode.SelectSingleNode("description"); if (descrNode != null) schedule.Description = parseValue(descrNode.InnerText); }
            catch (Exception e) { }

            // <daysofweek>
            foreach (XmlNode day in scheduleNode.SelectNodes("daysofweek/dayofweek")) {
                // Day names are trimmed and lowercased, so " Monday " and "MONDAY" store the same
                // value.
                schedule.addDayOfWeek(parseValue(day.Attributes["name"].Value).ToLower());
            }

            // <timelist>
            foreach (XmlNode timeScheduleNode in scheduleNode.SelectNodes("timelist/timeschedule")) {
                schedule.addTimeSchedule(getTimeSchedule(timeScheduleNode));
            }

            return schedule;
        }


        /// <summary>
        /// Every attribute is optional here; each missing or non-numeric value falls back to a
        /// default instead of failing the parse.
        /// </summary>
        private static TimeSchedule getTimeSchedule(XmlNode timeScheduleNode) {
            
            TimeSchedule timeSchedule = new TimeSchedule();

            //<timeschedule ...>
            try { timeSchedule.IsDefaultString = parseValue(timeScheduleNode.Attributes["default"].Value); }
            catch (Exception e) { timeSchedule.IsDefault = false; }

            // Without a usable hour, both Hour and Minutes become -1.
            try { timeSchedule.Hour = int.Parse(parseValue(timeScheduleNode.Attributes["hour"].Value)); }
            catch (Exception e) { timeSchedule.Hour = -1; timeSchedule.Minutes = -1; }

            try { 
                // The minute is read only when an hour was parsed, so a missing hour keeps Minutes
                // at -1; hour="6" without a minute gives 6 and 0.
                if (!(timeSchedule.Hour == -1)) {
                    timeSchedule.Minutes = int.Parse(parseValue(timeScheduleNode.Attributes["minute"].Value));
                } 
            }catch (Exception e) { timeSchedule.Minutes = 0; }

            // A missing or non-numeric instances value becomes -1.
            try { timeSchedule.Instances = int.Parse(parseValue(timeScheduleNode.Attributes["instances"].Value)); }
            catch (Exception e) { timeSchedule.Instances = -1; }

            return timeSchedule;
        }


        /*
         * Removes leading and trailing whitespace from a value
         */
        private static String parseValue(String s) {
            // A missing attribute has already thrown at .Value before reaching here.
            return s.Trim();
        }

        #region XsdValidator Class

        /// <summary>
        /// validate and the event handler share the two static fields, so only one validation can
        /// be in progress at a time.
        /// </summary>
        private class XsdValidator {

            private static Boolean _isValid = true;

            private static StringBuilder errors;

            public static string getErrors() { return errors != null ? errors.ToString() : ""; }

            public static Boolean validate(Stream input) {

                XmlReaderSettings settings = new XmlReaderSettings();
                // The schema is rebuilt from XSDGenerator.getXSD on every call.
                settings.Schemas.Add(null, XmlReader.Create(XSDGenerator.getXSD()));
                settings.ValidationType = ValidationType.Schema;
                // This assignment replaces the default flags; because warnings are reported, a
                // warning also reaches the handler and marks the input invalid.
                settings.ValidationFlags = XmlSchemaValidationFlags.ReportValidationWarnings;
                // With a handler attached, schema violations are passed to it instead of being
                // thrown, so reading goes on and every violation is collected.
                settings.ValidationEventHandler += new ValidationEventHandler(ValidationEventHandler);
                settings.IgnoreWhitespace = true;
                settings.IgnoreComments = true;

                // Reset before each run so errors from earlier inputs do not carry over.
                errors = new StringBuilder();
                _isValid = true;

                XmlReader reader = XmlReader.Create(input, settings);
                try {
                    // Reading to the end is what drives validation; the nodes themselves are
                    // discarded.
                    while (reader.Read()) {}
                }
                catch (Exception e) {
                    // Malformed XML throws from Read; the exception is recorded and reading stops
                    // at that point.
                    errors.AppendLine(e + " - " + e.Message);
                    _isValid = false;
                }

                reader.Close();

                return _isValid;
            }


            /// <summary>
            /// Records each schema error or warning and marks the current input invalid.
            /// </summary>
            public static void ValidationEventHandler(object sender, ValidationEventArgs args) {
                errors.AppendLine(args.Exception + " - " + args.Message);
                _isValid = false;
            }
        } 
        #endregion
    }
}
