/*
 * A list view subclass that adds nothing to ListView.
 */
using Xamarin.Forms;

namespace IXBENO.Mobile.CustomControls
{
    public class List : ListView
    {
        public List()
        {
        }
    }
}
