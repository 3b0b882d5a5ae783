using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AndroidStandIn;
using IXBENO.Mobile;
using IXBENO.Mobile.Helpers;
using IXBENO.Mobile.Service.Models.Vehicle;
using Xamarin.Forms;
using Xunit;

namespace IXBENO.Tests
{
	public class VehicleListTests
	{
		/// <summary>A vehicle the service holds for the store, made that many days ago; no customer makes it inventory.</summary>
		public static Vehicle Seed(Harness h, long id, string vin, int daysAgo, string make, string model, Customer customer, bool complete = false)
		{
			var vehicle = new Vehicle
			{
				LiveInventoryId = id,
				Customer = customer,
				Details = new VehicleDetails { Vin = vin, Year = 2026, Make = make, Model = model, ServerCreatedDate = DateTime.Now.AddDays(-daysAgo) }
			};
			if (complete)
			{
				vehicle.Details.SelectedTrimStyle = "XLT:SuperCrew";
				vehicle.Details.SelectedTransmission = "10-Speed Automatic|10-Speed SelectShift Automatic|10";
				vehicle.Details.ExteriorColour = "Red";
				vehicle.Details.InteriorColour = "Black";
				vehicle.Details.Upholstery = "Cloth";
				vehicle.Details.Mileage = 5000;
				vehicle.Details.MileageUnit = "KM";
				vehicle.Details.UpsellQuestions = new UpsellQuestions
				{
					HasExtendedWarranty = false, HasRegisteredLien = false, HasRustProofing = false, ServiceRecordsProvided = false,
					InteriorProtected = false, NonSmokerVehicle = true, PaintProtected = false, VehicleManual = true, NumberOfKeys = 2, NumberOfKeyFobs = 1
				};
				vehicle.VehiclePhotos = new List<VehiclePhoto> { new VehiclePhoto { Name = "Front", PhotoUrl = "http://qa.ws.vehicle-service.example/Photos/" + id + "/front.jpg" } };
			}
			var folder = Path.Combine(h.Store, "vehicles", Harness.StoreId.ToString());
			Directory.CreateDirectory(folder);
			File.WriteAllText(Path.Combine(folder, id + ".json"), vehicle.ToJson());
			return vehicle;
		}

		public static Customer Named(string first, string last) => new Customer { FirstName = first, LastName = last };

		static List<string> Rows(string screen) =>
			screen.Split('\n').Select(l => l.Trim()).Where(l => l.StartsWith("row ")).Select(l => l.Substring(l.IndexOf(':') + 2)).ToList();

		/// <summary>The rows once the list shows that many (the list loads in the background).</summary>
		static List<string> Rows(Harness h, int count)
		{
			Harness.Eventually(() => Rows(h.Screen).Count == count, 20);
			return Rows(h.Screen);
		}

		internal static IEnumerable<Element> All(Element e) =>
			new[] { e }.Concat(((IElementController)e).LogicalChildren.SelectMany(All));

		/// <summary>The list page that the menu (a modal page over the login) shows.</summary>
		static Page ListPage() => ((NavigationPage)Application.Current.MainPage.Navigation.ModalStack.OfType<MasterDetailPage>().Last().Detail).CurrentPage;

		static string Highlighted() => Phone.RunOnUiThread(() =>
			All(ListPage()).OfType<Button>().Single(b => b.TextColor == UIHelpers.BaseColor(typeof(Button))).Text);

		/// <summary>The user pulls the list down. The week and month lists are written in the background and the caches
		/// keep their write time to the second, so a few seconds go by first, as they would on a phone.</summary>
		static void PullToRefresh(Harness h)
		{
			System.Threading.Thread.Sleep(3000);
			h.Do("swipe down");
		}

		[Fact]
		public void TheListsSplitAppraisalsFromInventoryAndFollowTheRangeAndTheSearch()
		{
			using (var h = new Harness())
			{
				Seed(h, 700002, "1FTFW1E57TF123456", 10, "Ford", "F-150", Named("Bob", "Smith"));
				Seed(h, 700003, "2T3B1RFV0TC123456", 60, "Toyota", "RAV4", new Customer { Email = "old@example.com" });
				Seed(h, 700004, "JM3KFBCM4S0123456", 20, "Mazda", "CX-5", null);
				h.Launch();

				// nothing in the last week: the list falls back to the month, and so does the highlight
				h.Login();
				Assert.Equal(new[] { "2026 Ford F-150 | " + DateTime.Now.AddDays(-10).ToDateString() + " |  -  | Bob Smith | Open" }, Rows(h, 1));
				Assert.Equal("One Month", Highlighted());
				// a vehicle that the device keeps with no thumbnail is listed as well
				DiskCache.VehicleListCache.VehicleListCacheAll.Content.ForEach(v => v.Details.ThumbnailVehiclePhotoUrl = null);
				h.Do("tap All");
				Assert.Equal(new[] { "Ford F-150", "Toyota RAV4" }, Rows(h, 2).Select(r => r.Substring(5, r.IndexOf(" |") - 5)));
				Assert.Equal("All", Highlighted());

				// the search filters by summary, customer, VIN, status or date, each vehicle once
				h.Do("tap ic_search_white_24dp.png");
				Assert.Contains("Bob Smith", Rows(h.Do("type Search smith")).Single());
				Assert.Contains("Toyota RAV4", Rows(h.Do("type Search TC123456")).Single());
				Assert.Contains("Bob Smith", Rows(h.Do("type Search " + DateTime.Now.AddDays(-10).ToDateString())).Single());
				Assert.Equal(2, Rows(h.Do("type Search 2026")).Count);
				Assert.Equal(2, Rows(h.Do("type Search open")).Count);
				Assert.Empty(Rows(h.Do("type Search nothing-like-this")));
				h.Do("type Search \"\"", "tap ic_close_black_24dp.png");

				// pull to refresh brings what the service holds now
				Seed(h, 700001, "2HGFE2F54TH123456", 0, "Honda", "Civic", Named("Jane", "Doe"));
				PullToRefresh(h);
				Assert.Contains("Jane Doe", Rows(h, 3)[0]);
				h.Do("tap One Week");
				Assert.Contains("Jane Doe", Rows(h, 1).Single());
				Assert.Equal("One Week", Highlighted());

				// inventory is what has no customer; its week holds vehicles (an appraisal), so it does not fall back
				var screen = h.Do("menu", "tap View Inventory", "wait View Inventory");
				Harness.Eventually(() => h.Screen.Contains("ListView: 0 rows"));
				Assert.Equal("One Week", Highlighted());
				h.Do("tap One Month");
				Assert.Contains("2026 Mazda CX-5 | " + DateTime.Now.AddDays(-20).ToDateString() + " |  -  | Inventory | Open", Rows(h, 1).Single());
				Assert.Equal("One Month", Highlighted());
			}
		}

