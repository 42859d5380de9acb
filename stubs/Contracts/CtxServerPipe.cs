// Stand-in for the workspace client SDK's SSO pipe server (CtxServerPipe) and its messages (SFMessage, SSPError):
// one server end of the named pipe "ObrotroSSOPipe"; a request and a reply are one line of UTF-8 text each. Under Mono
// the pipe is the socket CoreFxPipe_ObrotroSSOPipe in the temp folder; one another user holds is waited for.
using System;
using System.IO;
using System.IO.Pipes;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Xml.Serialization;

namespace Obrotro.Workspace.Client.SDK
{
    /// <summary>
    /// One connection of the SSO pipe server: waits for a client, reads its request, writes replies.
    /// </summary>
    public class CtxServerPipe : IDisposable
    {
        public const string PipeName = "ObrotroSSOPipe";
        private readonly ManualResetEvent disposed = new ManualResetEvent(false);
        private NamedPipeServerStream pipe = Create();

        /// <summary>
        /// Blocks until a client connects. While another user's server holds the name (or left its socket
        /// file), this instance waits for the name, as a further instance of a named pipe waits for a client.
        /// </summary>
        public void Listen()
        {
            while (pipe == null)
            {
                if (disposed.WaitOne(1000))
                {
                    throw new ObjectDisposedException(PipeName);
                }
                pipe = Create();
            }
            pipe.WaitForConnection();
        }

        /// <summary>The server end, or null while the socket of the name is another user's.</summary>
        private static NamedPipeServerStream Create()
        {
            try
            {
                return new NamedPipeServerStream(PipeName, PipeDirection.InOut, NamedPipeServerStream.MaxAllowedServerInstances);
            }
            catch (SocketException)
            {
                return null;
            }
        }

        /// <summary>The client's process id (Windows: GetNamedPipeClientProcessId; here SO_PEERCRED of the socket).</summary>
        public int GetClientConnectedPId()
        {
            int[] credentials = new int[3];
            int length = 12;
            if (Environment.OSVersion.Platform == PlatformID.Unix
                && getsockopt(pipe.SafePipeHandle.DangerousGetHandle().ToInt32(), 1, 17, credentials, ref length) == 0)
            {
                return credentials[0];
            }
            return 0;
        }

        /// <summary>Reads one request and hands it to the callback.</summary>
        public void RcvData(Action<CtxServerPipe, string> callback)
        {
            string line = ReadLine();
            if (line != null)
            {
                callback(this, line);
            }
        }

        public void WriteData(string data)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(data.Replace("\r", "").Replace("\n", "") + "\n");
            pipe.Write(bytes, 0, bytes.Length);
            pipe.Flush();
        }

        public void Dispose()
        {
            disposed.Set();
            pipe?.Dispose();
        }

        private string ReadLine()
        {
            var buffer = new MemoryStream();
            int b;
            while ((b = pipe.ReadByte()) != -1 && b != '\n')
            {
                buffer.WriteByte((byte)b);
            }
            return (b == -1 && buffer.Length == 0) ? null : Encoding.UTF8.GetString(buffer.ToArray()).TrimEnd('\r');
        }

        [DllImport("libc", SetLastError = true)]
        private static extern int getsockopt(int socket, int level, int optionName, int[] optionValue, ref int optionLength);
    }

    /// <summary>
    /// A reply to a file-sync or endpoint-management client on the SSO pipe.
    /// </summary>
    public class SFMessage
    {
        public string Type { get; set; }
        public string UserName { get; set; }
        public string DisplayName { get; set; }
        public string Address { get; set; }
        public string SecondaryToken { get; set; }
        public string ShareFileData { get; set; }
        public string ErrorMessage { get; set; }
        public int ErrorCode { get; set; }
        public bool IsPrimary { get; set; }

        public static string ToXml(SFMessage message)
        {
            using (var writer = new StringWriter())
            {
                new XmlSerializer(typeof(SFMessage)).Serialize(writer, message);
                return writer.ToString();
            }
        }
    }

    /// <summary>
    /// Error codes of SSO pipe replies.
    /// </summary>
    public enum SSPError
    {
        primaryaccountnotconfigured = 1,
        ShareFilenotconfigured,
        CEMNotConfigured,
        ZtnaserviceNotEntitled,
        unsupportedoperation
    }
}
