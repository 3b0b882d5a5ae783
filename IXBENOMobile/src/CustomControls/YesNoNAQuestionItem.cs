/*
 * Lays out a question label and a YesNoNAChoiceButton side by side, with a thin separator below.
 * The item re-raises the button's three events and passes the button as sender, so listeners can
 * attach here instead of to the button.
 */
using System;
using Xamarin.Forms;
using IXBENO.Mobile.Helpers;

namespace IXBENO.Mobile.CustomControls
{
    public class YesNoNAQuestionItem : StackLayout
    {
        public YesNoNAQuestionItem()
        {
            // This is the only constructor and it passes notLast false, so every instance gets the
            // separator. Question is set afterwards through the property.
            this.Init(string.Empty, false);
        }

        public event EventHandler NAClicked;
        public event EventHandler NoClicked;
        public event EventHandler YesClicked;

        /// <summary>
        /// Replacing AnswerButton after construction neither puts the new button into the layout
        /// nor forwards its events; the original button stays wired.
        /// </summary>
        public YesNoNAChoiceButton AnswerButton { get; set; }

        public string Question
        {
            get { return this._question.Text; }
            set { this._question.Text = value; }
        }

        private TextView _question;

        private void Init(string question, bool notLast)
        {
            this.HorizontalOptions = LayoutOptions.FillAndExpand;
            this.VerticalOptions = LayoutOptions.FillAndExpand;
            this.Orientation = StackOrientation.Vertical;
            // Vertical padding of 3 above and below spaces consecutive items.
            this.Padding = UIHelpers.GetCustomPadding(left: 0, top: 3, right: 0, bottom: 3);

            this.AnswerButton = new YesNoNAChoiceButton()
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.EndAndExpand
            };

            this.AnswerButton.YesClicked += (object sender, EventArgs args) => { YesClicked?.Invoke(sender, args); };
            this.AnswerButton.NoClicked += (object sender, EventArgs args) => { NoClicked?.Invoke(sender, args); };
            this.AnswerButton.NAClicked += (object sender, EventArgs args) => { NAClicked?.Invoke(sender, args); };

            this.BackgroundColor = UIHelpers.BackgroundColour(typeof(StackLayout));

            // The font is 2 larger than GetLabelSize returns, and word wrap lets a long question
            // take extra lines.
            this._question = new TextView
            {
                FontSize = IXBENO.Mobile.Injection.Dimension.GetLabelSize() + 2d,
                TextColor = Color.Black,
                Text = question,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                LineBreakMode = LineBreakMode.WordWrap
            };

            var questionLayout = new StackLayout { HorizontalOptions = LayoutOptions.StartAndExpand };
            questionLayout.Children.Add(this._question);

            // The row holds the label and the buttons side by side.
            var row = new StackLayout { Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.FillAndExpand };
            row.Children.Add(questionLayout);
            row.Children.Add(this.AnswerButton);

            this.Children.Add(row);

            // The separator is added when notLast is false. The item itself stacks vertically, so
            // it is laid out under the row.
            if (!notLast)
            {
                this.Children.Add(new StackLayout
                {
                    BackgroundColor = UIHelpers.UpsellSeparatorColor,
                    HeightRequest = 2
                });
            }
        }
    }
}
