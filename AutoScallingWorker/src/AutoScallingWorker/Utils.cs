using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using Azure.Data.Tables;
using Azure.Storage;
using Azure.Storage.Blobs;
using Azure.Storage.Blobs.Models;
using Microsoft.WindowsAzure.ServiceRuntime;
using XMLParser.Configuration;

namespace AutoScallingWorker
{
    /// <summary>
    /// Settings, storage and certificate access for the worker. Every ...Tag argument is the name
    /// of a setting, whose value is read through getConfigurationValue.
    /// </summary>
    public class Utils
    {
        private const string ConfigurationFileExtension = ".cscfg";
        private const string PackageFileExtension = ".cspkg";

        public static string getConfigurationValue(string tag)
        {
            return RoleEnvironment.GetConfigurationSettingValue(tag);
        }

        /// <summary>
        /// The text of the named blob, or null when it can't be read.
        /// </summary>
        public static string getConfigurations(string connectionTag, string containerTag, string fileNameTag)
        {
            try
            {
                return readBlobText(new BlobServiceClient(getConfigurationValue(connectionTag))
                    .GetBlobContainerClient(getConfigurationValue(containerTag))
                    .GetBlobClient(getConfigurationValue(fileNameTag)));
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// A blob's text, without the byte order mark a saved file may start with.
        /// </summary>
        public static string readBlobText(BlobClient blob)
        {
            using (StreamReader reader = new StreamReader(blob.DownloadContent().Value.Content.ToStream()))
            {
                return reader.ReadToEnd();
            }
        }

        /// <summary>
        /// Writes one event to the log table, creating the table when missing. Row keys start with
        /// the time, so the events read back in the order they were written.
        /// </summary>
        public static void saveLogTableClient(string connectionTag, string tableName, string partitionKey, string title, string message)
        {
            TableClient table = new TableClient(getConfigurationValue(connectionTag), tableName);
            table.CreateIfNotExists();
            table.AddEntity(new TableEntity(partitionKey, DateTime.UtcNow.Ticks.ToString("D19") + "_" + Guid.NewGuid().ToString("N"))
            {
                { "Title", title },
                { "Message", message }
            });
        }

        /// <summary>
        /// The first certificate with a private key in the current user's personal store, or null.
        /// </summary>
        public static X509Certificate2 getLocalCert()
        {
            using (X509Store store = new X509Store(StoreName.My, StoreLocation.CurrentUser))
            {
                store.Open(OpenFlags.ReadOnly);
                return store.Certificates.Cast<X509Certificate2>().FirstOrDefault(cert => cert.HasPrivateKey);
            }
        }

        /// <summary>
        /// The deployment with the names of the .cscfg and .cspkg blobs in its container; throws
        /// when either is missing.
        /// </summary>
        public static DeploymentInfoExtension getDeploymentExtension(DeploymentInfo deployment)
        {
            DeploymentInfoExtension extension = new DeploymentInfoExtension(deployment);
            foreach (BlobItem blob in getDeploymentContainer(deployment).GetBlobs())
            {
                if (extension.ConfigurationFileName == null && blob.Name.EndsWith(ConfigurationFileExtension)) extension.ConfigurationFileName = blob.Name;
                if (extension.PackageFileName == null && blob.Name.EndsWith(PackageFileExtension)) extension.PackageFileName = blob.Name;
            }
            if (extension.ConfigurationFileName == null || extension.PackageFileName == null)
            {
                throw new Exception("No " + ConfigurationFileExtension + " or " + PackageFileExtension + " blob in " + deployment.StoragePath);
            }
            return extension;
        }

        /// <summary>
        /// The container named by the deployment's StoragePath, in the account its Storage names.
        /// That account's blob endpoint is the configuration account's with the account name
        /// changed, in the host (Azure) or in the path (the storage emulator).
        /// </summary>
        public static BlobContainerClient getDeploymentContainer(DeploymentInfo deployment)
        {
            BlobServiceClient configurationAccount = new BlobServiceClient(getConfigurationValue(WorkerRole.ScallingConfigurationStorageConnectionString));
            string accountName = configurationAccount.AccountName;
            UriBuilder endpoint = new UriBuilder(configurationAccount.Uri);
            if (endpoint.Host.StartsWith(accountName + ".")) endpoint.Host = deployment.Storage.Name + endpoint.Host.Substring(accountName.Length);
            else endpoint.Path = deployment.Storage.Name;

            return new BlobServiceClient(endpoint.Uri, new StorageSharedKeyCredential(deployment.Storage.Name, deployment.Storage.Key))
                .GetBlobContainerClient(deployment.StoragePath);
        }
    }
}