		[Fact]
		public void ARowOpensItsVehicleOnThePageItStillNeedsAndTheAddButtonOpensANewOne()
		{
			using (var h = new Harness())
			{
				Seed(h, 700011, "2HGFE2F54TH123456", 0, "Honda", "Civic", Named("Jane", "Doe"));
				Seed(h, 700012, "1FTFW1E57TF123456", 1, "Ford", "F-150", Named("Bob", "Smith"), complete: true);
				Seed(h, 700013, "2T3B1RFV0TC123456", 2, "Toyota", "RAV4", Named("Cher", null));
				h.Launch();
				h.Login();
				Rows(h, 3);

				var screen = h.Do("tap 2026 Honda Civic", "wait vinItem");
				Assert.Contains("--- VehicleDetailsXaml \"2026 Honda Civic\" ---", screen);
				Assert.Contains("\"2HGFE2F54TH123456\" (Enter VIN)", screen);

				screen = h.Do("back", "tap 2026 Toyota RAV4", "wait CustomerInformation");
				Assert.Contains("tabs: *CustomerInformation* | VehicleDetailsXaml", screen);
				Assert.Contains("EditTextRight: \"Cher\" (First)", screen);

				// a vehicle with nothing missing but its disclosures opens on the Disposition tab, which lists what is missing
				screen = h.Do("back", "tap 2026 Ford F-150", "wait Disposition");
				Assert.Contains("*Disposition*", screen);
				Harness.Eventually(() => h.Screen.Contains("Incomplete disclosure questions:"));

				screen = h.Do("back", "tap add_vehicle.png", "wait CustomerInformation");
				Assert.Contains("tabs: *CustomerInformation* | VehicleDetailsXaml\n", screen.Replace("\r", ""));
				Assert.Contains("EditTextRight: \"\" (First)", screen);

				screen = h.Do("back", "menu", "tap View Inventory", "wait View Inventory", "tap add_vehicle.png", "wait vinItem");
				Assert.Contains("tabs: *VehicleDetailsXaml*", screen);
				Assert.DoesNotContain("CustomerInformation", screen);
				Harness.Eventually(() => !DiskCache.VehiclePushQueue.Contains(i => i.LiveInventoryId > 700010 && i.LiveInventoryId < 700014));
			}
		}

		[Fact]
		public void ACustomerTypedOnTheCustomerTabReachesTheServiceAndTheList()
		{
			using (var h = new Harness())
			{
				Seed(h, 700021, "2HGFE2F54TH123456", 0, "Honda", "Civic", Named("Jane", "Doe"));
				h.Launch();
				h.Login();
				Rows(h, 1);

				h.Do("tap 2026 Honda Civic", "wait vinItem", "swipe CustomerInformation",
					"type First Ann", "type Last Lee", "type Email ann@example.com", "type Cell 4165551234");
				Harness.Eventually(() =>
				{
					var customer = h.StoredVehicles().Single().Customer;
					return customer.FirstName == "Ann" && customer.LastName == "Lee" && customer.Email == "ann@example.com" && customer.CellPhone == "(416) 555-1234";
				});

				// a missing last name is listed on the Disposition tab until it is filled in
				h.Do("type Last \"\"", "swipe Disposition");
				Harness.Eventually(() => h.Screen.Contains(" - Customer's last name"));
				Assert.Equal(new[] { "LastName" }, IXBENOApp.PAGE_CUSTOMER.GetInvalidData().Keys);
				h.Do("swipe CustomerInformation", "type Last Lee", "swipe Disposition");
				Harness.Eventually(() => !h.Screen.Contains("Customer's last name") && h.Screen.Contains("Incomplete disclosure questions:"));
				Assert.Empty(IXBENOApp.PAGE_CUSTOMER.GetInvalidData());

				Harness.Eventually(() => h.StoredVehicles().Single().Customer.LastName == "Lee");
				h.Do("back", "wait View Appraisals");
				PullToRefresh(h);
				Harness.Eventually(() => Rows(h.Screen).SingleOrDefault()?.Contains("| Ann Lee |") == true);
				Harness.Eventually(() => !DiskCache.VehiclePushQueue.Contains(i => i.LiveInventoryId == 700021));
			}
		}
	}
}
