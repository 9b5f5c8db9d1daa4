/*
 * Runs as an Azure worker role that repeatedly re-reads a scaling configuration and hands each
 * configured deployment to its own thread. Run first sets up logging, then loops: fetch the
 * configuration XML, validate and parse it, and for every subscription, hosted service and
 * deployment start a DeploymentWorker unless one for the same deployment is still running. The
 * static deploymentsBusy list, locked on itself, is the state shared by the loop and the worker
 * threads: the loop adds a key before starting a thread and the worker removes it when done. Each
 * worker reads the online deployment, swaps slots if a slot schedule calls for it, applies a
 * priority stop or delete or else sets role instance counts, and restarts a suspended deployment.
 */
using System;
using System.Net;
using System.Threading;
using Microsoft.WindowsAzure.ServiceRuntime;

using XMLParser;
using XMLParser.Configuration;

using Microsoft.Samples.WindowsAzure.ServiceManagement;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;

namespace AutoScallingWorker
{
    public class WorkerRole : RoleEntryPoint
    {
        /// <summary>
        /// These are setting names, not values; they are handed to Utils and LogController, which
        /// look the values up.
        /// </summary>
        internal const string ScallingConfigurationStorageConnectionString = "ScallingConfigurationStorageConnectionString";
        private const string ScallingConfigurationBlobContainer = "ScallingConfigurationBlobContainer";
        private const string ScallingConfigurationBlobFileName = "ScallingConfigurationBlobFileName";
        private const string ScallingSecondsPerLoop = "ScallingSecondsPerLoop";
        private const string ScallingLogTableName = "ScallingLogTableName";
        private const string ScallingLogTableEntitiesPartionKey = "ScallingLogTableEntitiesPartionKey";
        
        /// <summary>
        /// Pause between passes in seconds, read once when Run starts.
        /// </summary>
        private static int _secondsPerLoop;
        
        /// <summary>
        /// Hold busy deployments codes, update must be done while locked on a deployment busy list object
        /// </summary>
        protected static List<String> deploymentsBusy;

