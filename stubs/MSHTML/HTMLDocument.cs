// Stand-in for the MSHTML interop types: the HTML document a WPF WebBrowser exposes as Document
// (only on Windows, through COM). Only the page body's text is read.
namespace MSHTML
{
    public interface IHTMLElement
    {
        string innerText { get; }
    }

    public interface HTMLDocument
    {
        IHTMLElement body { get; }
    }
}
