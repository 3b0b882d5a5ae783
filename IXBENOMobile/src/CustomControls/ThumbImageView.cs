/*
 * An image that carries a Scale type and a transparent-background flag as plain settable
 * properties.
 */
using Xamarin.Forms;

namespace IXBENO.Mobile.CustomControls
{
    public class ThumbImageView : Image
    {
        public ScaleType Scale { get; set; }
        public bool TransparentBackground { get; set; }
    }
}
