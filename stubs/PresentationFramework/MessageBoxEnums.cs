// Stands in, under Mono, for WPF's message-box enums (PresentationFramework): the launcher names them in the calls that
// show its message boxes, so a launch cannot even be compiled by the runtime without them. The values are WPF's.
namespace System.Windows
{
    public enum MessageBoxButton
    {
        OK = 0,
        YesNo = 4
    }

    public enum MessageBoxImage
    {
        None = 0,
        Question = 32,
        Exclamation = 48,
        Asterisk = 64
    }

    public enum MessageBoxResult
    {
        None = 0,
        OK = 1,
        Yes = 6,
        No = 7
    }
}
