// Stand-in for the Azure Service Management service and its client. Deployments live in memory,
// per subscription, hosted service and slot, shared by every client of the process. Each call is
// named as the Service Management REST operation it stands for, and throws where the service
// refuses. Every change prints one line: deployment, slot, status and each role's instance count.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Xml.Linq;

namespace Microsoft.Samples.WindowsAzure.ServiceManagement
{
    public class ServiceManagementClient
    {
        public const string Running = "Running";
        public const string Suspended = "Suspended";
        private const string Staging = "Staging";
        private const string Production = "Production";

        private static readonly Dictionary<string, Deployment> deployments = new Dictionary<string, Deployment>();

        public ServiceManagementClient(X509Certificate2 managementCertificate)
        {
            if (managementCertificate == null) throw new ArgumentNullException(nameof(managementCertificate), "A management certificate is required");
        }

        public Deployment GetDeployment(string subscriptionId, string serviceName, string deploymentName)
        {
            lock (deployments) { return find(subscriptionId, serviceName, deploymentName).Copy(); }
        }

        /// <summary>
        /// Creates a deployment in an empty slot ("staging" or "production"); it starts Suspended,
        /// as when not told to start. The label and package are taken as Azure takes them; the
        /// stand-in runs no package.
        /// </summary>
        public void CreateDeployment(string subscriptionId, string serviceName, string deploymentSlot, string name, string label, Uri packageUrl, string configuration)
        {
            string slot = deploymentSlot.ToLowerInvariant() == "production" ? Production : deploymentSlot.ToLowerInvariant() == "staging" ? Staging : throw new ArgumentException("Unknown deployment slot: " + deploymentSlot);
            string roles = describeRoles(configuration);
            lock (deployments)
            {
                if (deployments.ContainsKey(key(subscriptionId, serviceName, slot))) throw new InvalidOperationException("The " + slot + " slot of " + serviceName + " already holds a deployment");
                Deployment deployment = new Deployment { Name = name, DeploymentSlot = slot, Status = Suspended, Configuration = configuration };
                deployments[key(subscriptionId, serviceName, slot)] = deployment;
                print(serviceName, deployment, "created", roles);
            }
        }

        public void UpdateDeploymentStatus(string subscriptionId, string serviceName, string deploymentName, string status)
        {
            if (status != Running && status != Suspended) throw new ArgumentException("Unknown deployment status: " + status);
            lock (deployments)
            {
                Deployment deployment = find(subscriptionId, serviceName, deploymentName);
                deployment.Status = status;
                print(serviceName, deployment, "status updated", describeRoles(deployment.Configuration));
            }
        }

        public void DeleteDeployment(string subscriptionId, string serviceName, string deploymentName)
        {
            lock (deployments)
            {
                Deployment deployment = find(subscriptionId, serviceName, deploymentName);
                deployments.Remove(key(subscriptionId, serviceName, deployment.DeploymentSlot));
                print(serviceName, deployment, "deleted", describeRoles(deployment.Configuration));
            }
        }

        public void ChangeDeploymentConfiguration(string subscriptionId, string serviceName, string deploymentName, string configuration)
        {
            string roles = describeRoles(configuration);
            lock (deployments)
            {
                Deployment deployment = find(subscriptionId, serviceName, deploymentName);
                deployment.Configuration = configuration;
                print(serviceName, deployment, "configuration changed", roles);
            }
        }

        /// <summary>
        /// Moves the service's staging deployment to production, and its production one, if any,
        /// to staging.
        /// </summary>
        public void SwapDeployment(string subscriptionId, string serviceName)
        {
            lock (deployments)
            {
                Deployment staging, production;
                if (!deployments.Remove(key(subscriptionId, serviceName, Staging), out staging)) throw new InvalidOperationException(serviceName + " has no staging deployment to swap");
                if (deployments.Remove(key(subscriptionId, serviceName, Production), out production))
                {
                    production.DeploymentSlot = Staging;
                    deployments[key(subscriptionId, serviceName, Staging)] = production;
                    print(serviceName, production, "swapped", describeRoles(production.Configuration));
                }
                staging.DeploymentSlot = Production;
                deployments[key(subscriptionId, serviceName, Production)] = staging;
                print(serviceName, staging, "swapped", describeRoles(staging.Configuration));
            }
        }

        private static string key(string subscriptionId, string serviceName, string slot)
        {
            return subscriptionId + "/" + serviceName + "/" + slot;
        }

        private static Deployment find(string subscriptionId, string serviceName, string deploymentName)
        {
            foreach (string slot in new[] { Staging, Production })
            {
                Deployment deployment;
                if (deployments.TryGetValue(key(subscriptionId, serviceName, slot), out deployment) && deployment.Name == deploymentName) return deployment;
            }
            throw new KeyNotFoundException("No deployment " + deploymentName + " in " + serviceName);
        }

        /// <summary>
        /// Each role's instance count in a base64 service configuration, such as "WebRole=2";
        /// throws for a configuration the service would refuse.
        /// </summary>
        private static string describeRoles(string configuration)
        {
            XDocument document = XDocument.Parse(ServiceManagementHelper.DecodeFromBase64String(configuration));
            XNamespace ns = document.Root.Name.Namespace;
            return string.Join(", ", document.Root.Elements(ns + "Role").Select(role =>
                (string)role.Attribute("name") + "=" + (int)role.Element(ns + "Instances").Attribute("count")));
        }

        private static void print(string serviceName, Deployment deployment, string change, string roles)
        {
            Console.WriteLine("[ServiceManagement] {0}/{1} {2}: slot {3}, status {4}, instances {5}",
                serviceName, deployment.Name, change, deployment.DeploymentSlot, deployment.Status, roles);
        }
    }
}
