/*
 * Adds to a parsed deployment the names of its service configuration and package blobs, which
 * Utils.getDeploymentExtension finds and ServiceController's Start reads.
 */
using System;
using XMLParser.Configuration;

namespace AutoScallingWorker
{
    /// <summary>
    /// A configured deployment with the names of its .cscfg and .cspkg blobs.
    /// </summary>
    public class DeploymentInfoExtension : DeploymentInfo
    {
        private string _configurationFileName;
        private string _packageFileName;

        /// <summary>
        /// Copies the deployment's name, container path, storage account, roles and priority
        /// windows; both blob names stay null until they are set.
        /// </summary>
        public DeploymentInfoExtension(DeploymentInfo deployment)
        {
            Name = deployment.Name;
            StoragePath = deployment.StoragePath;
            Storage = deployment.Storage;
            Roles = deployment.Roles;
            TopTimeSchedules = deployment.TopTimeSchedules;
        }

        public string ConfigurationFileName
        {
            get { return _configurationFileName; }
            set { _configurationFileName = value; }
        }

        public string PackageFileName
        {
            get { return _packageFileName; }
            set { _packageFileName = value; }
        }
    }
}
