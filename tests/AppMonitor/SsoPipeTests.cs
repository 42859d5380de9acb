using System.IO.Pipes;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using Dazzle.AppMonitor.Control;
using Obrotro.Workspace.Client.SDK;
using Xunit;

namespace Tests.AppMonitor
{
    /// <summary>
    /// The SSO pipe server (SSOController over the SDK's pipe stand-in).
    /// </summary>
    [Collection("AppMonitor")]
    public class SsoPipeTests
    {
        // J006-48: a client whose program is not signed by an accepted publisher is refused: the pipe closes unanswered.
        [Fact]
        public void TokenRequest_FromAnUnsignedClient_IsClosedUnanswered()
        {
            Listening.SetValue(null, true);
            SSOController.StartSSOPipeListner();
            try
            {
                using (var client = new NamedPipeClientStream(".", CtxServerPipe.PipeName, PipeDirection.InOut))
                {
                    client.Connect(10000);
                    byte[] request = Encoding.UTF8.GetBytes("SF2SSP_OBROTRO_RECEIVER_GET_TOKEN\n");
                    client.Write(request, 0, request.Length);
                    client.Flush();

                    // Closed before the request is read, the socket under the pipe is reset rather than ended.
                    Task<int> reply = Task.Run(() =>
                    {
                        try
                        {
                            return client.ReadByte();
                        }
                        catch (System.IO.IOException)
                        {
                            return -1;
                        }
                    });
                    Assert.True(reply.Wait(20000));
                    Assert.Equal(-1, reply.Result);
                }
            }
            finally
            {
                SSOController.StopSSOPipeListner();
            }
        }

        static readonly FieldInfo Listening = typeof(SSOController).GetField("bRunSsoServerPipeListner", BindingFlags.NonPublic | BindingFlags.Static);
    }
}
