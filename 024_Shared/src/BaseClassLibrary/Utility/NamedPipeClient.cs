/*
 * Wraps the client end of an asynchronous, two-way named pipe on the local machine. The pipe is
 * created at construction but connects only in Connect, with a timeout that SetConnectTimeOut must
 * change beforehand. ReadAsync and Write are meant to follow a successful Connect. Connect and
 * Write log failures and return false. ReadAsync lets exceptions reach its caller. Dispose
 * releases the pipe.
 */
using System;
using System.IO.Pipes;
using System.Threading.Tasks;
using Dazzle.Logger;

namespace Dazzle.BaseClassLibrary.Utility
{
    /// <summary>
    /// Client end of a byte-mode named pipe on this machine.
    /// </summary>
    public sealed class NamedPipeClient : IDisposable
    {
        private readonly NamedPipeClientStream _pipe;

        /// <summary>
        /// Five seconds by default. Changing it only matters before Connect is called.
        /// </summary>
        private int _connectTimeoutMs = 5000;

        public NamedPipeClient(string pipeName)
        {
            _pipe = new NamedPipeClientStream(".", pipeName, PipeDirection.InOut, PipeOptions.Asynchronous);
        }

        public void SetConnectTimeOut(int seconds)
        {
            // Given in seconds and stored in milliseconds, so 3 becomes 3000.
            _connectTimeoutMs = seconds * 1000;
        }

        public bool Connect()
        {
            try
            {
                // A timeout throws TimeoutException, which the catch turns into false. Calling
                // Connect on an already connected pipe also ends up false.
                _pipe.Connect(_connectTimeoutMs);
                return true;
            }
            catch (Exception ex)
            {
                Tracer.Launch.Error(ex, "NamedPipeClient: connect failed");
                return false;
            }
        }

        /// <summary>
        /// Fills the buffer; returns the bytes read, fewer only when the other end closed (0 when
        /// it was already closed).
        /// </summary>
        public async Task<int> ReadAsync(byte[] buffer)
        {
            int total = 0;
            while (total < buffer.Length)
            {
                // A single read may return less than was asked, so the loop continues. For an
                // 8-byte buffer, reads of 5 and then 3 return 8.
                int read = await _pipe.ReadAsync(buffer, total, buffer.Length - total);
                if (read == 0)
                {
                    break;
                }
                total += read;
            }
            return total;
        }

        public bool Write(byte[] data)
        {
            try
            {
                _pipe.Write(data, 0, data.Length);
                // Flushing pushes the bytes to the other end before true is returned.
                _pipe.Flush();
                return true;
            }
            catch (Exception ex)
            {
                Tracer.Launch.Error(ex, "NamedPipeClient: write failed");
                return false;
            }
        }

        public void Dispose()
        {
            _pipe.Dispose();
        }
    }
}
