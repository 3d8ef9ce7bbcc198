// Part of the stand-in for the outside library Smith.WPF.HtmlEditor: the MSHTML (Internet Explorer
// document) COM interfaces that the editor and the program use, declared once here.
using System.Runtime.InteropServices;

namespace mshtml
{
    /// <summary>
    /// The document object of the MSHTML type library: the members of DispHTMLDocument, under the
    /// same GUID.
    /// </summary>
    [Guid("3050F55F-98B5-11CF-BB82-00AA00BDCE0B")]
    [ComImport]
    public interface HTMLDocument : DispHTMLDocument
    {
    }
}
