// Part of the stand-in for the outside library Smith.WPF.HtmlEditor: the MSHTML (Internet Explorer
// document) COM interfaces that the editor and the program use, declared once here.
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace mshtml
{
    /// <summary>
    /// Only setAttribute is declared, reached through IDispatch by its DispId.
    /// </summary>
    [Guid("3050F25E-98B5-11CF-BB82-00AA00BDCE0B")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [ComImport]
    public interface IHTMLStyle
    {
        [DispId(-2147417611)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        void setAttribute([In][MarshalAs(UnmanagedType.BStr)] string strAttributeName, [In][MarshalAs(UnmanagedType.Struct)] object AttributeValue, [In] int lFlags = 1);
    }
}
