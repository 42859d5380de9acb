/*
 * Dialog that asks the user to enroll the device. Enroll closes it with DialogResult true and
 * Cancel with false, so a caller of ShowDialog receives the choice. The terms-of-use link points
 * at the URI passed to the constructor.
 */
using System;
using System.Windows;
using System.Windows.Navigation;
using System.Diagnostics;
using Dazzle.AppMonitor.WpfUi.Windows.DeviceEnrollment.DeviceEnrollmentRes;
using BrandingHelperUI;

namespace Dazzle.AppMonitor.WpfUi.Windows.DeviceEnrollment
{
    public partial class DeviceEnrollment : Window
    {
        private string _uri;

        public DeviceEnrollment(string uri)
        {
            _uri = uri;
            DataContext = this;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            InitializeComponent();
            BrandingHelperUI.BrandingHelperUI.ApplyBranding(this, true, false);
        }

        private void Enroll_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            EnrollButton.Focus();
            // The link target is set on Loaded, after InitializeComponent has created
            // TermsOfUseLink. An invalid URI string throws UriFormatException here.
            TermsOfUseLink.NavigateUri = new Uri(_uri);
        }

        private void TermsOfUseLink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // Starts a process for the link's absolute URI and marks the event handled.
            Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri));
            e.Handled = true;
        }
    }
}
