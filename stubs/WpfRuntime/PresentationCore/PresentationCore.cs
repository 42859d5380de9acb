// Stands in for the WPF assembly PresentationCore, which Mono does not have: the WPF types named in the signatures, fields and
// bases of the program's classes (listed from SelfService and the libraries it loads), with their constructors and no
// other members, so those classes load. A WPF window or control still cannot be made or shown here.
[assembly: System.Reflection.AssemblyVersion("4.0.0.0")]

namespace System.Windows {
public class ContentElement : global::System.Windows.DependencyObject {
  public ContentElement() { }
}
}
namespace System.Windows {
public class DragEventArgs : global::System.Windows.RoutedEventArgs {
  public DragEventArgs() { }
}
}
namespace System.Windows {
public struct Duration {
}
}
namespace System.Windows {
public interface IInputElement { }
}
namespace System.Windows.Input {
public class CanExecuteRoutedEventArgs : global::System.Windows.RoutedEventArgs {
  public CanExecuteRoutedEventArgs() { }
}
}
namespace System.Windows.Input {
public class ExecutedRoutedEventArgs : global::System.Windows.RoutedEventArgs {
  public ExecutedRoutedEventArgs() { }
}
}
namespace System.Windows.Input {
public class InputEventArgs : global::System.Windows.RoutedEventArgs {
  public InputEventArgs() { }
}
}
namespace System.Windows.Input {
public class KeyboardEventArgs : global::System.Windows.Input.InputEventArgs {
  public KeyboardEventArgs() { }
}
}
namespace System.Windows.Input {
public class KeyboardFocusChangedEventArgs : global::System.Windows.Input.KeyboardEventArgs {
  public KeyboardFocusChangedEventArgs() { }
}
}
namespace System.Windows.Input {
public class KeyEventArgs : global::System.Windows.Input.KeyboardEventArgs {
  public KeyEventArgs() { }
}
}
namespace System.Windows.Input {
public class MouseButtonEventArgs : global::System.Windows.Input.MouseEventArgs {
  public MouseButtonEventArgs() { }
}
}
namespace System.Windows.Input {
public class MouseEventArgs : global::System.Windows.Input.InputEventArgs {
  public MouseEventArgs() { }
}
}
namespace System.Windows.Input {
public class MouseWheelEventArgs : global::System.Windows.Input.MouseEventArgs {
  public MouseWheelEventArgs() { }
}
}
namespace System.Windows.Input {
public class RoutedCommand {
  public RoutedCommand() { }
}
}
namespace System.Windows.Markup {
public interface IAddChild { }
}
namespace System.Windows.Media.Animation {
public abstract class Animatable : global::System.Windows.Freezable {
  public Animatable() { }
}
}
namespace System.Windows.Media.Animation {
public class AnimationClock : global::System.Windows.Media.Animation.Clock {
  public AnimationClock() { }
}
}
namespace System.Windows.Media.Animation {
public class Clock : global::System.Windows.Threading.DispatcherObject {
  public Clock() { }
}
}
namespace System.Windows.Media.Animation {
public interface IAnimatable { }
}
namespace System.Windows.Media.Animation {
public abstract class ParallelTimeline : global::System.Windows.Media.Animation.TimelineGroup {
  public ParallelTimeline() { }
}
}
namespace System.Windows.Media.Animation {
public abstract class Timeline : global::System.Windows.Media.Animation.Animatable {
  public Timeline() { }
}
}
namespace System.Windows.Media.Animation {
public abstract class TimelineGroup : global::System.Windows.Media.Animation.Timeline {
  public TimelineGroup() { }
}
}
namespace System.Windows.Media {
public abstract class Brush : global::System.Windows.Media.Animation.Animatable {
  public Brush() { }
}
}
namespace System.Windows.Media.Composition {
public class DUCE {
  public DUCE() { }
public interface IResource { }
}
}
namespace System.Windows.Media.Effects {
public abstract class Effect : global::System.Windows.Media.Animation.Animatable {
  public Effect() { }
}
}
namespace System.Windows.Media {
public abstract class GeneralTransform : global::System.Windows.Media.Animation.Animatable {
  public GeneralTransform() { }
}
}
namespace System.Windows.Media {
public abstract class GradientBrush : global::System.Windows.Media.Brush {
  public GradientBrush() { }
}
}
namespace System.Windows.Media {
public abstract class GradientStop : global::System.Windows.Media.Animation.Animatable {
  public GradientStop() { }
}
}
namespace System.Windows.Media {
public abstract class ImageSource : global::System.Windows.Media.Animation.Animatable {
  public ImageSource() { }
}
}
namespace System.Windows.Media {
public abstract class LinearGradientBrush : global::System.Windows.Media.GradientBrush {
  public LinearGradientBrush() { }
}
}
namespace System.Windows.Media {
public abstract class ScaleTransform : global::System.Windows.Media.Transform {
  public ScaleTransform() { }
}
}
namespace System.Windows.Media {
public abstract class Transform : global::System.Windows.Media.GeneralTransform {
  public Transform() { }
}
}
namespace System.Windows.Media {
public abstract class TranslateTransform : global::System.Windows.Media.Transform {
  public TranslateTransform() { }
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
public class RoutedEvent {
  public RoutedEvent() { }
}
}
namespace System.Windows {
public class RoutedEventArgs : global::System.EventArgs {
  public RoutedEventArgs() { }
}
}
namespace System.Windows {
public delegate void RoutedEventHandler(object sender, object e);
}
namespace System.Windows {
public class UIElement : global::System.Windows.Media.Visual {
  public UIElement() { }
}
}
namespace System.Windows {
public enum Visibility : byte { Visible = unchecked((byte)0), Hidden = unchecked((byte)1), Collapsed = unchecked((byte)2), }
}
