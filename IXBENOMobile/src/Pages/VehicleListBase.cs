/*
 * Shows a pull-to-refresh list of vehicles, cut to appraisals or to inventory by whether each
 * vehicle's customer has any contact details, with week, month and all date-range buttons and a
 * hidden search bar. Refresh reads the cached list for the current range, widening the range when
 * a list is empty, maps each vehicle to a VehicleListViewItem and posts the binding to the main
 * thread. The shared _isLoading flag and currentViewRange tie the buttons, pull-to-refresh and
 * search to that one method. Tapping a row loads the vehicle and opens it through GoToVehicle.
 */
namespace IXBENO.Mobile.Pages
{
	using System;
	using System.Linq;
	using System.Threading.Tasks;
	using Helpers;
	using static IXBENO.Mobile.Injection;
	using Service;
	using Service.Models.Vehicle;
	using Views;
	using Xamarin.Forms;

	/// <summary>
	/// The two screens differ only in the flag passed to the base, which steers the IsInventory
	/// filter, the title and whether new vehicles get a Customer.
	/// </summary>
	public class AppraisalList : VehicleListBase
	{
		public AppraisalList() : base(true)
		{
		}
	}

	public class InventoryList : VehicleListBase
	{
		public InventoryList() : base(false)
		{
		}
	}

	public class VehicleListBase : ContentPage
	{
		readonly bool _isAppraisal;
		readonly Button allButton;
		readonly Button oneMonthButton;
		readonly Button oneWeekButton;
		readonly ListView results;
		readonly StackLayout searchStack;
		/// <summary>
		/// Set when a load starts and cleared only once Refresh finishes binding or fails;
		/// ChangeData starts no new refresh while it is true.
		/// </summary>
		bool _isLoading;
		/// <summary>
		/// Range the next Refresh reads; Refresh may widen it when the chosen range's cached list
		/// is empty.
		/// </summary>
		DateRangeOptions currentViewRange;
		System.Collections.Generic.List<Vehicle> vehicles;

