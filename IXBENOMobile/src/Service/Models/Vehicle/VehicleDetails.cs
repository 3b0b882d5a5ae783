/*
 * Descriptive data for a vehicle: identity from VIN, year, make, model, trim and transmission,
 * plus mileage, colours, equipment and optional upsell answers, and its status in two forms.
 * MobileVehicleStatusInfo is also returned inside AuctionBidInfoResponse, so any change to it
 * affects both the vehicle and the bid info payloads.
 */
using System;
using System.Collections.Generic;

namespace IXBENO.Mobile.Service.Models.Vehicle
{
	public class MobileVehicleStatusInfo
	{
		public string Status { get; set; }

		public string VinStatus { get; set; }

		public string DispositionCode { get; set; }

		/// <summary>
		/// Flag sent with the status telling whether the vehicle may be edited.
		/// </summary>
		public bool IsEditable { get; set; }

        public string DisplayStatus { get; set; }
	}

	public class VehicleDetails
	{
        public string ThumbnailVehiclePhotoUrl { get; set; }

		public DateTime ServerCreatedDate { get; set; }

		/// <summary>
		/// Plain status text, kept separate from the StatusInfo object below.
		/// </summary>
		public string Status { get; set; }

		public MobileVehicleStatusInfo StatusInfo { get; set; }

		public string Vin { get; set; }

		public int Year { get; set; }

		/// <summary>
		/// Vehicle.ToString prints Make, Model and Vin, and prints placeholder words instead when
		/// they are null or empty.
		/// </summary>
		public string Make { get; set; }

		public string Model { get; set; }

		public string SelectedTrimStyle { get; set; }

        public string SelectedTransmission { get; set; }

		public int Mileage { get; set; }

        /// <summary>
        /// Unit for Mileage, held as text beside the integer count.
        /// </summary>
        public string MileageUnit { get; set; }

        public string InteriorColour { get; set; }

        public string ExteriorColour { get; set; }

        public string Upholstery { get; set; }

        public List<string> Equipment { get; set; }

        public UpsellQuestions UpsellQuestions { get; set; }
    }

    /// <summary>
    /// Answers to optional upsell questions; the bool? and int? fields can stay null, which keeps
    /// no answer apart from false or zero.
    /// </summary>
    public class UpsellQuestions
    {
        public bool? PaintProtected { get; set; }

        public bool? InteriorProtected { get; set; }

        public bool? NonSmokerVehicle { get; set; }

        public bool? ServiceRecordsProvided { get; set; }

        public string ServiceRecordsType { get; set; }

        public bool? ServiceWasDoneAtThisDealership { get; set; }

        public string ServiceRecordsMajor { get; set; }

        public string ServiceRecordsMinor { get; set; }

        public string ServiceRecordsOilChanges { get; set; }

        public bool? VehicleManual { get; set; }

        public bool? HasRegisteredLien { get; set; }

        public string RegisteredLienHolder { get; set; }

        public string RegisteredLienAmount { get; set; }

        public bool? HasExtendedWarranty { get; set; }

        public string ExtendedWarrantyCompanyName { get; set; }

        public bool? ExtendedWarrantyIsTransferrable { get; set; }

        public string ExtendedWarrantyCoverageType { get; set; }

        /// <summary>
        /// Expiry month and year are stored separately, and both are nullable.
        /// </summary>
        public int? ExtendedWarrantyExpiryMonth { get; set; }

        public int? ExtendedWarrantyExpiryYear { get; set; }

        public string ExtendedWarrantyExpiresAtMileage { get; set; }

        public bool? ExtendedWarrantyHasDeductible { get; set; }

        public string ExtendedWarrantyDeductibleAmount { get; set; }

        public bool? HasRustProofing { get; set; }

        public string RustProofType { get; set; }

        public string RustProofDetails { get; set; }

        public int? NumberOfKeyFobs { get; set; }

        public int? NumberOfKeys { get; set; }

        public int? NavigationCdAvailable { get; set; }
    }
}
