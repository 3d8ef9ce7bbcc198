using System.Runtime.InteropServices;

namespace mshtml
{
    /// <summary>
    /// The document object of the MSHTML type library: the members of DispHTMLDocument. It shares
    /// that interface's GUID, so its identity is named apart.
    /// </summary>
    [Guid("3050F55F-98B5-11CF-BB82-00AA00BDCE0B")]
    [TypeIdentifier("3050F1C5-98B5-11CF-BB82-00AA00BDCE0B", "mshtml.HTMLDocument")]
    [ComImport]
    public interface HTMLDocument : DispHTMLDocument
    {
    }
}
