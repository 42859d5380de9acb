// Stands in for the WPF assembly PresentationFramework, which Mono does not have: the WPF types the program's classes name (in
// fields, bases and signatures), without members beyond their constructors, so those classes load. A WPF window
// or control still cannot be made or shown here.
[assembly: System.Reflection.AssemblyVersion("4.0.0.0")]

namespace System.Windows.Controls {
public class ContentControl : global::System.Windows.Controls.Control {
  public ContentControl() { }
}
}
namespace System.Windows.Controls {
public class Control : global::System.Windows.FrameworkElement {
  public Control() { }
}
}
namespace System.Windows.Controls {
public class Grid : global::System.Windows.Controls.Panel {
  public Grid() { }
}
}
namespace System.Windows.Controls {
public class Label : global::System.Windows.Controls.ContentControl {
  public Label() { }
}
}
namespace System.Windows.Controls {
public abstract class Panel : global::System.Windows.FrameworkElement {
  public Panel() { }
}
}
namespace System.Windows.Controls {
public class UserControl : global::System.Windows.Controls.ContentControl {
  public UserControl() { }
}
}
namespace System.Windows {
public class FrameworkElement : global::System.Windows.UIElement {
  public FrameworkElement() { }
}
}
namespace System.Windows.Markup {
public interface IStyleConnector { }
}
namespace System.Windows {
public class Window : global::System.Windows.Controls.ContentControl {
  public Window() { }
}
}
