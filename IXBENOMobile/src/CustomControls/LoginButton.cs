/*
 * A button subclass that adds no behaviour to Button.
 */
using Xamarin.Forms;

namespace IXBENO.Mobile.CustomControls
{
    public class LoginButton : Button
    {
        public LoginButton()
        {
        }
    }
}
