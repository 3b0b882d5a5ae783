/*
 * Builds a full-width row with a question label on the left and a count button on the right,
 * followed by a separator strip, and re-raises the button's count changes through Changed. The
 * parameterless constructor passes an empty question to Init, so the text is set later through
 * Question, which reads and writes the label Init creates.
 */
using IXBENO.Mobile.Helpers;
using System;
using Xamarin.Forms;

namespace IXBENO.Mobile.CustomControls
{
    /// <summary>
    /// Question row with a count button and a two-unit separator line under it.
    /// </summary>
    public class UpsellQuestionNAItem : StackLayout
    {
        public UpsellQuestionNAItem()
        {
            Init(string.Empty);
        }

        /// <summary>
        /// Raised with the count button as sender rather than this row, and with the new count as
        /// argument.
        /// </summary>
        public event EventHandler<int> Changed;

        public CountButton CountLayout { get; private set; }

        public string Question
        {
            // Never null once constructed, because the constructor runs Init before any property
            // can be read.
            get => _question.Text;
            set => _question.Text = value;
        }

        private TextView _question;

        private void Init(string question)
        {
            HorizontalOptions = LayoutOptions.FillAndExpand;
            VerticalOptions = LayoutOptions.FillAndExpand;

            CountLayout = new CountButton
            {
                VerticalOptions = LayoutOptions.Center
            };
            // Count changes are forwarded as Changed, passing along the original sender and count.
            CountLayout.CountChanged += (sender, i) =>
            {
                Changed?.Invoke(sender, i);
            };

            BackgroundColor = UIHelpers.BackgroundColour(typeof(StackLayout));

            _question = new TextView
            {
                FontSize = Injection.Dimension.GetLabelSize() + 2,
                TextColor = Color.Black,
                Text = question,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };

            // Both children sit side by side, and the question expands, pushing the count button
            // to the right edge.
            var stack = new StackLayout
            {
                Padding = new Thickness(0, Injection.Dimension.GetPixelsFromDpi(3), 0, Injection.Dimension.GetPixelsFromDpi(3)),
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Horizontal,
            };
            stack.Children.Add(_question);
            stack.Children.Add(CountLayout);
            Children.Add(stack);

            // Added after the row, so the separator always sits below the question.
            Children.Add(new StackLayout
            {
                BackgroundColor = UIHelpers.UpsellSeparatorColor,
                HeightRequest = 2
            });


        }
    }
}
