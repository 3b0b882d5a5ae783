/*
 * Result of a login: whether it succeeded, a response text, an auth token, and the user's name,
 * ID, store and store province.
 */
namespace IXBENO.Mobile.Service.Models
{
    public class LoginResponse
    {
        public bool IsAuthenticated { get; set; }
        public string AuthenticationResponse { get; set; }
        public string AuthToken { get; set; }
        public string UserName { get; set; }
        public int UserId { get; set; }
        public int StoreId { get; set; }
        public int StoreProvinceId { get; set; }
        public string StoreProvince { get; set; }
    }
}
