/*
 * Contract for validating a named-pipe client and handling each message it sends.
 */
using System;

namespace UpdaterService.NamedPipe
{
    public interface IUpdaterServicePipe
    {
        string ProcessNewClientMessage(IntPtr namedPipeClientHandle, string clientMessage);
        bool IsClientValid(IntPtr namedPipeClientHandle);
    }
}
