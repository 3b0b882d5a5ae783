/*
 * Builds the disposition tab of a vehicle's tabbed pages: trade arrival date, holdback, starting
 * bid, auction length and upsell comments fields, a row of tire-condition buttons, and a launch
 * button. When vehicle data arrives, BindData fills the fields and picks one of two auction-length
 * tables depending on whether the vehicle has a customer. While the tab is shown, a timer keeps
 * re-listing pending uploads and missing data gathered from the other pages. A launch first checks
 * that a tire condition is chosen, then polls on a background task until nothing is outstanding,
 * sends the launch request, and polls the bid summary before moving on to the next tab. The
 * isLaunching flag and EvaluateLaunchControls keep the launch button in step with the auction
 * state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using IXBENO.Mobile.Service.Models.AuctionBidInfo;
using IXBENO.Mobile.Service.Models.Vehicle;
using Xamarin.Forms;
using IXBENO.Mobile.CustomControls;
using IXBENO.Mobile.Helpers;

namespace IXBENO.Mobile.Pages
{
	public class Disposition : TabbedViewBase
	{
		/// <summary>
		/// Auction lengths offered when the vehicle has a customer, keyed by minutes with the
		/// picker text as value; the launch maps the chosen text back to its minutes.
		/// </summary>
		readonly Dictionary<int, string> appraisalAuctionLengths = new Dictionary<int, string>()
		{ { 60, "1 Hour" },
			{ 20, "20 Minutes" } };

		/// <summary>
		/// Auction lengths offered when the vehicle has no customer; BindData and the launch both
		/// choose between the two tables by the same Customer test, so the selected text always
		/// maps back through the table it came from.
		/// </summary>
		readonly Dictionary<int, string> inventoryAuctionLengths = new Dictionary<int, string>()
		{ { 480, "8 Hours" }, 
			{ 240, "4 Hours" }, 
			{ 120, "2 Hours" }, 
			{ 60, "1 Hour" },
			{ 20, "20 Minutes" } };

		ButtonRound btnLaunch;
		StackLayout contentLayout;
		DatePickerControl dpTradeArrivalDate;
		StackLayout entryLayout;
		StackLayout launchControlsLayout;

		/// <summary>
		/// Receives the red and blue labels that EvaluateAppraisalCompleteness builds for
		/// outstanding uploads and missing data.
		/// </summary>
		StackLayout layoutLaunchProgress;
		/// <summary>
		/// Holds one select button per tire condition; each button's StyleId is the condition's
		/// enum name, which is what gets stored and matched on.
		/// </summary>
		StackLayout layoutTireConditions;
		PickerControl lstAuctionlength;

		StackLayout mainlayout;
		InfoEntry txtHoldbackValue;
		InfoEntry txtStartingBid;
		InfoEntryVertical txtUpsellComments;
		/// <summary>
		/// Null until DataReady supplies a vehicle; the launch task compares its captured copy with
		/// this field to tell whether the page has moved on to another vehicle.
		/// </summary>
		Vehicle vehicle;

		/// <summary>
		/// Created on each Appearing and disposed and cleared on Disappearing, so at most one
		/// refresh timer runs while the tab is visible.
		/// </summary>
		private Helpers.Timer refreshPendingItems;
		private bool isBackgroundTicking = false;
		/// <summary>
		/// True from the start of a launch task until it finishes, even when the task fails;
		/// EvaluateLaunchControls keeps the button disabled while it is set.
		/// </summary>
		private bool isLaunching = false;

		/// <summary>
		/// Init builds every control before any handler is attached, so DataReady, Appearing and
		/// the status events always find the controls in place.
		/// </summary>
		public Disposition ()
		{
			this.StyleId = this.GetType ().Name;
			Init ();
			DataReady += v =>
			{
				vehicle = v;
				BindData ();
			};
			Appearing += () =>
			{
				try
				{
					EvaluateLaunchControls ();

					// Refreshes the pending/missing list every 5 seconds while the tab is shown.
					// The flag lets Disappearing wait for a tick that is still queuing its refresh.
					refreshPendingItems = new Helpers.Timer (o =>
					{
						isBackgroundTicking = true;
						
						Device.BeginInvokeOnMainThread (() => 
						{
							// Passes true so the progress area is redrawn; it runs on the main
							// thread because it rebuilds layout children.
							EvaluateAppraisalCompleteness (true);
						});
						isBackgroundTicking = false;
					
					}, null, 0, 5000); // every 5 seconds
				}
				catch (Exception err)
				{
					DiskCache.LogError (err, "Disposition.Appearing()");
				}
			};
			Disappearing += () =>
			{
				try
				{
					// The null check covers a Disappearing with no preceding timer; clearing the
					// field lets the next Appearing start a fresh one.
					refreshPendingItems?.Dispose();
					refreshPendingItems = null;

					var waitStarted = DateTime.Now;
					// Waits up to 10 seconds for an in-flight tick to clear its flag. The tick clears
					// it off the main thread, because this wait holds the main thread.
					while (isBackgroundTicking && DateTime.Now.Subtract(waitStarted).TotalSeconds < 10)
						Task.Delay (1000).Wait ();
				}
				catch (Exception err)
				{
					DiskCache.LogError (err, "Disposition.Disappearing()");
				}
			};

			// Status updates are handed to the main thread together with mainlayout, since the
			// editability check works on the page's controls.
			NewVehicleStatusReady += statusInfo => {
				Device.BeginInvokeOnMainThread(() => 
				{
					try
					{
						EvaluateVehicleEditability (mainlayout, statusInfo);
					}
					catch (Exception err)
					{
						DiskCache.LogError (err, "Disposition.NewVehicleStatusReady()");
					}
				});
			};
		}

		/// <summary>
		/// entryLayout must exist before SetupControls fills it, and mainlayout is assigned only
		/// after SetupControls returns, which EvaluateLaunchControls uses to tell whether setup is
		/// done.
		/// </summary>
		public void Init ()
		{
			this.BackgroundColor = UIHelpers.BackgroundColour(typeof(Xamarin.Forms.ContentPage));

			entryLayout = new StackLayout { 
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Padding = UIHelpers.GetDefaultPadding (10),
				Spacing = Injection.Dimension.GetPixelsFromDpi (3)
			};

			SetupControls ();
				
			mainlayout = new StackLayout {
				VerticalOptions = LayoutOptions.FillAndExpand,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Children = {
					new ScrollView {
						Content = contentLayout,
						HorizontalOptions = LayoutOptions.FillAndExpand,
						VerticalOptions = LayoutOptions.FillAndExpand,
						Orientation = ScrollOrientation.Vertical }
				},
				Padding = Dimensions.DefaultPadding
			};
			Content = mainlayout;
		}

		void SetupControls ()
		{
			try
			{
				contentLayout = new StackLayout {
					HorizontalOptions = LayoutOptions.FillAndExpand,
					VerticalOptions = LayoutOptions.FillAndExpand,
					Orientation = StackOrientation.Vertical
				};

				contentLayout.Children.Add (new TextView { 
					Text = "Disposition",
					TextColor = Colours.HeaderColor,
					HorizontalOptions = LayoutOptions.StartAndExpand,
					FontSize = Dimensions.LabelSizeTimes2
				});
				dpTradeArrivalDate = new DatePickerControl("TRADE ARRIVAL DATE", "");

				txtHoldbackValue = new InfoEntry {
					HintText = "HOLDBACK",
					InputPlaceHolder = "Holdback Amount",
					Keyboard = Keyboard.Numeric
				};
				// On focus the currency text is stripped to digits, so the user edits the bare
				// number.
				txtHoldbackValue.EditTextFocused += (sender, args) =>
				{
					OnFocusFixFormat (sender);
				};
			
				txtStartingBid = new InfoEntry {
					HintText = "STARTING BID",
					InputPlaceHolder = "Bid Amount",
					Keyboard = Keyboard.Numeric
				};
				txtStartingBid.EditTextFocused += (sender, args) =>
				{
					OnFocusFixFormat (sender);
				};
				// Leaving either amount field re-normalises both values, so raising the holdback
				// can also raise the starting bid.
				txtStartingBid.EditTextUnfocused += (sender, args) =>
				{
					FixMinimumValues (txtHoldbackValue.InputText, txtStartingBid.InputText);
				};
				txtHoldbackValue.EditTextUnfocused += (sender, args) =>
				{
					FixMinimumValues (txtHoldbackValue.InputText, txtStartingBid.InputText);
				};

				btnLaunch = UIHelpers.PaddedButton ("Launch", false);
				btnLaunch.HorizontalOptions = LayoutOptions.EndAndExpand;
				btnLaunch.VerticalOptions = LayoutOptions.EndAndExpand;
				btnLaunch.Clicked += btnLaunchAuction_Clicked;

				launchControlsLayout = new StackLayout {
					Orientation = StackOrientation.Horizontal,
					Padding = UIHelpers.GetDefaultPadding (10),
					Children = { btnLaunch }
				};

				layoutTireConditions = new StackLayout {
					Orientation = StackOrientation.Vertical,
					Padding = UIHelpers.GetDefaultPadding (10)
				};
			
				// Enum names serve as button ids and, with "Tires_" removed and underscores turned
				// into spaces, as labels; for example Tires_Pass_safety is shown as "Pass safety".
				var buttonsSource = new[]
				{
					MobileInspectionMechanicalConditionType.Tires_New.ToString (),
					MobileInspectionMechanicalConditionType.Tires_Lot_ready_ready_for_retail.ToString (),
					MobileInspectionMechanicalConditionType.Tires_Pass_safety.ToString (),
					MobileInspectionMechanicalConditionType.Tires_Need_replacing.ToString ()
				};
			
				foreach (var buttonText in buttonsSource)
				{
					var button = UIHelpers.Button (
						buttonText.Replace ("Tires_", string.Empty).Replace ("_", " "), isSelectButton: true, id: buttonText);
					button.Clicked += BtnTiresOnClicked;
					layoutTireConditions.Children.Add (button);
				}

				lstAuctionlength = new PickerControl ("AUCTION LENGTH", "Choose Length");
				txtUpsellComments = new InfoEntryVertical ("UPSELL COMMENTS", "Comments");

				layoutLaunchProgress = new StackLayout {
					Orientation = StackOrientation.Vertical,
					HorizontalOptions = LayoutOptions.CenterAndExpand,
					VerticalOptions = LayoutOptions.StartAndExpand
				};

				// contentLayout already holds the header at this point, so the test turns on
				// whether entryLayout has been filled; if it has, the fields are not added a
				// second time.
				if (contentLayout.Children.Count > 0 && entryLayout.Children.Count > 0) {
					contentLayout.IsVisible = true;
					return;
				}
				entryLayout.Children.Add (dpTradeArrivalDate);
				entryLayout.Children.Add (txtHoldbackValue);
				entryLayout.Children.Add (txtStartingBid);
				entryLayout.Children.Add (lstAuctionlength);
				entryLayout.Children.Add (txtUpsellComments);
				contentLayout.Children.Add (entryLayout);

				var tireConditionsLabel = UIHelpers.TitleHeader ("Tires");
				tireConditionsLabel.HorizontalTextAlignment = TextAlignment.Center;
				tireConditionsLabel.HorizontalOptions = LayoutOptions.CenterAndExpand;
				contentLayout.Children.Add (tireConditionsLabel);

				contentLayout.Children.Add (layoutTireConditions);
				contentLayout.Children.Add (layoutLaunchProgress);
				contentLayout.Children.Add (launchControlsLayout);

				EvaluateLaunchControls ();
			}
			catch (Exception err)
			{
				DiskCache.LogError (err, "Disposition.SetupControls");
			}
		}

		/// <summary>
		/// Keeps the holdback at zero or above and the starting bid at least 100 above it, then
		/// writes both back as whole-currency text. Example: holdback "$1,250" and bid "$1,250"
		/// both read as 1200 after rounding; the bid is at most 1300, so it becomes 1300. A
		/// holdback of "-500" becomes 0 and the bid 100.
		/// </summary>
		void FixMinimumValues (string holdbackValue, string startingBid)
		{
			try
			{
				var holdback = GetSafeValue (holdbackValue);
				var bid = GetSafeValue (startingBid);

				if (holdback < 0)
					holdback = 0;
				if (bid <= holdback + 100)
					bid = holdback + 100;

				txtHoldbackValue.InputText = holdback.ToString ("C0");
				txtStartingBid.InputText = bid.ToString ("C0");
			}
			catch (Exception err) {
				DiskCache.LogError (err, "Disposition.FixMinimumValues()");
			}
		}

		/// <summary>
		/// Stores the clicked button's StyleId as the selected "Overall Condition" of the "Tires"
		/// inspection item, then highlights the matching button. If that item or choice is missing
		/// or duplicated, Single throws and the catch logs it, so nothing is selected.
		/// </summary>
		void BtnTiresOnClicked (object sender, EventArgs eventArgs)
		{
			try
			{
				if (vehicle.MechanicalInspection != null)
				{
					var overallCondition = vehicle.MechanicalInspection.Single (mi => mi.Type == "Tires").OptionalExtraChoices
					                              .Single (oec => oec.ControlGroup == "Overall Condition");

					overallCondition.Selected = (sender as Button).StyleId;

					UIHelpers.SelectButtonList (layoutTireConditions.Children, c => c.StyleId, overallCondition.Selected);
				}
			}
			catch (Exception err)
			{
				DiskCache.LogError (err, "Disposition.BtnTiresOnClicked ({0})", sender is Button ? ((Button)sender).StyleId : "null");
			}
		}

		void btnLaunchAuction_Clicked (object sender, EventArgs e)
		{
			try
			{
				// The button is disabled right away so a second tap cannot start another launch
				// while the summary is fetched. EvaluateLaunchControls below sets it again from
				// the auction state, and keeps it disabled while a launch is running.
				Device.BeginInvokeOnMainThread (() => { btnLaunch.IsEnabled = false; });

				// The bid summary is fetched synchronously, so a launch already running on the
				// server is seen before a new one is attempted.
				var summaryInfo = MobileService.GetAuctionBidSummary(vehicle);
				vehicle.BidSummaryData = summaryInfo?.BidSummaryData;
				if (summaryInfo?.StatusInfo != null)
					vehicle.Details.StatusInfo = summaryInfo.StatusInfo;

				EvaluateLaunchControls ();

				// A positive time remaining means the auction is live, so the page moves to the
				// next tab instead of launching again; a missing summary makes the comparison
				// false and takes the launch path.
				if (vehicle.BidSummaryData?.TimeRemainingInSeconds > 0)
				{
					Device.BeginInvokeOnMainThread(() => { 
						try
						{
							(Parent as AppraisalInformation).GotoNextTab(vehicle, IXBENOApp.PAGE_DISPOSITION);
						}
						catch (Exception err)
						{
							DiskCache.LogError(err, "Disposition.BtnLaunchAuction");
						}
					});
				}
				else
				{
					// Each test short-circuits, so the Single calls are reached only after the
					// Tires item and its "Overall Condition" choice are known to exist; the launch
					// stops here until a condition has been selected.
					if (vehicle.MechanicalInspection == null || !vehicle.MechanicalInspection.Any (mt => mt.Type == "Tires") ||
						!vehicle.MechanicalInspection.Single (mt => mt.Type == "Tires").OptionalExtraChoices
						            .Any (oec => oec.ControlGroup == "Overall Condition") ||
					    vehicle.MechanicalInspection.Single (mt => mt.Type == "Tires").OptionalExtraChoices
					           .Single (oec => oec.ControlGroup == "Overall Condition").Selected == null)
					{
						IXBENOApp.ShowError ("Please select tire condition before launching");
						return;
					}

					// Set before the task starts so any EvaluateLaunchControls call made during
					// the launch keeps the button disabled.
					isLaunching = true;
					// Captures the vehicle by reference; once DataReady replaces the field, the
					// polling loop and the launch step both stop for this vehicle.
					var launchVehicle = vehicle;
					Task.Run (() =>
					{
						try
						{
							var hasErrors = true;

							// Launch waits until nothing is pending upload and no tab reports
							// missing data. It keeps polling for as long as any item is
							// outstanding, and gives up once the page shows another vehicle.
							while (hasErrors && launchVehicle == vehicle)
							{
								// Cleared only when the main-thread check completes. Each round
								// waits 2 seconds, then more 2-second steps up to 30 seconds in
								// all. If the check throws, the flag stays set, the full 30
								// seconds pass, and hasErrors keeps its last value, which starts
								// as true.
								var runningMainThread = true;
								Device.BeginInvokeOnMainThread (() =>
								{
									try
									{
										// Runs without redrawing, so the launch loop only learns
										// whether anything is outstanding; the 5-second timer
										// keeps the on-screen list current.
										hasErrors = EvaluateAppraisalCompleteness (updateScreen: false);
										runningMainThread = false;
									}
									catch (Exception err)
									{
										DiskCache.LogError (err, "Disposition.BtnLaunchAuction - waiting on items...");
									}
								});

								var waitStarted = DateTime.Now;
								Task.Delay (2000).Wait ();

								while (runningMainThread && DateTime.Now.Subtract (waitStarted).TotalSeconds < 30)
									Task.Delay (2000).Wait ();
							}

							if (!hasErrors && launchVehicle == vehicle)
							{
								// Turns the stored tire option name into the matching name from
								// the appraisal lookups before it is sent with the launch request.
								var overallCondition =
									DiskCache.AppraisalLookups.Content.MechanicalConditionTypeNames.SingleOrDefault (ct => ct.Key == vehicle.MechanicalInspection.Single (mt => mt.Type == "Tires").OptionalExtraChoices.Single (oec => oec.ControlGroup == "Overall Condition").Selected).Value;
								
								IXBENOApp.ShowLoading (true, "Launching Auction...");

								var auctionLengths = vehicle?.Customer == null ? inventoryAuctionLengths : appraisalAuctionLengths;

								// The picker's selected text, with the shortest length's text
								// given as the default, is matched against the table values to get
								// minutes; for example "4 Hours" gives 240 for an inventory
								// vehicle. First throws if no value matches, and the outer catch
								// logs it.
								var launchInfo = MobileService.LaunchAuction (new MobileLaunchAuctionRequest
								{
									AuctionLengthInMinutes = auctionLengths
										.First (al => al.Value == UIHelpers.GetSelectedListItem (lstAuctionlength.ViewPicker,
											auctionLengths.OrderBy (a => a.Key).First ().Value, "-- Please Select")).Key,
									Comments = txtUpsellComments.ViewEntry.Text?.Trim() ?? string.Empty,
									ExpectedDate = dpTradeArrivalDate.ViewPicker.Date,
									Holdback = GetSafeValue (txtHoldbackValue.InputText),
									LiveInventoryId = vehicle.LiveInventoryId,
									StartBid = GetSafeValue (txtStartingBid.InputText),
									TiresOverallCondition = overallCondition
								});

								// If the server reports the vehicle as no longer editable, the
								// button is disabled and the parent page is told about the new
								// status.
								if (launchInfo.StatusInfo != null)
								{
									vehicle.Details.StatusInfo = launchInfo.StatusInfo;
									if (!vehicle.Details.StatusInfo.IsEditable)
									{
										Device.BeginInvokeOnMainThread (() => 
										{
											try
											{
												btnLaunch.IsEnabled = false;
											}
											catch (Exception err)
											{
												DiskCache.LogError (err, "Disposition.btnLaunchAuction() Evaluating tab editability after auction launch attempt");
											}
										});
										(Parent as AppraisalInformation).NewStatusIsReady (vehicle.Details.StatusInfo);
									}
								}
								
								IXBENOApp.ShowLoading (false);

								// On failure the server message is shown and the button is
								// re-evaluated, so the user can try again once isLaunching is
								// cleared.
								if (!launchInfo.success)
								{
									IXBENOApp.ShowError (launchInfo.messageInfo);
									EvaluateLaunchControls ();
								}
								else
								{
									EvaluateLaunchControls ();
									// After a successful request, a second background task
									// confirms the auction has actually started before leaving the
									// tab.
									Task.Run (() =>
									{
										var auctionStarted = DateTime.Now;
										var latestSummaryInfo = MobileService.GetAuctionBidSummary(vehicle);
										vehicle.BidSummaryData = latestSummaryInfo?.BidSummaryData;
										if (latestSummaryInfo?.StatusInfo != null)
										{
											vehicle.Details.StatusInfo = latestSummaryInfo.StatusInfo;
											(Parent as AppraisalInformation).NewStatusIsReady (vehicle.Details.StatusInfo);
										}

										// Polls the summary once a second for up to about 10
										// seconds while it is missing or still reports
										// NotLaunched.
										while (DateTime.Now.Subtract (auctionStarted).TotalSeconds < 10 &&
										(vehicle.BidSummaryData == null || vehicle.BidSummaryData.AuctionStatus == MobileAuctionStatuses.NotLaunched.ToString()))
										{
											Task.Delay (1000).Wait ();
											vehicle.BidSummaryData = MobileService.GetAuctionBidSummary(vehicle)?.BidSummaryData;
										}

										// if we took more than 10 seconds, then let the user know
										if (vehicle.BidSummaryData == null || vehicle.BidSummaryData.AuctionStatus == MobileAuctionStatuses.NotLaunched.ToString())
										{
											// The still-waiting message is given a cancel action
											// that sends a back press through the parent page.
											IXBENOApp.ShowLoading (true,
											"The auction is still waiting to launch. You can cancel to go on to other appraisals if you wish.",
											true, () =>
											{
												(Parent as AppraisalInformation).SendBackButtonPressed ();
											});
										}
										else
										{
											Device.BeginInvokeOnMainThread(() => { 
												try {
													(Parent as AppraisalInformation).GotoNextTab(vehicle, IXBENOApp.PAGE_DISPOSITION);
												} catch (Exception err) {
													DiskCache.LogError(err, "Disposition.GoToNextTab");
												}
											});
										}

										EvaluateLaunchControls ();
									});
								}
							}
						}
						catch (Exception err)
						{
							IXBENOApp.ShowLoading (false);
							DiskCache.LogError (err, "Disposition.btnLaunchAuction_Clicked: TaskRun ({0})", vehicle.ToString());
						}
						// Reached both after a normal finish and after the catch, so the button is
						// always re-enabled unless the vehicle is now on auction.
						isLaunching = false;
						EvaluateLaunchControls ();
					});
				}
			}
			catch (Exception err)
			{
				DiskCache.LogError (err, "Disposition.btnLaunchAuction_Clicked ({0})", vehicle.ToString());
			}
		}

		/// <summary>
		/// Collects labels under red headings for pending uploads, customer details (only when the
		/// vehicle has a customer), vehicle details, disclosures and photos, in that order. Returns
		/// true when any label was produced, meaning something is still outstanding. Its callers
		/// post it to the main thread because it can rebuild the progress layout.
		/// </summary>
		private bool EvaluateAppraisalCompleteness (bool updateScreen)
		{
			var errorLabels = new List<Label>();
			var pendingPushList = DiskCache.VehiclePushQueue.GetPendingList (vehicle.MobileGuid);
			if (pendingPushList.Any ())
			{
				errorLabels.Add (UIHelpers.Label ("Uploading:", textColoured: Color.Red));
				// Each pending entry shows its first element, or its second when the first is null
				// or empty.
				foreach (var item in pendingPushList)
					errorLabels.Add (UIHelpers.Label (" - " + (string.IsNullOrEmpty (item.Item1) ? item.Item2 : item.Item1),
						fontAttributes: FontAttributes.Italic,
						textColoured: UIHelpers.BlueColor));
			}
			if (vehicle.Customer != null)
			{
				var customerErrors = IXBENOApp.PAGE_CUSTOMER.GetInvalidData ();
				if (customerErrors.Any ())
				{
					errorLabels.Add (UIHelpers.Label ("Missing customer details:", textColoured: Color.Red));
					foreach (var item in customerErrors)
						errorLabels.Add (UIHelpers.Label (" - " + item.Value, fontAttributes: FontAttributes.Italic, textColoured: UIHelpers.BlueColor));
				}
			}

			var vehicleInvalidData = IXBENOApp.PAGE_VEHICLE.GetInvalidData ();
			if (vehicleInvalidData.Any ())
			{
				errorLabels.Add (UIHelpers.Label ("Missing vehicle details:", textColoured: Color.Red));
				foreach (var item in vehicleInvalidData)
					errorLabels.Add (UIHelpers.Label (" - " + item.Value, fontAttributes: FontAttributes.Italic, textColoured: UIHelpers.BlueColor));
			}

			var disclosureErrors = IXBENOApp.PAGE_DISCLOSURES.GetInvalidData ();
			if (disclosureErrors.Any ())
			{
				errorLabels.Add (UIHelpers.Label ("Incomplete disclosure questions:", textColoured: Color.Red));
				foreach (var item in disclosureErrors)
					errorLabels.Add (UIHelpers.Label (" - " + item.Value, fontAttributes: FontAttributes.Italic, textColoured: UIHelpers.BlueColor));
			}

			var photoErrors = IXBENOApp.PAGE_PHOTOS.GetInvalidData ();
			if (photoErrors.Any ())
			{
				errorLabels.Add(UIHelpers.Label("Missing photos:", textColoured: Color.Red));
				foreach (var item in photoErrors)
					errorLabels.Add(UIHelpers.Label(" - " + item.Value, fontAttributes: FontAttributes.Italic, textColoured: UIHelpers.BlueColor));
			}

			if (updateScreen)
			{
				try
				{
					// Clearing first replaces the previous list entirely; when nothing is
					// outstanding, the progress area ends up empty.
					layoutLaunchProgress.Children.Clear();
					foreach (var label in errorLabels)
						layoutLaunchProgress.Children.Add(label);
					layoutLaunchProgress.ForceLayout();
				}
				catch (Exception err)
				{
					DiskCache.LogError(err, "Disposition.EvaluateAppraisalCompleteness");
				}
			}

			return errorLabels.Any ();
		}

		/// <summary>
		/// Always posted to the main thread, so the launch tasks and other background code can call
		/// it directly.
		/// </summary>
		void EvaluateLaunchControls ()
		{
			Device.BeginInvokeOnMainThread (() =>
			{
				try
				{
					// mainlayout is assigned only after SetupControls, so calls made during setup
					// leave the button as it is. The button is hidden and disabled whenever the
					// vehicle is on auction, and disabled while a launch is running.
					if (mainlayout != null)
						btnLaunch.IsEnabled = (btnLaunch.IsVisible = !AuctionHelpers.IsVehicleOnAuction (vehicle)) && !isLaunching;
				}
				catch (Exception err)
				{
					DiskCache.LogError (err, "Disposition.EvaluateLaunchControls()");
				}
			});
		}

		/// <summary>
		/// Strips "$" and ",", parses a decimal and truncates toward zero to a multiple of 100.
		/// Example: "1,299.99" gives 1299.99, then 12.9999, then 12, then 1200; "-150" gives -100;
		/// empty or unparsable text gives 0. A value whose hundreds exceed the int range makes the
		/// cast throw.
		/// </summary>
		private int GetSafeValue (string text)
		{
			if (String.IsNullOrEmpty (text))
				return 0;

			decimal value = 0;

			if (decimal.TryParse (text.Replace ("$", String.Empty).Replace (",", string.Empty), out value))
				return ((int)(value / 100)) * 100;

			return 0;
		}

		/// <summary>
		/// Only EditTextRight senders are changed; any other sender is left as it is.
		/// </summary>
		void OnFocusFixFormat (object sender)
		{
			try
			{
				if (sender is EditTextRight)
				{
					var textBox = sender as EditTextRight;

					// Replaces a null text with an empty string so the Replace calls below cannot
					// throw.
					textBox.Text = String.IsNullOrEmpty (textBox.Text) ? string.Empty : textBox.Text;

					textBox.Text = textBox.Text.Replace ("$", String.Empty).Replace (",", string.Empty);
				}
			}
			catch (Exception err)
			{
				DiskCache.LogError (err, "Disposition.OnFocusFixFormat()");
			}
		}

		/// <summary>
		/// Highlights the stored tire condition, loads the auction-length picker with the shortest
		/// length as its default, and fills the amount and comment fields from saved auction
		/// details or from defaults. FixMinimumValues then normalises the amounts, and the
		/// editability check runs on the main thread.
		/// </summary>
		void BindData ()
		{
			try
			{
				if (vehicle.MechanicalInspection != null)
				{
					var tireOverallCondition = vehicle.MechanicalInspection.Single (mi => mi.Type == "Tires").OptionalExtraChoices
					                                  .Single (oec => oec.ControlGroup == "Overall Condition");
				
					UIHelpers.SelectButtonList (layoutTireConditions.Children, c => c.StyleId, tireOverallCondition.Selected);
				}

				var auctionLengths = vehicle?.Customer == null ? inventoryAuctionLengths : appraisalAuctionLengths;

				// The default is the value of the smallest key, "20 Minutes", in both tables.
				UIHelpers.BindList<string> (lstAuctionlength.ViewPicker, auctionLengths.Values, auctionLengths.OrderBy (al => al.Key).First ().Value);
			
				if (vehicle.AuctionDetails != null)
				{
					txtUpsellComments.ViewEntry.Text = vehicle.AuctionDetails.Comments ?? string.Empty;
					// A saved length that is not in the table is tried as its bare minute number,
					// for example 30 becomes "30".
					UIHelpers.SetSelectedItem (lstAuctionlength.ViewPicker, auctionLengths.ContainsKey (vehicle.AuctionDetails.AuctionLengthInMinutes)
						? auctionLengths[vehicle.AuctionDetails.AuctionLengthInMinutes]
						: vehicle.AuctionDetails.AuctionLengthInMinutes.ToString (), i => i.Trim().StartsWith ("-- Please Select"));
					txtHoldbackValue.InputText = vehicle.AuctionDetails.Holdback.ToString ("C0");
					txtStartingBid.InputText = vehicle.AuctionDetails.StartBid.ToString ("C0");

					FixMinimumValues (txtHoldbackValue.InputText, txtStartingBid.InputText);
				}
				else
				{
					txtUpsellComments.ViewEntry.Text = string.Empty;
					UIHelpers.SetSelectedItem (lstAuctionlength.ViewPicker, auctionLengths.Values.First (),
						i => i.Trim().StartsWith ("-- Please Select"));
					// The defaults of 0 and 100 already meet the rule that the bid is at least 100
					// above the holdback, so FixMinimumValues leaves them unchanged.
					txtHoldbackValue.InputText = 0.ToString ("C0");
					txtStartingBid.InputText = 100.ToString ("C0");

					FixMinimumValues (txtHoldbackValue.InputText, txtStartingBid.InputText);
				}

				EvaluateLaunchControls ();
			
				Device.BeginInvokeOnMainThread(() => 
				{
					try
					{
						EvaluateVehicleEditability (mainlayout, vehicle?.Details?.StatusInfo);
					}
					catch (Exception err)
					{
						DiskCache.LogError (err, "Disposition.BindData()");
					}
				});
			}
			catch (Exception err)
			{
				DiskCache.LogError ("Disposition.BindData()", err);
			}
		}

		/// <summary>
		/// Returns an empty dictionary, so this tab never reports missing data when other code asks
		/// for it.
		/// </summary>
		public override Dictionary<string, string> GetInvalidData ()
		{
			return new Dictionary<string, string> ();
		}
	}
}
