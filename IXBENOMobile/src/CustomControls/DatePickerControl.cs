/*
 * Builds a bordered, tappable date field. A bold title sits above a CustomDatePicker in a vertical
 * column, and that column sits beside a right-arrow image in a white horizontal row. The row is
 * the only direct child of this layout, whose padding and colour form the border. A tap anywhere
 * on the row moves focus to the picker. The picker is public so callers can work with the chosen
 * date, while the title and image stay private.
 */
using static IXBENO.Mobile.Injection;
using Xamarin.Forms;

namespace IXBENO.Mobile.CustomControls
{
    /// <summary>
    /// A title over a date picker, with an arrow image beside them, all inside a one-unit border
    /// drawn by the outer background colour.
    /// </summary>
    public class DatePickerControl : StackLayout
    {
        /// <summary>
        /// The only public part. The title and arrow are fixed once built.
        /// </summary>
        public CustomDatePicker ViewPicker { get; }
        private Image ViewImage { get; }
        private TextViewBold ViewTitle { get; }

        public DatePickerControl(string title, string entryPlaceHolder)
        {
            this.HorizontalOptions = LayoutOptions.FillAndExpand;
            this.VerticalOptions = LayoutOptions.FillAndExpand;

            // The title font is 88% of the standard label size, so a label size of 16 gives 14.08.
            this.ViewTitle = new TextViewBold
            {
                Text = title,
                FontSize = (Dimension.GetLabelSize() * .88),
                TextColor = Helpers.UIHelpers.TitleHintColor,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.StartAndExpand
            };

            // The format gives the abbreviated day name, the abbreviated month, the day without a
            // leading zero and a four-digit year. The names follow the current culture. The
            // colours are passed as hex strings, not Color values.
            this.ViewPicker = new CustomDatePicker
            {
                PlaceHolder = entryPlaceHolder,
                PlaceHolderColor = Helpers.UIHelpers.PlaceHolderColorString,
                FontSize = Helpers.Dimensions.LabelSize,
                TextColor = Helpers.UIHelpers.EditTextInputColorString,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.StartAndExpand,
                Format = "ddd, MMM d, yyyy"
            };
            // The arrow is sized to the label size so it matches the picker's text height.
            // AspectFit keeps its proportions inside that square.
            this.ViewImage = new ThumbImageView
            {
                Aspect = Aspect.AspectFit,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                HeightRequest = Helpers.Dimensions.LabelSize,
                WidthRequest = Helpers.Dimensions.LabelSize,
                Source = "right_arrow.png"
            };

            // This white row gets 7 units of padding on the left and right and 3 on the top and
            // bottom, each converted by GetCustomPadding.
            var mainContainer = new StackLayout
            {
                BackgroundColor = Color.White,
                Padding = Helpers.UIHelpers.GetCustomPadding(7, 3, 7, 3),
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Horizontal
            };

            // A vertical column that stacks the title over the picker, padded 3 units above and
            // below.
            var container = new StackLayout()
            {
                Padding = Helpers.UIHelpers.GetCustomPadding(0, 3, 0, 3),
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            container.Children.Add(ViewTitle);
            container.Children.Add(ViewPicker);
            mainContainer.Children.Add(container);
            mainContainer.Children.Add(ViewImage);

            // The one-unit padding shows this layout's frame colour around the white inner
            // container, which forms the border.
            this.Padding = Helpers.UIHelpers.GetCustomPadding(1, 1, 1, 1);
            this.BackgroundColor = Helpers.UIHelpers.VehicleDetailsFrameColor;
            var picContainerTap = new TapGestureRecognizer();
            // Tapping anywhere on the row opens the picker. It is unfocused first so that a picker
            // still holding focus opens again.
            picContainerTap.Tapped += (sender, e) =>
            {
                while (ViewPicker.IsFocused) ViewPicker.Unfocus();
                ViewPicker.Focus();
            };
            // The recognizer is on the white row, so taps on the title, picker or arrow trigger
            // it, but taps on the one-unit border outside the row do not.
            mainContainer.GestureRecognizers.Add(picContainerTap);

            this.Children.Add(mainContainer);
        }
    }
}
