/*
 * Wraps a request as a string payload plus a token string.
 */
namespace IXBENO.Mobile.Service.Models
{
    public class BaseRequest<T>
    {
        public string Payload { get; set; }
        public string Token { get; set; }
    }
}
