/*
 * These tests drive the Vehicle Details page for a new inventory vehicle, whose VIN is typed,
 * decoded from the downloaded cache, loaded from the service or read from a barcode photo, and
 * then check the VinHelper rules directly. NewInventoryVehicle waits for the 2026 decode data
 * before opening the page, because decoding reads the device's cache. Stored finds a vehicle on
 * the service by VIN. Sent reads that vehicle's MobileGuid and waits until no queue item for it
 * remains.
 */
using System;
using System.IO;
using System.Linq;
using IXBENO.Mobile;
using IXBENO.Mobile.Service.Models.Vehicle;
using SkiaSharp;
using Xunit;
using ZXing;
using ZXing.Common;

namespace IXBENO.Tests
{
	public class VehicleDetailsTests
	{
		// VINs of the service's decode data (2026): a Honda Civic LX Sedan (one of each) and a Ford F-150 XLT
		const string Civic = "2HGFE2F54TH123456";
		const string F150 = "1FTFW1E57TF123456";

		/// <summary>Logs in, waits for the decode download of the VINs' year and opens a new inventory vehicle.</summary>
		static void NewInventoryVehicle(Harness h)
		{
			h.Launch();
			h.Login();
			// Both VINs decode to 2026, so that is the only year the page needs.
			Harness.Eventually(() => !DiskCache.IsDecodeCacheRefreshMandatory(2026));
			h.Do("menu", "tap View Inventory", "wait View Inventory", "tap add_vehicle.png", "wait vinItem");
		}

		/// <summary>
		/// Gives null until the service holds a vehicle with this VIN; two with the same VIN would
		/// make SingleOrDefault throw.
		/// </summary>
		static Vehicle Stored(Harness h, string vin) => h.StoredVehicles().SingleOrDefault(v => v.Details?.Vin == vin);

		/// <summary>Waits until the upload queue has sent all that the phone saved of the vehicle.</summary>
		static void Sent(Harness h, string vin)
		{
			// The vehicle must already be on the service, because its MobileGuid is read from the
			// stored file.
			var guid = Stored(h, vin).MobileGuid;
			Harness.Eventually(() => !DiskCache.VehiclePushQueue.Contains(i => i.MobileGuid == guid));
		}

		[Fact]
		public void ATypedVinIsDecodedAndEveryDetailReachesTheService()
		{
			using (var h = new Harness())
			{
				NewInventoryVehicle(h);

				// an invalid VIN (a wrong check digit) keeps the hint and decodes nothing
				h.Do("type \"Enter VIN\" 2HGFE2F55TH123456");
				Assert.Null(DeviceStandIn.Program.Run("tap Decode"));
				var screen = h.Screen;
				Assert.Contains(">> That VIN appears invalid", screen);
				// The field still shows its hint label, no year picker appears and nothing is
				// created on the service.
				Assert.Contains("TextViewBold: \"VIN\"", screen);
				Assert.DoesNotContain("yearItem", screen);
				Assert.Empty(h.StoredVehicles());

				// a valid one is created on the service and decoded from the device's cache: one make, model and trim
				h.Do("type \"Enter VIN\" " + Civic, "tap Decode", "wait LX Sedan");
				// The vehicle is created on the service as soon as a valid VIN is decoded.
				Harness.Eventually(() => Stored(h, Civic)?.LiveInventoryId > 0);
				screen = h.Do("wait CVT");
				Assert.Contains("CustomPicker: \"2026\" of", screen);
				// The make picker lists the makes in the decode data, with Honda selected.
				Assert.Contains("CustomPicker: \"Honda\" of -- Select Make -- | Ford | Honda | Toyota", screen);
				Assert.Contains("CustomPicker: \"Civic\" of", screen);
				Assert.Contains("CustomPicker: \"CVT\" of", screen);
				// The VIN entry is disabled once decoding has succeeded.
				Assert.Contains("vinItem InfoEntry:  (disabled)", screen);

				h.Do("pick \"exteriorItem>-- Select Exterior --\" Blue", "pick \"interiorItem>-- Select Interior --\" Black",
					"pick \"upholsteryItem>-- Select Upholstery --\" Cloth", "tap Equipment_Navigation", "tap Equipment_Sunroof",
					"wait upsellNavigationCdRequired", "tap upsellNavigationCdRequired>yes_disabled.png",
					"tap upsellNonSmokersVehicle>yes_disabled.png", "tap upsellVehicleManual>no_disabled.png", "tap upsellKeys>plus.png",
					"tap upsellKeys>plus.png", "type txtMileage 12345", "pick \"lstMileageUnit>KM\" Miles");
				Harness.Eventually(() =>
				{
					var d = Stored(h, Civic).Details;
					// NumberOfKeys is 2 after two taps on plus, the last of the upsell choices to
					// arrive.
					return d.Mileage == 12345 && d.MileageUnit == "Miles" && d.UpsellQuestions.NumberOfKeys == 2;
				});
				var details = Stored(h, Civic).Details;
				// The stored forms differ from what is shown: the trim as "LX:Sedan" and the
				// transmission as "CVT|Continuously Variable Automatic|1".
				Assert.Equal(new object[] { 2026, "Honda", "Civic", "LX:Sedan", "CVT|Continuously Variable Automatic|1", "Blue", "Black", "Cloth" },
					new object[] { details.Year, details.Make, details.Model, details.SelectedTrimStyle, details.SelectedTransmission, details.ExteriorColour, details.InteriorColour, details.Upholstery });
				// BackupCamera, Bluetooth and HeatedSeats were never tapped, so they come from the
				// decode; Navigation and Sunroof were added on the page.
				Assert.Equal(new[] { "BackupCamera", "Bluetooth", "HeatedSeats", "Navigation", "Sunroof" }, details.Equipment.OrderBy(e => e));
				Assert.Equal(new bool?[] { true, false }, new[] { details.UpsellQuestions.NonSmokerVehicle, details.UpsellQuestions.VehicleManual });
				// The navigation CD question keeps its Yes/No/N/A number rather than a bool.
				Assert.Equal((int)YesNoNAEnum.Yes, details.UpsellQuestions.NavigationCdAvailable);
				// Key fobs were never touched and stay at -1.
				Assert.Equal(-1, details.UpsellQuestions.NumberOfKeyFobs);
				// All those saves update one vehicle instead of creating new ones.
				Assert.Single(h.StoredVehicles());
				Sent(h, Civic);
			}
		}

