/*
 * Code-behind for a loading window: on construction it applies branding and shows a local HTML
 * loading page in LoadingBrowser, while LoadState just stores a value for callers.
 */
using System;
using System.Windows;
using BrandingHelperUI;
using BrandingHelper;
using Dazzle.Logger;

namespace Dazzle.AppMonitor.WpfUi
{
  /// <summary>
  /// Interaction logic for LoadingWindow.xaml
  /// </summary>
  public partial class LoadingWindow : Window
  {
    LoadUIState loadState;
    public LoadingWindow()
    {
      InitializeComponent();
      BrandingHelperUI.BrandingHelperUI.ApplyBranding(this, true, false);

      // The co-branding type swaps in loading_cobranding.html from the same install directory.
      string loadHtml = Config.AnthemInstallDirectory + "\\loading.html";
      if (BrandingHelper.BrandingHelper.RebrandingType == BrandingHelper.BrandingHelper.BrandingType_CoBranding)
          loadHtml = Config.AnthemInstallDirectory + "\\loading_cobranding.html";
      LoadingBrowser.Navigate(new Uri(loadHtml));

    }

    public LoadUIState LoadState
    {
      get { return loadState; }
      set { loadState = value; }
    }
  }
}
