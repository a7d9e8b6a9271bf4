// Stand-in for TheChat, the live channel client: a small WebSocket client of the stand-in server.
//
// Protocol: JSON text frames on wss://chat.example/api/chat.
//   client -> server  {"type":"join","user":U,"channel":C}                joins channel C as user U
//                     {"type":"leave","user":U,"channel":C}               leaves it
//                     {"type":"text","sender":U,"channel":C,"text":T}     sends T to the channel
//   server -> client  {"type":"SimpleTextMessage","sender":U,"text":T}    pushed to every member of C
using System;
using System.IO;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using TheChat.Core;
using TheChat.Core.EventHandlers;
using TheChat.Messages;
using Xamarin.Forms;

namespace TheChat.Core
{
    // ToString gives the codes the app compares: connected, disconnected, connecting, reconnecting.
    public enum ConnectionState
    {
        CO,
        DI,
        CN,
        RC
    }
}

namespace TheChat.Messages
{
    public abstract class ChatMessage
    {
        public string Sender { get; set; }
        public Type TypeInfo => GetType();
    }

    public class UserConnectedMessage : ChatMessage
    {
        public UserConnectedMessage(string sender, string channel)
        {
            Sender = sender;
            Channel = channel;
        }

        public string Channel { get; }
    }

    public class SimpleTextMessage : ChatMessage
    {
        public string Text { get; set; }
    }
}

namespace TheChat.Core.EventHandlers
{
    public class MessageEventArgs : EventArgs
    {
        public MessageEventArgs(ChatMessage message) => Message = message;

        public ChatMessage Message { get; }
    }
}

namespace TheChat.Core.Services
{
    public class ChatService
    {
        static readonly Uri Address = new Uri("wss://chat.example/api/chat");

        readonly object gate = new object();
        readonly SemaphoreSlim sending = new SemaphoreSlim(1, 1);
        ClientWebSocket socket;
        ConnectionState state = ConnectionState.DI;
        bool closed;

        // Every client of this app; when the app ends (CloseAll) they close and never connect again.
        static readonly System.Collections.Generic.List<ChatService> clients = new System.Collections.Generic.List<ChatService>();

        public static void CloseAll()
        {
            ChatService[] all;
            lock (clients)
            {
                all = clients.ToArray();
                clients.Clear();
            }
            foreach (var client in all)
            {
                lock (client.gate)
                    client.closed = true;
                _ = client.DisconnectAsync();
            }
        }

        // Raised on the main thread.
        public event EventHandler<MessageEventArgs> OnReceivedMessage;

        public Task<ConnectionState> CheckConnection()
        {
            lock (gate)
                return Task.FromResult(state);
        }

        // Connects unless connected or connecting; a failure leaves the state DI and is not thrown.
        public async Task InitAsync(string userId)
        {
            lock (gate)
            {
                if (state != ConnectionState.DI || closed)
                    return;
                state = ConnectionState.CN;
            }
            lock (clients)
                if (!clients.Contains(this))
                    clients.Add(this);
            var ws = new ClientWebSocket();
            try
            {
                using (var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(10)))
                    await ws.ConnectAsync(Address, timeout.Token);
            }
            catch (Exception)
            {
                ws.Dispose();
                lock (gate)
                    state = ConnectionState.DI;
                return;
            }
            lock (gate)
            {
                socket = ws;
                state = ConnectionState.CO;
            }
            _ = ReceiveAsync(ws);
        }

        public Task JoinChannelAsync(UserConnectedMessage message) =>
            SendAsync(new JObject { ["type"] = "join", ["user"] = message.Sender, ["channel"] = message.Channel });

        public Task LeaveChannelAsync(UserConnectedMessage message) =>
            SendAsync(new JObject { ["type"] = "leave", ["user"] = message.Sender, ["channel"] = message.Channel });

        public async Task DisconnectAsync()
        {
            ClientWebSocket ws;
            lock (gate)
            {
                ws = socket;
                socket = null;
                state = ConnectionState.DI;
            }
            if (ws == null)
                return;
            try
            {
                await ws.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "", CancellationToken.None);
            }
            catch (Exception)
            {
            }
            ws.Dispose();
        }

        // Sends only while connected; a failed send drops the connection (state DI).
        async Task SendAsync(JObject message)
        {
            ClientWebSocket ws;
            lock (gate)
                ws = socket;
            if (ws == null)
                return;
            var bytes = Encoding.UTF8.GetBytes(message.ToString(Formatting.None));
            await sending.WaitAsync();
            try
            {
                await ws.SendAsync(new ArraySegment<byte>(bytes), WebSocketMessageType.Text, true, CancellationToken.None);
            }
            catch (Exception)
            {
                Drop(ws);
            }
            finally
            {
                sending.Release();
            }
        }

        async Task ReceiveAsync(ClientWebSocket ws)
        {
            var buffer = new byte[4096];
            try
            {
                while (true)
                {
                    using (var frame = new MemoryStream())
                    {
                        WebSocketReceiveResult result;
                        do
                        {
                            result = await ws.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None);
                            if (result.MessageType == WebSocketMessageType.Close)
                            {
                                Drop(ws);
                                return;
                            }
                            frame.Write(buffer, 0, result.Count);
                        }
                        while (!result.EndOfMessage);
                        Deliver(Encoding.UTF8.GetString(frame.ToArray()));
                    }
                }
            }
            catch (Exception)
            {
                Drop(ws);
            }
        }

        void Deliver(string json)
        {
            var message = JObject.Parse(json);
            if ((string)message["type"] != "SimpleTextMessage")
                return;
            var text = new SimpleTextMessage { Sender = (string)message["sender"], Text = (string)message["text"] };
            Device.BeginInvokeOnMainThread(() => OnReceivedMessage?.Invoke(this, new MessageEventArgs(text)));
        }

        void Drop(ClientWebSocket ws)
        {
            lock (gate)
            {
                if (socket == ws)
                {
                    socket = null;
                    state = ConnectionState.DI;
                }
            }
            ws.Dispose();
        }
    }
}
