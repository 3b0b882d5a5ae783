/*
 * A tappable picker row with a title over a status icon and selected-item text, and a right arrow
 * at the end, all on a white strip inside an outer layout whose padding shows its frame color as a
 * thin border. The constructor builds every child view in Init, and TitleText and
 * ChangeSelectedItem depend on those views existing. Callers set the title, handle Clicked for a
 * tap anywhere on the row, and call ChangeSelectedItem to switch between the placeholder look and
 * the selected look.
 */
namespace IXBENO.Mobile.CustomControls
{
    using System;
    using Helpers;
    using static IXBENO.Mobile.Injection;
    using Xamarin.Forms;

    public class PickerControlInspection : StackLayout
    {
        /// <summary>
        /// Text shown when nothing is selected; ChangeSelectedItem also compares the displayed text
        /// against it to pick the unselected icon and color.
        /// </summary>
        const string PlaceHolder = "CLEAN";

        public PickerControlInspection()
        {
            this.Init();
        }

        /// <summary>
        /// Raised with the control as sender and null event args, whichever of the three tappable
        /// views receives the tap.
        /// </summary>
        public event EventHandler Clicked;

        public string TitleText
        {
            get { return this.Title.Text; }

            set { this.Title.Text = value; }
        }

        private Image ImgPickerArrow { get; set; }

        private Image ImgSelectedItem { get; set; }

        private TextView Title { get; set; }

        private TextView TxtSelectedItem { get; set; }

        /// <summary>
        /// Null or empty input shows the placeholder, and any other input is uppercased first, so
        /// "abc" shows "ABC" with the selected icon and color. The check runs on the uppercased
        /// text, so an input of "clean" also becomes "CLEAN" and gets the unselected look.
        /// </summary>
        public void ChangeSelectedItem(string selectedText)
        {
            this.TxtSelectedItem.Text = !string.IsNullOrEmpty(selectedText)
                                            ? selectedText.ToUpper()
                                            : PlaceHolder;
            if (this.TxtSelectedItem.Text.Equals(PlaceHolder))
            {
                this.ImgSelectedItem.Source = "picker_Item_unselected.png";
                this.TxtSelectedItem.TextColor = UIHelpers.HeaderColor;
            }
            else
            {
                this.ImgSelectedItem.Source = "picker_Item_selected.png";
                this.TxtSelectedItem.TextColor = UIHelpers.SelectedItemColor;
            }
        }

        private void Init()
        {
            this.HorizontalOptions = LayoutOptions.FillAndExpand;
            this.VerticalOptions = LayoutOptions.FillAndExpand;

            this.Title = new TextView
            {
                Text = string.Empty,
                FontSize = Dimensions.LabelSize,
                TextColor = Color.Black,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.Center
            };

            // The text starts empty rather than showing the placeholder, and stays empty until
            // ChangeSelectedItem is called.
            this.TxtSelectedItem = UIHelpers.TitleHeader(string.Empty);
            this.TxtSelectedItem.VerticalOptions = LayoutOptions.Center;
            this.TxtSelectedItem.VerticalTextAlignment = TextAlignment.Center;

            // The status icon is half the label size and starts with the unselected image, which
            // matches the state before any selection.
            this.ImgSelectedItem = new ScalableImageView
            {
                Aspect = Aspect.AspectFit,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                HeightRequest = Dimensions.LabelSize / 2,
                WidthRequest = Dimensions.LabelSize / 2,
                Source = "picker_Item_unselected.png"
            };

            var statusIconLayout =
                new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Spacing = Injection.Dimension.GetPixelsFromDpi(3),
                    Children = { this.ImgSelectedItem, this.TxtSelectedItem }
                };

            this.ImgPickerArrow = new ThumbImageView
            {
                Aspect = Aspect.AspectFit,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                HeightRequest = Dimensions.LabelSize,
                WidthRequest = Dimensions.LabelSize,
                Source = "right_arrow.png"
            };

            var innerLayout = new StackLayout
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Vertical,
                Spacing = Injection.Dimension.GetPixelsFromDpi(4),
                Children = { this.Title, statusIconLayout }
            };

            var contentLayout = new StackLayout
            {
                BackgroundColor = Color.White,
                Padding = UIHelpers.GetCustomPadding(17, 10, 5, 10),
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Horizontal,
                Children =
                    {
                        innerLayout,
                        this.ImgPickerArrow
                    }
            };

            // When the title and status column changes size, the horizontal row is laid out again
            // so the arrow stays placed beside the column.
            innerLayout.SizeChanged += (a, b) =>
                {
                    contentLayout.ForceLayout();
                };

            // One dpi-converted pixel of padding above and below lets the outer background color
            // show as thin lines around the white content.
            var marginSize = Injection.Dimension.GetPixelsFromDpi(1);
            this.Padding = new Thickness(0, marginSize, 0, marginSize);
            this.BackgroundColor = UIHelpers.VehicleDetailsFrameColor;
            // A single recognizer is attached to the content row, the inner column and the control
            // itself, so a tap on any of them raises Clicked.
            var tap = new TapGestureRecognizer();
            tap.Tapped += (sender, e) =>
                { this.Clicked?.Invoke(this, null); };
            contentLayout.GestureRecognizers.Add(tap);
            innerLayout.GestureRecognizers.Add(tap);
            this.GestureRecognizers.Add(tap);
            this.Children.Add(contentLayout);
        }
    }
}
