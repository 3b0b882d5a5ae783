/*
 * Adds nothing to NavigationPage; MenuPage passes its type to the bar colour lookup.
 */
using Xamarin.Forms;

namespace IXBENO.Mobile.Pages
{
    public class NavigationPageWithoutIcon : NavigationPage
    {
        public NavigationPageWithoutIcon(Page p) : base(p)
        {
        }
    }
}
