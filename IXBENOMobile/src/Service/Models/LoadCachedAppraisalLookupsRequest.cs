/*
 * Request and response pair for loading appraisal lookups for one store. The request names the
 * store by its ID alone. The response returns a country code, name lookups as key and value string
 * lists, the store's disclosure questions, blank interior, exterior and mechanical inspection
 * templates, three lists of photo tags keyed by int, and locations.
 */
using System.Collections.Generic;
using IXBENO.Mobile.Service.Models.Vehicle;

namespace IXBENO.Mobile.Service.Models
{
    public class LoadCachedAppraisalLookupsRequest
    {

        public int StoreID { get; set; }

    }

    public class LoadCachedAppraisalLookupsResponse
    {

        public string CountryCode { get; set; }

        public List<KeyValuePair<string, string>> InteriorTypeNames { get; set; }
        public List<KeyValuePair<string, string>> ExteriorSubTypeNames { get; set; }
        public List<KeyValuePair<string, string>> MechanicalTypeNames { get; set; }
        public List<KeyValuePair<string, string>> MechanicalConditionTypeNames { get; set; }
        /// <summary>
        /// Unlike the name lists above, each key here is paired with a whole list of strings.
        /// </summary>
        public List<KeyValuePair<string, List<string>>> MechanicalTypesAndConditions { get; set; }

        public List<DisclosureQuestion> StoreDisclosureQuestions { get; set; }

        public List<InteriorInspectionDetail> BlankInteriorInspection { get; set; }
        public List<ExteriorInspectionSection> BlankExteriorInspection { get; set; }
        public List<MechanicalInspectionDetail> BlankMechanicalInspection { get; set; }

        public List<KeyValuePair<int, string>> StorePhotoTags_Required { get; set; }

        public List<KeyValuePair<int, string>> StorePhotoTags_Optional { get; set; }

        public List<KeyValuePair<int, string>> StorePhotoTags_VisualInspection { get; set; }

        public List<KeyValuePair<int, string>> Locations { get; set; }
    }
}