		[Fact]
		public void AVinTheServiceHoldsIsLoadedIntoThePage()
		{
			using (var h = new Harness())
			{
				var held = VehicleListTests.Seed(h, 700031, F150, 3, "Ford", "F-150", null);
				// The seeded file is rewritten with mileage 777, so the page can show the
				// service's copy and not a fresh decode.
				held.Details.Mileage = 777;
				File.WriteAllText(Path.Combine(h.Store, "vehicles", Harness.StoreId.ToString(), "700031.json"), held.ToJson());
				NewInventoryVehicle(h);

				h.Do("type \"Enter VIN\" " + F150, "tap Decode", "wait F-150");
				var screen = h.Do("wait txtMileage");
				Assert.Contains("txtMileage EntryWithoutPadding: \"777\"", screen);
				Assert.Contains("CustomPicker: \"Ford\" of", screen);
				// Decoding a VIN the service already holds creates no second vehicle.
				Assert.Equal(new long[] { 700031 }, h.StoredVehicles().Select(v => v.LiveInventoryId));
				Harness.Eventually(() => !DiskCache.VehiclePushQueue.Contains(i => i.LiveInventoryId == 700031));
			}
		}

		[Fact]
		public void TheCameraPictureOfAVinBarcodeFillsInTheVinAndClosesTheScanPage()
		{
			using (var h = new Harness())
			{
				NewInventoryVehicle(h);
				// a Code 39 label as on a door pillar, with the "I" that marks an imported vehicle
				var picture = Barcode("I" + F150, Path.Combine(h.Folder, "label.jpg"));

				var screen = h.Do("camera " + picture, "tap imgVinScan", "wait F-150");
				// The scan page has closed and the details page is back, with the VIN filled in
				// and decoded.
				Assert.StartsWith("--- VehicleDetailsXaml", screen);
				Assert.DoesNotContain("Scan VIN", screen);
				Assert.Contains("\"" + F150 + "\" (Enter VIN)", screen);
				Assert.Contains("CustomPicker: \"XLT SuperCrew 4WD 5.5 ft Box\" of", h.Do("wait XLT SuperCrew 4WD 5.5 ft Box"));
				Harness.Eventually(() => Stored(h, F150)?.Details.Make == "Ford");
				// The camera is off once the scan page has closed.
				Assert.False(IXBENOApp.CameraIsOn);
				Sent(h, F150);
			}
		}