		/// <summary>
		/// Builds the whole layout in code, then highlights the week button and starts a cached
		/// load; an exception here is only logged.
		/// </summary>
		protected VehicleListBase(bool isAppraisal)
		{
			try
			{
				this._isAppraisal = isAppraisal;
				BackgroundColor = UIHelpers.BackgroundColour(typeof(ContentPage));
				// Pulling down forces a fresh fetch from the service through LoadAppraisals(true);
				// uneven rows let each VehicleListCell take its own height.
				results = new ListView
				{
					BackgroundColor = UIHelpers.BackgroundColour(typeof(ListView)),
					HorizontalOptions = LayoutOptions.FillAndExpand,
					VerticalOptions = LayoutOptions.FillAndExpand,
					ItemTemplate = new DataTemplate(typeof(VehicleListCell)),
					IsPullToRefreshEnabled = true,
					RefreshCommand = new Command(() => { LoadAppraisals(true); }),
					HasUnevenRows = true,
					SeparatorVisibility = SeparatorVisibility.None
				};

				var stackLayout = new StackLayout
				{
					Orientation = StackOrientation.Vertical,
					VerticalOptions = LayoutOptions.FillAndExpand,
					HorizontalOptions = LayoutOptions.FillAndExpand,
					Children = {results}
				};


				allButton = CategoryButton("All");
				oneWeekButton = CategoryButton("One Week");
				oneMonthButton = CategoryButton("One Month");
				allButton.Clicked += AllClicked;
				oneWeekButton.Clicked += OneWeekClicked;
				oneMonthButton.Clicked += OneMonthClicked;

				var searchBar = new SearchBar
				{
					Placeholder = "Search",
					HorizontalOptions = LayoutOptions.FillAndExpand
				};

				searchBar.TextChanged += SearchbarOnTextChanged;

				var searchCloseButton = new Button
				{
					Image = "ic_close_black_24dp.png",
					BackgroundColor = Color.Transparent,
					HorizontalOptions = LayoutOptions.End
				};

				searchStack = new StackLayout
				{
					Orientation = StackOrientation.Horizontal,
					IsVisible = false,
					Children = {searchBar, searchCloseButton}
				};
				// Closing only hides the bar; the list keeps the filter of the last keystroke
				// until another refresh runs.
				searchCloseButton.Clicked += (sender, args) => { searchStack.IsVisible = false; };

				Content = new StackLayout
				{
					VerticalOptions = LayoutOptions.FillAndExpand,
					HorizontalOptions = LayoutOptions.FillAndExpand,
					Children =
					{
						new StackLayout
						{
							Orientation = StackOrientation.Horizontal,
							VerticalOptions = LayoutOptions.Start,
							HorizontalOptions = LayoutOptions.Fill,
							BackgroundColor = Color.White,
							Children =
							{
								allButton,
								oneWeekButton,
								oneMonthButton
							}
						},
						searchStack,
						stackLayout
					}
				};

				// Clears the cached lookups before opening a blank vehicle, which gets an empty
				// Customer only on the appraisal screen.
				ToolbarItems.Add(new ToolbarItem
				{
					Icon = "add_vehicle.png",
					Command = new Command(() =>
					{
						DiskCache.AppraisalLookups.Content = null;
						GoToVehicle(new Vehicle
						{
							Customer = _isAppraisal ? new Customer() : null
						});
					}),
					Priority = 1
				});

				ToolbarItems.Add(new ToolbarItem
				{
					Icon = "ic_search_white_24dp.png",
					Command = new Command(() =>
					{
						Device.BeginInvokeOnMainThread(() =>
						{
							searchStack.IsVisible = true;
						});
					})
				});

				// Starts on One_Week; LoadAppraisals(false) reads cache only, and Refresh widens
				// the range if the week list is empty.
				currentViewRange = DateRangeOptions.One_Week;
				SetDateRangeButtonHighlight(currentViewRange);
				LoadAppraisals(false);
			}
			catch (Exception ex)
			{
				DiskCache.LogError("AppraisalList()", ex);
			}
		}

		/// <summary>
		/// Opens the vehicle page on the main thread; a null vehicle only hides the loading overlay
		/// and shows an error alert.
		/// </summary>
		public void GoToVehicle(Vehicle vehicle)
		{
			try
			{
				//there is no vehicle sent
				if (vehicle == null)
				{
					IXBENOApp.ShowLoading(false, "Loading...");
					Device.BeginInvokeOnMainThread(
						() =>
						{
							DisplayAlert("Error loading vehicle",
										"Sorry, there was a problem loading that vehicle. You may have to try again in a few minutes, or call the DealDesk for assistance",
										"Go Back");
						});
				}
				else
				{
					if (string.IsNullOrEmpty(vehicle.MobileGuid))
						vehicle.MobileGuid = Guid.NewGuid().ToString();

					Device.BeginInvokeOnMainThread(
						() =>
						{
							try
							{
								AppraisalInformation appraisalInformation = new AppraisalInformation(vehicle, _isAppraisal);
								// iOS pushes onto the navigation stack and blanks the title, which
								// OnAppearing rebuilds on return; other platforms push modally.
								// Either way the overlay is hidden once the push task completes.
								if (Device.RuntimePlatform.ToLower() == "ios")
								{
									//iOS
									Navigation.PushAsync(appraisalInformation).ContinueWith(task => IXBENOApp.ShowLoading(false, "Loading..."));
									Title = "";
								}
								else
								{
									//Android
									Navigation.PushModalAsync(appraisalInformation).ContinueWith(task => IXBENOApp.ShowLoading(false, "Loading..."));
								}
							}
							catch (Exception ex)
							{
								DiskCache.LogError(ex, "VehicleListBase.GoToVehicle main invoke");
							}
						}
					);
				}
			}
			catch (Exception ex)
			{
				DiskCache.LogError(ex,
									 "AppraisalList.GoToVehicle({0})",
									 vehicle == null ? "null" : vehicle.ToString());
			}
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();

			// Rebuilt only when empty; outside Production the environment name is appended between
			// " ** IN " and " ENV **".
			if (string.IsNullOrEmpty(Title))
			{
				var titleString = _isAppraisal ? "View Appraisals" : "View Inventory";
				if (MobileService.Environment != IXBENOEnvironment.Production)
				{
					titleString += " ** IN " + MobileService.Environment + " ENV **";
				}
				Title = titleString;
			}
		}

