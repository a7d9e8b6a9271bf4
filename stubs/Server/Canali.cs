// Stand-in for the backend's live channel hub (TheChat): a WebSocket endpoint at /api/chat relaying to channel members.
// Protocol (see stubs/TheChat/ChatService.cs): JSON text frames
//   client -> server  {"type":"join"|"leave","user":U,"channel":C}, {"type":"text","sender":U,"channel":C,"text":T}
//   server -> client  {"type":"SimpleTextMessage","sender":U,"text":T}   to every member of C
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ObneLin.Server
{
    public sealed class Canali
    {
        sealed class Membro
        {
            public WebSocket Socket;
            public readonly SemaphoreSlim Invio = new SemaphoreSlim(1, 1);
            public readonly HashSet<string> Canali = new HashSet<string>();
        }

        readonly List<Membro> membri = new List<Membro>();

        /// <summary>Serves one connection until it closes.</summary>
        public async Task Servi(HttpContext ctx)
        {
            var membro = new Membro { Socket = await ctx.WebSockets.AcceptWebSocketAsync() };
            lock (membri)
                membri.Add(membro);
            try
            {
                var buffer = new byte[8192];
                while (membro.Socket.State == WebSocketState.Open)
                {
                    var testo = new StringBuilder();
                    WebSocketReceiveResult ricevuto;
                    do
                    {
                        ricevuto = await membro.Socket.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None);
                        testo.Append(Encoding.UTF8.GetString(buffer, 0, ricevuto.Count));
                    } while (!ricevuto.EndOfMessage);
                    if (ricevuto.MessageType == WebSocketMessageType.Close)
                        break;
                    Gestisci(membro, testo.ToString());
                }
            }
            catch (WebSocketException)
            {
            }
            finally
            {
                lock (membri)
                    membri.Remove(membro);
            }
        }

        void Gestisci(Membro membro, string testo)
        {
            JObject m;
            try { m = JObject.Parse(testo); } catch (JsonException) { return; }
            var canale = (string)m["channel"];
            if (canale == null)
                return;
            switch ((string)m["type"])
            {
                case "join": lock (membri) membro.Canali.Add(canale); break;
                case "leave": lock (membri) membro.Canali.Remove(canale); break;
                case "text": Invia(canale, (string)m["sender"], (string)m["text"]); break;
            }
        }

        /// <summary>Sends the text to every member of the channel, without waiting.</summary>
        public void Invia(string canale, string mittente, string testo)
        {
            List<Membro> destinatari;
            lock (membri)
                destinatari = membri.Where(x => x.Canali.Contains(canale)).ToList();
            StandInServer.Log($"chat {canale} <- {testo} ({destinatari.Count} members)");
            var frame = Encoding.UTF8.GetBytes(new JObject { ["type"] = "SimpleTextMessage", ["sender"] = mittente, ["text"] = testo }.ToString(Formatting.None));
            foreach (var d in destinatari)
                _ = InviaA(d, frame);
        }

        static async Task InviaA(Membro membro, byte[] frame)
        {
            await membro.Invio.WaitAsync();
            try
            {
                await membro.Socket.SendAsync(new ArraySegment<byte>(frame), WebSocketMessageType.Text, true, CancellationToken.None);
            }
            catch (Exception)
            {
            }
            finally
            {
                membro.Invio.Release();
            }
        }
    }
}
