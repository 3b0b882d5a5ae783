/*
 * Two horizontal image controls that act as choice buttons: one for yes and no with a nullable
 * selection, and one for yes, no and not applicable. A tap sets Selected first and then raises the
 * matching event, so handlers already see the new value. Selected stores the value at once but
 * swaps the images through Device.BeginInvokeOnMainThread, so the pictures update later. Image
 * names come from a static GetSourceFor that maps a button and the current selection to an enabled
 * or disabled file.
 */
using IXBENO.Mobile.Caching;
using IXBENO.Mobile.Helpers;
using IXBENO.Mobile.Service.Models.Vehicle;
using System;
using Xamarin.Forms;

namespace IXBENO.Mobile.CustomControls
{
    public class YesNoChoiceButton : StackLayout
    {
        private readonly ThumbImageView noButton;
        private readonly ThumbImageView yesButton;

        public YesNoChoiceButton()
        {
            Orientation = StackOrientation.Horizontal;
            
            BackgroundColor = UIHelpers.BackgroundColour(typeof(StackLayout));

            // Selected is still null here, so both buttons start with their disabled images.
            yesButton = new ThumbImageView
            {
                Source = GetSourceFor(isYesButton: true, value: Selected),
                HeightRequest = Dimensions.ButtonImageSize,
                WidthRequest = Dimensions.ButtonImageSize
            };

            var yesTap = new TapGestureRecognizer();
            yesTap.Tapped += (s, e) =>
            {
                // Set before the event fires, so a YesClicked handler that reads Selected gets
                // true.
                this.Selected = true;
                this.YesClicked?.Invoke(this, EventArgs.Empty);
            };
            yesButton.GestureRecognizers.Add(yesTap);
            this.Children.Add(yesButton);

            noButton = new ThumbImageView
            {
                Source = GetSourceFor(isYesButton: false, value: Selected),
                HeightRequest = Dimensions.ButtonImageSize,
                WidthRequest = Dimensions.ButtonImageSize
            };
            var noTap = new TapGestureRecognizer();
            noTap.Tapped += (s, e) =>
            {
                this.Selected = false;
                this.NoClicked?.Invoke(this, EventArgs.Empty);
            };
            noButton.GestureRecognizers.Add(noTap);
            this.Children.Add(noButton);
        }

        public event EventHandler NoClicked;

        public event EventHandler YesClicked;

        /// <summary>
        /// null means no answer has been chosen yet.
        /// </summary>
        private bool? _value;

        public bool? Selected
        {
            get { return _value; }
            set
            {
                _value = value;
                // Setting the same value again still queues a refresh. Any exception while
                // swapping images is logged and does not reach the caller of the setter.
                Device.BeginInvokeOnMainThread(() =>
                {
                    try
                    {
                        yesButton.Source = GetSourceFor(isYesButton: true, value: this._value);

                        noButton.Source = GetSourceFor(isYesButton: false, value: this._value);
                    }
                    catch (Exception ex)
                    {
                        DiskCache.LogError(ex, "YesNoButton.Selected");
                    }
                });
            }
        }

        /// <summary>
        /// Yes is lit only for true, and No only for false. Example: null gives yes_disabled and
        /// no_disabled, true gives yes_enabled and no_disabled, and false gives yes_disabled and
        /// no_enabled.
        /// </summary>
        private static string GetSourceFor(bool isYesButton, bool? value)
        {
            return isYesButton
                ? (value.GetValueOrDefault() ? "yes_enabled.png" : "yes_disabled.png")
                : (!value.HasValue || value.Value ? "no_disabled.png" : "no_enabled.png");
        }
    }

    public class YesNoNAChoiceButton : StackLayout
    {
        private readonly ThumbImageView naButton;
        private readonly ThumbImageView noButton;
        private readonly ThumbImageView yesButton;

        public YesNoNAChoiceButton()
        {
            Orientation = StackOrientation.Horizontal;
            
            BackgroundColor = UIHelpers.BackgroundColour(typeof(StackLayout));

            yesButton = new ThumbImageView
            {
                Source = GetSourceFor(YesNoNAEnum.Yes, Selected),
                HeightRequest = Dimensions.ButtonImageSize,
                WidthRequest = Dimensions.ButtonImageSize
            };

            var yesTap = new TapGestureRecognizer();
            yesTap.Tapped += (s, e) =>
            {
                // Set before NoClicked or YesClicked handlers run, matching the two-button
                // control.
                this.Selected = YesNoNAEnum.Yes;
                this.YesClicked?.Invoke(this, EventArgs.Empty);
            };
            yesButton.GestureRecognizers.Add(yesTap);
            this.Children.Add(yesButton);

            noButton = new ThumbImageView
            {
                Source = GetSourceFor(YesNoNAEnum.No, Selected),
                HeightRequest = Dimensions.ButtonImageSize,
                WidthRequest = Dimensions.ButtonImageSize
            };
            var noTap = new TapGestureRecognizer();
            noTap.Tapped += (s, e) =>
            {
                this.Selected = YesNoNAEnum.No;
                this.NoClicked?.Invoke(this, EventArgs.Empty);
            };
            noButton.GestureRecognizers.Add(noTap);
            this.Children.Add(noButton);

            naButton = new ThumbImageView()
            {
                Source = GetSourceFor(YesNoNAEnum.NA, Selected),
                HeightRequest = Dimensions.ButtonImageSize,
                WidthRequest = Dimensions.ButtonImageSize
            };

            var naTap = new TapGestureRecognizer();
            naTap.Tapped += (s, e) =>
            {
                this.Selected = YesNoNAEnum.NA;
                this.NAClicked?.Invoke(this, EventArgs.Empty);
            };
            naButton.GestureRecognizers.Add(naTap);
            this.Children.Add(naButton);
        }

        public event EventHandler NAClicked;

        public event EventHandler NoClicked;

        public event EventHandler YesClicked;

        /// <summary>
        /// Not nullable. It starts as default(YesNoNAEnum), and the first images are chosen from
        /// that value.
        /// </summary>
        private YesNoNAEnum _value;

        public YesNoNAEnum Selected
        {
            get { return _value; }
            set
            {
                _value = value;
                // All three images are refreshed together, so when the value is Yes, No or NA,
                // exactly one shows as enabled.
                Device.BeginInvokeOnMainThread(() =>
                {
                    try
                    {
                        yesButton.Source = GetSourceFor(YesNoNAEnum.Yes, _value);

                        noButton.Source = GetSourceFor(YesNoNAEnum.No, _value);

                        naButton.Source = GetSourceFor(YesNoNAEnum.NA, _value);
                    }
                    catch (Exception ex)
                    {
                        DiskCache.LogError(ex, "YesNoButton.Selected");
                    }
                });
            }
        }

        private static string GetSourceFor(YesNoNAEnum yesNoNa, YesNoNAEnum selected)
        {
            switch (yesNoNa)
            {
                case YesNoNAEnum.Yes:
                    return selected == YesNoNAEnum.Yes ? "yes_enabled.png" : "yes_disabled.png";
                case YesNoNAEnum.No:
                    return selected == YesNoNAEnum.No ? "no_enabled.png" : "no_disabled.png";
                case YesNoNAEnum.NA:
                    return selected == YesNoNAEnum.NA ? "na_enabled.png" : "na_disabled.png";
            }
            // Reached only for a value other than the three members. The calls in this class
            // always pass one of the three as yesNoNa.
            return null;
        }
    }
}
