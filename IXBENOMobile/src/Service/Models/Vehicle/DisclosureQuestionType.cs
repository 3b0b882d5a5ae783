/*
 * Kinds of disclosure question, numbered 0 to 4 in declaration order.
 */
namespace IXBENO.Mobile.Service.Models.Vehicle
{
	public enum DisclosureQuestionType
	{
		Text,
		YesNo,
		YesNoNa,
		ProvinceBased,
		DataDropdown
	}
}
