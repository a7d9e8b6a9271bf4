using System;
using Azure.Storage.Blobs;

namespace ObneLin.Helpers
{
    public static partial class AzureStorage
    {
        /// <summary>
        /// Whether a blob exists in the container that App.StorageConnection (the SAS URL given by
        /// ChiediSAS) points at; false when there is no SAS or the store cannot be reached.
        /// </summary>
        public static bool CheckBlob(string blobName)
        {
            if (string.IsNullOrEmpty(App.StorageConnection))
            {
                return false;
            }
            try
            {
                var contenitore = new BlobContainerClient(new Uri(App.StorageConnection), null);
                return contenitore.GetBlobClient(blobName).Exists().Value;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
