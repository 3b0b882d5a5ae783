/*
 * Adds nothing to Button; it is a separate type, and PaddedButton in UIHelpers creates it.
 */
using Xamarin.Forms;

namespace IXBENO.Mobile.CustomControls
{
    public class ButtonRound : Button
    {

    }
}
