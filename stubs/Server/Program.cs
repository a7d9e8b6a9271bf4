// Stand-in for the app's backend: the program. Usage: Server [--seed FILE] [--port N] [--proxy-port N]
using System;
using System.Runtime.InteropServices;
using System.Threading.Tasks;

namespace ObneLin.Server
{
    public static class Program
    {
        public static async Task<int> Main(string[] args)
        {
            string seed = null;
            int port = 0, proxyPort = 0;
            for (var i = 0; i < args.Length; i++)
            {
                var value = i + 1 < args.Length ? args[i + 1] : null;
                switch (args[i])
                {
                    case "--seed" when value != null: seed = value; i++; break;
                    case "--port" when int.TryParse(value, out port): i++; break;
                    case "--proxy-port" when int.TryParse(value, out proxyPort): i++; break;
                    default:
                        Console.Error.WriteLine("usage: Server [--seed FILE] [--port N] [--proxy-port N]");
                        return 2;
                }
            }

            await using var server = await StandInServer.StartAsync(seed, port, proxyPort);
            var stop = new TaskCompletionSource();
            using var sigint = PosixSignalRegistration.Create(PosixSignal.SIGINT, c => { c.Cancel = true; stop.TrySetResult(); });
            using var sigterm = PosixSignalRegistration.Create(PosixSignal.SIGTERM, c => { c.Cancel = true; stop.TrySetResult(); });
            Console.Out.WriteLine($"Server ready: https 127.0.0.1:{server.HttpsPort}, proxy http://127.0.0.1:{server.ProxyPort}");
            await stop.Task;
            return 0;
        }
    }
}
