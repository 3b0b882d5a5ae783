/*
 * An image subclass that adds nothing to Image.
 */
using Xamarin.Forms;

namespace IXBENO.Mobile.CustomControls
{
    public class ScalableImageView : Image
    {
        public ScalableImageView()
        {
        }
    }
}
