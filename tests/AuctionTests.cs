using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using AndroidStandIn;
using IXBENO.Mobile.Helpers;
using IXBENO.Mobile.Service.Models.AuctionBidInfo;
using IXBENO.Mobile.Service.Models.Vehicle;
using Newtonsoft.Json.Linq;
using Xunit;

namespace IXBENO.Tests
{
	public class AuctionTests
	{
		/// <summary>The user opens the vehicle, takes its required photos, answers the disclosures with their defaults and picks
		/// the tires' condition (on the tab the commands go to).</summary>
		static void Ready(Harness h, Vehicle vehicle, params string[] tires)
		{
			InspectionTests.Open(h, vehicle);
			h.Do("camera " + PhotoTests.Picture.Make(Path.Combine(h.Folder, "rear.jpg"), 6), "tap \"Drivers Side to rear\"",
				"camera " + PhotoTests.Picture.Make(Path.Combine(h.Folder, "odometer.jpg"), 1), "tap Odometer",
				"swipe Disclosures", "tap \"Default Values\"");
			h.Do(tires);
			// Launch waits until the upload queue has sent the photos, the disclosures and the inspection; the queue gets the
			// time it takes, not the phone's wait.
			Harness.Eventually(() => InspectionTests.Stored(h, vehicle) is Vehicle stored
				&& new[] { "Drivers Side to rear", "Odometer" }.All(name => stored.VehiclePhotos?.Any(p => p.Name == name) == true)
				&& stored.Disclosures?.Any() == true);
			InspectionTests.AllSent();
		}

		/// <summary>The vehicle made ready, the user picks the auction length on the Disposition tab and launches.</summary>
		static void Launch(Harness h, Vehicle vehicle, string length, params string[] tires)
		{
			Ready(h, vehicle, tires);
			h.Do("swipe Disposition", "pick \"1 Hour\" " + length, "tap Launch", "wait AuctionViewXaml");
		}

		/// <summary>A bid from another dealer, as the service takes it.</summary>
		static void Bid(Harness h, Vehicle vehicle, string dealer, int amount)
		{
			using (var client = new HttpClient())
			{
				var body = "{\"LiveInventoryId\":" + vehicle.LiveInventoryId + ",\"Dealer\":\"" + dealer + "\",\"Amount\":" + amount + "}";
				Assert.True(client.PostAsync(h.ServiceUrl + "/Bids", new StringContent(body, Encoding.UTF8, "application/json")).Result.IsSuccessStatusCode);
			}
		}

		static JObject AuctionOnTheService(Harness h, Vehicle vehicle) =>
			JObject.Parse(File.ReadAllText(Path.Combine(h.Store, "auctions", vehicle.LiveInventoryId + ".json")));

		[Fact]
		public void ALaunchIsHeldByTheServiceWithTheTiresConditionOfTheInspection()
		{
			using (var h = new Harness())
			{
				var vehicle = InspectionTests.OnTheService(h, 600301, "Gus", "Hale");
				Ready(h, vehicle, "swipe InspectionXaml", "tap btnMechanical", "tap Tires", "tap Tires_Need_replacing", "tap \"SAVE & CLOSE\"", "swipe Disposition");
				h.Do("pick \"1 Hour\" \"20 Minutes\"");
				// without a connection the launch fails: its loading dialog goes and Launch may be tapped again
				h.StopService();
				h.Do("tap Launch");
				Harness.Eventually(() => !h.Screen.Contains("\"Launch\" (disabled)"), 30);
				Assert.Null(Phone.LoadingText);
				h.StartService();
				InspectionTests.AllSent();
				h.Do("tap Launch", "wait AuctionViewXaml");

				Harness.Eventually(() => InspectionTests.Stored(h, vehicle)?.AuctionDetails != null);
				InspectionTests.AllSent();
				var details = InspectionTests.Stored(h, vehicle).AuctionDetails;
				Assert.Equal(20, details.AuctionLengthInMinutes);
				Assert.Equal("Need replacing", details.TireConditionText);
				h.Do("wait \"Appraisal Auction\"");

				// flicking through the Disposition tab while its first refresh is queued does not hold the screen
				var flick = Stopwatch.StartNew();
				Phone.RunOnUiThread(() =>
				{
					DeviceStandIn.Program.Run("swipe Disposition");
					Thread.Sleep(1000);
					DeviceStandIn.Program.Run("swipe Photos");
				});
				Assert.True(flick.Elapsed < TimeSpan.FromSeconds(5), "the swipe took " + flick.Elapsed);
			}
		}

