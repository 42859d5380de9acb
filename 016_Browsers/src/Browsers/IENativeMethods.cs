/*
 * Declares the COM types used to customise the WebBrowser control's document. A host object
 * implements IDocHostUIHandler and is handed to the document through ICustomDoc.SetUIHandler. The
 * document then calls back into the host for context menus, host information, keys, drop targets,
 * URL translation and the script external object. PreserveSig makes each handler method return its
 * HRESULT as a uint instead of throwing.
 */
using System;
using System.Runtime.InteropServices;

/// <summary>
/// COM declarations of the legacy IE control's document host: the host implements
/// IDocHostUIHandler and hands itself to the document through ICustomDoc.
/// </summary>
public static class IENativeMethods
{
    /// <summary>
    /// Sequential layout keeps the fields in declared order so they match the native structure.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct POINT
    {
        public int x;
        public int y;
    }

    /// <summary>
    /// A class rather than a struct, so ResizeBorder receives it by reference.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public class COMRECT
    {
        public int left;
        public int top;
        public int right;
        public int bottom;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct DOCHOSTUIINFO
    {
        public int cbSize;
        public int dwFlags;
        public int dwDoubleClick;
        public IntPtr pchHostCss;
        public IntPtr pchHostNS;
    }

    /// <summary>
    /// The methods must stay in exactly this order, because COM calls them by slot position, not by
    /// name.
    /// </summary>
    [ComImport, Guid("BD3F23C0-D43E-11CF-893B-00AA00BDCE1A"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IDocHostUIHandler
    {
        [PreserveSig] uint ShowContextMenu(int dwID, POINT pt, [MarshalAs(UnmanagedType.IUnknown)] object pcmdtReserved, [MarshalAs(UnmanagedType.IDispatch)] object pdispReserved);
        [PreserveSig] uint GetHostInfo(ref DOCHOSTUIINFO info);
        [PreserveSig] uint ShowUI(int dwID, object activeObject, object commandTarget, object frame, object doc);
        [PreserveSig] uint HideUI();
        [PreserveSig] uint UpdateUI();
        [PreserveSig] uint EnableModeless(bool fEnable);
        [PreserveSig] uint OnDocWindowActivate(bool fActivate);
        [PreserveSig] uint OnFrameWindowActivate(bool fActivate);
        [PreserveSig] uint ResizeBorder(COMRECT rect, object doc, bool fFrameWindow);
        [PreserveSig] uint TranslateAccelerator(ref System.Windows.Forms.Message msg, ref Guid group, int nCmdID);
        [PreserveSig] uint GetOptionKeyPath([Out, MarshalAs(UnmanagedType.LPArray)] string[] pbstrKey, int dw);
        [PreserveSig] uint GetDropTarget(object pDropTarget, out object ppDropTarget);
        [PreserveSig] uint GetExternal([MarshalAs(UnmanagedType.IDispatch)] out object ppDispatch);
        [PreserveSig] uint TranslateUrl(int dwTranslate, [MarshalAs(UnmanagedType.LPWStr)] string strURLIn, [MarshalAs(UnmanagedType.LPWStr)] out string pstrURLOut);
        [PreserveSig] uint FilterDataObject(System.Runtime.InteropServices.ComTypes.IDataObject pDO, out System.Runtime.InteropServices.ComTypes.IDataObject ppDORet);
    }

    [ComImport, Guid("3050F3F0-98B5-11CF-BB82-00AA00BDCE0B"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ICustomDoc
    {
        /// <summary>
        /// Without PreserveSig, a failing HRESULT from SetUIHandler is raised as an exception.
        /// </summary>
        void SetUIHandler(IDocHostUIHandler pUIHandler);
    }
}
