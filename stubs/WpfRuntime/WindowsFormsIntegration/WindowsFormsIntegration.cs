// Stands in for the WPF assembly WindowsFormsIntegration, which Mono does not have: the member the program calls
// (ElementHost.EnableModelessKeyboardInterop), which does nothing here because no WPF window is shown.
[assembly: System.Reflection.AssemblyVersion("4.0.0.0")]

namespace System.Windows.Forms.Integration {
public static class ElementHost {
  public static void EnableModelessKeyboardInterop(global::System.Windows.Window window) { }
}
}
