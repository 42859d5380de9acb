using System;
using System.IO;
using System.IO.Pipes;
using System.Threading.Tasks;
using Dazzle.Logger;

namespace Dazzle.Launcher.LaunchLib
{
    /// <summary>
    /// Client end of a byte-mode named pipe on this machine.
    /// </summary>
    public class NamedPipeClient : IDisposable
    {
        private readonly NamedPipeClientStream _pipe;

        private int _connectTimeoutMs = 30000;

        public NamedPipeClient(string pipeName)
        {
            _pipe = new NamedPipeClientStream(".", pipeName, PipeDirection.InOut, PipeOptions.Asynchronous);
        }

        public void SetConnectTimeOut(int timeoutSecs)
        {
            _connectTimeoutMs = timeoutSecs * 1000;
        }

        /// <summary>
        /// Waits up to the connect timeout for the server end.
        /// </summary>
        /// <returns>true when connected</returns>
        public bool Connect()
        {
            try
            {
                _pipe.Connect(_connectTimeoutMs);
                return true;
            }
            catch (Exception ex) when (ex is TimeoutException || ex is IOException)
            {
                Tracer.Launch.Error(ex, "Could not connect to the pipe server");
                return false;
            }
        }

        /// <summary>
        /// Reads until the buffer is full.
        /// </summary>
        /// <returns>the bytes read; 0 when the server end closed first</returns>
        public async Task<int> ReadAsync(byte[] buffer)
        {
            int total = 0;
            while (total < buffer.Length)
            {
                int read = await _pipe.ReadAsync(buffer, total, buffer.Length - total).ConfigureAwait(false);
                if (read == 0)
                {
                    return 0;
                }
                total += read;
            }
            return total;
        }

        public bool Write(byte[] message)
        {
            try
            {
                _pipe.Write(message, 0, message.Length);
                _pipe.Flush();
                return true;
            }
            catch (Exception ex) when (ex is IOException || ex is InvalidOperationException || ex is ObjectDisposedException)
            {
                Tracer.Launch.Error(ex, "Could not write to the pipe");
                return false;
            }
        }

        public void Dispose()
        {
            _pipe.Dispose();
        }
    }
}
