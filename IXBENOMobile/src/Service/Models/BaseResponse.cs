/*
 * Wraps a reply as a success flag, a message and a string payload.
 */
namespace IXBENO.Mobile.Service.Models
{
    public class BaseResponse<T>
    {
        public bool IsSuccess { get; set; }
        public string Message { get; set; }
        public string Payload { get; set; }
    }
}
