/*
 * A frame that keeps the base corner radius at zero and holds its own float CornerRadius. Each
 * time that value is set, updateCornerRadius is raised so a subscriber can apply it.
 */
using Xamarin.Forms;

namespace IXBENO.Mobile.CustomControls
{
    public class RoundedFrame : Frame
    {
        private float cornerRadius;

        public RoundedFrame()
        {
            Padding = new Thickness(1);
            BackgroundColor = Color.Black;
            // The inherited radius is fixed at zero; the shadowing CornerRadius below only stores
            // the value and raises the event.
            base.CornerRadius = 0;
        }

        public new float CornerRadius
        {
            get => cornerRadius;
            set
            {
                cornerRadius = value;
                // Raised on every set, even when the value does not change.
                updateCornerRadius?.Invoke();
            }
        }

        public delegate void RadiusUpdatedHandler();
        public event RadiusUpdatedHandler updateCornerRadius;

    }
}
