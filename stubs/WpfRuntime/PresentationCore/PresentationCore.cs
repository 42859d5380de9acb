// Stands in for the WPF assembly PresentationCore, which Mono does not have: the WPF types the program's classes name (in
// fields, bases and signatures), without members beyond their constructors, so those classes load. A WPF window
// or control still cannot be made or shown here.
[assembly: System.Reflection.AssemblyVersion("4.0.0.0")]

namespace System.Windows.Input {
public class RoutedCommand {
  public RoutedCommand() { }
}
}
namespace System.Windows.Media {
public abstract class Visual : global::System.Windows.DependencyObject {
  public Visual() { }
}
}
namespace System.Windows.Resources {
public class AssemblyAssociatedContentFileAttribute : global::System.Attribute {
  public AssemblyAssociatedContentFileAttribute() { }
  public AssemblyAssociatedContentFileAttribute(string p0) { }
}
}
namespace System.Windows {
public class UIElement : global::System.Windows.Media.Visual {
  public UIElement() { }
}
}
