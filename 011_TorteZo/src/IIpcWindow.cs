/*
 * Declares the single call that creates the IPC window and runs its message loop.
 */
namespace TorteZo
{
    public interface IIpcWindow
    {
        bool Create();
    }
}
