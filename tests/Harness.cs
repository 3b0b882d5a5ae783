// The app as the phone runs it, for the tests: the service stand-in started here on 127.0.0.1 (a free port),
// HttpClient.DefaultProxy pointing the app's unchanged URLs at it, a fresh device storage folder, and stubs/Android's
// launch of MainActivity. The test drives the screen with the phone's own commands (stubs/Device: tap, type, pick,
// swipe, menu, back, answer, camera, wait) and reads what the service stored (its --store folder).
//
//   using var h = new Harness();
//   h.Launch();                                     // the phone starts the app
//   h.Do("type txtUserName …", "tap btnLogin");     // each command must succeed; the screen after the last is returned
//   h.Restart();                                    // the phone quits and starts the app again on the same storage
//   h.StoredVehicles()                              // what the service holds for the store
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using AndroidStandIn;
using IXBENO.Mobile;
using IXBENO.Mobile.Caching;
using IXBENO.Mobile.Service.Models.Vehicle;
using Microsoft.AspNetCore.Builder;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace IXBENO.Tests
{
	public sealed class Harness : IDisposable
	{
		public const string User = "appraiser@northgate-motors.example";
		public const string Password = "Appraise#1";
		public const int StoreId = 301;

		public readonly string Folder = Path.Combine(Path.GetTempPath(), "ixbeno-tests", Guid.NewGuid().ToString("N"));
		public string Storage => Path.Combine(Folder, "device");
		public string Store => Path.Combine(Folder, "service");
		public string ServiceUrl { get; private set; }
		private WebApplication _service;

		public Harness()
		{
			Directory.CreateDirectory(Storage);
			StartService();
			Phone.StorageFolder = Storage;
		}

		public void StartService()
		{
			_service = IXBENO.Stubs.MobileService.Program.Build(new[] { "--urls", "http://127.0.0.1:0", "--store", Store });
			_service.StartAsync().Wait();
			ServiceUrl = _service.Urls.First();
			HttpClient.DefaultProxy = new WebProxy(ServiceUrl);
			WebRequest.DefaultWebProxy = new WebProxy(ServiceUrl);
		}

		public void StopService()
		{
			_service.StopAsync().Wait();
			_service = null;
		}

		/// <summary>The phone starts the app, as after power on: nothing of an earlier start is kept in memory.</summary>
		public string Launch()
		{
			var flags = System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance;
			// Saves of the earlier start that still wait their turn for the vehicle's file (each tries once a second) are let
			// finish first, so that none of them queues its upload in the new start.
			if (DiskCache.VehicleEditCache != null)
			{
				var vehicles = (string)typeof(VehicleEditCache).GetField("_folder", flags).GetValue(DiskCache.VehicleEditCache);
				Eventually(() => !Directory.Exists(vehicles)
					|| Directory.GetFiles(vehicles).All(f => DateTime.UtcNow - File.GetLastWriteTimeUtc(f) > TimeSpan.FromSeconds(2)));
			}
			// The upload loop of the earlier start ends with its process on a phone: it finds its queue empty in memory
			// (the queue's file stays as it is) and a new loop may start.
			if (DiskCache.VehiclePushQueue != null)
			{
				var file = (DiskCacheFile<List<VehiclePushQueueItem>>)typeof(VehiclePushQueueCache).GetField("_vehiclePushQueue", flags).GetValue(DiskCache.VehiclePushQueue);
				lock (typeof(VehiclePushQueueCache).GetField("VehicleUploadCheckLock", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null))
					file.Content = new List<VehiclePushQueueItem>();
			}
			typeof(VehiclePushQueueCache).GetField("_vehicleUploadCheckTask", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).SetValue(null, null);
			// So does the background work it had queued.
			var queued = (List<IXBENO.Mobile.TaskQueueing.QueueItem>)typeof(IXBENO.Mobile.TaskQueueing.BackgroundTaskQueue).GetField("_items", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null);
			lock (queued)
				queued.Clear();
			IXBENO.Mobile.TaskQueueing.BackgroundTaskQueue.CurrentlyRunning = string.Empty;
			foreach (var field in typeof(DiskCache).GetFields(System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic))
				field.SetValue(null, null);
			Phone.LaunchMain(typeof(IXBENO.Mobile.Droid.MainActivity).Assembly);
			Phone.WaitForIdle(TimeSpan.FromSeconds(10));
			return Screen;
		}

		public string Restart() => Launch();

		/// <summary>Runs each command as the phone's user types it; fails the test on a command the screen refuses.</summary>
		public string Do(params string[] commands)
		{
			foreach (var command in commands)
			{
				var error = DeviceStandIn.Program.Run(command);
				if (error != null)
					Assert.Fail(command + ": " + error + "\n" + Screen);
				Phone.WaitForIdle(TimeSpan.FromSeconds(10));
			}
			return Screen;
		}

		public string Screen => DeviceStandIn.Program.Screenshot();

		/// <summary>Logs the data file's user in, as a user would, and waits for the appraisal list.</summary>
		public string Login(string user = User, string password = Password)
		{
			return Do("wait txtUserName", "type txtUserName " + user, "type txtPassword " + password, "tap btnLogin", "wait View Appraisals");
		}

		/// <summary>Waits up to the time given until the condition holds (the upload queue works in the background).</summary>
		public static void Eventually(Func<bool> condition, int seconds = 240)
		{
			var until = DateTime.Now.AddSeconds(seconds);
			while (!condition())
			{
				Assert.True(DateTime.Now < until, "condition not met in " + seconds + " s");
				Thread.Sleep(250);
			}
		}

		public List<Vehicle> StoredVehicles()
		{
			var folder = Path.Combine(Store, "vehicles", StoreId.ToString());
			return Directory.Exists(folder)
				? Directory.GetFiles(folder, "*.json").Select(f => File.ReadAllText(f).FromJson<Vehicle>()).ToList()
				: new List<Vehicle>();
		}

		public void Dispose()
		{
			_service?.StopAsync().Wait();
		}
	}
}
