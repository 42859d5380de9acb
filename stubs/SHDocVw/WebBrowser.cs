// Stand-in for SHDocVw.WebBrowser, the IE ActiveX control's COM interface, with the two DWebBrowserEvents2 events
// 006's WebControl attaches (BeforeNavigate2, FileDownload); no member is called.
namespace SHDocVw
{
    public delegate void DWebBrowserEvents2_BeforeNavigate2EventHandler(object pDisp, ref object URL, ref object Flags,
        ref object TargetFrameName, ref object PostData, ref object Headers, ref bool Cancel);

    public delegate void DWebBrowserEvents2_FileDownloadEventHandler(bool ActiveDocument, ref bool Cancel);

    public interface WebBrowser
    {
        event DWebBrowserEvents2_BeforeNavigate2EventHandler BeforeNavigate2;
        event DWebBrowserEvents2_FileDownloadEventHandler FileDownload;
    }
}
