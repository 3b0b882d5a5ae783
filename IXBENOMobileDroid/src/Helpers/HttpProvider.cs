using System.Net;
using IXBENO.Mobile.Helpers;

namespace IXBENO.Mobile.Droid.Helpers
{
	/// <summary>
	/// A plain GET; the caller reads and disposes the response.
	/// </summary>
	public class HttpProvider : IHttpProvider
	{
		public WebResponse GetWebResponse(string url)
		{
			var request = WebRequest.Create(url);
			request.Method = "GET";
			return request.GetResponse();
		}
	}
}
