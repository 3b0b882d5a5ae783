/*
 * A vertical field with a small bold title above a padding-free entry, on a white panel inside a
 * thin coloured border. Title and placeholder are fixed at construction, and the entry is exposed
 * so callers can read or change it. When the entry loses focus, that is re-raised as this
 * control's EditTextUnfocused event.
 */
using IXBENO.Mobile.Helpers;
using System;
using Xamarin.Forms;

namespace IXBENO.Mobile.CustomControls
{
    public class InfoEntryVertical : StackLayout
    {
        public InfoEntryVertical(string title, string entryPlaceHolder)
        {
            HorizontalOptions = LayoutOptions.FillAndExpand;
            VerticalOptions = LayoutOptions.FillAndExpand;

            var container = new StackLayout()
            {
                Padding = UIHelpers.GetCustomPadding(7, 6, 7, 6),
                BackgroundColor = Color.White,
                Spacing = 0.0,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            ViewTitle = new TextViewBold
            {
                Text = title,
                FontSize = Injection.Dimension.GetLabelSize() * 0.8,
                TextColor = UIHelpers.TitleHintColor
            };

            ViewEntry = new EntryWithoutPadding
            {
                Placeholder = entryPlaceHolder,
                PlaceholderColor = UIHelpers.PlaceHolderColor,
                FontSize = Injection.Dimension.GetLabelSize(),
                TextColor = UIHelpers.EditTextInputColor
            };
            ViewEntry.Unfocused += OnEditTextUnfocused;

            container.Children.Add(ViewTitle);
            container.Children.Add(ViewEntry);

            // Half of 2 dp on each side gives a 1 dp frame-coloured border around the white panel.
            var px = Injection.Dimension.GetPixelsFromDpi(2);
            Padding = new Thickness(px / 2, px / 2, px / 2, px / 2);
            BackgroundColor = UIHelpers.VehicleDetailsFrameColor;
            Children.Add(container);
        }

        public EntryWithoutPadding ViewEntry { get; }

        private TextViewBold ViewTitle { get; }

        public event EventHandler<FocusEventArgs> EditTextUnfocused;

        private void OnEditTextUnfocused(object sender, FocusEventArgs e)
        {
            // Passes this control as sender rather than the entry, unlike InfoEntry, which
            // forwards the entry itself.
            EditTextUnfocused?.Invoke(this, e);
        }
    }
}
