using System.Collections.ObjectModel;
using System.Windows;
using Dazzle.AppMonitor.WpfUi.Windows.CustomMessageBox;
using Dazzle.Model;

namespace Dazzle.AppMonitor.WpfUi.Windows.ResourceMessageBox
{
    /// <summary>
    /// Bound by the dialog; every setter raises change notification, so edits after construction
    /// update the open window.
    /// </summary>
    public class ResourceMessageBoxData : ObservableBase
    {
        #region Properties

        private string _windowTitle;
        /// <summary>
        /// The Title text displayed at the top of the window
        /// </summary>
        public string WindowTitle
        {
            get { return _windowTitle; }
            set { SetProperty(ref _windowTitle, value); }
        }

        private string _messageTitle;
        /// <summary>
        /// The Message displayed in the Message Box
        /// </summary>
        public string MessageTitle
        {
            get { return _messageTitle; }
            set { SetProperty(ref _messageTitle, value); }
        }

        private string _message;
        /// <summary>
        /// The Content displayed in the Message Box
        /// </summary>
        public string Message
        {
            get { return _message; }
            set { SetProperty(ref _message, value); }
        }

        private MessageBoxIconType _messageIconType;
        /// <summary>
        /// The icon of the message, all icons are provided in AppMonitor.WpfUi.Windows.CustomMessageBox.MessageBoxIconType
        /// </summary>
        public MessageBoxIconType MessageIconType
        {
            get { return _messageIconType; }
            // Also notifies MessageIconSourceString, the derived value the image binds to; without
            // it the icon would not change.
            set
            {
                if (_messageIconType != value)
                {
                    _messageIconType = value;
                    NotifyPropertyChanged("MessageIconType");
                    // Raised without an equality check, because the computed value has no backing
                    // field to compare.
                    NotifyPropertyChanged_NoCheck("MessageIconSourceString");
                }
            }
        }

        /// <summary>
        /// The properties above will bind the properties from the xaml, just like updating the UI
        /// the aim of MessageIconSourceString is providing the source string of MessageIcon
        /// </summary>
        public string MessageIconSourceString { get { return _messageIconType.GetSourceString(); } }

        private string _resourceListMessage;
        /// <summary>
        /// The Message displayed above the resource list
        /// </summary>
        public string ResourceListMessage
        {
            get { return _resourceListMessage; }
            set { SetProperty(ref _resourceListMessage, value); }
        }

        private string _resourceListMessage2;
        /// <summary>
        /// The Second Message displayed above a second resource list
        /// </summary>
        public string ResourceListMessage2
        {
            get { return _resourceListMessage2; }
            set { SetProperty(ref _resourceListMessage2, value); }
        }

        private string _confirmText;
        /// <summary>
        /// The Text displayed on the Confirm/OK button
        /// </summary>
        public string ConfirmText
        {
            get { return _confirmText; }
            set { SetProperty(ref _confirmText, value); }
        }

        private string _cancelText;
        /// <summary>
        /// The Text displayed on the Cancel button
        /// </summary>
        public string CancelText
        {
            get { return _cancelText; }
            set { SetProperty(ref _cancelText, value); }
        }

        private string _checkBoxText;
        /// <summary>
        /// The Text displayed next to the check box
        /// </summary>
        public string CheckBoxText
        {
            get { return _checkBoxText; }
            set
            {
                // ShowCheckBoxText is notified on every set, even when the text does not change.
                SetProperty(ref _checkBoxText, value);
                NotifyPropertyChanged_NoCheck("ShowCheckBoxText");
            }
        }

        /// <summary>
        /// Null and empty both hide the checkbox, which makes CheckBoxChecked return null.
        /// </summary>
        public bool ShowCheckBoxText { get { return !string.IsNullOrEmpty(CheckBoxText); } }

        /// <summary>
        /// Message never notifies this, so a later change from empty to text leaves the line hidden
        /// until the binding is refreshed.
        /// </summary>
        public bool ShowMessageText { get { return !string.IsNullOrEmpty(Message); } }

        private ObservableCollection<IResource> _resources = new ObservableCollection<IResource>();
        /// <summary>
        /// The collection of Updated Resources displayed in the Content box
        /// </summary>
        public ObservableCollection<IResource> Resources
        {
            get { return _resources; }
            set
            {
                // Compares references only, so swapping in a different collection with the same
                // items still notifies.
                if (_resources != value)
                {
                    _resources = value;
                    NotifyPropertyChanged("Resources");
                }
            }
        }

        private ObservableCollection<IResource> _resources2 = new ObservableCollection<IResource>();
        /// <summary>
        /// The second collection of Updated Resources displayed in the Content box
        /// </summary>
        public ObservableCollection<IResource> Resources2
        {
            get { return _resources2; }
            set
            {
                if (_resources2 != value)
                {
                    _resources2 = value;
                    NotifyPropertyChanged("Resources2");
                }
            }
        }

        /// <summary>
        /// The default is Visible (enum value 0), so the second list shows unless a caller sets it
        /// otherwise; every factory here does.
        /// </summary>
        private Visibility _resources2Visibility;
        /// <summary>
        /// Enable toggling of the visibility of the second resource list
        /// </summary>
        public Visibility Resources2Visibility
        {
            get { return _resources2Visibility; }
            set
            {
                if (_resources2Visibility != value)
                {
                    _resources2Visibility = value;
                    NotifyPropertyChanged("Resources2Visibility");
                }
            }
        }

        /// <summary>
        /// Null keeps the width from the XAML; it is read only once, in the dialog constructor, so
        /// changing it later does not resize the window.
        /// </summary>
        private double? _widthOverride;
        /// <summary>
        /// SF-2473 The dialog is not centered according to the main window
        /// </summary>
        public double? WidthOverride
        {
            get { return _widthOverride; }
            set { SetProperty(ref _widthOverride, value); }
        }
        #endregion
    }
}
