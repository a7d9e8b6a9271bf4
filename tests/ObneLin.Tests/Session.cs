using System;
using System.IO;
using ObneLin.Host;
using ObneLin.Server;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ObneLin.Tests
{
    /// <summary>
    /// One app session as the Host runs it: the stand-in Server (one per test run, the app's
    /// network points at its proxy), a fresh data folder, then App started on the Host's phone.
    /// </summary>
    public sealed class Session : IDisposable
    {
        static StandInServer _server;

        public Session()
        {
            if (_server == null)
            {
                _server = StandInServer.StartAsync().GetAwaiter().GetResult();
                Environment.SetEnvironmentVariable("OBNELIN_PROXY", _server.ProxyUri.ToString());
                Environment.SetEnvironmentVariable("OBNELIN_CERT", StandInServer.CertificatePath);
            }
            DataFolder = Path.Combine(Path.GetTempPath(), "obnelin-test-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(DataFolder);
            Environment.SetEnvironmentVariable("OBNELIN_DATA", DataFolder);
        }

        public StandInServer Server => _server;
        public string DataFolder { get; }
        public Phone Phone { get; } = new Phone();

        /// <summary>Saves a customer as a previous login would have, before the app starts.</summary>
        public void SaveCustomer(int idCliente, int idClienteNeutro, int idBarbiere)
        {
            Xamarin.Essentials.Preferences.Set("ID_Cliente", idCliente);
            Xamarin.Essentials.Preferences.Set("ID_ClienteNeutro", idClienteNeutro);
            Xamarin.Essentials.Preferences.Set("ID_Barbiere", idBarbiere);
        }

        public string Start() => Phone.Start(DataFolder);

        public string Run(string command) => Phone.Run(command);

        public void Dispose()
        {
            Phone.Dispose();
            try { Directory.Delete(DataFolder, true); } catch (IOException) { }
        }
    }
}
