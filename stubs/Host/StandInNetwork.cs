// Stand-in for the phone's network: this process reaches the *.example hosts through the stand-in server's proxy and trusts its certificate.
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Security.Cryptography.X509Certificates;

namespace ObneLin.Host
{
    public static class StandInNetwork
    {
        /// <summary>Sends every HttpClient of this process (the app's `new HttpClient()`, Azure.Storage.Blobs) through the
        /// CONNECT proxy, loopback excepted, and adds the server's certificate to the current user's Root store if missing
        /// (on Linux .NET trusts that store, ~/.dotnet/corefx/cryptography/x509stores/root, besides the system's).
        /// Call it before the first request.</summary>
        public static void Use(Uri proxy, string certificatePemPath)
        {
            HttpClient.DefaultProxy = new WebProxy(proxy) { BypassProxyOnLocal = true };
            var certificate = X509Certificate2.CreateFromPem(File.ReadAllText(certificatePemPath));
            using var store = new X509Store(StoreName.Root, StoreLocation.CurrentUser);
            store.Open(OpenFlags.ReadWrite);
            if (store.Certificates.Find(X509FindType.FindByThumbprint, certificate.Thumbprint, false).Count == 0)
                store.Add(certificate);
        }
    }
}
