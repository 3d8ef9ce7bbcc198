// Part of the stand-in for the outside library Smith.WPF.HtmlEditor: the MSHTML (Internet Explorer
// document) COM interfaces that the editor and the program use, declared once here.
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace mshtml
{
    /// <summary>
    /// Only src is declared; members left out are not reachable through this interface.
    /// </summary>
    [Guid("3050F240-98B5-11CF-BB82-00AA00BDCE0B")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [ComImport]
    public interface IHTMLImgElement
    {

        /// <summary>
        /// Reading src may return a resolved absolute URL rather than the attribute text as
        /// written.
        /// </summary>
        [DispId(1003)]
        string src
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.BStr)]
            [DispId(1003)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1003)]
            [param: In]
            [param: MarshalAs(UnmanagedType.BStr)]
            set;
        }

    }
}
