using IXBENO.Mobile.Service.Models.AuctionBidInfo;
using System.Collections.Generic;
using System;
using System.Linq;

namespace IXBENO.Mobile.Service.Models.Vehicle
{
    /// <summary>
    /// Vehicle record sent to and loaded from the service, holding details, customer, disclosures,
    /// inspections, photos and auction data.
    /// </summary>
    public class Vehicle
    {
        public string MobileGuid { get; set; }

        public long LiveInventoryId { get; set; }

        public VehicleDetails Details { get; set; }
		
        public Customer Customer { get; set; }

        public List<DisclosureQuestion> Disclosures { get; set; }
		
		public List<InteriorInspectionDetail> InteriorInspection { get; set; }

        public List<ExteriorInspectionSection> ExteriorInspection { get; set; }

        public List<MechanicalInspectionDetail> MechanicalInspection { get; set; }

        public List<VehiclePhoto> VehiclePhotos { get; set; }

        public MobileAuctionBidSummaryDataDto BidSummaryData { get; set; }
		
		public MobileAuctionDetails AuctionDetails { get; set; }

	    public void SetDisclosureDefaultAnswers(List<KeyValuePair<int, string>> provinceCache, List<DisclosureQuestion> defaultStoreDisclosures)
	    {
	        if (this.Disclosures == null)
	        {
	            this.Disclosures = defaultStoreDisclosures;
	        }
            
            foreach (DisclosureQuestion q in Disclosures)
	        {

	            // Enum.Parse throws if Type names no DisclosureQuestionType member.
	            DisclosureQuestionType type = (DisclosureQuestionType)Enum.Parse(typeof(DisclosureQuestionType), q.Type);
	            if (type == DisclosureQuestionType.Text)
	            {
                    // Text questions carry no choice, so Value is always -1 and only Details holds
                    // the answer.
                    q.Value = -1;
	            }
	            else
	            {
                    //get the visibility of the question based on the value of the parent question.  When the parent has a Value of null
                    //no answer is selected and the child is not visible, else compare the values
	                DisclosureQuestion parentQuestion = q.ParentQuestionId < 0
	                    ? null
                        : Disclosures.Single(pq => pq.QuestionId == q.ParentQuestionId);

	                // A child whose parent hides it starts at -1, unanswered, so a default never
	                // shows on a hidden question.
	                q.Value = parentQuestion == null
	                    ? q.DefaultValue
	                    : q.ShouldBeVisible(parentQuestion) ? q.DefaultValue : -1;
	            }

	            // Details, AnswerText and AnswerDetailText are reset from defaults for every
	            // question, so earlier answers are overwritten.
	            q.Details = q.DefaultStringValue;
	            q.AnswerText = q.GetAnswerText();
	            q.AnswerDetailText = q.GetAnswerDetailText(provinceCache);
	        }
	    }

