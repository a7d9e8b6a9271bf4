using System;
using System.Collections;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using ObneLin.Host;
using ObneLin.Server;
using ObneLin.Server.Data;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ObneLin.Tests
{
    /// <summary>
    /// One app session as the Host runs it: the stand-in Server (one per test run, the app's
    /// network points at its proxy; or one of its own on a test seed), a fresh data folder, then
    /// App started on the Host's phone. What the session changes in the Server is put back at the end.
    /// </summary>
    public sealed class Session : IDisposable
    {
        static StandInServer _server;
        readonly StandInServer _proprio;
        readonly string _stato;

        /// <param name="seme">a seed file of tests/ObneLin.Tests/seeds: a Server of its own for this session</param>
        public Session(string seme = null)
        {
            if (_server == null)
            {
                _server = StandInServer.StartAsync().GetAwaiter().GetResult();
                Environment.SetEnvironmentVariable("OBNELIN_PROXY", _server.ProxyUri.ToString());
                Environment.SetEnvironmentVariable("OBNELIN_CERT", StandInServer.CertificatePath);
            }
            if (seme != null)
            {
                _proprio = StandInServer.StartAsync(Path.Combine(AppContext.BaseDirectory, "seeds", seme)).GetAwaiter().GetResult();
                StandInNetwork.Use(_proprio.ProxyUri, StandInServer.CertificatePath);
                // The Host's first start reads the proxy from here.
                Environment.SetEnvironmentVariable("OBNELIN_PROXY", _proprio.ProxyUri.ToString());
            }
            _stato = JsonConvert.SerializeObject(Server.State);
            DataFolder = Path.Combine(Path.GetTempPath(), "obnelin-test-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(DataFolder);
            Environment.SetEnvironmentVariable("OBNELIN_DATA", DataFolder);
        }

        public StandInServer Server => _proprio ?? _server;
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

        /// <summary>Starts the app with the customer saved (Mario Rossi of salon 2706 unless named) and waits for the home page.</summary>
        public string StartAsCustomer(int idCliente = 88, int idClienteNeutro = 1)
        {
            SaveCustomer(idCliente, idClienteNeutro, 2706);
            return Start() + Wait("Label: Ciao");
        }

        public string Run(string command) => Phone.Run(command);

        /// <summary>`show` until a line has the text (and fits, where a test says how): pages load after they open.</summary>
        public string Wait(string text, Func<string, bool> fits = null)
        {
            for (int time = 0; time < 50; time++)
            {
                var page = Run("show");
                if (page.Split('\n').Any(r => r.Contains(text) && (fits == null || fits(r))))
                    return page;
                System.Threading.Thread.Sleep(100);
            }
            throw new Xunit.Sdk.XunitException("nothing shows \"" + text + "\":\n" + Run("show"));
        }

        /// <summary>Taps the first element showing the text that takes a tap (a button, a tap gesture or behaviour).</summary>
        public string Tap(string text) => Run("tap " + Number(Wait(text, Tappable), text, Tappable));

        static bool Tappable(string line) => line.Contains("[tap]") || line.Contains("Button: ");

        /// <summary>Opens the home page's entry with that label (menu or shortcut bar) and waits for the page named.</summary>
        public string Open(string entry, string page)
        {
            Tap(entry);
            return WaitPage(page);
        }

        /// <summary>`show` until a line is the page's name alone, as the first line of `show` names the page on top.</summary>
        public string WaitPage(string page) => Wait(page, r => r.Trim() == page);

        /// <summary>The number of the first line of a `show` that has the text (and fits).</summary>
        public static string Number(string shown, string text, Func<string, bool> fits = null) =>
            shown.Split('\n').First(r => r.Contains(text) && (fits == null || fits(r))).Trim().Split(' ')[0];

        public void Dispose()
        {
            // A dialog left open would keep its page's method waiting into the next test.
            for (int time = 0; time < 5 && Dialogs.AnyOpen; time++)
                Run("answer cancel");
            Phone.Dispose();
            if (_proprio != null)
            {
                StandInNetwork.Use(_server.ProxyUri, StandInServer.CertificatePath);
                Environment.SetEnvironmentVariable("OBNELIN_PROXY", _server.ProxyUri.ToString());
                _proprio.StopAsync().GetAwaiter().GetResult();
            }
            else
            {
                var before = JsonConvert.DeserializeObject<State>(_stato);
                foreach (var list in typeof(State).GetProperties().Where(p => typeof(IList).IsAssignableFrom(p.PropertyType)))
                {
                    var now = (IList)list.GetValue(Server.State);
                    now.Clear();
                    foreach (var item in (IList)list.GetValue(before))
                        now.Add(item);
                }
            }
            try { Directory.Delete(DataFolder, true); } catch (IOException) { }
        }
    }
}
