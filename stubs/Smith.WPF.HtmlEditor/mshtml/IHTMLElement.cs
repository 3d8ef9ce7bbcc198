// Part of the stand-in for the outside library Smith.WPF.HtmlEditor: the MSHTML (Internet Explorer
// document) COM interfaces that the editor and the program use, declared once here.
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace mshtml
{
    /// <summary>
    /// The GUID and DispIds must match the MSHTML type library; calls bind by these values, not by
    /// member names.
    /// </summary>
    [Guid("3050F1FF-98B5-11CF-BB82-00AA00BDCE0B")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [ComImport]
    public interface IHTMLElement
    {
        [DispId(-2147418038)]
        IHTMLStyle style
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.Interface)]
            [DispId(-2147418038)]
            get;
        }

        /// <summary>
        /// Setting this replaces the element's whole markup, and the new HTML is parsed by the
        /// browser engine.
        /// </summary>
        [DispId(-2147417086)]
        string innerHTML
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.BStr)]
            [DispId(-2147417086)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(-2147417086)]
            [param: In]
            [param: MarshalAs(UnmanagedType.BStr)]
            set;
        }
    }
}
