/*
 * Holds one disclosure question with its default and current answer and turns that answer into
 * display text. Each method parses Type with Enum.Parse, which throws if Type is null or
 * unparsable. Vehicle.SetDisclosureDefaultAnswers applies defaults, checks ShouldBeVisible against
 * the parent and then fills AnswerText and AnswerDetailText from the two text methods.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace IXBENO.Mobile.Service.Models.Vehicle
{
	public class DisclosureQuestion
	{
		public long QuestionId { get; set; }

		public string Type { get; set; }

		public string Text { get; set; }

        public int DefaultValue { get; set; }

        public string DefaultStringValue { get; set; }

        public int Ordinal { get; set; }

        public string AnswerText { get; set; }

        public string AnswerDetailText { get; set; }

		/// <summary>
		/// Current answer; Vehicle's defaulting and validation use -1 to mean no answer.
		/// </summary>
		public int Value { get; set; }

        public string Details { get; set; }

        /// <summary>
        /// A negative value means no parent; Vehicle's defaulting tests for below zero and its
        /// validation tests for -1.
        /// </summary>
        public long ParentQuestionId { get; set; }

        public int? ParentToggleValue { get; set; }

        public List<long> ChildQuestionIds { get; set; }

        public List<KeyValuePair<string,string>> ValidAnswersList { get; set; }

        /// <summary>
        /// Answer value that requires Details to be filled in; -1 means no answer requires them.
        /// </summary>
        public int ExplainValue { get; set; }

	    public string GetAnswerText()
	    {
            string answerText;

            switch ((DisclosureQuestionType) Enum.Parse(typeof (DisclosureQuestionType), Type))
            {
                case DisclosureQuestionType.Text:
                    answerText = Details;
                    break;
                case DisclosureQuestionType.DataDropdown:
                    answerText = "N/A";
                    // Compares each key with Value as a string, so Value 3 picks the entry keyed
                    // "3"; with no match the text stays N/A.
                    if (ValidAnswersList != null && ValidAnswersList.Any(x => x.Key == Value.ToString()))
                    {
                        var answer = ValidAnswersList.First(x => x.Key == Value.ToString());
                        answerText = answer.Value;
                    }
                    break;
                // Other types map Value 1 to Yes and 2 to Not Applicable; anything else, including
                // -1, gives No.
                default:
                    answerText = "No";
                    switch (Value)
                    {
                        case 1:
                            answerText = "Yes";
                            break;
                        case 2:
                            answerText = "Not Applicable";
                            break;
                    }
                    break;
            }
	        return answerText;
	    }

        /// <summary>
        /// Get the question visibility based on the parent value and parent toggle value.  If the parent Toggle Value
        /// is set and doesn't equal the parent's value the question will not be visible.  If the ParentToggle value is 
        /// not set and the question's parent value doesn't equal the parent's Default Value the question will be visible.
        /// </summary>
        /// <param name="parent"></param>
        /// <returns></returns>
	    public bool ShouldBeVisible(DisclosureQuestion parent)
	    {
            var visible = true;
            if (parent != null)
            {
                if (ParentToggleValue != null)
                {
                    // With a toggle of 1, the child shows only while the parent's Value is 1.
                    visible = (int)ParentToggleValue == parent.Value;
                }
                else visible = parent.DefaultValue != parent.Value;
            }

            return visible;
	    }

	    /// <summary>
	    /// For ProvinceBased questions Details holds a province key as text, so "5" looks up key 5
	    /// in provinceCache; other types return Details unchanged.
	    /// </summary>
	    public string GetAnswerDetailText(List<KeyValuePair<int, string>> provinceCache)
	    {
	        string answerText;
            DisclosureQuestionType type = (DisclosureQuestionType)Enum.Parse(typeof(DisclosureQuestionType), Type);
            if (type == DisclosureQuestionType.ProvinceBased)
            {
                // Single throws if two cache entries share the key, and provinceCache must not be
                // null here.
                answerText =
                    provinceCache.Any(c => c.Key.ToString() == Details)
                        ? provinceCache.Single(c => c.Key.ToString() == Details).Value
                        : "N/A";
            }
            else answerText = Details;
	        return answerText;
	    }

	}
}
