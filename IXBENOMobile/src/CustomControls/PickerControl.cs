/*
 * A tappable picker row: a bold title stacked over a CustomPicker on the left, and a right-arrow
 * image on the right, inside a thin coloured border. Both constructors go through Init, which
 * builds every inner view; the Title and EntryPlaceHolder properties then read and write those
 * views directly. One shared tap recognizer is attached to the title, image, inner stack, grid and
 * the control itself, so a tap anywhere on the row opens the picker. The picker is exposed so
 * callers can fill and read it.
 */
using IXBENO.Mobile.Helpers;
using System;
using Xamarin.Forms;

namespace IXBENO.Mobile.CustomControls
{
    public class PickerControl : StackLayout
    {
        public PickerControl()
        {
            // The parameterless form starts with an empty title and placeholder, to be set later
            // through Title and EntryPlaceHolder.
            Init(string.Empty, string.Empty);
        }

        public PickerControl(string title, string entryPlaceHolder)
        {
            Init(title, entryPlaceHolder);
        }

        public string EntryPlaceHolder
        {
            get => ViewPicker.PlaceHolder;
            set => ViewPicker.PlaceHolder = value;
        }

        public string Title
        {
            get => ViewTitle.Text;
            set => ViewTitle.Text = value;
        }

        /// <summary>
        /// Set only in Init; it is null until a constructor has run Init.
        /// </summary>
        public CustomPicker ViewPicker { get; private set; }

        private Image ViewImage { get; set; }

        private TextViewBold ViewTitle { get; set; }


        /// <summary>
        /// Builds the whole view tree and replaces this layout's padding and background. It is
        /// called once per instance, from a constructor.
        /// </summary>
        private void Init(string title, string entryPlaceHolder)
        {
            HorizontalOptions = LayoutOptions.FillAndExpand;
            VerticalOptions = LayoutOptions.FillAndExpand;

            ViewTitle = new TextViewBold
            {
                Text = title,
                FontSize = Injection.Dimension.GetLabelSize(),
                TextColor = UIHelpers.TitleHintColor,
                VerticalOptions = LayoutOptions.StartAndExpand,
                HorizontalOptions = LayoutOptions.StartAndExpand
            };

            // Colours are passed as strings here rather than as Color values, and the font size
            // comes from Dimensions.LabelSize instead of the injected dimension helper.
            ViewPicker = new CustomPicker
            {
                PlaceHolder = entryPlaceHolder,
                PlaceHolderColor = UIHelpers.PlaceHolderColorString,
                FontSize = Dimensions.LabelSize,
                TextColor = UIHelpers.EditTextInputColorString,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.StartAndExpand
            };

            ViewImage = new ThumbImageView
            {
                Aspect = Aspect.AspectFit,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                HeightRequest = Dimensions.GetPixelsFrom30Dpi,
                WidthRequest = Dimensions.GetPixelsFrom30Dpi,
                Source = "right_arrow.png"
            };

            var stack = new StackLayout
            {
                Padding = UIHelpers.GetCustomPadding(0, 3, 0, 3),
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            stack.Children.Add(ViewTitle);
            stack.Children.Add(ViewPicker);

            var grid = new Grid
            {
                BackgroundColor = Color.White,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Padding = UIHelpers.GetCustomPadding(7, 3, 7, 3)
            };
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            // Splits the width 3:1, so the title and picker get three quarters and the arrow image
            // one quarter.
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            grid.Children.Add(stack, 0, 0);
            grid.Children.Add(ViewImage, 1, 0);

            // Half of 2 dp on each side leaves a 1 dp border in the frame colour around the white
            // grid.
            var px = Injection.Dimension.GetPixelsFromDpi(2);
            Padding = new Thickness(px / 2, px / 2, px / 2, px / 2);
            BackgroundColor = UIHelpers.VehicleDetailsFrameColor;

            var tap = new TapGestureRecognizer();
            tap.Tapped += (sender, e) =>
            {
                // Focus changes are dispatched to the main thread.
                Device.BeginInvokeOnMainThread(() =>
                {
                    try
                    {
                        // If the picker is already focused, it is unfocused first, so the
                        // following Focus call still opens it on a repeated tap.
                        if (ViewPicker.IsFocused)
                        {
                            ViewPicker.Unfocus();
                        }
                        ViewPicker.Focus();
                    }
                    catch (Exception ex)
                    {
                        // A failure while focusing is written to the disk log under
                        // "PickerControl.Tapped" and not rethrown, so the tap handler never
                        // throws.
                        DiskCache.LogError(ex, nameof(PickerControl) + ".Tapped");
                    }
                });
            };

            ViewTitle.GestureRecognizers.Add(tap);
            ViewImage.GestureRecognizers.Add(tap);
            stack.GestureRecognizers.Add(tap);
            grid.GestureRecognizers.Add(tap);
            GestureRecognizers.Add(tap);

            Children.Add(grid);
        }
    }
}
