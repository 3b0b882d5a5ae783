/*
 * Result of a vehicle save: the vehicle, a response code and message, and separate validation
 * results for the vehicle, the disclosure answers and paint analysis.
 */
using System.Collections.Generic;

namespace IXBENO.Mobile.Service.Models.Vehicle
{
    public class SaveVehicleResponse
    {
        public Vehicle Vehicle { get; set; }

        public bool VehicleSelected { get; set; }

        public string ResponseCode { get; set; }

        public string Response { get; set; }

        public bool ValidVehicle { get; set; }

        public string ValidationResponse { get; set; }

        public bool DisclosureQuestionAnswersAreValid { get; set; }

        public string DisclosureQuestionAnswersValidationResponse { get; set; }

        /// <summary>
        /// Ids of failed disclosure questions, of the kind
        /// Vehicle.GetInvalidDisclosureQuestionAnswers returns.
        /// </summary>
        public List<long> InvalidDisclosureQuestionAnswers { get; set; }

        public string PaintAnalysisValidationResponse { get; set; }
    }
}
