/*
 * Sets up the app's start page, shared app-wide state and dialog helpers. The constructor shows a
 * login page inside a NavigationPage. After that, PreCacheInit loads the valid tester list and
 * builds the seven cached tab pages held in static fields, and Init hands the cached login's user
 * and store to DiskCache. ShowError and ShowLoading forward to the injected dialog provider and
 * log any failure instead of rethrowing it. On sleep the app blocks for a while so queued
 * background work can finish, unless the camera flag is set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using IXBENO.Mobile.Pages;
using IXBENO.Mobile.Service.Models;
using IXBENO.Mobile.TaskQueueing;
using Xamarin;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using XLabs.Platform.Device;

namespace IXBENO.Mobile
{
	public class IXBENOApp : Application
	{
		public static List<ValidTester> ValidTesters { get; private set; }

		public IXBENOApp()
		{
			try
			{
				MainPage = new NavigationPage(new LoginPage ());
			}
			catch(Exception ex)
			{
				DiskCache.LogError (new Exception ("App.init! uh oh....", ex));
			}
		}

		public static void PreCacheInit()
		{
			ValidTesters = MobileService.LoadValidTesters();

			if (!ValidTesters.Any())
			{
				// This could be VERY bad (no validTesters at all)... or could be something temporary (network issue)
				DiskCache.LogError ("App startup. Seems no ValidTesters exist. This could be true, or could be a network issue.");
			}
			// pre-cache these, as the user will likely navigate to them next
			PAGE_CUSTOMER = new CustomerInformation();
			PAGE_VEHICLE = new VehicleDetailsXaml();
			PAGE_DISCLOSURES = new Disclosures();
			PAGE_INSPECTION = new InspectionXaml();
			PAGE_PHOTOS = new Photos();
			PAGE_DISPOSITION = new Disposition();
			PAGE_AUCTION = new AuctionViewXaml();
		}
																			
		/// <summary>
		/// Set while the camera is in use; when true, OnSleep skips waiting for the background
		/// queue.
		/// </summary>
		public static bool CameraIsOn = false;
		public static void ShowError(string msg)
		{
			try
			{
				Injection.DialogProvider.ShowError(msg);
			}
			catch (Exception ex)
			{
				DiskCache.LogError (ex, "IXBENOApp.ShowError(" + msg + ")");
            }
		}
        public static void ShowLoading(bool isRunning, string msg = "Loading...", bool isCancel = false, Action onCancel = null)
		{
			try
			{
				// showLoading(false) just closes the dialog, nothingelse
				if (isRunning) 
				{
					if (isCancel)
					{
						// A cancel closes the top modal page only when more than one page is on
						// the modal stack, then hides the dialog and runs onCancel if one was
						// given.
						Injection.DialogProvider.Loading (msg, async () => {
							if (Application.Current.MainPage.Navigation.ModalStack.Count > 1) {
								await Application.Current.MainPage.Navigation.PopModalAsync();
							}
							Injection.DialogProvider.Hide ();
							if (onCancel != null) {
								onCancel ();
							}
						}, "Tap To Cancel", true);
					}
					else 
					{
						Injection.DialogProvider.ShowLoading (msg);
					}
				} else {
					Injection.DialogProvider.Hide ();
                }
            }
			catch (Exception ex)
			{
				DiskCache.LogError (ex, "IXBENOApp.ShowLoading(" + isRunning.ToString () + ", " + msg + ")");
            }
        }

		/// <summary>
		/// Reads DiskCache.LoginResponseCache.Content directly, so a login response must already be
		/// cached before this is called.
		/// </summary>
		static internal void Init()
		{
			var env   = MobileService.Environment;
			var userId = DiskCache.LoginResponseCache.Content.UserId;
			var storeId = DiskCache.LoginResponseCache.Content.StoreId;

			DiskCache.Init(env, userId, storeId);
		}

		protected override void OnResume ()
		{
			// Handle when your app resumes
		}
		protected override void OnSleep ()
		{
			// Handle when your app sleeps
			if (!CameraIsOn)
			{
				try
				{
					var sleepStartedAt = DateTime.Now;
					// Polls once a second while the queue has items and gives up after 30 seconds.
					// For example, a queue that drains after 4.5 seconds ends the wait after about
					// five one-second delays.
					while (BackgroundTaskQueue.Any () && (DateTime.Now.Subtract(sleepStartedAt).TotalSeconds < 30.0))
					{
						Task.Delay (1000).Wait();
					}
				}
				catch (Exception ex)
				{
					DiskCache.LogError (ex, "IXBENOApp.OnSleep!");
                }
			}
		}
		protected override void OnStart ()
		{
		}

		// pages that are cached so that transitions are faster
		public static TabbedViewBase PAGE_AUCTION, PAGE_CUSTOMER, PAGE_DISCLOSURES, PAGE_DISPOSITION,
								  PAGE_INSPECTION, PAGE_PHOTOS, PAGE_VEHICLE;

    }
}
