/*
 * Two Button subclasses that add no members; SaveAndCloseButton in UIHelpers creates
 * ButtonTitilliumBold.
 */
using Xamarin.Forms;

namespace IXBENO.Mobile.CustomControls
{
    public class ButtonTitillium : Button
    {

    }
    public class ButtonTitilliumBold : Button
    {

    }
}
