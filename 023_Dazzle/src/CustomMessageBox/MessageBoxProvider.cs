/*
 * Routes every message-box request through one private helper that traces the request, hands it to
 * the assignable ProviderImpl when one is set and otherwise to the standard WPF MessageBox, then
 * traces and returns the chosen button. The public overloads differ only in which arguments they
 * pass as null or fixed defaults. ProviderImpl is static state shared by all callers, so assigning
 * it changes how every later box is shown.
 */
using Dazzle.Logger;
using System.Windows;

#nullable disable
namespace Dazzle.CustomMessageBox
{
  public static class MessageBoxProvider
  {
    /// <summary>
    /// While this stays null, boxes go to the WPF fallback, which uses only the title, message,
    /// button set and image; the window, accept button text and custom icon are then unused.
    /// </summary>
    public static IMessageBoxProvider ProviderImpl { get; set; }

    private static MessageBoxResult _Show(
      Window window,
      string title,
      string message,
      string acceptButtonText,
      MessageBoxButton messageBoxButton,
      MessageBoxImage messageBoxImage,
      string customIconPath,
      bool topMost)
    {
      Tracer.UI.Trace("ShowMessageBox TopMost={0} title={1} message={2}", (object) topMost, (object) title, (object) message);
      MessageBoxResult messageBoxResult;
      if (MessageBoxProvider.ProviderImpl != null)
      {
        messageBoxResult = MessageBoxProvider.ProviderImpl.Show(window, title, message, acceptButtonText, messageBoxButton, messageBoxImage, customIconPath, false);
      }
      else
      {
        // A null or empty title is replaced by BrandingHelper.BrandName as the caption, so the
        // overloads that pass no title still show a caption in the fallback path.
        messageBoxResult = string.IsNullOrEmpty(title) ? System.Windows.MessageBox.Show(message, BrandingHelper.BrandingHelper.BrandName, messageBoxButton, messageBoxImage) : System.Windows.MessageBox.Show(message, title, messageBoxButton, messageBoxImage);
      }
      Tracer.UI.Trace("MessageBoxResult :{0}", (object) messageBoxResult);
      return messageBoxResult;
    }

    public static MessageBoxResult Show(
      string title,
      string message,
      MessageBoxButton messageBoxButton,
      MessageBoxImage messageBoxImage)
    {
      return MessageBoxProvider._Show((Window) null, title, message, (string) null, messageBoxButton, messageBoxImage, (string) null, false);
    }

    public static MessageBoxResult Show(
      Window window,
      string title,
      string message,
      MessageBoxButton messageBoxButton,
      MessageBoxImage messageBoxImage)
    {
      return MessageBoxProvider._Show(window, title, message, (string) null, messageBoxButton, messageBoxImage, (string) null, false);
    }

    /// <summary>
    /// Shows an OK box with the Asterisk image; the result is discarded.
    /// </summary>
    public static void Show(string message)
    {
      MessageBoxProvider._Show((Window) null, (string) null, message, (string) null, MessageBoxButton.OK, MessageBoxImage.Asterisk, (string) null, false);
    }

    public static MessageBoxResult Show(
      string message,
      MessageBoxButton messageBoxButton,
      MessageBoxImage messageBoxImage)
    {
      return MessageBoxProvider._Show((Window) null, (string) null, message, (string) null, messageBoxButton, messageBoxImage, (string) null, false);
    }

    /// <summary>
    /// Identical to the three-argument Show except that _Show receives true for topMost.
    /// </summary>
    public static MessageBoxResult ShowTopMost(
      string message,
      MessageBoxButton messageBoxButton,
      MessageBoxImage messageBoxImage)
    {
      return MessageBoxProvider._Show((Window) null, (string) null, message, (string) null, messageBoxButton, messageBoxImage, (string) null, true);
    }

    public static MessageBoxResult Show(
      Window window,
      string message,
      MessageBoxButton messageBoxButton,
      MessageBoxImage messageBoxImage)
    {
      return MessageBoxProvider._Show(window, (string) null, message, (string) null, messageBoxButton, messageBoxImage, (string) null, false);
    }

    public static MessageBoxResult Show(
      string title,
      string message,
      string acceptButtonText,
      MessageBoxButton messageBoxButton,
      MessageBoxImage messageBoxImage,
      string customIconPath)
    {
      return MessageBoxProvider._Show((Window) null, title, message, acceptButtonText, messageBoxButton, messageBoxImage, customIconPath, false);
    }
  }
}
