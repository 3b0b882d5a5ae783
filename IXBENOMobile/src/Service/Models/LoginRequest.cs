/*
 * Login credentials, a username and a password, sent with a token.
 */
namespace IXBENO.Mobile.Service.Models
{
    public class LoginRequest
    {
        public string Username { get; set; }
        public string Password { get; set; }
        public string Token { get; set; }
    }
}
