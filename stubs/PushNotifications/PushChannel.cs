// Stand-in for the push-channel library (a SignalR client): the connection to the workspace
// service's hub. Here the hub is reached as a plain WebSocket (http -> ws) with the token as
// the caller gives it ("ObrotroAuth <token>") and the tenant headers; each text message is raised
// as MessageReceived, and the end of the connection as SignalRConnectionclosed. The connection id is made here.
using System;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Dazzle.BaseClassLibrary.IWS
{
    public class ListEventArgs : EventArgs
    {
        public object Data { get; set; }
    }

    public static class GALRIZOPushNotificationCommunication
    {
        public static event EventHandler<ListEventArgs> MessageReceived;
        public static event EventHandler SignalRConnectionclosed;

        private static ClientWebSocket socket;

        public static async Task<string> ConnectAsync(string url, string token, string customerId, string storeGuid)
        {
            var ws = new ClientWebSocket();
            ws.Options.SetRequestHeader("Authorization", token);
            ws.Options.SetRequestHeader("Obrotro-CustomerId", customerId ?? "");
            ws.Options.SetRequestHeader("Obrotro-InstanceId", storeGuid ?? "");
            await ws.ConnectAsync(new Uri(new UriBuilder(url) { Scheme = url.StartsWith("https") ? "wss" : "ws" }.Uri.AbsoluteUri), CancellationToken.None);
            socket = ws;
            _ = Task.Run(() => Receive(ws));
            return Guid.NewGuid().ToString();
        }

        private static async Task Receive(ClientWebSocket ws)
        {
            var buffer = new byte[8192];
            try
            {
                while (ws.State == WebSocketState.Open)
                {
                    var text = new StringBuilder();
                    WebSocketReceiveResult r;
                    do
                    {
                        r = await ws.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None);
                        text.Append(Encoding.UTF8.GetString(buffer, 0, r.Count));
                    } while (!r.EndOfMessage);
                    if (r.MessageType == WebSocketMessageType.Close)
                        break;
                    MessageReceived?.Invoke(null, new ListEventArgs { Data = text.ToString() });
                }
            }
            catch (WebSocketException)
            {
            }
            SignalRConnectionclosed?.Invoke(null, EventArgs.Empty);
        }

        public static void Disconnect()
        {
            ClientWebSocket ws = Interlocked.Exchange(ref socket, null);
            if (ws != null && ws.State == WebSocketState.Open)
                ws.CloseAsync(WebSocketCloseStatus.NormalClosure, "", CancellationToken.None).Wait(2000);
        }
    }
}