		[Fact]
		public void ACameraPictureWithoutABarcodeLeavesTheScanPageOpenUntilCancel()
		{
			using (var h = new Harness())
			{
				NewInventoryVehicle(h);
				var picture = Path.Combine(h.Folder, "wall.jpg");
				// A plain white picture has no barcode to find.
				using (var blank = new SKBitmap(400, 300))
				{
					blank.Erase(SKColors.White);
					File.WriteAllBytes(picture, blank.Encode(SKEncodedImageFormat.Jpeg, 90).ToArray());
				}

				Assert.Contains("\"Scan VIN\"", h.Do("camera " + picture, "tap imgVinScan", "wait Scan VIN"));
				var screen = h.Do("tap Cancel", "wait vinItem");
				// Cancel returns with the VIN still empty, and nothing is saved.
				Assert.Contains("\"\" (Enter VIN)", screen);
				Assert.Empty(h.StoredVehicles());
			}
		}

		[Fact]
		public void VinRules()
		{
			using (var h = new Harness())
			{
				h.Launch();
				h.Login(); // the store's country (CA) decides that the check digit counts

				Assert.True(VinHelper.VinIsValid(Civic));
				// Surrounding spaces and lower case are accepted.
				Assert.True(VinHelper.VinIsValid(" " + Civic.ToLower() + " "));
				Assert.True(VinHelper.VinIsValid("1M8GDM9AXKP042788")); // check digit X (remainder 10)
				Assert.False(VinHelper.VinIsValid("2HGFE2F55TH123456")); // wrong check digit
				// Sixteen characters are rejected.
				Assert.False(VinHelper.VinIsValid(Civic.Substring(1)));
				Assert.False(VinHelper.VinIsValid("2HGFE2F54TH12345O")); // I, O and Q are never used
				Assert.False(VinHelper.VinIsValid("2HGFE2F54ZH123456")); // Z is no year
				Assert.False(VinHelper.VinIsValid("2HGFE2F54TH-23456"));
				Assert.False(VinHelper.VinIsValid(null));

				// The squish VIN keeps the first eight characters plus the tenth and eleventh:
				// "2HGFE2F5" + "TH" gives "2HGFE2F5TH", dropping the check digit and serial. An
				// invalid VIN gives an empty string.
				Assert.Equal("2HGFE2F5TH", VinHelper.ConvertToSquishVin(Civic));
				Assert.Equal(string.Empty, VinHelper.ConvertToSquishVin("2HGFE2F55TH123456"));
				// The year letter repeats every thirty years, so T gives 1996 and 2026, and A
				// gives 1980 and 2010. Nine characters have no tenth, so the list is empty.
				Assert.Equal(new[] { 1996, 2026 }, VinHelper.GetYearListFromVinDigitTen(Civic));
				Assert.Equal(new[] { 1980, 2010 }, VinHelper.GetYearListFromYearDigit("A"));
				Assert.Empty(VinHelper.GetYearListFromVinDigitTen("2HGFE2F54"));

				Assert.Equal(Civic, VinHelper.FindValidVinInRawText("I" + Civic));
				// Spaces inside the text are removed before the VIN is found.
				Assert.Equal(Civic, VinHelper.FindValidVinInRawText("2HGFE 2F54T H123456"));
				Assert.Equal(string.Empty, VinHelper.FindValidVinInRawText("NOT A VIN AT ALL, NOT EVEN CLOSE"));
			}
		}

		/// <summary>A Code 39 barcode of the text, photographed: black bars on white, saved as a JPEG.</summary>
		static string Barcode(string text, string path)
		{
			// The writer encodes the text as a matrix of 900 by 240 modules, with a margin of 30.
			var bars = new BarcodeWriterGeneric { Format = BarcodeFormat.CODE_39, Options = new EncodingOptions { Width = 900, Height = 240, Margin = 30 } }.Encode(text);
			using (var bitmap = new SKBitmap(bars.Width, bars.Height))
			{
				// Each module is copied to one pixel, black where bars[x, y] is set and white
				// elsewhere.
				for (var y = 0; y < bars.Height; y++)
					for (var x = 0; x < bars.Width; x++)
						bitmap.SetPixel(x, y, bars[x, y] ? SKColors.Black : SKColors.White);
				// Saved as a JPEG so the scan reads it like a camera picture, artifacts included.
				File.WriteAllBytes(path, bitmap.Encode(SKEncodedImageFormat.Jpeg, 90).ToArray());
			}
			return path;
		}
	}
}
