/*
 * Exterior inspection grouped into typed sections. Each subsection records a state, comments and
 * damage types, and links a photo by URL and tag id.
 */
using System.Collections.Generic;

namespace IXBENO.Mobile.Service.Models.Vehicle
{
	public class ExteriorInspectionSection
	{
		public string Type { get; set; }

		public List<ExteriorInspectionSubSection> SubSections { get; set; }
		
		public ExteriorInspectionSection()
		{
		}
	}

	public class ExteriorInspectionSubSection
	{
		public string Type { get; set; }

		public string State { get; set; }

		public string Comments { get; set; }

        public List<string> DamageTypes { get; set; }

		public string PhotoUrl { get; set; }

		public long PhotoTagId { get; set; }

        public ExteriorInspectionSubSection()
        {
        }
    }
}