		/// <summary>
		/// The date buttons hide the search bar, since the refresh they start passes no search
		/// text.
		/// </summary>
		private void AllClicked(object sender, EventArgs e)
		{
			searchStack.IsVisible = false;
			ChangeData(DateRangeOptions.All);
		}

		private Button CategoryButton(string text) =>
			new Button
			{
				Text = text,
				TextColor = UIHelpers.EnabledColor(typeof(Button)),
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				FontSize = Dimension.GetLabelSize(),
				BackgroundColor = Color.White
			};

		/// <summary>
		/// Does nothing when the range is unchanged; if a load is running it only stores the new
		/// range and starts no other refresh.
		/// </summary>
		void ChangeData(DateRangeOptions newValue)
		{
			try
			{
				if (newValue != currentViewRange)
				{
					currentViewRange = newValue;
					if (!_isLoading)
					{
						_isLoading = true;
						IXBENOApp.ShowLoading(true, "Searching...");
						Task.Run(() => Refresh());
					}
				}
			}
			catch (Exception ex)
			{
				DiskCache.LogError("AppraisalList.dateRange_ValueChanged(" + newValue + ")", ex);
			}
		}

		/// <summary>
		/// Runs on a worker task; EndRefresh is posted first to stop the pull spinner, then Refresh
		/// reloads, from the service when fromScratch is true.
		/// </summary>
		void LoadAppraisals(bool fromScratch)
		{
			try
			{
				_isLoading = true;
				IXBENOApp.ShowLoading(true, "Loading Vehicles...");
				Task.Run(
					() =>
					{
						Device.BeginInvokeOnMainThread(() => results.EndRefresh());
						Refresh(fromScratch);
					});
			}
			catch (Exception ex)
			{
				DiskCache.LogError("AppraisalList.LoadAppraisals(" + fromScratch + ")", ex);
			}
		}

		void OneMonthClicked(object sender, EventArgs e)
		{
			searchStack.IsVisible = false;
			ChangeData(DateRangeOptions.One_Month);
		}

		void OneWeekClicked(object sender, EventArgs e)
		{
			searchStack.IsVisible = false;
			ChangeData(DateRangeOptions.One_Week);
		}