	    /// <summary>
	    /// Returns the ids of questions with invalid answers and resets some of those answers to -1
	    /// as it goes, so the call changes the questions.
	    /// </summary>
	    public List<long> GetInvalidDisclosureQuestionAnswers(List<KeyValuePair<int, string>> locations)
		{
            var invalidAnswerQuestions = new List<long>();

            //Loop through orderd by ordinal to ensure parents are answered first
            foreach (DisclosureQuestion question in Disclosures.OrderBy(x => x.Ordinal))
            {
                //if this question has a parent only validate the answer if the parent has a valid value
                if (question.ParentQuestionId != -1)
                {
                    // Single throws when the parent id is missing or repeated in Disclosures.
                    DisclosureQuestion parent = Disclosures.Single(x => x.QuestionId == question.ParentQuestionId);
                    if (question.ParentToggleValue == null)
                    {
                        //if the parent doesn't have a toggle value only validate the child if the parent
                        //has a value other than its default or if it is -1
                        if (parent.Value == parent.DefaultValue && parent.Value != -1) continue;
                    }
                    else
                    {
                        //if the parent has a toggle value only validate the child if the parent's value
                        //matches the toggle value or the parent's value is -1(No Answer Selected)
                        if (parent.Value != (int)question.ParentToggleValue && parent.Value != -1) continue;
                    }
                }

                //validate the answers for each answer type, after a question is determined to be invalid add it to the invalid list and default the value
                DisclosureQuestionType type = (DisclosureQuestionType)Enum.Parse(typeof(DisclosureQuestionType), question.Type);
                // Text and ProvinceBased are left to their own cases; for the rest, -1 or an
                // explain answer with blank Details is invalid whatever the type.
                if (type != DisclosureQuestionType.Text && type != DisclosureQuestionType.ProvinceBased)
                {
                    //no answer selected, or an answer that requires details has none
                    if (question.Value == -1 || (question.ExplainValue != -1 && question.Value == question.ExplainValue && string.IsNullOrWhiteSpace(question.Details)))
                    {
                        invalidAnswerQuestions.Add(question.QuestionId);
                        continue;
                    }
                }

                switch (type)
                {
                    case DisclosureQuestionType.Text:
                        if (string.IsNullOrWhiteSpace(question.Details))
                        {
                            invalidAnswerQuestions.Add(question.QuestionId);
                        }
                        break;
                    case DisclosureQuestionType.YesNo:
                        // Yes-no questions accept only 1 and 0; anything else, such as 2, is
                        // reported and reset.
                        if (new List<int> { 1, 0 }.Contains(question.Value)) continue;

                        //invalid answer, default to N/A
                        invalidAnswerQuestions.Add(question.QuestionId);
                        question.Value = -1;
                        break;
                    case DisclosureQuestionType.YesNoNa:
                        // 2 is the extra "Not Applicable" answer, matching GetAnswerText.
                        if (new List<int> { 1, 0, 2 }.Contains(question.Value)) continue;

                        //invalid answer, default to N/A
                        invalidAnswerQuestions.Add(question.QuestionId);
                        question.Value = -1;
                        break;
                    case DisclosureQuestionType.ProvinceBased:
                        // When the value is invalid it becomes -1 and then skips the province
                        // check unless ExplainValue is also -1.
                        if (!new List<int> { 1, 0 }.Contains(question.Value))
                        {
                            invalidAnswerQuestions.Add(question.QuestionId);
                            question.Value = -1;
                        }
                        if(question.Value != question.ExplainValue) continue;

                        //if an answer is invalid primarily becuase of the province, clear the details
                        if (locations.Select(x => x.Value).Contains(question.AnswerDetailText)) continue;
                        invalidAnswerQuestions.Add(question.QuestionId);
                        question.Details = null;
                        break;
                    case DisclosureQuestionType.DataDropdown:
                        // Dropdown keys are strings, so Value is compared in its string form, e.g.
                        // 3 matches key "3".
                        if (!question.ValidAnswersList.Select(x => x.Key).Contains(question.Value.ToString()))
                        {
                            invalidAnswerQuestions.Add(question.QuestionId);
                            question.Value = -1;
                        }
                        break;
                    default:
                        continue;
                }
            }

            return invalidAnswerQuestions;
		    
		}

	    /// <summary>
	    /// Placeholders keep the log text readable when the guid or details are missing.
	    /// </summary>
	    public override string ToString()
	    {
	        return string.Format("{0}: {1} {2} {3}", 
                string.IsNullOrEmpty(MobileGuid) ? "NullGuid" : MobileGuid, 
                Details == null || string.IsNullOrEmpty(Details.Make) ? "NoMake" : Details.Make,
                Details == null || string.IsNullOrEmpty(Details.Model) ? "NoModewl" : Details.Model,
                Details == null || string.IsNullOrEmpty(Details.Vin) ? "NoVin" : Details.Vin);
	    }


	}
}
