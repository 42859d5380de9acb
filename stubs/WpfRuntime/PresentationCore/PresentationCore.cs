// Stands in for the WPF assembly PresentationCore, which Mono does not have: the WPF types named in the signatures, fields
// and bases of the program's classes (listed from SelfService and the libraries it loads), with their constructors, plus
// the members called on SelfService's start-up path and the jobs run under Mono, so those classes load and run (plain:
// properties keep what is set, the rest does nothing and returns defaults). Nothing is drawn: a WPF window or control is
// never shown here.
[assembly: System.Reflection.AssemblyVersion("4.0.0.0")]

namespace System.Windows {
public class ContentElement : global::System.Windows.DependencyObject {
  public ContentElement() { }
}
}
namespace System.Windows.Automation {
public static class AutomationProperties {
  public static readonly global::System.Windows.DependencyProperty NameProperty = global::System.Windows.DependencyProperty.RegisterAttached("Name", typeof(string), typeof(AutomationProperties));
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
  public bool CanExecute { get; set; }
}
}
namespace System.Windows.Input {
public class ExecutedRoutedEventArgs : global::System.Windows.RoutedEventArgs {
  public ExecutedRoutedEventArgs() { }
  public object Parameter { get; set; }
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
  public global::System.Windows.Input.InputGestureCollection InputGestures { get; } = new global::System.Windows.Input.InputGestureCollection();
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
namespace System.Windows.Media {
public sealed class SolidColorBrush : global::System.Windows.Media.Brush {
  public SolidColorBrush() { }
  protected override global::System.Windows.Freezable CreateInstanceCore() { return new SolidColorBrush(); }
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
/// <summary>
/// Abstract here, so it cannot be created, while WPF's LinearGradientBrush, GradientStop,
/// ScaleTransform and TranslateTransform are sealed classes that can be.
/// </summary>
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
/// <summary>
/// The second parameter is object here, while WPF's handler takes RoutedEventArgs.
/// </summary>
public delegate void RoutedEventHandler(object sender, object e);
}
namespace System.Windows {
public class UIElement : global::System.Windows.Media.Visual {
  public UIElement() { }
  /// <summary>
  /// Always returns false and moves no focus; WPF returns true when the element takes keyboard
  /// focus.
  /// </summary>
  public bool Focus() { return false; }
  public event global::System.Windows.DependencyPropertyChangedEventHandler IsVisibleChanged;
  /// <summary>
  /// A plain property not tied to VisibilityProperty, and IsVisibleChanged is never raised; in WPF
  /// this reads and writes the dependency property.
  /// </summary>
  public global::System.Windows.Visibility Visibility { get; set; }
  public static readonly global::System.Windows.DependencyProperty VisibilityProperty = global::System.Windows.DependencyProperty.Register("Visibility", typeof(global::System.Windows.Visibility), typeof(UIElement));
  public double Opacity { get; set; } = 1;
  public bool AllowDrop { get; set; }
  public global::System.Windows.Input.CommandBindingCollection CommandBindings { get; } = new global::System.Windows.Input.CommandBindingCollection();
}
}
namespace System.Windows {
public enum Visibility : byte { Visible = unchecked((byte)0), Hidden = unchecked((byte)1), Collapsed = unchecked((byte)2), }
}
namespace System.Windows.Input {
public abstract class InputGesture { }
public class KeyGesture : InputGesture {
  /// <summary>
  /// Key and modifiers are ignored; WPF throws NotSupportedException for a combination it cannot
  /// use as a gesture, such as a letter key without modifiers.
  /// </summary>
  public KeyGesture(global::System.Windows.Input.Key key, global::System.Windows.Input.ModifierKeys modifiers) { }
}
public sealed class InputGestureCollection : global::System.Collections.Generic.List<InputGesture> {
  public new int Add(InputGesture gesture) { base.Add(gesture); return Count - 1; }
}
public delegate void ExecutedRoutedEventHandler(object sender, global::System.Windows.Input.ExecutedRoutedEventArgs e);
public delegate void CanExecuteRoutedEventHandler(object sender, global::System.Windows.Input.CanExecuteRoutedEventArgs e);
public class CommandBinding {
  /// <summary>
  /// Stores neither the command nor the handler and never raises Executed or CanExecute, so a bound
  /// command never runs here.
  /// </summary>
  public CommandBinding(global::System.Windows.Input.ICommand command, ExecutedRoutedEventHandler executed) { }
  public event ExecutedRoutedEventHandler Executed;
  public event CanExecuteRoutedEventHandler CanExecute;
}
public sealed class CommandBindingCollection : global::System.Collections.Generic.List<CommandBinding> {
  public new int Add(CommandBinding binding) { base.Add(binding); return Count - 1; }
}
}
namespace System.Windows.Interop {
public enum RenderMode : int { Default = 0, SoftwareOnly = 1, }
}
namespace System.Windows.Media {
public static class RenderOptions {
  public static global::System.Windows.Interop.RenderMode ProcessRenderMode { get; set; }
}
}
namespace System.Windows {
public class UIPropertyMetadata : global::System.Windows.PropertyMetadata {
  public UIPropertyMetadata() { }
  public UIPropertyMetadata(global::System.Windows.PropertyChangedCallback propertyChangedCallback) : base(propertyChangedCallback) { }
  public UIPropertyMetadata(object defaultValue) : base(defaultValue) { }
  public UIPropertyMetadata(object defaultValue, global::System.Windows.PropertyChangedCallback propertyChangedCallback) : base(defaultValue, propertyChangedCallback) { }
}
}
namespace System.Windows {
public abstract class PresentationSource : global::System.Windows.Threading.DispatcherObject {
  /// <summary>
  /// Always null, which WPF returns only for a visual not connected to a presentation source;
  /// nothing is ever shown here.
  /// </summary>
  public static PresentationSource FromVisual(global::System.Windows.Media.Visual visual) { return null; }
  public global::System.Windows.Media.CompositionTarget CompositionTarget { get { return null; } }
}
}
namespace System.Windows.Media {
public abstract class CompositionTarget : global::System.Windows.Threading.DispatcherObject {
  public global::System.Windows.Media.Matrix TransformFromDevice { get { return global::System.Windows.Media.Matrix.Identity; } }
  public global::System.Windows.Media.Matrix TransformToDevice { get { return global::System.Windows.Media.Matrix.Identity; } }
}
}
namespace System.Windows.Media.Imaging {
public abstract class BitmapSource : global::System.Windows.Media.ImageSource { }
public class BitmapSizeOptions {
  public static BitmapSizeOptions FromEmptyOptions() { return new BitmapSizeOptions(); }
}
}
namespace System.Windows.Interop {
public static class Imaging {
  /// <summary>
  /// Always null, where WPF returns a bitmap built from the icon.
  /// </summary>
  public static global::System.Windows.Media.Imaging.BitmapSource CreateBitmapSourceFromHIcon(global::System.IntPtr icon, global::System.Windows.Int32Rect sourceRect, global::System.Windows.Media.Imaging.BitmapSizeOptions sizeOptions) { return null; }
}
}
