/*
 * Declares a single call that returns the web response for a URL.
 */
using System.Net;

namespace IXBENO.Mobile.Helpers
{
    public interface IHttpProvider
    {
        WebResponse GetWebResponse(string url);
    }
}
