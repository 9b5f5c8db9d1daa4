/*
 * Runs the worker's jobs end to end: deployment creation, scaling, priority windows, swaps,
 * configuration errors and log writing, with the management service reached through the local
 * certificate. Each test instance draws a new subscription id, hosted-service prefix and start
 * tick, so the deployments and log rows it checks are its own. Work runs one DeploymentWorker pass
 * on the calling thread and inspects the result right after, while
 * RunWorksOnEveryConfiguredDeploymentEachPass starts Run on a thread and polls with waitFor.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Text.RegularExpressions;
using System.Threading;
using AutoScallingWorker;
using Azure.Data.Tables;
using Azure.Storage.Blobs;
using Microsoft.Samples.WindowsAzure.ServiceManagement;
using XMLParser;
using XMLParser.Configuration;
using Xunit;

// The worker keeps its parser, log settings and busy list in statics.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AutoScallingWorker.Tests
{
    /// <summary>
    /// The worker's jobs against Azurite and the management stand-in. Each test works on a hosted
    /// service of its own, and reads the log written since it began.
    /// </summary>
    public class WorkerRoleTests
    {
        /// <summary>
        /// Account key paired with the devstoreaccount1 storage entry in every generated
        /// configuration.
        /// </summary>
        private const string Key = "Eby8vdM02xNOcqFlqUwJPLlmEtlCDXJ1OUzFT50uSRZ6IFsuFq2UVErCz4I6tq/K1SZFPTOtr/KBHBeksoGMGw==";
        private const string Container = "autoscallingtest";
        private const string Name = "testdeployment";
        /// <summary>
        /// Names of settings; Log reads their values through Utils.getConfigurationValue.
        /// </summary>
        private const string LogTableName = "ScallingLogTableName";
        private const string LogPartitionKey = "ScallingLogTableEntitiesPartionKey";
        /// <summary>
        /// 'three' has one slot from 0:00 with 3 instances, so it applies at any hour; 'two' is the
        /// service's default schedule with a default slot of 2; 'none' asks for 0.
        /// </summary>
        private const string Schedules =
            "<schedule name='three'><timelist><timeschedule hour='0' minute='0' instances='3'/></timelist></schedule>" +
            "<schedule name='two' default='true'><timelist><timeschedule default='true' instances='2'/></timelist></schedule>" +
            "<schedule name='none'><timelist><timeschedule default='true' instances='0'/></timelist></schedule>";
        /// <summary>
        /// WebRole follows 'three' and WorkerRole 'two', hence the counts 3 and 2 expected after a
        /// pass.
        /// </summary>
        private const string Roles = "<role name='WebRole'><schedule name='three'/></role><role name='WorkerRole'><schedule name='two'/></role>";

        /// <summary>
        /// Used by the worker passes and by the direct service queries alike.
        /// </summary>
        private static readonly X509Certificate2 Cert = Utils.getLocalCert();

        private readonly string subscription = Guid.NewGuid().ToString();
        /// <summary>
        /// "test" plus 12 hex digits, a URL prefix unique to this test.
        /// </summary>
        private readonly string service = "test" + Guid.NewGuid().ToString("N").Substring(0, 12);
        /// <summary>
        /// Nineteen zero-padded digits, the same form that starts the row keys
        /// Utils.saveLogTableClient writes, so the string comparison in Log keeps only rows written
        /// after this point.
        /// </summary>
        private readonly string since = DateTime.UtcNow.Ticks.ToString("D19");

        /// <summary>
        /// Uploads the .cscfg and a placeholder package into the container the test deployment
        /// names as its storagerelativepath, so getDeploymentExtension finds both, and writes a
        /// first log event.
        /// </summary>
        static WorkerRoleTests()
        {
            BlobContainerClient container = new BlobContainerClient(Utils.getConfigurationValue(WorkerRole.ScallingConfigurationStorageConnectionString), Container);
            container.CreateIfNotExists();
            container.GetBlobClient("test.cscfg").Upload(BinaryData.FromString(File.ReadAllText("Deployment.cscfg")), true);
            container.GetBlobClient("test.cspkg").Upload(BinaryData.FromString("package"), true);
            LogController.publishEvent(WorkerRole.ScallingConfigurationStorageConnectionString, LogTableName, LogPartitionKey, LogController.LOG_TITLE_INFORMATION, "Worker tests starting");
        }

        [Fact]
        public void StartEndsOnAnInvalidLoopPeriod()
        {
            string path = Path.Combine(AppContext.BaseDirectory, "ServiceConfiguration.cscfg");
            string original = File.ReadAllText(path);
            // Sets the ScallingSecondsPerLoop value to "ten", which isn't a number; Run is
            // expected to log the invalid value last and return, which lets this test finish.
            replace(path, Regex.Replace(original, "(name=\"ScallingSecondsPerLoop\" value=\")[^\"]*", "${1}ten"));
            try
            {
                WorkerRole role = new WorkerRole();
                Assert.True(role.OnStart());
                role.Run();
            }
            finally
            {
                // Restores the file even when OnStart or Run throws, so the change doesn't outlast
                // this test.
                replace(path, original);
            }

            List<string> messages = Log().Select(entity => entity.GetString("Message")).ToList();
            Assert.Contains("AutoScalling Starting...", messages);
            Assert.Equal("Invalid Seconds Per Loop Configuration Value", messages.Last());
        }

        [Fact]
        public void RunWorksOnEveryConfiguredDeploymentEachPass()
        {
            BlobContainerClient container = new BlobContainerClient(Utils.getConfigurationValue(WorkerRole.ScallingConfigurationStorageConnectionString), Utils.getConfigurationValue("ScallingConfigurationBlobContainer"));
            container.CreateIfNotExists();
            BlobClient blob = container.GetBlobClient(Utils.getConfigurationValue("ScallingConfigurationBlobFileName"));
            // The second deployment points at a container holding no .cscfg or .cspkg, so
            // getDeploymentExtension throws for it; the test deployment must still come online,
            // showing one failure doesn't stop the pass.
            blob.Upload(BinaryData.FromString(Configuration(Deployment(Name, Container) + Deployment("nofiles", "autoscallingmissing"))), true);

            // Run is never stopped here, and a background thread doesn't keep the process alive.
            new Thread(new WorkerRole().Run) { IsBackground = true }.Start();

            waitFor(() => Logged("Deploymet Configuration and Package Name imported unsuccessfully\n[nofiles > " + service));
            waitFor(() => Online() != null && Online().Status == "Running");
            Assert.True(Logged("Certificate imported successfully"));

            // An empty configuration whose urlprefix attribute is renamed fails schema validation;
            // the logged message is expected to name the undeclared 'prefix' attribute.
            blob.Upload(BinaryData.FromString(Configuration("").Replace("urlprefix=", "prefix=")), true);
            waitFor(() => Logged("XML Configuration File Validation Error\n\n", "The 'prefix' attribute is not declared"));
            // With the blob gone, Utils.getConfigurations returns null, which the worker is
            // expected to log as an unsuccessful import.
            blob.Delete();
            waitFor(() => Logged("AutoScalling Xml Configuration imported unsuccessfully"));
        }

        [Fact]
        public void CreatesAMissingDeploymentInStagingAndResumesIt()
        {
            Work();
            Assert.Equal("Staging", Online().DeploymentSlot);
            Assert.Equal("Running", Online().Status);
            Assert.True(Logged(service, "Deployment Created"));

            // Suspends the deployment outside the worker; the next pass is expected to set it
            // running again.
            new ServiceManagementClient(Cert).UpdateDeploymentStatus(subscription, service, Name, "Suspended");
            Work();
            Assert.Equal("Running", Online().Status);
        }

        [Fact]
        public void ScalesEachRoleFromItsSchedule()
        {
            Work();
            Assert.Equal(3, Instances("WebRole"));
            Assert.Equal(2, Instances("WorkerRole"));

            // Asking for 0 WebRole instances makes the whole change fail: neither role moves, an
            // error is logged, and the only update message is the first pass's.
            Work(roles: "<role name='WebRole'><schedule name='none'/></role><role name='WorkerRole'><schedule name='three'/></role>");
            Assert.Equal(3, Instances("WebRole"));
            Assert.Equal(2, Instances("WorkerRole"));
            Assert.True(Logged(service, "Unknow Error"));
            Assert.Single(Log(), entity => entity.GetString("Message").Contains(service) && entity.GetString("Message").EndsWith("Deployment Configuration Updated"));
        }

        [Fact]
        public void PriorityWindowsStopAndDeleteTheDeployment()
        {
            // A window holding all day with stop set suspends the deployment; a pass with no
            // windows resumes it from the schedules.
            string stop = Window("stop='true'");
            Work(stop);
            Assert.Equal("Suspended", Online().Status);
            Work();
            Assert.Equal("Running", Online().Status);
            Work(stop);
            Assert.Equal("Suspended", Online().Status);
            Assert.True(Logged(service, "Handle with Priority Schedule: Stop Deployment"));

            // Delete removes the deployment, so Online returns null.
            Work(Window("delete='true'"));
            Assert.Null(Online());
        }

        [Fact]
        public void PriorityWindowWithOnlyInstancesSetsEveryRole()
        {
            // Instances without stop or delete override every role's schedule.
            Work(Window("instances='4'"));
            Assert.Equal(4, Instances("WebRole"));
            Assert.Equal(4, Instances("WorkerRole"));
        }

        [Fact]
        public void SwapsBetweenStagingAndProduction()
        {
            Work();
            // A production slot window swaps the staging deployment into production; a staging one
            // swaps it back, and it keeps running.
            Work("<topschedule initialhour='0' slot='production'/>");
            Assert.Equal("Production", Online().DeploymentSlot);
            Assert.True(Logged(service, "Swap Deployment to production"));

            Work("<topschedule initialhour='0' slot='staging'/>");
            Assert.Equal("Staging", Online().DeploymentSlot);
            Assert.Equal("Running", Online().Status);
            Assert.True(Logged(service, "Swap Deployment to staging"));
        }

        [Fact]
        public void PublishEventWritesOneEntityUnderThePartitionKey()
        {
            LogController.publishEvent(WorkerRole.ScallingConfigurationStorageConnectionString, LogTableName, LogPartitionKey, LogController.LOG_TITLE_WARNING, "Event of " + service);

            TableEntity entity = Assert.Single(Log(), logged => logged.GetString("Message") == "Event of " + service);
            Assert.Equal(LogController.LOG_TITLE_WARNING, entity.GetString("Title"));
        }

        /// <summary>
        /// One pass on the test's deployment, as Run starts it.
        /// </summary>
        private void Work(string topschedules = "", string roles = Roles)
        {
            // On a parse error the assertion message carries the parser's errors; ParsedConfig is
            // static and holds only this test's configuration afterwards.
            Assert.True(AutoScallingXmlParser.parseXML(Configuration(Deployment(Name, Container, roles, topschedules))), AutoScallingXmlParser.getXmlErrors());
            SubscriptionInfo sub = AutoScallingXmlParser.ParsedConfig.Subscriptions[0];
            HostedServiceInfo hostedService = sub.HostedServices[0];
            // Needed here because this pass doesn't go through Run.
            Role.ensureBusyList();
            // The last argument joins subscription id, service prefix and deployment name with
            // underscores.
            new WorkerRole.DeploymentWorker(new WorkerRole.DeploymentWorker.DeploymentPackage(
                Cert, sub.Id, hostedService, Utils.getDeploymentExtension(hostedService.Deployments[0]), sub.Id + "_" + service + "_" + Name)).workOnDeployment();
        }

        private string Configuration(string deployments)
        {
            // Builds the full configuration XML: one subscription with this test's id, one storage
            // account, one hosted service with this test's prefix, the shared schedules and the
            // given deployments.
            return "<root><subscriptions><subscription name='test' id='" + subscription + "'>"
                + "<storages><storage name='devstoreaccount1' key='" + Key + "'/></storages>"
                + "<services><hostedservice name='test' urlprefix='" + service + "'><schedules>" + Schedules + "</schedules>"
                + "<deployments>" + deployments + "</deployments></hostedservice></services></subscription></subscriptions></root>";
        }

        private static string Deployment(string name, string container, string roles = Roles, string topschedules = "")
        {
            return "<deployment name='" + name + "' storagerelativepath='" + container + "' storage='devstoreaccount1'>"
                + "<roles>" + roles + "</roles><topschedules>" + topschedules + "</topschedules></deployment>";
        }

        /// <summary>
        /// A priority window that holds all day.
        /// </summary>
        private static string Window(string attributes)
        {
            return "<topschedule initialhour='0' initialminute='0' finalhour='23' finalminute='59' " + attributes + "/>";
        }

        private Deployment Online()
        {
            // A missing deployment makes GetDeployment throw KeyNotFoundException, read here as no
            // deployment.
            try { return new ServiceManagementClient(Cert).GetDeployment(subscription, service, Name); }
            catch (KeyNotFoundException) { return null; }
        }

        private int Instances(string role)
        {
            // The deployment's Configuration is the .cscfg in Base64; once decoded, it is parsed
            // to read the role's count.
            return new DeploymentConfiguration(ServiceManagementHelper.DecodeFromBase64String(Online().Configuration)).getInstances(role);
        }

        private List<TableEntity> Log()
        {
            TableClient table = new TableClient(Utils.getConfigurationValue(WorkerRole.ScallingConfigurationStorageConnectionString), Utils.getConfigurationValue(LogTableName));
            // Only rows under the configured partition key whose row key sorts at or after this
            // test's start tick.
            return table.Query<TableEntity>(TableClient.CreateQueryFilter($"PartitionKey eq {Utils.getConfigurationValue(LogPartitionKey)} and RowKey ge {since}")).ToList();
        }

        /// <summary>
        /// Whether one message written since the test began holds every part.
        /// </summary>
        private bool Logged(params string[] parts)
        {
            // True when a single message contains every part; parts spread over different messages
            // don't count.
            return Log().Any(entity => parts.All(entity.GetString("Message").Contains));
        }

        private static void waitFor(Func<bool> condition)
        {
            // Checks the condition up to 121 times with 500 ms between, about a minute in all,
            // then fails with "Timed out".
            for (int tries = 0; !condition(); tries++)
            {
                Assert.True(tries < 120, "Timed out");
                Thread.Sleep(500);
            }
        }

        /// <summary>
        /// Replaces a file at once, so that a reader never sees it half written.
        /// </summary>
        private static void replace(string path, string text)
        {
            // Writes to a side file, then moves it over the original with overwrite.
            File.WriteAllText(path + ".new", text);
            File.Move(path + ".new", path, true);
        }

        /// <summary>
        /// Run creates the busy list that each deployment worker updates at its end.
        /// </summary>
        private class Role : WorkerRole
        {
            public static void ensureBusyList()
            {
                // Creates the list only when null, so one made by an earlier Run is kept.
                if (deploymentsBusy == null) deploymentsBusy = new List<string>();
            }
        }
    }
}
