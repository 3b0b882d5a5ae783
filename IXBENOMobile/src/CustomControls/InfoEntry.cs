/*
 * A labelled single-line text field: a bold hint on the left and a right-aligned entry on the
 * right, inside a thin coloured border. Tapping the hint moves focus to the entry. The entry's
 * focus events are passed on to subscribers. While the keyboard is set to Telephone, each text
 * change strips the text down to digits and periods and rewrites it through PhoneFormat, so the
 * shown text stays in phone layout as the user types. Only hint text, placeholder, input text,
 * keyboard and visibility are exposed; the inner views stay private.
 */
using IXBENO.Mobile.Helpers;
using System;
using System.Text.RegularExpressions;
using Xamarin.Forms;

namespace IXBENO.Mobile.CustomControls
{
    public class InfoEntry : StackLayout
    {
        /// <summary>
        /// Inner white grid that holds the hint and the entry; Visibility hides it along with the
        /// outer layout.
        /// </summary>
        private readonly Grid grid;
        /// <summary>
        /// Last value given to Visibility; it is not updated if IsVisible is changed directly.
        /// </summary>
        private bool visibility;

        public InfoEntry()
        {
            // One dp of padding on every side lets the frame-coloured background show around the
            // white grid as a thin border.
            Padding = new Thickness(FrameThickness, FrameThickness, FrameThickness, FrameThickness);
            BackgroundColor = UIHelpers.VehicleDetailsFrameColor;

            Hint = new TextViewBold
            {
                FontSize = Injection.Dimension.GetLabelSize() * 0.8,
                TextColor = UIHelpers.TitleHintColor,
                FontAttributes = FontAttributes.Bold,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            // Makes the hint act as part of the field: a tap on it focuses the entry.
            Hint.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() =>
                {
                    Input.Focus();
                })
            });

            Input = new EditTextRight
            {
                FontSize = Injection.Dimension.GetLabelSize(),
                TextColor = UIHelpers.EditTextInputColor,
                PlaceholderColor = UIHelpers.PlaceHolderColor,
                HorizontalTextAlignment = TextAlignment.End,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
            };
            Input.TextChanged += Input_TextChanged;
            Input.Unfocused += OnEditTextUnfocused;
            Input.Focused += OnEditTextFocused;

            // Inner padding depends on the platform: 12/13/12/10 on iOS and 7/6/7/6 elsewhere.
            grid = new Grid
            {
                BackgroundColor = Color.White,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Padding = Device.RuntimePlatform.ToLower() == "ios" ? UIHelpers.GetCustomPadding(12, 13, 12, 10) : UIHelpers.GetCustomPadding(7, 6, 7, 6),
            };
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            // The hint column is sized to its text, and the entry takes all remaining width.
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            grid.Children.Add(Hint, 0, 0);
            grid.Children.Add(Input, 1, 0);

            Children.Add(grid);
        }

        public bool Visibility
        {
            get => visibility;
            set
            {
                // Sets the control and every inner view together, so the whole field is hidden or
                // shown in one step.
                IsVisible = value;
                grid.IsVisible = value;
                Hint.IsVisible = value;
                Input.IsVisible = value;
                visibility = value;
            }
        }

        /// <summary>
        /// Hides only the hint; the entry keeps its own visibility.
        /// </summary>
        public bool IsHintVisible
        {
            get => Hint.IsVisible;
            set => Hint.IsVisible = value;
        }

        public string HintText
        {
            get => Hint.Text;
            set => Hint.Text = value;
        }

        public static double FrameThickness => Injection.Dimension.GetPixelsFromDpi(1);

        public string InputPlaceHolder
        {
            get => Input.Placeholder;
            set => Input.Placeholder = value;
        }

        /// <summary>
        /// Write-only; setting Keyboard.Telephone also turns on the phone formatting in
        /// Input_TextChanged.
        /// </summary>
        public Keyboard Keyboard
        {
            set => Input.Keyboard = value;
        }

        public string InputText
        {
            get => Input.Text;
            set => Input.Text = value;
        }

        private TextViewBold Hint { get; }

        private EditTextRight Input { get; }

        /// <summary>
        /// Forwards the entry's own sender, not this control.
        /// </summary>
        public event EventHandler<FocusEventArgs> EditTextFocused;

        public event EventHandler<FocusEventArgs> EditTextUnfocused;

        private void Input_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Setting Input.Text below fires this handler again. The second pass strips "(555)
            // 123-4567" back to "5551234567" and rebuilds the same string.
            if (!string.IsNullOrEmpty(Input.Text) && Input.Keyboard == Keyboard.Telephone)
            {
                // Periods are kept along with digits, so they count toward the length PhoneFormat
                // branches on.
                var digits = Regex.Replace(Input.Text, "[^0-9.]", string.Empty);
                var formattedNumber = PhoneFormat(digits);
                Input.Text = formattedNumber;
            }
        }

        private void OnEditTextFocused(object sender, FocusEventArgs e)
        {
            EditTextFocused?.Invoke(sender, e);
        }

        private void OnEditTextUnfocused(object sender, FocusEventArgs e)
        {
            EditTextUnfocused?.Invoke(sender, e);
        }

        /// <summary>
        /// The output layout depends only on the length. Up to 3 characters are returned unchanged.
        /// For 4 to 7, "5551234" becomes "555-1234". For 8 to 10, "5551234567" becomes "(555)
        /// 123-4567" and "55512345" becomes "(555) 123-45". Above 10, the extra leading characters
        /// become a prefix, so "15551234567" becomes "1 (555) 123-4567".
        /// </summary>
        private static string PhoneFormat(string n)
        {
            // Only works for US phone numbers.
            if (n.Length <= 3)
            {
                return n;
            }

            if (n.Length > 3 && n.Length <= 7)
            {
                return $"{n.Substring(0, 3)}-{n.Substring(3)}";
            }

            if (n.Length > 7 && n.Length <= 10)
            {
                return $"({n.Substring(0, 3)}) {n.Substring(3, 3)}-{n.Substring(6)}";
            }

            if (n.Length > 10)
            {
                return $"{n.Substring(0, n.Length - 10)} ({n.Substring(n.Length - 10, 3)}) {n.Substring(n.Length - 10 + 3, 3)}-{n.Substring(n.Length - 10 + 6)}";
            }

            return string.Empty;
        }
    }
}