		[Fact]
		public void BookItBooksTheVehicleToTheHighBidder()
		{
			using (var h = new Harness())
			{
				var vehicle = InspectionTests.OnTheService(h, 600302, "Ida", "Jones");
				InspectionTests.OnTheService(h, 600303, "Kai", "Lund");
				Launch(h, vehicle, "\"20 Minutes\"", "swipe Disposition", "tap Tires_New");
				Bid(h, vehicle, "Maple Auto", 5000);
				Bid(h, vehicle, "Lakeside Cars", 5500);
				Bid(h, vehicle, "Low Ball Motors", 5200);

				var screen = h.Do("wait \"Book It\"");
				Assert.Contains("\"$5,500\"", screen);
				h.Do("tap \"Book It\"", "answer YES", "wait Booked");
				InspectionTests.AllSent();

				Assert.Equal("New", (string)AuctionOnTheService(h, vehicle)["Launch"]["TiresOverallCondition"]);
				Assert.Equal("Lakeside Cars", (string)AuctionOnTheService(h, vehicle)["BookedTo"]);
				Assert.Equal(5500, (int)AuctionOnTheService(h, vehicle)["BookedAmount"]);

				// Launch on a vehicle with its photos missing waits for them and can't be tapped twice
				Assert.Contains("\"Launch\" (disabled)", h.Do("back", "tap \"Kai Lund\"", "wait Photos", "swipe Disposition", "tap Tires_New", "tap Launch"));
				// the user leaves it: the wait ends, and does not launch the next vehicle opened
				h.Do("back", "tap \"Ida Jones\"", "wait Booked");
				Thread.Sleep(5000);
				Assert.DoesNotContain("already on auction", h.Screen);
			}
		}

		static Vehicle WithSummary(MobileAuctionBidSummaryDataDto summary, string dispositionCode = null) => new Vehicle
		{
			Details = new VehicleDetails { StatusInfo = new MobileVehicleStatusInfo { DispositionCode = dispositionCode } },
			BidSummaryData = summary
		};

		[Fact]
		public void AVehicleIsOnAuctionWhileTimeRemainsOrItIsLaunching()
		{
			Assert.False(AuctionHelpers.IsVehicleOnAuction(null));
			Assert.False(AuctionHelpers.IsVehicleOnAuction(WithSummary(null)));
			Assert.True(AuctionHelpers.IsVehicleOnAuction(WithSummary(new MobileAuctionBidSummaryDataDto { TimeRemainingInSeconds = 90, TimeRemaining = "00:01:30" })));
			Assert.True(AuctionHelpers.IsVehicleOnAuction(WithSummary(new MobileAuctionBidSummaryDataDto { TimeRemaining = "Launching..." })));
			Assert.False(AuctionHelpers.IsVehicleOnAuction(WithSummary(new MobileAuctionBidSummaryDataDto { TimeRemaining = "Auction ended" })));
		}

		[Fact]
		public void AnActiveDispositionCodeOrABookingKeepsTheAuctionTab()
		{
			var notLaunched = new MobileAuctionBidSummaryDataDto { TimeRemaining = "Not launched", IsBookingTimeExpired = true };
			Assert.False(AuctionHelpers.HasAuctionedStatuses(WithSummary(notLaunched, "")));
			Assert.True(AuctionHelpers.HasAuctionedStatuses(WithSummary(notLaunched, "LiveNet")));
			Assert.False(AuctionHelpers.IsVehicleInHoldingPatternOrBooked(WithSummary(notLaunched)));
			Assert.True(AuctionHelpers.IsVehicleInHoldingPatternOrBooked(WithSummary(new MobileAuctionBidSummaryDataDto { TimeRemaining = "Auction ended" })));
			Assert.True(AuctionHelpers.IsVehicleInHoldingPatternOrBooked(WithSummary(new MobileAuctionBidSummaryDataDto { IsBookingTimeExpired = true, IsBooked = true })));
		}
	}
}
