// Stands in, under Mono, for WPF's Window type (PresentationFramework), which classes on the job paths name in their
// fields, so that they load; no window opens.
namespace System.Windows
{
    public class Window
    {
    }
}
