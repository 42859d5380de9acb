// Stands in for the WPF assembly PresentationFramework, which Mono does not have: the WPF types named in the signatures,
// fields and bases of the program's classes (listed from SelfService and the libraries it loads), with their constructors,
// plus the members called on SelfService's start-up path and the jobs run under Mono, so those classes load and run. Plain
// stand-in: properties keep what is set, Show/Hide/Activate do nothing, ShowDialog returns the DialogResult (null), Close
// raises Closed, MessageBox.Show returns the default result, Application.LoadComponent reads no markup (named elements
// stay null). Nothing is drawn: a WPF window or control is never shown here.
[assembly: System.Reflection.AssemblyVersion("4.0.0.0")]

namespace MS.Internal.Controls {
public interface IGeneratorHost { }
}
namespace System.Windows.Controls {
public class Border : global::System.Windows.Controls.Decorator {
  public Border() { }
  public global::System.Windows.Media.Brush Background { get; set; }
}
}
namespace System.Windows.Controls {
public class Button : global::System.Windows.Controls.Primitives.ButtonBase {
  public Button() { }
}
}
namespace System.Windows.Controls {
public class Canvas : global::System.Windows.Controls.Panel {
  public Canvas() { }
}
}
namespace System.Windows.Controls {
public class CheckBox : global::System.Windows.Controls.Primitives.ToggleButton {
  public CheckBox() { }
}
}
namespace System.Windows.Controls {
public class ContentControl : global::System.Windows.Controls.Control {
  public ContentControl() { }
  public object Content { get; set; }
}
}
namespace System.Windows.Controls {
public class ContextMenuEventArgs : global::System.Windows.RoutedEventArgs {
  public ContextMenuEventArgs() { }
}
}
namespace System.Windows.Controls {
public class Control : global::System.Windows.FrameworkElement {
  public Control() { }
  public global::System.Windows.Media.Brush Background { get; set; }
  public global::System.Windows.Media.Brush Foreground { get; set; }
}
}
namespace System.Windows.Controls {
public class ControlTemplate : global::System.Windows.FrameworkTemplate {
  public ControlTemplate() { }
}
}
namespace System.Windows.Controls {
public class Decorator : global::System.Windows.FrameworkElement {
  public Decorator() { }
}
}
namespace System.Windows.Controls {
public class Expander : global::System.Windows.Controls.HeaderedContentControl {
  public Expander() { }
}
}
namespace System.Windows.Controls {
public class Grid : global::System.Windows.Controls.Panel {
  public Grid() { }
  public static readonly global::System.Windows.DependencyProperty RowSpanProperty = global::System.Windows.DependencyProperty.RegisterAttached("RowSpan", typeof(int), typeof(Grid));
}
}
namespace System.Windows.Controls {
public class GridViewColumn : global::System.Windows.DependencyObject {
  public GridViewColumn() { }
}
}
namespace System.Windows.Controls {
public class HeaderedContentControl : global::System.Windows.Controls.ContentControl {
  public HeaderedContentControl() { }
}
}
namespace System.Windows.Controls {
public class HeaderedItemsControl : global::System.Windows.Controls.ItemsControl {
  public HeaderedItemsControl() { }
}
}
namespace System.Windows.Controls {
public class Image : global::System.Windows.FrameworkElement {
  public Image() { }
}
}
namespace System.Windows.Controls {
public class ItemsControl : global::System.Windows.Controls.Control {
  public ItemsControl() { }
}
}
namespace System.Windows.Controls {
public class Label : global::System.Windows.Controls.ContentControl {
  public Label() { }
}
}
namespace System.Windows.Controls {
public class ListBox : global::System.Windows.Controls.Primitives.Selector {
  public ListBox() { }
}
}
namespace System.Windows.Controls {
public class ListView : global::System.Windows.Controls.ListBox {
  public ListView() { }
}
}
namespace System.Windows.Controls {
public class Menu : global::System.Windows.Controls.Primitives.MenuBase {
  public Menu() { }
}
}
namespace System.Windows.Controls {
public class MenuItem : global::System.Windows.Controls.HeaderedItemsControl {
  public MenuItem() { }
}
}
namespace System.Windows.Controls {
public abstract class Panel : global::System.Windows.FrameworkElement {
  public Panel() { }
  /// <summary>
  /// SetZIndex discards both arguments here, while WPF stores the value as the element's
  /// Panel.ZIndex attached property.
  /// </summary>
  public static void SetZIndex(global::System.Windows.UIElement element, int value) { }
  public global::System.Windows.Controls.UIElementCollection Children { get; } = new global::System.Windows.Controls.UIElementCollection();
}
}
namespace System.Windows.Controls.Primitives {
public abstract class ButtonBase : global::System.Windows.Controls.ContentControl {
  public ButtonBase() { }
  public event global::System.Windows.RoutedEventHandler Click;
}
}
namespace System.Windows.Controls.Primitives {
public class DragDeltaEventArgs : global::System.Windows.RoutedEventArgs {
  public DragDeltaEventArgs() { }
}
}
namespace System.Windows.Controls.Primitives {
public interface IContainItemStorage { }
}
namespace System.Windows.Controls.Primitives {
public interface IHierarchicalVirtualizationAndScrollInfo { }
}
namespace System.Windows.Controls.Primitives {
public interface IScrollInfo { }
}
namespace System.Windows.Controls.Primitives {
public class ItemsChangedEventArgs : global::System.EventArgs {
  public ItemsChangedEventArgs() { }
}
}
namespace System.Windows.Controls.Primitives {
public abstract class MenuBase : global::System.Windows.Controls.ItemsControl {
  public MenuBase() { }
}
}
namespace System.Windows.Controls.Primitives {
public abstract class RangeBase : global::System.Windows.Controls.Control {
  public RangeBase() { }
}
}
namespace System.Windows.Controls.Primitives {
public abstract class Selector : global::System.Windows.Controls.ItemsControl {
  public Selector() { }
}
}
namespace System.Windows.Controls.Primitives {
public abstract class TextBoxBase : global::System.Windows.Controls.Control {
  public TextBoxBase() { }
}
}
namespace System.Windows.Controls.Primitives {
public class ToggleButton : global::System.Windows.Controls.Primitives.ButtonBase {
  public ToggleButton() { }
  public bool? IsChecked { get; set; } = false;
}
}
namespace System.Windows.Controls {
public class ProgressBar : global::System.Windows.Controls.Primitives.RangeBase {
  public ProgressBar() { }
}
}
namespace System.Windows.Controls {
public class ScrollChangedEventArgs : global::System.Windows.RoutedEventArgs {
  public ScrollChangedEventArgs() { }
}
}
namespace System.Windows.Controls {
public class ScrollViewer : global::System.Windows.Controls.ContentControl {
  public ScrollViewer() { }
}
}
namespace System.Windows.Controls {
public class SelectionChangedEventArgs : global::System.Windows.RoutedEventArgs {
  public SelectionChangedEventArgs() { }
}
}
namespace System.Windows.Controls {
public class Separator : global::System.Windows.Controls.Control {
  public Separator() { }
}
}
namespace System.Windows.Controls {
public class TextBlock : global::System.Windows.FrameworkElement {
  public TextBlock() { }
  public global::System.Windows.Media.Brush Foreground { get; set; }
}
}
namespace System.Windows.Controls {
public class TextBox : global::System.Windows.Controls.Primitives.TextBoxBase {
  public TextBox() { }
}
}
namespace System.Windows.Controls {
public class ToolBar : global::System.Windows.Controls.HeaderedItemsControl {
  public ToolBar() { }
}
}
namespace System.Windows.Controls {
public class ToolBarTray : global::System.Windows.FrameworkElement {
  public ToolBarTray() { }
}
}
namespace System.Windows.Controls {
public class ToolTip : global::System.Windows.Controls.ContentControl {
  public ToolTip() { }
}
}
namespace System.Windows.Controls {
public class TreeView : global::System.Windows.Controls.ItemsControl {
  public TreeView() { }
}
}
namespace System.Windows.Controls {
public class TreeViewItem : global::System.Windows.Controls.HeaderedItemsControl {
  public TreeViewItem() { }
}
}
namespace System.Windows.Controls {
public class UserControl : global::System.Windows.Controls.ContentControl {
  public UserControl() { }
}
}
namespace System.Windows.Controls {
public abstract class VirtualizingPanel : global::System.Windows.Controls.Panel {
  public VirtualizingPanel() { }
}
}
namespace System.Windows.Controls {
public class WebBrowser : global::System.Windows.Interop.ActiveXHost {
  public WebBrowser() { }
}
}
namespace System.Windows.Data {
public class CompositeCollection {
  private readonly global::System.Collections.ArrayList _items = new global::System.Collections.ArrayList();
  public CompositeCollection() { }
  public CompositeCollection(int capacity) { }
  public int Add(object newItem) { return _items.Add(newItem); }
}
public class CollectionContainer : global::System.Windows.DependencyObject {
  public CollectionContainer() { }
  public global::System.Collections.IEnumerable Collection { get; set; }
}
}
namespace System.Windows.Data {
public interface IMultiValueConverter { }
}
namespace System.Windows.Data {
public interface IValueConverter { }
}
namespace System.Windows.Documents {
public abstract class Adorner : global::System.Windows.FrameworkElement {
  public Adorner() { }
}
}
namespace System.Windows.Documents {
public class AdornerLayer : global::System.Windows.FrameworkElement {
  public AdornerLayer() { }
}
}
namespace System.Windows.Documents {
public class Hyperlink : global::System.Windows.Documents.Span {
  public Hyperlink() { }
  public event global::System.Windows.RoutedEventHandler Click;
}
}
namespace System.Windows.Documents {
public abstract class Inline : global::System.Windows.Documents.TextElement {
  public Inline() { }
}
}
namespace System.Windows.Documents {
public class Span : global::System.Windows.Documents.Inline {
  public Span() { }
}
}
namespace System.Windows.Documents {
public abstract class TextElement : global::System.Windows.FrameworkContentElement {
  public TextElement() { }
}
}
namespace System.Windows {
public class FrameworkContentElement : global::System.Windows.ContentElement {
  public FrameworkContentElement() { }
}
}
namespace System.Windows {
public class FrameworkElement : global::System.Windows.UIElement {
  public FrameworkElement() { }
  /// <summary>
  /// IsLoaded is settable and starts false, and nothing here sets it; in WPF it is read-only and
  /// turns true once the element is loaded.
  /// </summary>
  public bool IsLoaded { get; set; }
  public double Width { get; set; } = double.NaN;
  public double Height { get; set; } = double.NaN;
  public double MinWidth { get; set; }
  public static readonly global::System.Windows.DependencyProperty WidthProperty = global::System.Windows.DependencyProperty.Register("Width", typeof(double), typeof(FrameworkElement));
  public static readonly global::System.Windows.DependencyProperty HeightProperty = global::System.Windows.DependencyProperty.Register("Height", typeof(double), typeof(FrameworkElement));
  public static readonly global::System.Windows.DependencyProperty MinWidthProperty = global::System.Windows.DependencyProperty.Register("MinWidth", typeof(double), typeof(FrameworkElement));
  public object DataContext { get; set; }
  public string Name { get; set; }
  /// <summary>
  /// Nothing in this stub raises Loaded, so handlers attached to it never run, unlike WPF, which
  /// raises it once the element has been laid out.
  /// </summary>
  public event global::System.Windows.RoutedEventHandler Loaded;
  public global::System.Windows.ResourceDictionary Resources { get; set; } = new global::System.Windows.ResourceDictionary();
  /// <summary>
  /// FindResource looks only in this element's own Resources and gives null for a missing key; WPF
  /// also searches parent elements and the application's resources, and throws when the key is
  /// found nowhere.
  /// </summary>
  public object FindResource(object resourceKey) { return Resources[resourceKey]; }
}
}
namespace System.Windows {
public class ResourceDictionary {
  private readonly global::System.Collections.Generic.Dictionary<object, object> items = new global::System.Collections.Generic.Dictionary<object, object>();
  public ResourceDictionary() { }
  public object this[object key] { get { object value; return items.TryGetValue(key, out value) ? value : null; } set { items[key] = value; } }
}
}
namespace System.Windows {
public static class SystemColors {
  /// <summary>
  /// Each read builds a new brush with no colour given, unlike WPF, which gives a brush in the
  /// system's window colour; WindowTextBrush below does the same.
  /// </summary>
  public static global::System.Windows.Media.SolidColorBrush WindowBrush { get { return new global::System.Windows.Media.SolidColorBrush(); } }
  public static global::System.Windows.Media.SolidColorBrush WindowTextBrush { get { return new global::System.Windows.Media.SolidColorBrush(); } }
}
}
namespace System.Windows {
public abstract class FrameworkTemplate : global::System.Windows.Threading.DispatcherObject {
  public FrameworkTemplate() { }
}
}
namespace System.Windows {
public interface IFrameworkInputElement { }
}
namespace System.Windows.Interop {
public sealed class WindowInteropHelper {
  public WindowInteropHelper(global::System.Windows.Window window) { }
  /// <summary>
  /// Handle is always IntPtr.Zero here because no native window is ever made; in WPF it is the
  /// window's handle once that window exists.
  /// </summary>
  public global::System.IntPtr Handle { get { return global::System.IntPtr.Zero; } }
  public global::System.IntPtr Owner { get; set; }
}
}
namespace System.Windows.Interop {
public class ActiveXHost : global::System.Windows.Interop.HwndHost {
  public ActiveXHost() { }
}
}
namespace System.Windows.Interop {
public abstract class HwndHost : global::System.Windows.FrameworkElement {
  public HwndHost() { }
}
}
namespace System.Windows {
public interface IWindowService { }
}
namespace System.Windows.Markup {
public interface IHaveResources { }
}
namespace System.Windows.Markup {
public interface IStyleConnector {
  void Connect(int connectionId, object target);
}
}
namespace System.Windows.Media.Animation {
public abstract class Storyboard : global::System.Windows.Media.Animation.ParallelTimeline {
  public Storyboard() { }
}
}
namespace System.Windows {
public enum MessageBoxButton : int { OK = unchecked((int)0), OKCancel = unchecked((int)1), YesNoCancel = unchecked((int)3), YesNo = unchecked((int)4), }
}
namespace System.Windows {
public enum MessageBoxImage : int { None = unchecked((int)0), Hand = unchecked((int)16), Question = unchecked((int)32), Exclamation = unchecked((int)48), Asterisk = unchecked((int)64), Stop = unchecked((int)16), Error = unchecked((int)16), Warning = unchecked((int)48), Information = unchecked((int)64), }
}
namespace System.Windows {
public enum MessageBoxResult : int { None = unchecked((int)0), OK = unchecked((int)1), Cancel = unchecked((int)2), Yes = unchecked((int)6), No = unchecked((int)7), }
}
namespace System.Windows.Navigation {
public delegate void NavigatedEventHandler(object sender, object e);
}
namespace System.Windows.Navigation {
public class NavigatingCancelEventArgs : global::System.ComponentModel.CancelEventArgs {
  public NavigatingCancelEventArgs() { }
}
}
namespace System.Windows.Navigation {
public class NavigationEventArgs : global::System.EventArgs {
  public NavigationEventArgs() { }
}
}
namespace System.Windows.Navigation {
public class RequestNavigateEventArgs : global::System.Windows.RoutedEventArgs {
  public RequestNavigateEventArgs() { }
}
}
namespace System.Windows.Shapes {
public class Ellipse : global::System.Windows.Shapes.Shape {
  public Ellipse() { }
}
}
namespace System.Windows.Shapes {
public class Path : global::System.Windows.Shapes.Shape {
  public Path() { }
}
}
namespace System.Windows.Shapes {
public abstract class Shape : global::System.Windows.FrameworkElement {
  public Shape() { }
}
}
namespace System.Windows {
public class SizeChangedEventArgs : global::System.Windows.RoutedEventArgs {
  public SizeChangedEventArgs() { }
}
}
namespace System.Windows {
public class Style : global::System.Windows.Threading.DispatcherObject {
  public Style() { }
}
}
namespace System.Windows {
public class Window : global::System.Windows.Controls.ContentControl {
  public Window() { }
  public double Left { get; set; } = double.NaN;
  public double Top { get; set; } = double.NaN;
  public global::System.Windows.WindowState WindowState { get; set; }
  public global::System.Windows.WindowStartupLocation WindowStartupLocation { get; set; }
  public bool? DialogResult { get; set; }
  public global::System.Windows.Window Owner { get; set; }
  public string Title { get; set; }
  public event global::System.EventHandler Closed;
  public event global::System.ComponentModel.CancelEventHandler Closing;
  public global::System.Windows.WindowStyle WindowStyle { get; set; }
  public bool ShowInTaskbar { get; set; }
  public global::System.Windows.Media.ImageSource Icon { get; set; }
  protected virtual void OnDeactivated(global::System.EventArgs e) { }
  protected virtual void OnClosing(global::System.ComponentModel.CancelEventArgs e) { }
  public void Show() { }
  public void Hide() { }
  public bool Activate() { return false; }
  public bool? ShowDialog() { return DialogResult; }
  /// <summary>
  /// Close raises only Closed: Closing and OnClosing are never raised, so nothing can cancel the
  /// close, whereas WPF raises Closing first and stops if a handler cancels it.
  /// </summary>
  public void Close() { Closed?.Invoke(this, global::System.EventArgs.Empty); }
}
}
namespace System.Windows {
public enum WindowStyle : int { None = 0, SingleBorderWindow = 1, ThreeDBorderWindow = 2, ToolWindow = 3, }
}
namespace System.Windows {
public class Application : global::System.Windows.Threading.DispatcherObject {
  public static void LoadComponent(object component, global::System.Uri resourceLocator) { }
}
}
namespace System.Windows {
public enum WindowStartupLocation : int { Manual = 0, CenterScreen = 1, CenterOwner = 2, }
}
namespace System.Windows {
public enum WindowState : int { Normal = unchecked((int)0), Minimized = unchecked((int)1), Maximized = unchecked((int)2), }
}
namespace System.Windows.Controls {
public class UIElementCollection : global::System.Collections.Generic.List<global::System.Windows.UIElement> {
  public new int Add(global::System.Windows.UIElement element) { base.Add(element); return Count - 1; }
}
}
namespace System.Windows {
public sealed class MessageBox {
  /// <summary>
  /// Every argument is ignored here, unlike WPF, which shows the box and waits for the user's
  /// choice.
  /// </summary>
  public static global::System.Windows.MessageBoxResult Show(string messageBoxText, string caption, global::System.Windows.MessageBoxButton button, global::System.Windows.MessageBoxImage icon) { return global::System.Windows.MessageBoxResult.None; }
}
}
namespace System.Windows {
public static class SystemParameters {
  /// <summary>
  /// Both drag thresholds are 0 here, where WPF gives the system's settings, so code that compares
  /// a pointer movement against them treats even the smallest move as past the threshold.
  /// </summary>
  public static double MinimumHorizontalDragDistance { get { return 0; } }
  public static double MinimumVerticalDragDistance { get { return 0; } }
}
}
