using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Dazzle.Model;

namespace Dazzle.AppMonitor.WpfUi
{
    /// <summary>
    /// The native picker: search box, search results, My Apps and the canvases the flying icons
    /// cross.
    /// </summary>
    public partial class AppPickerControl : UserControl, IDisposable
    {
        public AppPickerControl()
        {
            InitializeComponent();
            // The fade is begun without a containing element, so its target is set here.
            Storyboard.SetTarget(((Storyboard)Resources["FadeInIconsView"]).Children[0], UserControl);
        }

        public RuntimeViewModel ViewModel
        {
            get { return DataContext as RuntimeViewModel; }
            set { DataContext = value; }
        }

        /// <summary>
        /// A store tile's subscribe button: the app's icon flies to My Apps, then it is subscribed.
        /// </summary>
        private void FlySubscribe(object sender, RoutedEventArgs e)
        {
            var tile = (FrameworkElement)sender;
            ViewModel.FlySubscribe((IResource)tile.DataContext, tile, false);
        }

        public void setGreenBubbleBackground()
        {
            LayoutRoot.Background = (Brush)Resources["GreenBubbleBackground"];
        }

        public void setX1Background()
        {
            LayoutRoot.Background = (Brush)Resources["X1Background"];
        }

        public void Dispose()
        {
            DataContext = null;
        }
    }
}
