/*
 * A WPF control that shows one WebClient download: the file name, an icon for the file type, a
 * progress bar, status text, a cancel button, and opening the file on a mouse press once the
 * download succeeds. InitializeDownloadButton must be called first. It stores the client and path
 * and picks a display unit from the total size. After that, progress events go to
 * UpdateProgressBar and the completion event goes to DownloadCompleted. UpdateProgressBar shows
 * the received size in the chosen unit and estimates the time left from per-event byte and time
 * samples. DownloadCompleted writes the final text and hides the progress parts, and on success it
 * enables opening the file.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Interop;
using System.Windows.Input;
using System.ComponentModel;
using System.Diagnostics;
using System.Net;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using Dazzle.Logger;

namespace Dazzle.AppMonitor.WpfUi.UserControls
{
    /// <summary>
    /// Interaction logic for DownloadButton.xaml
    /// </summary>
    public partial class DownloadButton : UserControl
    {
        /// <summary>
        /// Holds the total size in m_SizeUnit, rounded to one decimal place and set once by
        /// InitializeDownloadButton.
        /// </summary>
        private decimal m_lTotalSizeToBeDownlaoded = 0;
        private SizeUnit m_SizeUnit;
        private string m_strFilePath = "";
        private bool m_bDownloadSucceeded = false;
        /// <summary>
        /// Holds the byte count from the previous progress event. UpdateProgressBar subtracts it to
        /// get each event's increment, and DownloadCompleted reports it.
        /// </summary>
        private long m_lTotalBytesReceived = 0;
        public WebClient m_client = null;
        /// <summary>
        /// Holds the time of the previous progress event. The first sample is measured from when
        /// the control was constructed.
        /// </summary>
        private DateTime lastProgressChange = DateTime.Now;
        /// <summary>
        /// The 5 is only an initial capacity. Both stacks grow with every event, so the averages
        /// cover all samples since the download started.
        /// </summary>
        private Stack<int> timeSatck = new Stack<int>(5);
        private Stack<long> byteSatck = new Stack<long>(5);
        public DownloadButton()
        {
            InitializeComponent();
        }

        public void InitializeDownloadButton(WebClient client, long lTotalBytesToBeDownlaoded, string strFilePath)
        {
            m_client = client;
            string strFileName = Path.GetFileName(strFilePath);
            string strFileExtension = Path.GetExtension(strFilePath);
            m_strFilePath = strFilePath;
            Tracer.Web.Trace("Download button initialized with target file path : {0}", strFilePath);

            // Picks the largest unit that keeps the value at least 1. For example, 5,000,000 bytes
            // lies between 1 MiB and 1 GiB, so it becomes 5,000,000 / 1,048,576 ≈ 4.77, rounded to
            // 4.8 MB.
            if (lTotalBytesToBeDownlaoded < 1024)
            {
                m_lTotalSizeToBeDownlaoded = (decimal)lTotalBytesToBeDownlaoded;
                m_SizeUnit = SizeUnit.Bytes;
            }
            else if (lTotalBytesToBeDownlaoded >= 1024 && lTotalBytesToBeDownlaoded < (1024 * 1024))
            {
                m_lTotalSizeToBeDownlaoded = ((decimal)(lTotalBytesToBeDownlaoded) / 1024);
                m_lTotalSizeToBeDownlaoded = Math.Round(m_lTotalSizeToBeDownlaoded, 1);
                m_SizeUnit = SizeUnit.KB;
            }
            else if (lTotalBytesToBeDownlaoded >= (1024 * 1024) && lTotalBytesToBeDownlaoded < (1024 * 1024 * 1024))
            {
                m_lTotalSizeToBeDownlaoded = ((decimal)(lTotalBytesToBeDownlaoded) / (1024 * 1024));
                m_lTotalSizeToBeDownlaoded = Math.Round(m_lTotalSizeToBeDownlaoded, 1);
                m_SizeUnit = SizeUnit.MB;
            }
            else
            {
                m_lTotalSizeToBeDownlaoded = ((decimal)(lTotalBytesToBeDownlaoded) / (1024 * 1024 * 1024));
                m_lTotalSizeToBeDownlaoded = Math.Round(m_lTotalSizeToBeDownlaoded, 1);
                m_SizeUnit = SizeUnit.GB;
            }

            Document_Name.Text = strFileName;
            ProgressBar.Value = 0;
            // The icon is the shell's associated icon for this extension; see
            // LoadIconFromExtension.
            FileImage.Source = LoadIconFromExtension(strFileExtension);
        }

        public void DownloadCompleted(AsyncCompletedEventArgs e)
        {
            // Cancelled and failed downloads always report MB, whatever m_SizeUnit is, using the
            // byte count from the last progress event. For example, 3,670,016 bytes shows as 3.5
            // MB.
            decimal lBytesReceived = ((decimal)(m_lTotalBytesReceived) / (1024 * 1024));
            lBytesReceived = Math.Round(lBytesReceived, 1);

            if (e.Cancelled)
            {
                Progress_Text.Text = lBytesReceived.ToString() + " MB-" + AMResource.Dwn_Stopped;
                Tracer.Web.Trace("Download has been cancelled for file : {0}", m_strFilePath);
            }
            else if (e.Error != null)
            {
                Progress_Text.Text = lBytesReceived.ToString() + " MB-" + AMResource.Dwn_Failed;
                Tracer.Web.Trace("Download has been failed for file : {0}", m_strFilePath);
            }
            else
            {
                // On success the text shows the full total in the chosen unit, not the last
                // received count.
                Progress_Text.Text = m_lTotalSizeToBeDownlaoded.ToString() + " " + m_SizeUnit.ToString();
                Tracer.Web.Trace("Download completed for file : {0}", m_strFilePath);
                m_bDownloadSucceeded = true;
            }

            Grid_ProgressBar.Visibility = System.Windows.Visibility.Collapsed;
            ProgressBar.Visibility = System.Windows.Visibility.Hidden;
            // Hiding the close button means the download can no longer be cancelled once it has
            // completed.
            Btn_Close.Visibility = System.Windows.Visibility.Hidden;
        }

        public void UpdateProgressBar(DownloadProgressChangedEventArgs e)
        {
            ProgressBar.Value = e.ProgressPercentage;

            // This MB value is replaced in every case of the switch below, which converts to the
            // unit chosen at initialization.
            decimal lBytesReceived = ((decimal)(e.BytesReceived) / (1024 * 1024));

            switch (m_SizeUnit)
            {
                case SizeUnit.Bytes:
                    lBytesReceived = ((decimal)(e.BytesReceived));
                    break;
                case SizeUnit.KB:
                    lBytesReceived = ((decimal)(e.BytesReceived) / (1024));
                    break;
                case SizeUnit.MB:
                    lBytesReceived = ((decimal)(e.BytesReceived) / (1024 * 1024));
                    break;
                case SizeUnit.GB:
                    lBytesReceived = ((decimal)(e.BytesReceived) / (1024 * 1024 * 1024));
                    break;
            }

            lBytesReceived = Math.Round(lBytesReceived, 1);
            long bytesDifference;
            // With no earlier count recorded, the whole first count is treated as this event's
            // increment.
            if (m_lTotalBytesReceived == 0)
            {
                m_lTotalBytesReceived = e.BytesReceived;
                bytesDifference = e.BytesReceived;
            }
            else
            {
                bytesDifference = e.BytesReceived - m_lTotalBytesReceived;
            }
            // The milliseconds since the previous event are paired with this event's byte
            // increment. The two stacks always stay the same length.
            timeSatck.Push((int)DateTime.Now.Subtract(lastProgressChange).TotalMilliseconds);
            byteSatck.Push(bytesDifference);
            // The estimate is average ms per event times remaining bytes over average bytes per
            // event, then divided by 1000 to give seconds. For example, 200 ms per 10,000 bytes with
            // 50,000 left gives 1000 / 1000 = 1.
            int estimatedRemainingTime = (int)Math.Ceiling((timeSatck.Average() * (e.TotalBytesToReceive - e.BytesReceived) / byteSatck.Average()) / 1000.0);

            // Up to 60 seconds is shown in seconds, and up to 3600 in whole minutes by integer
            // division (150 s shows 2). Anything longer is shown in whole hours.
            if (estimatedRemainingTime <= 60)
            {
                Progress_Text.Text = lBytesReceived.ToString() + "/" + m_lTotalSizeToBeDownlaoded.ToString() + " " + m_SizeUnit.ToString() + " " + estimatedRemainingTime.ToString() + " " + AMResource.Dwn_SecLeft; ;
            }
            else if (estimatedRemainingTime <= 3600)
            {
                Progress_Text.Text = lBytesReceived.ToString() + "/" + m_lTotalSizeToBeDownlaoded.ToString() + " " + m_SizeUnit.ToString() + " " + (estimatedRemainingTime / 60).ToString() + " " + AMResource.Dwn_MinLeft; ;
            }
            else
            {
                Progress_Text.Text = lBytesReceived.ToString() + "/" + m_lTotalSizeToBeDownlaoded.ToString() + " " + m_SizeUnit.ToString() + " " + (estimatedRemainingTime / 3600).ToString() + " " + AMResource.Dwun_HourLeft; ;
            }
            // These are updated after the estimate so that the next event measures its increment
            // and interval from this one.
            m_lTotalBytesReceived = e.BytesReceived;
            lastProgressChange = DateTime.Now;
        }

        ImageSource LoadIconFromExtension(string extension)
        {
            // A temporary file named "dummy" plus the extension is created and deleted only so
            // that its associated icon can be read.
            var dummyFileName = Path.GetTempPath() + string.Format("dummy{0}", extension);
            using (File.Create(dummyFileName))
            {
                // file is created so that associated icon could be retrieved
            }
            System.Drawing.Icon ico = System.Drawing.Icon.ExtractAssociatedIcon(dummyFileName);
            File.Delete(dummyFileName);
            // Converts the GDI icon into a WPF ImageSource through an HBITMAP.
            return Imaging.CreateBitmapSourceFromHBitmap(ico.ToBitmap().GetHbitmap(), IntPtr.Zero, Int32Rect.Empty,
            BitmapSizeOptions.FromEmptyOptions());
        }

        private void ProgressBar_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private void Btn_Close_Click(object sender, RoutedEventArgs e)
        {
            Tracer.Web.Trace("Initialte download cancellation for file : {0}", m_strFilePath);
            // WebClient then raises its completion event with Cancelled set, which
            // DownloadCompleted reports as stopped.
            m_client.CancelAsync();
        }

        private void Image_Close_MouseEnter(object sender, MouseEventArgs e)
        {
            // Swaps in the hover image for the cancel button; MouseLeave restores the normal
            // image.
            Image_Close.Source = new BitmapImage(new Uri("pack://application:,,,/SelfService;component/WpfUi/Images/dwn_cancel_hover.png"));
        }

        private void Image_Close_MouseLeave(object sender, MouseEventArgs e)
        {
            Image_Close.Source = new BitmapImage(new Uri("pack://application:,,,/SelfService;component/WpfUi/Images/dwn_cancel_normal.png"));
        }

        private void BtnGrid_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                BrushConverter fConvertor = new BrushConverter();
                // Releasing the button restores the hover colour after the darker pressed colour.
                BtnGrid.Background = (Brush)fConvertor.ConvertFrom("#E0E0E0");
            }
            catch (Exception)
            {

            }
        }

        private void BtnGrid_MouseEnter(object sender, MouseEventArgs e)
        {
            BrushConverter fConvertor = new BrushConverter();
            BtnGrid.Background = (Brush)fConvertor.ConvertFrom("#E0E0E0");
        }

        private void BtnGrid_MouseLeave(object sender, MouseEventArgs e)
        {
            BrushConverter fConvertor = new BrushConverter();
            BtnGrid.Background = (Brush)fConvertor.ConvertFrom("#ECECEB");
        }

        private void BtnGrid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                BrushConverter fConvertor = new BrushConverter();
                BtnGrid.Background = (Brush)fConvertor.ConvertFrom("#D4D4D4");
                // The file is opened only after a successful completion. Process.Start with a file
                // path opens it with its associated application, and any exception is logged
                // rather than thrown.
                if (m_bDownloadSucceeded)
                {
                    Tracer.Web.Trace("Initiate file open for file : {0}", m_strFilePath);
                    Process.Start(m_strFilePath);
                }
            }
            catch (Exception ex)
            {
                Tracer.Web.Error("Error in opening file : {0} with error message : {1}", m_strFilePath, ex.Message);
            }
        }
    }
}
