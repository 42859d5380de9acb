/*
 * Builds a MessageBoxViewModel from the standard WPF MessageBoxButton and MessageBoxImage values,
 * so a custom dialog can stand in for MessageBox. Small switch helpers map the button choice to
 * texts, visibilities and commands. The commands are attached only after the model exists, because
 * their lambdas set the result on that same model. The shorter overload forwards to the longer one
 * with no custom icon path.
 */
using Dazzle.AppMonitor.WpfUi.ViewModel;
using Dazzle.AppMonitor.WpfUi.WpfAppPickerRes;
using System.Windows;
using System.Windows.Input;

namespace Dazzle.AppMonitor.WpfUi.Windows.CustomMessageBox
{
    public static class MessageBoxViewModelBuilder
    {
        public static MessageBoxViewModel BuildModel(string title, string message, string acceptButtonText, MessageBoxButton buttons, MessageBoxImage messageBoxImage)
        {
            return BuildModel(title, message, acceptButtonText, buttons, messageBoxImage, null);
        }

        /// <summary>
        /// Worked case: for YesNoCancel the accept text is Yes, the reject text is No and both
        /// buttons are visible, Cancel is visible, and RejectIsCancel is false.
        /// </summary>
        public static MessageBoxViewModel BuildModel(string title, string message, string acceptButtonText, MessageBoxButton buttons, MessageBoxImage messageBoxImage, string customIconPath)
        {
            // A non-null acceptButtonText overrides the default text; null falls back to the OK or
            // Yes resource text.
            var mbvModel = new MessageBoxViewModel()
            {
                AcceptButtonText = acceptButtonText ?? GetAcceptText(buttons),
                CancelButtonText = GetCancelText(),
                CancelButtonVisibility = GetCancelVisibility(buttons),
                TitleMessage = title,
                Message = message,
                MessageIconType = GetMessageBoxImage(messageBoxImage),
                CustomIconPath = customIconPath,
                RejectIsCancel = GetRejectIsCancel(buttons),
                RejectButtonText = GetRejectText(buttons),
                RejectButtonVisibility = GetRejectVisibility(buttons),
            };

            // The commands close over mbvModel, so they can only be built once the instance
            // exists. Running one calls SetResult with OK, Yes or No.
            mbvModel.AcceptCommand = GetAcceptCommand(mbvModel, buttons);
            mbvModel.RejectCommand = GetRejectCommand(mbvModel, buttons);

            return mbvModel;
        }

        /// <summary>
        /// Only Warning and Error get their own icon; Question, None and any other value show the
        /// Information icon.
        /// </summary>
        private static MessageBoxIconType GetMessageBoxImage(MessageBoxImage messageBoxImage)
        {
            switch (messageBoxImage)
            {
                case MessageBoxImage.Warning:
                    return MessageBoxIconType.Warning;
                case MessageBoxImage.Error:
                    return MessageBoxIconType.Error;
                default:
                    return MessageBoxIconType.Information;
            }
        }
        /// <summary>
        /// OK and OKCancel accept with OK, YesNo and YesNoCancel accept with Yes, and any other
        /// value gets no command.
        /// </summary>
        private static ICommand GetAcceptCommand(MessageBoxViewModel viewModel, MessageBoxButton buttons)
        {
            switch (buttons)
            {
                case MessageBoxButton.OKCancel:
                case MessageBoxButton.OK:
                    return new DelegateCommand(() => viewModel.SetResult(MessageBoxResult.OK));
                case MessageBoxButton.YesNo:
                case MessageBoxButton.YesNoCancel:
                    return new DelegateCommand(() => viewModel.SetResult(MessageBoxResult.Yes));
                default:
                    return null;
            }
        }

        private static string GetAcceptText(MessageBoxButton buttons)
        {
            switch (buttons)
            {
                case MessageBoxButton.OKCancel:
                case MessageBoxButton.OK:
                    return Resource.MessageBox_OK;
                case MessageBoxButton.YesNo:
                case MessageBoxButton.YesNoCancel:
                    return Resource.MessageBox_Yes;
                default:
                    return null;
            }
        }


        /// <summary>
        /// Cancel text is set for every choice, but GetCancelVisibility hides the button unless the
        /// choice includes Cancel.
        /// </summary>
        private static string GetCancelText()
        {
            return Resource.MessageBox_Cancel;
        }


        private static Visibility GetCancelVisibility(MessageBoxButton buttons)
        {
            switch (buttons)
            {
                case MessageBoxButton.OKCancel:
                case MessageBoxButton.YesNoCancel:
                    return Visibility.Visible;
                default:
                    return Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Only choices that have a No button get a reject command; OK and OKCancel get null.
        /// </summary>
        private static ICommand GetRejectCommand(MessageBoxViewModel viewModel, MessageBoxButton buttons)
        {
            switch (buttons)
            {
                case MessageBoxButton.YesNo:
                case MessageBoxButton.YesNoCancel:
                    return new DelegateCommand(() => viewModel.SetResult(MessageBoxResult.No));
                default:
                    return null;
            }
        }
        private static string GetRejectText(MessageBoxButton buttons)
        {
            switch (buttons)
            {
                case MessageBoxButton.YesNo:
                case MessageBoxButton.YesNoCancel:
                    return Resource.MessageBox_No;

                default:
                    return null;
            }
        }

        private static Visibility GetRejectVisibility(MessageBoxButton buttons)
        {
            switch (buttons)
            {
                case MessageBoxButton.YesNo:
                case MessageBoxButton.YesNoCancel:
                    return Visibility.Visible;

                default:
                    return Visibility.Collapsed;
            }
        }

        /// <summary>
        /// True only for YesNo, where No is the only negative button. With YesNoCancel a separate
        /// Cancel button is shown.
        /// </summary>
        private static bool GetRejectIsCancel(MessageBoxButton buttons)
        {
            switch (buttons)
            {
                case MessageBoxButton.YesNo:
                    return true;

                default:
                    return false;
            }
        }
    }
}
