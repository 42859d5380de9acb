// Stand-in for mshtml.IHTMLDocument2, the IE document's COM interface: the members 006 reads.
using System.Runtime.InteropServices;

namespace mshtml
{
    [ComImport, Guid("332C4425-26CB-11D0-B483-00C04FD90119"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IHTMLDocument2
    {
        [DispId(1025)]
        string url { get; set; }

        [DispId(1012)]
        string title { get; set; }
    }
}
