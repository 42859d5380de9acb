// Stand-in for SHDocVw.WebBrowser, the IE ActiveX control's COM interface; no member is called.
namespace SHDocVw
{
    public interface WebBrowser
    {
    }
}
