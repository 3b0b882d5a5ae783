/*
 * Shows a question label beside a YesNoChoiceButton in a two-column grid, with an optional
 * separator underneath. The button's YesClicked and NoClicked are re-raised from the item, with
 * the button as sender. Unlike the yes/no/NA item, this one can take the question and notLast in
 * its constructor.
 */
using IXBENO.Mobile.Helpers;
using System;
using Xamarin.Forms;

namespace IXBENO.Mobile.CustomControls
{
    public class YesNoQuestionItem : StackLayout
    {
        public YesNoQuestionItem()
        {
            // Empty question and a separator. Question can be set later.
            this.Init(question: string.Empty, notLast: false);
        }

        public YesNoQuestionItem(string question, bool notLast = false)
        {
            Init(question, notLast);
        }

        public event EventHandler NoClicked;

        public event EventHandler YesClicked;

        /// <summary>
        /// Private setter that only Init assigns, so the forwarded events always come from this
        /// button.
        /// </summary>
        public YesNoChoiceButton AnswerButton { get; private set; }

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

            this.AnswerButton = new YesNoChoiceButton()
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.EndAndExpand
            };

            this.AnswerButton.YesClicked += (object sender, EventArgs args) => { YesClicked?.Invoke(sender, args); };
            this.AnswerButton.NoClicked += (object sender, EventArgs args) => { NoClicked?.Invoke(sender, args); };

            this.BackgroundColor = UIHelpers.BackgroundColour(typeof(StackLayout));

            this._question = new TextView
            {
                FontSize = IXBENO.Mobile.Injection.Dimension.GetLabelSize(),
                TextColor = Color.Black,
                Text = question,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                LineBreakMode = LineBreakMode.WordWrap
            };

            var questionLayout = new StackLayout { HorizontalOptions = LayoutOptions.StartAndExpand };
            questionLayout.Children.Add(this._question);

            // Star sizing splits the columns 2:1, so the label gets two thirds of the width and
            // the buttons one third. The single row sizes to its content.
            var grid = new Grid
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Padding = UIHelpers.GetCustomPadding(left: 0, top: 3, right: 0, bottom: 3),

                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                },

                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(2.0, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(1.0, GridUnitType.Star) },
                }
            };

            grid.Children.Add(questionLayout, 0, 0);
            grid.Children.Add(this.AnswerButton, 1, 0);

            this.Children.Add(grid);


            // notLast true leaves out the 2-high separator line; the default false adds it.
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
