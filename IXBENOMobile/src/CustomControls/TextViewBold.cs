/*
 * A label subclass that adds nothing itself; the bold style is set by callers.
 */
using Xamarin.Forms;

namespace IXBENO.Mobile.CustomControls
{
    public class TextViewBold : Label
    {
        public TextViewBold()
        {
        }
    }
}
