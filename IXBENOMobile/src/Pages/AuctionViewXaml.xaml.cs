/*
 * Shows a live vehicle auction page with the vehicle photo, name and VIN, the top accepted bid, a
 * countdown and the five newest bids, plus a Book It action. AuctionPollOnce does the work on a
 * background task: it fetches the bid summary, saves the status to the local cache, updates
 * bidsBoundToGrid, then pushes UI changes to the main thread. Two RefreshTimer instances drive it:
 * refreshTimer polls every five seconds and timer ticks the countdown every second. refreshCount
 * tells the first poll after appearing (clear, load header, start countdown, rebuild grid) from
 * later ones. RefreshTimer wraps Device.StartTimer and stops by cancelling a token source that it
 * swaps out.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using IXBENO.Mobile.Helpers;
using IXBENO.Mobile.Service.Models.AuctionBidInfo;
using IXBENO.Mobile.Service.Models.Vehicle;
using Xamarin.Forms;

namespace IXBENO.Mobile.Pages
{
	public partial class AuctionViewXaml : TabbedViewBase
	{
		/// <summary>
		/// Five-second polling loop, replaced by OnAppearing and BindData and stopped on
		/// disappearing, when the countdown ends, when time remaining is not positive, and after a
		/// successful booking.
		/// </summary>
		RefreshTimer refreshTimer;
		public AuctionViewXaml()
		{
			StyleId = GetType().Name;
			Init();
			// AuctionPollOnce reads this vehicle for the photo, details, service calls and cache
			// save.
			DataReady += vehicle => this.vehicle = vehicle;
			Appearing += BindData;
		}

		Vehicle vehicle;
		/// <summary>
		/// Counts polls finished while refreshTimer runs; zero makes the next poll act as an
		/// initial load.
		/// </summary>
		int refreshCount;

		/// <summary>
		/// One-second countdown that updates lblFormattedTimeRemaining; it is rebuilt on each
		/// manual or first poll.
		/// </summary>
		RefreshTimer timer;

		protected override void OnDisappearing()
		{
			refreshTimer.Stop();
			timer?.Stop();
			base.OnDisappearing();
		}

		protected override void OnAppearing()
		{
			refreshCount = 0;
			if (refreshTimer != null)
			{
				refreshTimer.Stop();
			}

			ClearControls();
			// An immediate poll, because Device.StartTimer first fires only after one full
			// interval.
			AuctionPollOnce(manual: true);
			refreshTimer = new RefreshTimer(TimeSpan.FromSeconds(5), () =>
			{
				AuctionPollOnce();
			});
			refreshTimer.Start();
			base.OnAppearing();
		}

		void ClearControls()
		{
			// Stopping the countdown keeps a pending tick from rewriting the label after it is
			// blanked.
			if (timer != null && timer.isRunning)
			{
				timer.Stop();
			}

			// Marshalled to the main thread because ClearControls is also called from the
			// background poll.
			Device.BeginInvokeOnMainThread(() =>
			{
				VehicleImage.Source = null;
				VIN.Text = "";
				VehicleName.Text = "";
				lblFormattedTopBid.Text = "";
				lblFormattedTimeRemaining.Text = "";
				gridBids.Children.Clear();
			});
		}

		void AuctionPollOnce(bool manual = false)
		{
			Task.Run(() =>
			{
				try
				{
					if (refreshCount == 0)
					{
						ClearControls();
					}
					// Stays "No bids yet" only when the response has no BidSummaryData; otherwise
					// it becomes the latest accepted bid amount or null, and null shows as "$0".
					var bidText = "No bids yet";
					var newBiddingBids = false;
					// Header fields (photo, type, name, VIN) load only on manual or first polls,
					// not on every five-second tick.
					if (manual || refreshCount == 0)
					{
						IXBENOApp.ShowLoading(true, "Loading auction data...");
						Device.BeginInvokeOnMainThread(() =>
						{
							// Photo lookup order: the cached local file, then a download if
							// PhotoUrl is an absolute URL, then PhotoUrl used as a file name; with
							// no matching photo, no_image.png.
							var image = vehicle.VehiclePhotos?.FirstOrDefault(x => x.Name == "Drivers Side to rear");
							if (image != null)
							{
								var nativefile = DiskCache.UrlToLocalFileName(image.PhotoUrl);
								if (Injection.IO.FileExists(nativefile))
								{
									VehicleImage.Source = ImageSource.FromFile(nativefile);
								}
								else if (Uri.IsWellFormedUriString(image.PhotoUrl, UriKind.Absolute))
								{
									try
									{
										var filePath = DiskCache.UrlToLocalFileName(image.PhotoUrl);
										// The download is run through
										// ResourceHelper.RunExclusively under the Image category,
										// keyed by the target file path, and the image is set from
										// that path afterwards.
										ResourceHelper.RunExclusively(
											"Auction View getting Image from url: " + image.PhotoUrl,
											ResourceLockCategory.Image,
											() =>
											{
												using (var stream = Injection.Http.GetWebResponse(image.PhotoUrl).GetResponseStream())
												{
													Injection.Utilities.StreamToFile(stream, filePath);
												}
											},
											filePath
										);
										VehicleImage.Source = filePath;
									}
									catch (WebException)
									{
										VehicleImage.Source = null;
									}
									catch (Exception ex)
									{
										DiskCache.LogError("AuctionView(" + image.PhotoUrl + ")", ex);
										VehicleImage.Source = null;
									}
								}
								else
								{
									VehicleImage.Source = new FileImageSource
									{
										File = image.PhotoUrl
									};
								}
							}
							else
							{
								VehicleImage.Source = "no_image.png";
							}

							// A null Customer gives "Inventory Auction", otherwise "Appraisal
							// Auction".
							AuctionType.Text = (vehicle.Customer == null ? "Inventory" : "Appraisal") + " Auction";
							VehicleName.Text = string.Format("{0} {1} {2}", vehicle.Details.Year, vehicle.Details.Make, vehicle.Details.Model);
							VIN.Text = vehicle.Details.Vin;
						});
					}

					// Start polling the auction for bids
					var response = MobileService.GetAuctionBidSummary(vehicle);
					// The fresh status is copied onto the vehicle and saved only to the local
					// cache.
					vehicle.Details.StatusInfo = response.StatusInfo;
					DiskCache.VehicleEditCache.SaveLocallyOnly(vehicle);
					if (response.BidSummaryData != null)
					{
						// Picks the accepted bid with the greatest bidDate; with no accepted bids
						// or null Bids the result is null.
						bidText = response.BidSummaryData.Bids?.Any(b => b.bidAccepted) == true ? response.BidSummaryData.Bids.Where(b => b.bidAccepted).OrderByDescending(b => b.bidDate).First().bidAmount : null;
						var bidsbind = response.BidSummaryData.Bids?.OrderByDescending(b => b.bidDate).Take(5).ToList();
						if (bidsbind != null)
						{
							// check if we need to clear bid grid
							if (bidsbind.Any(b => !bidsBoundToGrid.ContainsKey(b.bidDate + "_" + b.bidAmount)))
							{
								bidsBoundToGrid.Clear();
							}
							// Bind all the latest bids to the grid
							foreach (var bid in bidsbind)
							{
								if (!bidsBoundToGrid.ContainsKey(bid.bidDate + "_" + bid.bidAmount))
								{
									bidsBoundToGrid.Add(bid.bidDate + "_" + bid.bidAmount, new KeyValuePair<string, string>(bid.bidDate, bid.bidAmount));
									newBiddingBids = true;
								}
							}
						}

						if (!response.BidSummaryData.IsBooked && !response.BidSummaryData.IsBookedManually)
						{
							// Only unbooked auctions get a countdown; booked ones show the
							// server's TimeRemaining text.
							long secondsRemaining = response.BidSummaryData.TimeRemainingInSeconds;
							TimeSpan timespan = new TimeSpan();
							if (secondsRemaining > 0)
							{
								timespan = TimeSpan.FromSeconds(secondsRemaining);
							}
							else
							{
								// No time left means no further polling is needed.
								refreshTimer.Stop();
							}
							//update timeText
							if (manual || refreshCount == 0)
							{
								// The old countdown is stopped first so only one ticks at a time.
								if (timer != null)
								{
									timer.Stop();
								}
								if (secondsRemaining > 0)
								{
									timer = new RefreshTimer(TimeSpan.FromSeconds(1), () => Device.BeginInvokeOnMainThread(() =>
									{
										// Each tick subtracts one second before display: 90
										// seconds shows 00:01:29 first. Hours come from
										// TotalHours, so 90000 seconds first shows 24:59:59.
										timespan = timespan.Add(new TimeSpan(0, 0, -1));
										if (timespan.TotalSeconds > 0)
										{
											lblFormattedTimeRemaining.Text = string.Format("{0:00}:{1:00}:{2:00}", (Int32)Math.Floor(timespan.TotalHours), timespan.Minutes, timespan.Seconds);
										}
										else
										{
											// When the countdown reaches zero, the countdown stops,
											// one manual poll refreshes the final status and the
											// periodic polling is stopped.
											timer.Stop();
											AuctionPollOnce(true);
											refreshTimer.Stop();
										}
									}));
									timer.Start();
								}
								else
								{
									Device.BeginInvokeOnMainThread(() =>
									{
										lblFormattedTimeRemaining.Text = response.BidSummaryData.TimeRemaining;
									});
								}
							}
						}
						else
						{
							Device.BeginInvokeOnMainThread(() =>
							{
								lblFormattedTimeRemaining.Text = response.BidSummaryData.TimeRemaining;
							});
						}
					}

					var columnBind = string.IsNullOrEmpty(bidText) ? "$0" : bidText;
					// Values are captured here so the later main-thread callback is not affected
					// by the next background poll changing bidsBoundToGrid.
					var bindGridNow = newBiddingBids;
					var bidsToBind = bidsBoundToGrid.ToList();
					Device.BeginInvokeOnMainThread(() =>
					{
						try
						{
							lblFormattedTopBid.Text = columnBind;
							// The grid is cleared only when new bids arrived; the Received and Bid
							// header row is re-added whenever the grid is empty.
							if (bindGridNow)
							{
								gridBids.Children.Clear();
							}
							if (gridBids.Children.Count == 0)
							{
								gridBids.Children.Add(UIHelpers.Label("Received"), 0, 0);
								gridBids.Children.Add(UIHelpers.Label("Bid"), 1, 0);
							}
							// Rows start at 1 under the header. Only the first row gets a third
							// cell: Book It when BookAuction is offered, else a Booked label when
							// the auction is booked.
							if (bindGridNow || refreshCount == 0)
							{
								var row = 1;
								foreach (var bid in bidsToBind)
								{
									var date = bid.Key;
									// If the date string does not parse, the dictionary key is
									// shown instead; a parsed date shows like 2:05:09 PM.
									if (DateTime.TryParse(bid.Value.Key, out DateTime bidDateTimeAsMst))
									{
										date = bidDateTimeAsMst.ToString("h:mm:ss tt");
									}
									gridBids.Children.Add(UIHelpers.Label(date), 0, row);
									gridBids.Children.Add(UIHelpers.Label(bid.Value.Value), 1, row);
									if (row == 1)
									{
										if (response.AvailableActions != null && response.AvailableActions.BookAuction)
										{
											var bookIt = new Frame
											{
												Content = new Label
												{
													Text = "Book It",
													TextColor = Color.White,
													HorizontalOptions = LayoutOptions.CenterAndExpand,
													HorizontalTextAlignment = TextAlignment.Center,
													FontSize = 16
												},
												CornerRadius = 2,
												Margin = new Thickness(5),
												OutlineColor = Color.DarkGray,
												BackgroundColor = Colours.GreenColor,
												HeightRequest = 20,
												HasShadow = false,
												Padding = new Thickness(2.5),
												GestureRecognizers = { new TapGestureRecognizer { Command = new Command(BookIt_Clicked) } }
											};
											gridBids.Children.Add(bookIt, 2, row);
										}
										else if (response.BidSummaryData.IsBooked || response.BidSummaryData.IsBookedManually)
										{
											var booked = new Frame
											{
												Content = new Label
												{
													Text = "Booked",
													TextColor = Colours.GreenColor,
													BackgroundColor = Color.Transparent,
													HorizontalOptions = LayoutOptions.CenterAndExpand,
													HorizontalTextAlignment = TextAlignment.Center,
													FontSize = 16
												},
												HeightRequest = 20,
												HasShadow = false,
												BackgroundColor = Color.Transparent,
												Padding = new Thickness(2.5)
											};
											gridBids.Children.Add(booked, 2, row);
										}
									}

									row++;
								}
							}
						}
						catch (Exception e)
						{
							DiskCache.LogError(e, "AuctionPoll mainInvokeThread");
						}
					});
				}
				catch(Exception ex)
				{
					DiskCache.LogError("AuctioNViewXaml.AuctionPoll()",ex);
				}
				IXBENOApp.ShowLoading(false);
				// refreshCount advances only while polling is active, so polls after polling stops
				// do not move it.
				if (refreshTimer.isRunning)
				{
					refreshCount++;
				}
			});

		}

		/// <summary>
		/// Runs on Appearing after OnAppearing, and replaces the five-second timer that
		/// OnAppearing started, stopping it first so only one polling loop runs.
		/// </summary>
		private void BindData()
		{
			bidsBoundToGrid.Clear();
			// start auction polling
			refreshTimer?.Stop();
			refreshTimer = new RefreshTimer(TimeSpan.FromSeconds(5), () =>
			{
				AuctionPollOnce();
			});

			refreshTimer.Start();
		}

		/// <summary>
		/// Asks for confirmation, then books on a background task. On success both timers stop and
		/// refreshCount is reset so the manual poll reloads as a first poll and shows the booked
		/// state; on failure an error is shown and logged with the LiveInventoryId.
		/// </summary>
		private async void BookIt_Clicked()
		{
			var answer = await DisplayAlert("Book Vehicle?", "This will book the vehicle to the top bidder, are you sure?", "YES", "NO");
			if (answer)
			{
				await Task.Run(() =>
				{
					try
					{
						IXBENOApp.ShowLoading(true, "Booking...");
						if (MobileService.BookAuction(vehicle).Success)
						{
							IXBENOApp.ShowLoading(false);
							refreshTimer.Stop();
							timer?.Stop();
							refreshCount = 0;
							AuctionPollOnce(manual: true);
						}
						else
						{
							IXBENOApp.ShowLoading(false);
							IXBENOApp.ShowError("Sorry, there was a some problem booking the auction. Please contact the dealdesk for assistance");
							DiskCache.LogError("Error while trying to book auction with liveinventoryid " + vehicle.LiveInventoryId, null);
						}
					}
					catch (Exception ex)
					{
						IXBENOApp.ShowLoading(false);
						DiskCache.LogError("btnBookIt_OnClicked.AuctionPoll()", ex);
					}
				});
			}
		}

		void btnRefreshAuction_OnClicked(object sender, EventArgs e)
		{
			// Reloads the header and restarts the countdown without resetting refreshCount.
			AuctionPollOnce(manual: true);
		}

		void Init()
		{
			try
			{
				// Adds two star-width columns and one auto-height header row to gridBids; any
				// exception is logged rather than thrown.
				InitializeComponent();
				if (gridBids != null)
				{
					gridBids.ColumnDefinitions.Add(new ColumnDefinition
					{
						Width = GridLength.Star
					});
					gridBids.ColumnDefinitions.Add(new ColumnDefinition
					{
						Width = GridLength.Star
					});
					gridBids.RowDefinitions.Add(new RowDefinition
					{
						Height = GridLength.Auto
					});
				}
			}
			catch (Exception ex)
			{
				DiskCache.LogError(ex, "AuctionViewXaml.Init()");
			}
		}


		/// <summary>
		/// Maps "date_amount" to the (bidDate, bidAmount) pair shown in the grid; cleared by
		/// BindData and whenever a newer bid set arrives.
		/// </summary>
		readonly Dictionary<string, KeyValuePair<string, string>> bidsBoundToGrid = new Dictionary<string, KeyValuePair<string, string>>();
	}

	/// <summary>
	/// Runs callback on every interval through Device.StartTimer until Stop is called; Start can be
	/// called again after Stop.
	/// </summary>
	public class RefreshTimer
	{
		private readonly Action callback;
		private readonly TimeSpan timespan;
		private CancellationTokenSource cancellation;

		/// <summary>
		/// Set by Start and Stop; the page reads it to decide whether to stop the countdown and
		/// whether to count a poll.
		/// </summary>
		public bool isRunning;

		public RefreshTimer(TimeSpan timespan, Action callback)
		{
			this.timespan = timespan;
			this.callback = callback;
			this.cancellation = new CancellationTokenSource();
		}
		public void Start()
		{
			// Captures this run's token source, so once Stop swaps in a new source this loop
			// returns false on its next tick, while a later Start uses the new source.
			var cts = cancellation; // safe copy
			Xamarin.Forms.Device.StartTimer(timespan, () =>
			{
				if (cts.IsCancellationRequested) return false;

				this.callback.Invoke();
				return true;
			});
			isRunning = true;
		}
		public void Stop()
		{
			// Swaps in a fresh source and cancels the old one, ending every loop started since the
			// previous Stop.
			Interlocked.Exchange(ref this.cancellation, new CancellationTokenSource()).Cancel();
			isRunning = false;
		}
	}
}
