// Stand-in for the workspace push hub (the SignalR service) of the store server stand-in: negotiation, then one
// WebSocket per signed-in user, on its own port (HttpListener under Mono cannot accept WebSockets).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;

namespace StoreServer
{
    /// <summary>
    /// POST {Url}/events/negotiate (header Obrotro-UserId) hands out a token as the secondary token; a WebSocket to {Url}
    /// with "Authorization: ObrotroAuth token" is accepted for that user and held until the client closes it.
    /// </summary>
    public class PushHub
    {
        private const string WebSocketGuid = "258EAFA5-E914-47DA-95CA-C5AB0DC85B11";
        private readonly TcpListener _listener = new TcpListener(IPAddress.Loopback, 0);
        private readonly Dictionary<string, string> _tokens = new Dictionary<string, string>();

        public string Url { get; private set; }

        public void Start()
        {
            _listener.Start();
            Url = "http://127.0.0.1:" + ((IPEndPoint)_listener.LocalEndpoint).Port + "/Obrotro/Store/hub";
            new Thread(() =>
            {
                while (true)
                {
                    TcpClient client;
                    try
                    {
                        client = _listener.AcceptTcpClient();
                    }
                    catch (Exception)
                    {
                        return;
                    }
                    new Thread(() => Serve(client)) { IsBackground = true }.Start();
                }
            }) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            _listener.Stop();
        }

        private void Serve(TcpClient client)
        {
            using (client)
            using (NetworkStream stream = client.GetStream())
            {
                try
                {
                    string[] head = ReadHead(stream);
                    string[] requestLine = head[0].Split(' ');
                    var headers = head.Skip(1).Where(l => l.Contains(':')).GroupBy(l => l.Substring(0, l.IndexOf(':')).Trim(), StringComparer.OrdinalIgnoreCase)
                        .ToDictionary(g => g.Key, g => g.First().Substring(g.First().IndexOf(':') + 1).Trim(), StringComparer.OrdinalIgnoreCase);
                    if (requestLine[0] == "POST" && requestLine[1].EndsWith("/events/negotiate"))
                    {
                        ReadBytes(stream, headers.TryGetValue("Content-Length", out string length) ? int.Parse(length) : 0);
                        headers.TryGetValue("Obrotro-UserId", out string user);
                        string token = Guid.NewGuid().ToString("N");
                        if (!string.IsNullOrEmpty(user))
                        {
                            lock (_tokens)
                                _tokens[token] = user;
                        }
                        Console.WriteLine("POST {0} -> {1}", requestLine[1], string.IsNullOrEmpty(user) ? 401 : 200);
                        // The negotiate answer holds only connectionToken, without the
                        // connectionId and availableTransports that a SignalR negotiate response
                        // carries.
                        Write(stream, string.IsNullOrEmpty(user) ? "401 Unauthorized\r\n" : "200 OK\r\nX-Obrotro-SecondaryToken: " + token + "\r\n",
                            string.IsNullOrEmpty(user) ? "" : "{\"connectionToken\":\"" + token + "\"}");
                        return;
                    }
                    headers.TryGetValue("Authorization", out string auth);
                    string userId = null;
                    if (auth != null && auth.StartsWith("ObrotroAuth "))
                    {
                        lock (_tokens)
                            _tokens.TryGetValue(auth.Substring("ObrotroAuth ".Length), out userId);
                    }
                    // The upgrade goes ahead without checking the Upgrade, Connection or
                    // Sec-WebSocket-Version headers, which RFC 6455 has a server check before it
                    // answers 101.
                    if (requestLine[0] != "GET" || userId == null || !headers.TryGetValue("Sec-WebSocket-Key", out string key))
                    {
                        Write(stream, "401 Unauthorized\r\n", "");
                        return;
                    }
                    string accept = Convert.ToBase64String(SHA1.Create().ComputeHash(Encoding.ASCII.GetBytes(key + WebSocketGuid)));
                    byte[] upgrade = Encoding.ASCII.GetBytes("HTTP/1.1 101 Switching Protocols\r\nUpgrade: websocket\r\nConnection: Upgrade\r\nSec-WebSocket-Accept: " + accept + "\r\n\r\n");
                    stream.Write(upgrade, 0, upgrade.Length);
                    Console.WriteLine("Push channel of {0} open", userId);
                    // Every client frame is read and dropped until a close frame (opcode 8)
                    // arrives. A ping (opcode 9) gets no pong, although RFC 6455 calls for one. No
                    // text message is answered, and the hub sends no frame of its own except the
                    // close reply.
                    while (ReadFrame(stream) != 8)
                    {
                    }
                    // The close frame is answered with a close frame, which ends the connection.
                    stream.Write(new byte[] { 0x88, 0x00 }, 0, 2);
                    Console.WriteLine("Push channel of {0} closed", userId);
                }
                catch (IOException)
                {
                }
            }
        }

        private static void Write(Stream stream, string status, string body)
        {
            byte[] bytes = Encoding.UTF8.GetBytes("HTTP/1.1 " + status + "Content-Type: application/json\r\nContent-Length: " + Encoding.UTF8.GetByteCount(body) + "\r\nConnection: close\r\n\r\n" + body);
            stream.Write(bytes, 0, bytes.Length);
        }

        private static string[] ReadHead(Stream stream)
        {
            var head = new StringBuilder();
            while (!head.ToString().EndsWith("\r\n\r\n"))
            {
                head.Append((char)ReadByte(stream));
            }
            return head.ToString().Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
        }

        /// <summary>
        /// Reads one frame from the client (masked, any length) and returns its opcode; the payload is not needed.
        /// </summary>
        private static int ReadFrame(Stream stream)
        {
            int first = ReadByte(stream), second = ReadByte(stream);
            long length = second & 0x7F;
            int lengthBytes = length == 126 ? 2 : length == 127 ? 8 : 0;
            if (lengthBytes > 0)
            {
                length = 0;
                for (int i = 0; i < lengthBytes; i++)
                    length = (length << 8) | (uint)ReadByte(stream);
            }
            ReadBytes(stream, length + ((second & 0x80) != 0 ? 4 : 0));
            return first & 0x0F;
        }

        private static void ReadBytes(Stream stream, long count)
        {
            for (long i = 0; i < count; i++)
                ReadByte(stream);
        }

        private static int ReadByte(Stream stream)
        {
            int b = stream.ReadByte();
            if (b < 0)
                throw new IOException("connection closed");
            return b;
        }
    }
}
