// Stand-in for the network between the app and its backend: an HTTP CONNECT proxy that tunnels every host to the server.
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace ObneLin.Server
{
    /// <summary>Tunnels each CONNECT (any host, any port) to the HTTPS port on 127.0.0.1; the client keeps the host name for TLS. Other requests get 405.</summary>
    sealed class ConnectProxy
    {
        readonly TcpListener listener;
        readonly int targetPort;
        readonly CancellationTokenSource stop = new CancellationTokenSource();

        public int Port { get; }

        public ConnectProxy(int port, int targetPort)
        {
            this.targetPort = targetPort;
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            _ = AcceptLoop();
        }

        public void Stop()
        {
            stop.Cancel();
            listener.Stop();
        }

        async Task AcceptLoop()
        {
            while (!stop.IsCancellationRequested)
            {
                TcpClient client;
                try { client = await listener.AcceptTcpClientAsync(stop.Token); }
                catch (Exception) { return; }
                _ = Serve(client);
            }
        }

        async Task Serve(TcpClient client)
        {
            try
            {
                using (client)
                {
                    var down = client.GetStream();
                    var head = await ReadHead(down);
                    if (head == null)
                        return;
                    if (!head.StartsWith("CONNECT ", StringComparison.Ordinal))
                    {
                        StandInServer.Log("proxy: refused " + head.Split('\r')[0]);
                        await Write(down, "HTTP/1.1 405 Method Not Allowed\r\nContent-Length: 0\r\nConnection: close\r\n\r\n");
                        return;
                    }
                    using var server = new TcpClient();
                    await server.ConnectAsync(IPAddress.Loopback, targetPort, stop.Token);
                    var up = server.GetStream();
                    await Write(down, "HTTP/1.1 200 Connection Established\r\n\r\n");
                    await Task.WhenAny(down.CopyToAsync(up, stop.Token), up.CopyToAsync(down, stop.Token));
                }
            }
            catch (Exception) { }
        }

        /// <summary>The request line and headers, up to the empty line (null if the client went away).</summary>
        static async Task<string> ReadHead(NetworkStream stream)
        {
            var head = new StringBuilder();
            var one = new byte[1];
            while (head.Length < 16384)
            {
                if (await stream.ReadAsync(one, 0, 1) == 0)
                    return null;
                head.Append((char)one[0]);
                if (head.Length >= 4 && head.ToString(head.Length - 4, 4) == "\r\n\r\n")
                    return head.ToString();
            }
            return null;
        }

        static Task Write(NetworkStream stream, string text)
        {
            var bytes = Encoding.ASCII.GetBytes(text);
            return stream.WriteAsync(bytes, 0, bytes.Length);
        }
    }
}
