/*
 * One mechanical inspection item with its conditions, comments and optional extra choices; each
 * choice names a control group, its options and the selected value.
 */
using System.Collections.Generic;

namespace IXBENO.Mobile.Service.Models.Vehicle
{
	public class MechanicalInspectionDetail
	{
		public string Type { get; set; }

        public List<string> Conditions { get; set; }
		
		public string Comments { get; set; }

        public List<MechanicalInspectionOptionalExtraChoice> OptionalExtraChoices { get; set; }
        
        public MechanicalInspectionDetail()
		{
		}
	}

	public class MechanicalInspectionOptionalExtraChoice
	{
		public string ControlGroup { get; set; }

        public List<string> Options { get; set; }

        public string Selected { get; set; }
	}
}