		void Refresh(bool forceGetNewData = false, string searchData = "")
		{
			try
			{
				_isLoading = true;

				// Only a forced refresh calls the service; the result replaces and saves the All
				// cache, while the week and month lists are read from cache as they stand.
				if (forceGetNewData)
				{
					DiskCache.VehicleListCache.VehicleListCacheAll.Content = MobileService.LoadVehicleList();
					DiskCache.VehicleListCache.VehicleListCacheAll.Save();
				}

				// The range widens step by step: with One_Week chosen and an empty week list, a
				// month list of three vehicles makes the range One_Month, and the month button is
				// then highlighted.
				if (currentViewRange == DateRangeOptions.One_Week)
				{
					vehicles = DiskCache.VehicleListCache.VehicleListCacheOneWeek.Content;
					currentViewRange = DateRangeOptions.One_Week;
				}

				// This relies on the checks running in this order. When the range is All, vehicles
				// still holds the list of the last pass, or null when All is chosen during the first
				// load, which goes straight to the All list.
				if (currentViewRange == DateRangeOptions.One_Month || (vehicles != null && !vehicles.Any()))
				{
					vehicles = DiskCache.VehicleListCache.VehicleListCacheOneMonth.Content;
					currentViewRange = DateRangeOptions.One_Month;
				}

				if (currentViewRange == DateRangeOptions.All || !vehicles.Any())
				{
					vehicles = DiskCache.VehicleListCache.VehicleListCacheAll.Content;
					currentViewRange = DateRangeOptions.All;
				}
				
				SetDateRangeButtonHighlight(currentViewRange);
				// Keeps appraisals or inventory by IsInventory and flattens each vehicle into
				// display strings: Year 0 with Make Ford and Model Focus reads "Unknown Ford
				// Focus", a customer "Unknown" "Smith" shows as "Smith", a null Customer shows as
				// "Inventory", and /Thumb/ or /thumb/ is cut from the photo URL.
				var toBind =
					vehicles.Where(
									v => (_isAppraisal && !IsInventory(v.Customer)) || (!_isAppraisal && IsInventory(v.Customer)))
							.Select(
									v => new VehicleListViewItem
									{
										LiveInventoryId = v.LiveInventoryId,
										MobileGuid = v.MobileGuid,
										VehicleSummary = $"{(v.Details == null || v.Details.Year <= 0 ? "Unknown" : v.Details.Year.ToString())} {(v.Details == null ? string.Empty : v.Details.Make)} {(v.Details == null ? string.Empty : v.Details.Model)}",
										AppraisalDate = v.Details == null ? DateTime.Now.ToDateString() : v.Details.ServerCreatedDate.ToDateString(),
										AppraisalStatus = $"{(v.Details == null ? "New" : v.Details.Status)}".Trim(),
										Customer = v.Customer == null ? "Inventory" : ((v.Customer.FirstName ?? string.Empty).Replace("Unknown", string.Empty) + " " + (v.Customer.LastName ?? string.Empty).Replace("Unknown", string.Empty)).Trim(),
										ImageUrl = (v.Details == null ? string.Empty : v.Details.ThumbnailVehiclePhotoUrl ?? string.Empty).Replace("/Thumb/", "/").Replace("/thumb/", "/"),
										VIN = v.Details?.Vin
									}).ToList();

				// An item that matches in several fields is listed once.
				if (!string.IsNullOrEmpty(searchData))
				{
					// Do a Search
					var results = new System.Collections.Generic.List<VehicleListViewItem>();
					// Checks summary, customer, VIN, status and date in that order, each as a
					// case-insensitive substring; a row without a VIN is skipped only for the VIN
					// check.
					results.AddRange(toBind.Where(x => x.VehicleSummary.IndexOf(searchData, StringComparison.CurrentCultureIgnoreCase) > -1));
					results.AddRange(toBind.Where(x => x.Customer.IndexOf(searchData, StringComparison.CurrentCultureIgnoreCase) > -1));
					results.AddRange(toBind.Where(x => x.VIN != null && x.VIN.IndexOf(searchData, StringComparison.CurrentCultureIgnoreCase) > -1));
					results.AddRange(toBind.Where(x => x.AppraisalStatus.IndexOf(searchData, StringComparison.CurrentCultureIgnoreCase) > -1));
					results.AddRange(toBind.Where(x => x.AppraisalDate.IndexOf(searchData, StringComparison.CurrentCultureIgnoreCase) > -1));

					toBind = results.Distinct().ToList();
				}


				Device.BeginInvokeOnMainThread(
					() =>
					{
						// Visibility follows the unfiltered vehicles, so a search with no hits
						// leaves an empty but visible list.
						results.IsVisible = vehicles.Any();
						// Detaching before attaching keeps exactly one subscription however many
						// refreshes run.
						results.ItemSelected -= results_ItemSelected;
						results.ItemsSource = toBind;
						results.ItemSelected += results_ItemSelected;
						results.EndRefresh();

						_isLoading = false;
						IXBENOApp.ShowLoading(false, "Loading...");
					});
			}
			catch (Exception ex)
			{
				DiskCache.LogError(ex);
				// Resets the flag and overlay on failure so the date buttons are not left blocked.
				_isLoading = false;
				IXBENOApp.ShowLoading(false, "Loading...");
			}
		}

