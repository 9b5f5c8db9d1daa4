using System;
using System.Security.Cryptography.X509Certificates;
using Azure.Storage.Blobs;
using Microsoft.Samples.WindowsAzure.ServiceManagement;
using XMLParser.Configuration;

namespace AutoScallingWorker
{
    /// <summary>
    /// Carries out one operation on a deployment through the management service. The hosted
    /// service is named by its URL prefix.
    /// </summary>
    public class ServiceController
    {
        /// <summary>
        /// Deployments are worked on in parallel threads, so each keeps its own last response.
        /// </summary>
        [ThreadStatic]
        private static object _response;

        /// <summary>
        /// What the calling thread's last GetDeployment got.
        /// </summary>
        public static object getResponse()
        {
            return _response;
        }

        /// <summary>
        /// True when the operation was carried out; false when the service refused it or it failed.
        /// Start creates the deployment in the staging slot from the .cscfg blob's text and the
        /// .cspkg blob's URL.
        /// </summary>
        public static bool doOperation(string subscriptionId, X509Certificate2 cert, DeploymentInfo deploymentInfo, HostedServiceInfo hostedService, ScallingOperation operation)
        {
            if (operation.Operation == ServiceOperation.Nothing) return true;
            try
            {
                ServiceManagementClient client = new ServiceManagementClient(cert);
                string serviceName = hostedService.UrlPrefix;
                switch (operation.Operation)
                {
                    case ServiceOperation.GetDeployment:
                        _response = client.GetDeployment(subscriptionId, serviceName, deploymentInfo.Name);
                        break;
                    case ServiceOperation.Start:
                        DeploymentInfoExtension deployment = (DeploymentInfoExtension)deploymentInfo;
                        BlobContainerClient container = Utils.getDeploymentContainer(deployment);
                        client.CreateDeployment(subscriptionId, serviceName, DeploymentSlotType.Staging, deployment.Name, deployment.Name,
                            container.GetBlobClient(deployment.PackageFileName).Uri,
                            ServiceManagementHelper.EncodeToBase64String(Utils.readBlobText(container.GetBlobClient(deployment.ConfigurationFileName))));
                        break;
                    case ServiceOperation.Run:
                        client.UpdateDeploymentStatus(subscriptionId, serviceName, deploymentInfo.Name, DeploymentStatus.Running.ToString());
                        break;
                    case ServiceOperation.Stop:
                        client.UpdateDeploymentStatus(subscriptionId, serviceName, deploymentInfo.Name, DeploymentStatus.Suspended.ToString());
                        break;
                    case ServiceOperation.Delete:
                        client.DeleteDeployment(subscriptionId, serviceName, deploymentInfo.Name);
                        break;
                    case ServiceOperation.ChangeDeploymenConfigurations:
                        client.ChangeDeploymentConfiguration(subscriptionId, serviceName, deploymentInfo.Name, operation.DeploymentInfo);
                        break;
                    case ServiceOperation.Swap:
                        client.SwapDeployment(subscriptionId, serviceName);
                        break;
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
