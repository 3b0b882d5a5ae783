/*
 * These tests exercise the vehicle push queue and the error log. Edits saved through
 * VehicleEditCache are queued on disk for each store, fail while the service is stopped, wait
 * while the vehicle has no LiveInventoryId, and are dropped after a fourth failure. Errors logged
 * offline reach the service after a later login. QueueOnDisk and ErrorsOnDevice load the device's
 * cache files directly, and ErrorsOnTheService parses the service's errors folder, so assertions
 * see what is really stored rather than what is in memory.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using IXBENO.Mobile;
using IXBENO.Mobile.Caching;
using IXBENO.Mobile.Helpers;
using IXBENO.Mobile.Service.Models;
using IXBENO.Mobile.Service.Models.Vehicle;
using IXBENO.Mobile.TaskQueueing;
using Xunit;

namespace IXBENO.Tests
{
	public class UploadQueueTests
	{
		const string Vin = "2HGFE2F52TH100001";

		/// <summary>A new vehicle as the Vehicle Details page makes it: saved on the service, then kept on the device.</summary>
		static Vehicle NewVehicle(bool onTheService)
		{
			// Customer is an empty object, so SaveCustomer edits have something to change.
			var vehicle = new Vehicle { MobileGuid = Guid.NewGuid().ToString(), Details = new VehicleDetails { Vin = Vin }, Customer = new Customer() };
			if (onTheService)
				vehicle.LiveInventoryId = MobileService.SaveNewVehicle(vehicle).Vehicle.LiveInventoryId;
			// The vehicle is put on the device before any edit is queued against its MobileGuid.
			DiskCache.VehicleEditCache.SaveLocallyOnly(vehicle);
			return vehicle;
		}

		static List<VehiclePushQueueItem> QueueOnDisk() =>
			new DiskCacheFile<List<VehiclePushQueueItem>>(ResourceLockCategory.VehiclePushQueue, Path.Combine(Injection.IO.AppDataFolder, "Production"), Harness.StoreId + "_VehiclePushQueue.pbecache").Load();

		static List<ErrorReportRequest> ErrorsOnDevice() =>
			new DiskCacheFile<List<ErrorReportRequest>>(ResourceLockCategory.ErrorCache, Injection.IO.AppDataFolder, "ErrorCache.pbecache").Load() ?? new List<ErrorReportRequest>();

		static List<ErrorReportRequest> ErrorsOnTheService(Harness h)
		{
			var folder = Path.Combine(h.Store, "errors");
			// Each report is one JSON file; a missing folder means none have arrived.
			return Directory.Exists(folder) ? Directory.GetFiles(folder, "*.json").Select(f => File.ReadAllText(f).FromJson<ErrorReportRequest>()).ToList() : new List<ErrorReportRequest>();
		}

		[Fact]
		public void AnEditMadeOfflineIsKeptAndReachesTheServiceWhenItIsBack()
		{
			using (var h = new Harness())
			{
				h.Launch();
				h.Login();
				var vehicle = NewVehicle(true);

				// The service is stopped before the edits, so each send fails and stays queued.
				h.StopService();
				vehicle.Customer.FirstName = "Offline";
				DiskCache.VehicleEditCache.SaveCustomer(vehicle);
				vehicle.Customer.FirstName = "Offline again";
				// The customer is saved twice while offline; only the second name should reach the
				// service.
				DiskCache.VehicleEditCache.SaveCustomer(vehicle);
				vehicle.Details.Mileage = 12345;
				DiskCache.VehicleEditCache.SaveVehicleDetails(vehicle);
				// The photo's file is a small 120 by 160 upright picture made by
				// PhotoTests.Picture.
				DiskCache.VehicleEditCache.SavePhoto(vehicle, new VehiclePhoto { Name = "Odometer", PhotoUrl = PhotoTests.Picture.Make(Path.Combine(h.Folder, "odometer.jpg"), 1, 120, 160) });
				// Waits until both the customer and the details sends have failed and logged an
				// error naming their request type, and until no photo item is left with
				// TimesFailed at 0, meaning its send has been tried too.
				Harness.Eventually(() => new[] { typeof(SaveVehicleCustomerRequest), typeof(SaveVehicleDetailsRequest) }
					.All(t => ErrorsOnDevice().Any(e => e.Message.StartsWith("Error while flushing vehicle (" + t.FullName + ")")))
					&& !QueueOnDisk().Any(i => i.SaveType == typeof(SaveVehiclePhotoRequest).FullName && i.TimesFailed == 0));

				// the same part edited twice is one item; each part is kept on the device until it is sent
				Assert.Equal(new[] { "Customer", "Photo: Odometer", "Vehicle Details" }, DiskCache.VehiclePushQueue.GetPendingList(vehicle.MobileGuid).Select(p => p.Item1).OrderBy(n => n));
				// Three items on disk: the two customer saves merged into one.
				Assert.Equal(3, QueueOnDisk().Count(i => i.MobileGuid == vehicle.MobileGuid));

				h.StartService();
				// a call that was under way when the service stopped may take its whole time-out before the retry
				Harness.Eventually(() => !DiskCache.VehiclePushQueue.Any(), 240);
				var stored = h.StoredVehicles().Single(v => v.LiveInventoryId == vehicle.LiveInventoryId);
				Assert.Equal("Offline again", stored.Customer.FirstName);
				Assert.Equal(12345, stored.Details.Mileage);
				Assert.Contains(stored.VehiclePhotos, p => p.Name == "Odometer");
				// Once everything is sent, the queue file on disk is empty as well.
				Assert.Empty(QueueOnDisk());
			}
		}

		[Fact]
		public void AnEditOfAVehicleWithoutLiveInventoryIdWaitsUntilTheVehicleHasOne()
		{
			using (var h = new Harness())
			{
				h.Launch();
				h.Login();
				var vehicle = NewVehicle(false);
				vehicle.Customer.FirstName = "Waiting";
				DiskCache.VehicleEditCache.SaveCustomer(vehicle);
				// TimesRescheduled reaching 1 shows the item was put back to wait instead of being
				// sent, since the vehicle has no id yet.
				Harness.Eventually(() => QueueOnDisk().Any(i => i.MobileGuid == vehicle.MobileGuid && i.TimesRescheduled == 1));
				Assert.Empty(h.StoredVehicles());

				// the Vehicle Details page saves the new vehicle and keeps the id it is given
				vehicle.LiveInventoryId = MobileService.SaveNewVehicle(vehicle).Vehicle.LiveInventoryId;
				// Saving the id locally is what lets the waiting customer item go out.
				DiskCache.VehicleEditCache.SaveLocallyOnly(vehicle);
				Harness.Eventually(() => !DiskCache.VehiclePushQueue.Any());
				Assert.Equal("Waiting", h.StoredVehicles().Single().Customer.FirstName);
			}
		}

		[Fact]
		public void AnItemIsDroppedOnItsFourthFailureAndThatIsReported()
		{
			using (var h = new Harness())
			{
				// an earlier session left an item that failed three times, for a vehicle the device no longer has
				var guid = Guid.NewGuid().ToString();
				// TimesFailed 3 means the next failure is the fourth, and the MobileGuid matches
				// no vehicle on the device, so that attempt fails.
				var item = new VehiclePushQueueItem { DateScheduledFor = DateTime.Now, MobileGuid = guid, SaveType = typeof(SaveVehicleCustomerRequest).FullName, DisplayName = "Customer", TimesFailed = 3 };
				Directory.CreateDirectory(Path.Combine(h.Storage, "Production"));
				// The queue file is stored compressed JSON, written into the harness's Storage
				// before launch so the app loads it at start.
				File.WriteAllText(Path.Combine(h.Storage, "Production", Harness.StoreId + "_VehiclePushQueue.pbecache"), CompressionHelper.Compress(new List<VehiclePushQueueItem> { item }.ToJson()));

				h.Launch();
				h.Login();
				Harness.Eventually(() => !QueueOnDisk().Any());
				// The drop is reported to the service with "Abandoning item" and the item's guid
				// in the message.
				Harness.Eventually(() => ErrorsOnTheService(h).Any(e => e.Message.StartsWith("Abandoning item") && e.Message.Contains(guid)));
			}
		}

		[Fact]
		public void WhatIsLoggedOfflineReachesTheServiceAfterTheNextLoginAndAFailingReportDoesNotLogItself()
		{
			using (var h = new Harness())
			{
				// Stopping the service before launch makes both the startup and the login fail
				// offline.
				h.StopService();
				h.Launch();
				h.Do("wait txtUserName", "type txtUserName " + Harness.User, "type txtPassword " + Harness.Password, "tap btnLogin", "wait Login Failed", "answer Go Back");
				// Waits for the login error and for the background queue to be idle, with nothing
				// queued and nothing running, so the list read next is final.
				Harness.Eventually(() => ErrorsOnDevice().Any(e => e.Message.StartsWith("Error in Login.btnLoginClicked()")) && !BackgroundTaskQueue.Any() && BackgroundTaskQueue.CurrentlyRunning == string.Empty);
				var kept = ErrorsOnDevice();
				Assert.Contains(kept, e => e.Message.StartsWith("App startup. Seems no ValidTesters exist"));
				// No kept message names ErrorReportRequest, so a failed attempt to send a report
				// did not log an error of its own.
				Assert.DoesNotContain(kept, e => e.Message.Contains(typeof(ErrorReportRequest).FullName));

				h.StartService();
				h.Login();
				Harness.Eventually(() => ErrorsOnTheService(h).Any(e => e.Message.StartsWith("Error in Login.btnLoginClicked()")));
				Harness.Eventually(() => !ErrorsOnDevice().Any());
				// Each error kept offline arrives with the same message and ErrorTime once the
				// service is back.
				Assert.All(kept, k => Assert.Contains(ErrorsOnTheService(h), e => e.Message == k.Message && e.ErrorTime == k.ErrorTime));

				var message = "Logged online " + Guid.NewGuid();
				DiskCache.LogError(message, new InvalidOperationException("while the service was there"));
				// The stored message is the logged text, ": ", then the exception's message;
				// StackTrace is null because the exception was never thrown.
				Harness.Eventually(() => ErrorsOnTheService(h).Any(e => e.Message == message + ": while the service was there" && e.StackTrace == null));
			}
		}
	}
}
