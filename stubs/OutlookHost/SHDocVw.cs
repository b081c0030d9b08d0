// Stand-in for the Internet Explorer browser interop (SHDocVw): the WebBrowser type, which the
// add-in names only as a field type.
namespace SHDocVw
{
    public interface WebBrowser
    {
    }
}
