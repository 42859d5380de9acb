using System.Collections.ObjectModel;
using System.ComponentModel;
using Dazzle.Model;

namespace Dazzle.AppMonitor.WpfUi
{
    /// <summary>
    /// What the native picker lists.
    /// </summary>
    public enum ViewType
    {
        Apps
    }

    /// <summary>
    /// The state of a list of search results.
    /// </summary>
    public enum ListState
    {
        ResourcesLoaded
    }

    /// <summary>
    /// Whether the first-use loading window has been shown, and what became of it.
    /// </summary>
    public enum LoadUIState
    {
        None,
        Unshown,
        Shown,
        Hidden
    }

    /// <summary>
    /// Bits of Config.SelfServiceFlags.
    /// </summary>
    public static class SSInit
    {
        /// <summary>
        /// One process serves the user for the whole session: closing the picker only hides it.
        /// </summary>
        public const int FSingleInstanceProcess = 8;
    }

    /// <summary>
    /// A store as the native picker lists it.
    /// </summary>
    public interface IUiProvider
    {
        IProvider Provider { get; }
    }

    public class UiProvider : IUiProvider
    {
        public UiProvider(IProvider provider)
        {
            Provider = provider;
        }

        public IProvider Provider { get; }
    }

    /// <summary>
    /// An entry of a resource list that stands for a message rather than a resource.
    /// </summary>
    public interface IMarker
    {
    }

    /// <summary>
    /// A category of the native picker's tree; selecting it shows its resources.
    /// </summary>
    public class ResourceCategory : INotifyPropertyChanged
    {
        private bool _isSelected;

        public event PropertyChangedEventHandler PropertyChanged;

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                if (_isSelected != value)
                {
                    _isSelected = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsSelected"));
                }
            }
        }
    }

    public class AllApplicationsCategory : ResourceCategory
    {
    }

    public class FeaturedCategory : ResourceCategory
    {
    }

    public class DazzleHomePageCategory : ResourceCategory
    {
    }

    public class StartMenuCategory : ResourceCategory
    {
    }

    /// <summary>
    /// A folder of a store's tree; a folder with sub-folders is drawn as a folder line.
    /// </summary>
    public class StoreTreeCategory : ResourceCategory
    {
        public StoreTreeCategory Parent { get; set; }

        public ObservableCollection<StoreTreeCategory> Categories { get; } = new ObservableCollection<StoreTreeCategory>();

        public bool folderCat { get; set; }

        /// <summary>
        /// The last part of the category's path, and the path ("A\B") its resources publish.
        /// </summary>
        public string Name { get; set; }

        public string Path { get; set; }
    }
}