        public override void Run()
        {
            // Must come first: this overload stores the log settings that every later two-argument
            // publishEvent call needs, and those calls throw until it has run.
            LogController.publishEvent(ScallingConfigurationStorageConnectionString, ScallingLogTableName, ScallingLogTableEntitiesPartionKey, LogController.LOG_TITLE_INFORMATION, "AutoScalling Starting...");

            
            try
            {
                // A missing or non-numeric setting is logged and ends Run here, so no scaling
                // happens.
                _secondsPerLoop = int.Parse(Utils.getConfigurationValue(ScallingSecondsPerLoop));
            }
            catch (Exception)
            {
                LogController.publishEvent(LogController.LOG_TITLE_ERROR, "Invalid Seconds Per Loop Configuration Value");
                return;
            }
            // Example: a setting of 60 gives 60000 ms between passes; 0 gives no pause.
            int millisecSleepWorker = 1000 * _secondsPerLoop;

            

            string xmlConfigurationString;
            
            bool stopWorker = false;

            bool deploymentBusy;

            AutoScallingConfiguration config;

            X509Certificate2 cert = null;

            // Created each time Run starts, before any worker thread exists.
            deploymentsBusy = new List<string>();

            DeploymentWorker deploymentWorker;

            DeploymentInfoExtension deployment;

            string code, deploymentPackageCode;

            // A failure is logged and not rethrown; cert then stays null.
            try
            {
                LogController.publishEvent(LogController.LOG_TITLE_INFORMATION, "Trying to Import AutoScalling Certificate");
                cert = Utils.getLocalCert();
                if (cert == null) throw new Exception("Can't find any Certificate installed");
                LogController.publishEvent(LogController.LOG_TITLE_INFORMATION, "Certificate imported successfully - thumbprint:" + cert.Thumbprint);
            }
            catch (Exception e)
            {
                LogController.publishEvent(LogController.LOG_TITLE_ERROR, "Certificate imported unsuccessfully - " + e.Message);
            }
            

            // With no certificate the scaling loop is skipped and Run only logs that it is
            // stopping.
            if (cert != null)
            {
                // Each pass re-reads the whole configuration, so edits to it take effect on the
                // next pass without a restart.
                do
                {
                    LogController.publishEvent(LogController.LOG_TITLE_INFORMATION, "Starting new AutoScalling Loop");

                    try
                    {

                        
                        xmlConfigurationString = Utils.getConfigurations(ScallingConfigurationStorageConnectionString, ScallingConfigurationBlobContainer,
                        ScallingConfigurationBlobFileName);

                        // ParsedConfig is read only after parseXML has returned true for this same
                        // string.
                        if (xmlConfigurationString != null && AutoScallingXmlParser.parseXML(xmlConfigurationString))
                        {
                            LogController.publishEvent(LogController.LOG_TITLE_INFORMATION, "AutoScalling Xml Configuration imported successfully");

                            config = AutoScallingXmlParser.ParsedConfig;

                            foreach(SubscriptionInfo subscription in config.Subscriptions)
                            {
                                foreach(HostedServiceInfo hostedService in subscription.HostedServices)
                                {
                                    foreach(DeploymentInfo deploymentToWork in hostedService.Deployments)
                                    {
                                        // Busy-list key: subscription id, URL prefix and
                                        // deployment name joined by underscores, such as
                                        // sub_web_main; deployments with the same three parts
                                        // share one key.
                                        deploymentPackageCode = subscription.Id + "_" + hostedService.UrlPrefix + "_" + deploymentToWork.Name;

                                        
                                        // A deployment whose previous worker is still running is
                                        // skipped this pass rather than queued.
                                        lock (deploymentsBusy) { deploymentBusy = deploymentsBusy.Contains(deploymentPackageCode); }
                                        if (!deploymentBusy)
                                        {

                                            // Label used only in log messages.
                                            code = "[" + deploymentToWork.Name + " > " + hostedService.UrlPrefix + " > " + subscription.Id + "]\n\n";
                                            try
                                            {

                                                // A failure skips this deployment for the pass
                                                // before it is marked busy, so nothing needs
                                                // undoing.
                                                deployment = Utils.getDeploymentExtension(deploymentToWork);
                                                LogController.publishEvent(LogController.LOG_TITLE_INFORMATION, "Deploymet Configuration and Package Name imported successfully\n" + code);
                                            }
                                            catch (Exception)
                                            {
                                                LogController.publishEvent(LogController.LOG_TITLE_ERROR, "Deploymet Configuration and Package Name imported unsuccessfully\n" + code);
                                                continue;
                                            }
                                            

                                            // Marked busy before the thread starts, so the next
                                            // pass skips it even if the thread has not begun; the
                                            // worker removes the key when it ends.
                                            lock (deploymentsBusy) { deploymentsBusy.Add(deploymentPackageCode); }


                                            try
                                            {
                                                deploymentWorker = new DeploymentWorker(new DeploymentWorker.DeploymentPackage(cert, subscription.Id, hostedService, deployment, deploymentPackageCode));

                                                // One new thread per deployment per pass; these
                                                // threads run alongside this loop and each other.
                                                new Thread(new ThreadStart(deploymentWorker.workOnDeployment)).Start();
                                            }
                                            catch (Exception)
                                            {
                                                LogController.publishEvent(LogController.LOG_TITLE_ERROR, "Error launching deployment worker\n[" + code + "]");
                                                
                                                // The thread never started, so the key is removed
                                                // here; otherwise the deployment would be skipped on
                                                // every later pass.
                                                lock (deploymentsBusy) { deploymentsBusy.Remove(deploymentPackageCode); }
                                                
                                            }
                                            
                                        }
                                    }
                                    
                                }
                            }
                        }
                        else
                        {
                            // Tells a fetch that returned nothing apart from XML that failed
                            // validation or parsing, whose collected messages are logged.
                            if (xmlConfigurationString != null)
                            {
                                LogController.publishEvent(LogController.LOG_TITLE_ERROR, "XML Configuration File Validation Error" + "\n\n" + AutoScallingXmlParser.getXmlErrors());
                            }
                            else
                            {
                                LogController.publishEvent(LogController.LOG_TITLE_ERROR, "AutoScalling Xml Configuration imported unsuccessfully");
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        // Any other error in a pass, including exceptions that escape parseXML, is
                        // logged and the loop goes on to the sleep.
                        LogController.publishEvent(LogController.LOG_TITLE_ERROR, e.Message);
                    }
                    

                    try
                    {
                        Thread.Sleep(millisecSleepWorker);
                    }
                    catch (Exception)
                    {
                        LogController.publishEvent(LogController.LOG_TITLE_ERROR, "Error sleeping...");
                    }

                    xmlConfigurationString = null;
                }
                while (!stopWorker);
            }

            // Reached when no certificate was loaded.
            LogController.publishEvent(LogController.LOG_TITLE_INFORMATION, "Stopping AutoScalling Worker...");
        }

        /// <summary>
        /// Does one pass of work on one deployment on its own thread, using only what its
        /// DeploymentPackage carries plus the shared busy list.
        /// </summary>
        public class DeploymentWorker
        {
            private DeploymentPackage _package;

            public DeploymentWorker(DeploymentPackage package)
            {
                this._package = package;
            }

            /// <summary>
            /// Order matters: the slot swap comes first and the deployment is re-read after it, so
            /// later steps see it in its new slot. Any exception ends the pass with a log entry,
            /// and the busy key is released either way.
            /// </summary>
            public void workOnDeployment()
            {

                string code = "Work on Deployment [" + _package.Deployment.Name + " > " + _package.HostedService.UrlPrefix + " > " + _package.SubscriptionId + "]\n\n";
                ServiceStatus nextServiceStatus;

                int instances;
                Microsoft.Samples.WindowsAzure.ServiceManagement.Deployment deployment;
                string nextSlot;

                NextServiceStatus nextServiceStatusPriority;
                try
                {
                    // 1º - GetOnline Deployment
                    deployment = ServiceStatusController.getOnlineDeploymentStatus(_package.SubscriptionId, _package.Certificate, _package.Deployment, _package.HostedService);

                    // Slot changes need an existing deployment; with none online this step is
                    // skipped.
                    if (deployment != null)
                    {
                        // 1º - Test if need swapping staging with production
                        nextSlot = ServiceStatusController.getNextSlot(DateTime.Now, _package.Deployment.TopTimeSchedules, deployment.DeploymentSlot);
                        // Null or empty means the slot already matches, or no slot schedule has
                        // started yet.
                        if (!string.IsNullOrEmpty(nextSlot))
                        {
                            if (ServiceStatusController.swapDeployment(_package.SubscriptionId, _package.Certificate, _package.Deployment, _package.HostedService, deployment, nextSlot))
                            {
                                LogController.publishEvent(LogController.LOG_TITLE_INFORMATION, code + "Swap Deployment to " + nextSlot);

                                // Obtain Deployment container must have been changed
                                deployment = ServiceStatusController.getOnlineDeploymentStatus(_package.SubscriptionId, _package.Certificate, _package.Deployment, _package.HostedService);
                            }
                        }
                    }
                    

                    //2º - Update Deployment Configuration
                    nextServiceStatusPriority = ServiceStatusController.getNextStatusFromXmlDeploymentPrioritySchedules(_package.Deployment.TopTimeSchedules);
                    // A matching priority schedule that neither stops nor deletes still matters
                    // below: its instance count is applied to every role.
                    if (nextServiceStatusPriority != null && (nextServiceStatusPriority.Stop || nextServiceStatusPriority.Delete))
                    {
                        ServiceStatusController.handleWithDeploymentPrioritySchedule(_package.SubscriptionId, _package.Certificate, _package.Deployment, _package.HostedService, nextServiceStatusPriority, deployment);
                        LogController.publishEvent(LogController.LOG_TITLE_INFORMATION, code + "Handle with Priority Schedule: " + nextServiceStatusPriority.ToString());
                    }
                    else
                    {
                        // Re-read after creation so the configuration decoded below belongs to the
                        // new deployment.
                        if (ServiceStatusController.startDeploymentIfNeeded(_package.SubscriptionId, _package.Certificate, _package.Deployment, _package.HostedService, deployment))
                        {
                            LogController.publishEvent(LogController.LOG_TITLE_INFORMATION, code + "Deployment Created");

                            // Update deployment
                            deployment = ServiceStatusController.getOnlineDeploymentStatus(_package.SubscriptionId, _package.Certificate, _package.Deployment, _package.HostedService);
                        }


                        DeploymentConfiguration editedConfig;

                        // The online configuration is Base64 XML that is decoded and edited in
                        // memory. If no deployment exists and none could be created, deployment is
                        // null here and the dereference throws into the catch below.
                        editedConfig = new DeploymentConfiguration(
                                ServiceManagementHelper.DecodeFromBase64String(deployment.Configuration)
                            );

                        foreach (RoleInfo roleInfo in _package.Deployment.Roles)
                        {

                            instances = editedConfig.getInstances(roleInfo.Name);
                            // A matching priority schedule overrides each role's own schedule with
                            // its single count.
                            if (nextServiceStatusPriority != null)
                            {
                                if (instances != nextServiceStatusPriority.InstanceNumber)
                                {
                                    editedConfig.setInstances(nextServiceStatusPriority.InstanceNumber, roleInfo.Name);
                                }
                            }
                            else
                            {
                                nextServiceStatus = ServiceStatusController.getNextStatus(roleInfo.Schedules);

                                // A count of zero or less is refused, ending the pass before any
                                // change is sent.
                                if (nextServiceStatus.InstanceNumber <= 0) throw new Exception();
                                if (nextServiceStatus.InstanceNumber != instances)
                                {
                                    editedConfig.setInstances(nextServiceStatus.InstanceNumber, roleInfo.Name);
                                }
                            }

                        }
                        // All role changes go out in one request, re-encoded to Base64.
                        if (editedConfig.Edited)
                        {
                            LogController.publishEvent(LogController.LOG_TITLE_INFORMATION, code + "Deployment Configuration Updated");
                            ServiceController.doOperation(_package.SubscriptionId, _package.Certificate, _package.Deployment, _package.HostedService, new ScallingOperation(ServiceOperation.ChangeDeploymenConfigurations, ServiceManagementHelper.EncodeToBase64String(editedConfig.getXML())));
                        }

                        // Re-Run deployment
                        if (deployment.Status.Equals(DeploymentStatus.Suspended.ToString()) || deployment.Status.Equals(DeploymentStatus.Suspending.ToString()) || deployment.Status.Equals(DeploymentStatus.SuspendedTransitioning.ToString()))
                        {
                            // Uses the status read before the configuration change, so a
                            // deployment suspended then is set running after its counts are
                            // updated.
                            LogController.publishEvent(LogController.LOG_TITLE_INFORMATION, code + "Deployment Started Running");
                            ServiceController.doOperation(_package.SubscriptionId, _package.Certificate, _package.Deployment, _package.HostedService, new ScallingOperation(ServiceOperation.Run));
                        }
                        
                    }
                    
                
                    // 4. Deployment Done work
                }
                catch (Exception e)
                {
                    LogController.publishEvent(LogController.LOG_TITLE_ERROR, code + "Unknow Error:\n" + e.Message);
                }

                // Runs after success or a caught error, freeing the deployment for the next pass.
                lock (deploymentsBusy) { deploymentsBusy.Remove(_package.Code); }
            }
            

            /// <summary>
            /// Read-only bundle handed to a worker; Code is the same key Run added to the busy
            /// list, so the worker removes exactly that entry.
            /// </summary>
            public struct DeploymentPackage
            {
                private X509Certificate2 _certificate;
                private string _subscriptionId;
                private HostedServiceInfo _hostedService;
                private DeploymentInfoExtension _deployment;
                private string _code;

                public DeploymentPackage(X509Certificate2 certificate, string subscriptionId, HostedServiceInfo hostedService, DeploymentInfoExtension deployment, string code)
                {
                    _certificate = certificate;
                    _subscriptionId = subscriptionId;
                    _hostedService = hostedService;
                    _deployment = deployment;
                    _code = code;
                }


                public X509Certificate2 Certificate
                {
                    get { return _certificate; }
                }

                
                public String SubscriptionId 
                {  
                    get { return _subscriptionId; }  
                }

                public HostedServiceInfo HostedService
                {
                    get { return _hostedService; }
                }

                public DeploymentInfoExtension Deployment
                {
                    get { return _deployment; }
                }

                public String Code
                {
                    get { return _code; }
                }

            }


        }


        /// <summary>
        /// Lets up to 12 requests to the same host run at once, as several deployment threads may
        /// call the management service together.
        /// </summary>
        public override bool OnStart()
        {
            // Set the maximum number of concurrent connections 
            ServicePointManager.DefaultConnectionLimit = 12;
            
            return base.OnStart();
        }
    }
}