		private void results_ItemSelected(object sender, SelectedItemChangedEventArgs e)
		{
			try
			{
				if (e.SelectedItem != null)
				{
					var item = (VehicleListViewItem)e.SelectedItem;
					
					// deselect the item so we can reselect it later
					results.SelectedItem = null;

					IXBENOApp.ShowLoading(true, "Loading Vehicle...");
					Task.Run(
						() =>
						{
							try
							{
								Vehicle vehicle = null;
								// Only a positive LiveInventoryId is fetched from the service;
								// otherwise, or when the fetch returns null, a blank vehicle dated
								// now opens instead.
								if (item.LiveInventoryId > 0)
									vehicle = MobileService.LoadVehicle(item.LiveInventoryId);

								//if it could not be loaded then make a brand new vehicle
								if (vehicle == null)
								{
									vehicle = new Vehicle
									{
										Customer = _isAppraisal ? new Customer() : null,
										Details = new VehicleDetails {ServerCreatedDate = DateTime.Now}
									};
								}

								DiskCache.AppraisalLookups.Content = null;
								GoToVehicle(vehicle);
							}
							catch (Exception ex)
							{
								DiskCache.LogError(ex, "AppraisalList.results_ItemSelected: Loading vehicle from either cache or server");
							}
						});
				}
			}
			catch (Exception ex)
			{
				DiskCache.LogError("AppraisalList.results_ItemSelected", ex);
			}
		}

		/// <summary>
		/// Calls Refresh directly on the UI thread with cached data only; each change reapplies the
		/// whole filter to the current range.
		/// </summary>
		private void SearchbarOnTextChanged(object sender, TextChangedEventArgs textChangedEventArgs)
		{
			Refresh(false, textChangedEventArgs.NewTextValue);
		}

		/// <summary>
		/// The active range's button gets BaseColor and the others EnabledColor, posted to the main
		/// thread since Refresh calls this from a worker task.
		/// </summary>
		void SetDateRangeButtonHighlight(DateRangeOptions range)
		{
			Device.BeginInvokeOnMainThread(
				() =>
				{
					try
					{
						oneMonthButton.TextColor = range == DateRangeOptions.One_Month ? UIHelpers.BaseColor(typeof(Button)) : UIHelpers.EnabledColor(typeof(Button));
						allButton.TextColor = range == DateRangeOptions.All ? UIHelpers.BaseColor(typeof(Button)) : UIHelpers.EnabledColor(typeof(Button));
						oneWeekButton.TextColor = range == DateRangeOptions.One_Week ? UIHelpers.BaseColor(typeof(Button)) : UIHelpers.EnabledColor(typeof(Button));
					}
					catch (Exception ex)
					{
						DiskCache.LogError(ex, "VehicleListBase.SetDateRangeButtonHighlight()");
					}

				});
		}

		enum DateRangeOptions
		{
			One_Week = 1,
			One_Month = 2,
			All = 3
		}

		/// <summary>
		/// A vehicle counts as inventory when it has no customer or when all six name and contact
		/// fields are null or empty; a customer with only an Email set makes it an appraisal.
		/// </summary>
		internal static bool IsInventory(Customer c)
		{
			return (c == null || ((string.IsNullOrEmpty(c.FirstName) &&
									  string.IsNullOrEmpty(c.LastName) &&
									  string.IsNullOrEmpty(c.CellPhone) &&
									  string.IsNullOrEmpty(c.Email) &&
									  string.IsNullOrEmpty(c.HomePhone) &&
									  string.IsNullOrEmpty(c.WorkPhone))));
		}
	}
}
