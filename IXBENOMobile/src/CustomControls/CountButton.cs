/*
 * Builds a horizontal counter from a minus image, a white label and a plus image, all the same
 * square size. Taps on the images step the shared Count down or up by one, then pass the new value
 * to CountChanged subscribers. The label starts as N/A and is exposed through CountLabel.
 */
using static IXBENO.Mobile.Injection;
using Xamarin.Forms;

namespace IXBENO.Mobile.CustomControls
{
    /// <summary>
    /// Minus and plus images on either side of a label. Each tap changes Count by one, with no
    /// lower or upper bound, then raises CountChanged with the new value.
    /// </summary>
    public class CountButton : StackLayout
    {
        /// <summary>
        /// Initial text of the middle label.
        /// </summary>
        private const string NA = "N/A";
        public event System.EventHandler<int> CountChanged;

        public CountButton()
        {
            // Zero spacing makes the three square children sit edge to edge.
            this.Spacing = 0;
            this.Orientation = StackOrientation.Horizontal;
            var minusButton = new ThumbImageView
            {
                BackgroundColor = Helpers.UIHelpers.BlueColor,
                HeightRequest = Helpers.Dimensions.ButtonImageSize,
                WidthRequest = Helpers.Dimensions.ButtonImageSize,
                Source = "minus.png"
            };
            var countLabel = new Label
            {
                BackgroundColor = Color.White,
                Text = NA,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                FontSize = Dimension.GetLabelSize() - 3,
                HeightRequest = Helpers.Dimensions.ButtonImageSize,
                WidthRequest = Helpers.Dimensions.ButtonImageSize
            };
            // Kept in a property so callers can reach the label, which is added below as the
            // middle child.
            this.CountLabel = countLabel;
            var plusButton = new ThumbImageView
            {
                BackgroundColor = Helpers.UIHelpers.BlueColor,
                HeightRequest = Helpers.Dimensions.ButtonImageSize,
                WidthRequest = Helpers.Dimensions.ButtonImageSize,
                Source = "plus.png"
            };
            var minusTap = new TapGestureRecognizer();
            minusTap.Tapped += (sender, e) =>
            {
                // Count changes before the event fires, so handlers receive the value after the
                // tap.
                Count--;
                // The null check skips the call when nobody is subscribed. Starting from the
                // default 0, one minus tap reports -1.
                if (CountChanged != null) CountChanged(this, Count);
            };
            var plusTap = new TapGestureRecognizer();
            plusTap.Tapped += (sender, e) =>
            {
                Count++;
                // Starting from the default 0, one plus tap reports 1.
                if (CountChanged != null) CountChanged(this, Count);
            };

            minusButton.GestureRecognizers.Add(minusTap);
            plusButton.GestureRecognizers.Add(plusTap);

            // The order of these adds is the left-to-right order: minus, label, plus.
            this.Children.Add(minusButton);
            this.Children.Add(this.CountLabel);
            this.Children.Add(plusButton);
        }

        /// <summary>
        /// With a private getter, outside code can set the starting value but learns later values
        /// only through CountChanged. It is 0 until set.
        /// </summary>
        public int Count { private get; set; }
        public Label CountLabel { get; }
    }
}
