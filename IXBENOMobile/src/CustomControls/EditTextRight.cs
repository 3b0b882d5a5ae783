/*
 * Entry subclass with no added members; only its type sets it apart.
 */
using Xamarin.Forms;

namespace IXBENO.Mobile.CustomControls
{
    public class EditTextRight : Entry
    {
    }
}
