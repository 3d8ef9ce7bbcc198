// Part of the stand-in for the outside library Smith.WPF.HtmlEditor: the MSHTML (Internet Explorer
// document) COM interfaces that the editor and the program use, declared once here.
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace mshtml
{
    /// <summary>
    /// The stub declares only four of the real DispHTMLDocument interface's many members. Because
    /// the interface is dispatch-only, each call goes through IDispatch by its DispId, so the other
    /// members cannot be reached through this stub.
    /// </summary>
    [Guid("3050F55F-98B5-11CF-BB82-00AA00BDCE0B")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [ComImport]
    public interface DispHTMLDocument
    {

        [DispId(1004)]
        IHTMLElement body
        {
            [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
            [DispId(1004)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }

        [DispId(1012)]
        string title
        {
            [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
            [DispId(1012)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
            [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
            [DispId(1012)]
            [param: MarshalAs(UnmanagedType.BStr)]
            set;
        }

        [DispId(1011)]
        IHTMLElementCollection images
        {
            [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
            [DispId(1011)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }

        [DispId(1056)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.IDispatch)]
        object open(
            [Optional]
            [DefaultParameterValue("text/html")]
            [In]
            [MarshalAs(UnmanagedType.BStr)] string url,
            [Optional]
            [In]
            [MarshalAs(UnmanagedType.Struct)] object name,
            [Optional]
            [In]
            [MarshalAs(UnmanagedType.Struct)] object features,
            [Optional]
            [In]
            [MarshalAs(UnmanagedType.Struct)] object replace);

    }
}
