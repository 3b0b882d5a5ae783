/*
 * Shows and edits a vehicle's customer name, email and phone numbers as one tab of an appraisal
 * screen. The constructor builds the controls, then waits for the base class's DataReady event to
 * hand over the vehicle, which BindData copies into the entries on the main thread. When any entry
 * loses focus, Save writes the trimmed text back onto that shared vehicle object and queues a disk
 * save on a background task. Both data binding and status updates pass mainLayout to
 * EvaluateVehicleEditability, and GetInvalidData reports a missing first or last name.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using IXBENO.Mobile.CustomControls;
using IXBENO.Mobile.Helpers;
using IXBENO.Mobile.Service.Models.Vehicle;
using Xamarin.Forms;

namespace IXBENO.Mobile.Pages
{
	public class CustomerInformation : TabbedViewBase
	{
		/// <summary>
		/// The six entries are created once in SetupControls, and both BindData and Save read and
		/// write them directly.
		/// </summary>
		InfoEntry nameEntry;
		InfoEntry lastNameEntry;
		InfoEntry emailEntry;
		InfoEntry homePhoneEntry;
		InfoEntry workPhoneEntry;
		InfoEntry cellPhoneEntry;
		/// <summary>
		/// The vehicle.
		/// </summary>
		Vehicle vehicle;

		/// <summary>
		/// Holds every entry, so passing it to EvaluateVehicleEditability covers all the editable
		/// controls on this tab.
		/// </summary>
		RelativeLayout mainLayout;

		public CustomerInformation()
		{
			try
			{
				StyleId = this.GetType().Name;
				SetupControls();

				// Until this event fires, vehicle is null, so a Save in that window throws inside
				// its own try and is only logged.
				DataReady += (v) =>
				{
					vehicle = v;
					BindData();
				};

				NewVehicleStatusReady += (statusInfo) =>
				{
					// The editability change touches controls, so it runs on the main thread;
					// exceptions raised there fall outside the constructor's try, hence the inner
					// catch.
					Device.BeginInvokeOnMainThread(() =>
					{
						try
						{
							EvaluateVehicleEditability(mainLayout, statusInfo);
						}
						catch (Exception e)
						{
							DiskCache.LogError (e, "CustomerInformation.NewVehicleStatusReady()");
						}
					});
				};
			}
			catch (Exception ex)
			{
				DiskCache.LogError(ex, "CustomerAppraisal()");
			}
		}

		private void SetupControls()
		{
			BackgroundColor = UIHelpers.BackgroundColour(typeof(ContentPage));

			mainLayout = new RelativeLayout()
			{
				VerticalOptions = LayoutOptions.FillAndExpand,
				HorizontalOptions = LayoutOptions.FillAndExpand
			};

			var nextSwipeImage = new Image()
			{
				HorizontalOptions = LayoutOptions.EndAndExpand,
				Source = UIHelpers.ImgSwipeRightSource,
				WidthRequest = Dimensions.GetPixelsFrom30Dpi,
				HeightRequest = Dimensions.GetPixelsFrom30Dpi
			};

			var imageTapGesture = new TapGestureRecognizer();
			// The null-conditional makes the tap do nothing unless this page's parent is an
			// AppraisalInformation.
			imageTapGesture.Tapped += (sender, e) => {
				(Parent as AppraisalInformation)?.GotoNextTab(null, IXBENOApp.PAGE_CUSTOMER);
			};

			nextSwipeImage.GestureRecognizers.Add(imageTapGesture);

			var scrollView = new ScrollView
			{
				Content = new StackLayout()
				{
					Orientation = StackOrientation.Vertical,
					VerticalOptions = LayoutOptions.StartAndExpand,
					HorizontalOptions = LayoutOptions.StartAndExpand,
					Children =
					{
						new StackLayout()
						{
							Orientation = StackOrientation.Horizontal,
							HorizontalOptions = LayoutOptions.Fill,
							Children = {
								new TextView ()
								{
									Text = "Customer",
									TextColor = Colours.HeaderColor,
									HorizontalOptions = LayoutOptions.StartAndExpand,
									FontSize = Dimensions.LabelSizeTimes2
								},
								nextSwipeImage
							}
						},
						mainLayout
					}
				},
				VerticalOptions = LayoutOptions.FillAndExpand,
				Padding = UIHelpers.GetDefaultPadding(10),
				Orientation = ScrollOrientation.Vertical
			};

			// The relative layout's height comes from its chained constraints, so when it resizes,
			// the scroll view is told to redo its layout and pick up the new content height.
			mainLayout.SizeChanged += (sender, e) => {
				scrollView.ForceLayout();
			};

			this.Content = new StackLayout()
			{
				VerticalOptions = LayoutOptions.FillAndExpand,
				Orientation = StackOrientation.Vertical,
				Children = { scrollView }
			};

			TextView privateDetailsHeader = UIHelpers.TitleHeader("Private Details");

			nameEntry = new InfoEntry(){
				HintText = "FIRST NAME", InputPlaceHolder = "First"
			};
			lastNameEntry = new InfoEntry(){
				HintText = "LAST NAME", InputPlaceHolder = "Last"
			};
			emailEntry = new InfoEntry(){
				HintText = "EMAIL", Keyboard = Keyboard.Email, InputPlaceHolder = "Email"
			};
			homePhoneEntry = new InfoEntry(){
				HintText = "HOME PHONE", Keyboard = Keyboard.Telephone, InputPlaceHolder = "Home"
			};
			workPhoneEntry = new InfoEntry(){
				HintText = "WORK PHONE", Keyboard = Keyboard.Telephone, InputPlaceHolder = "Work"
			};
			cellPhoneEntry = new InfoEntry(){
				HintText = "CELL PHONE", Keyboard = Keyboard.Telephone, InputPlaceHolder = "Cell"
			};

			// include a Transparent label for the sake of space after the final text box.
			Label trans = new Label();
			trans.BackgroundColor = Color.Transparent;

			nameEntry.EditTextUnfocused		+= Save;
			lastNameEntry.EditTextUnfocused += Save;
			emailEntry.EditTextUnfocused	+= Save;
			homePhoneEntry.EditTextUnfocused+= Save;
			workPhoneEntry.EditTextUnfocused+= Save;
			cellPhoneEntry.EditTextUnfocused+= Save;

			mainLayout.Children.Clear();

			// Children are chained: each Y constraint reads the previous view's bounds, so they
			// must be added in this order, with the first pinned at Y 0 and the later entries
			// stretched to the parent's width.
			mainLayout.Children.Add(nameEntry, null, Constraint.RelativeToParent((parent) =>
			{
				return 0;
			}));

			mainLayout.Children.Add(lastNameEntry, null, Constraint.RelativeToView(nameEntry, (parent, view) =>
			{
				// Subtracting FrameThickness makes consecutive entries overlap by that thickness,
				// for example a previous Y of 0, Height 60 and thickness 2 puts this entry at 58.
				return (view.Y + view.Height) - InfoEntry.FrameThickness;
			}), Constraint.RelativeToParent((parent) =>
			{
				return parent.Width;
			}));

			mainLayout.Children.Add(privateDetailsHeader, null, Constraint.RelativeToView(lastNameEntry, (parent, view) =>
			{
				// The header and the email entry below it get a 10 dpi gap instead of an overlap,
				// which separates the name block from the contact block.
				return (view.Y + view.Height) + Injection.Dimension.GetPixelsFromDpi(10);
			}));

			mainLayout.Children.Add(emailEntry, null, Constraint.RelativeToView(privateDetailsHeader, (parent, view) =>
			{
				return (view.Y + view.Height) + Injection.Dimension.GetPixelsFromDpi(10);
			}), Constraint.RelativeToParent((parent) =>
			{
				return parent.Width;
			}));

			mainLayout.Children.Add(homePhoneEntry, null, Constraint.RelativeToView(emailEntry, (parent, view) =>
			{
				return (view.Y + view.Height) - InfoEntry.FrameThickness;
			}), Constraint.RelativeToParent((parent) =>
			{
				return parent.Width;
			}));

			mainLayout.Children.Add(workPhoneEntry, null, Constraint.RelativeToView(homePhoneEntry, (parent, view) =>
			{
				return (view.Y + view.Height) - InfoEntry.FrameThickness;
			}), Constraint.RelativeToParent((parent) =>
			{
				return parent.Width;
			}));

			mainLayout.Children.Add(cellPhoneEntry, null, Constraint.RelativeToView(workPhoneEntry, (parent, view) =>
			{
				return (view.Y + view.Height) - InfoEntry.FrameThickness;
			}), Constraint.RelativeToParent((parent) =>
			{
				return parent.Width;
			}));

			// just to give the page some extra space for last entry.
			mainLayout.Children.Add(trans, null, Constraint.RelativeToView(cellPhoneEntry, (parent, view) =>
			{
				// Sits directly below the cell entry with a fixed height of 30 dpi, adding
				// scrollable room under the last field.
				return (view.Y + view.Height);
			}), Constraint.RelativeToParent((parent) =>
			{
				return parent.Width;
			}), Constraint.RelativeToParent((parent) =>
			{
				return Injection.Dimension.GetPixelsFromDpi(30);
			}));
		}

		private void BindData()
		{
			try
			{
				Device.BeginInvokeOnMainThread(() =>
				{
					try
					{
						// A missing customer or field becomes an empty string, so the entries
						// never receive null.
						nameEntry.InputText			= vehicle.Customer?.FirstName ?? string.Empty;
						lastNameEntry.InputText		= vehicle.Customer?.LastName ?? string.Empty;
						emailEntry.InputText		= vehicle.Customer?.Email ?? string.Empty;
						homePhoneEntry.InputText	= vehicle.Customer?.HomePhone ?? string.Empty;
						workPhoneEntry.InputText	= vehicle.Customer?.WorkPhone ?? string.Empty;
						cellPhoneEntry.InputText	= vehicle.Customer?.CellPhone ?? string.Empty;
						// Editability is re-evaluated on every bind using the status from the
						// vehicle's details, and missing Details yields a null status.
						EvaluateVehicleEditability(mainLayout, vehicle?.Details?.StatusInfo);
					}
					catch (Exception e)
					{
						DiskCache.LogError (e, "CustomerInformation.BindData()");
					}
				});
			}
			catch (Exception ex)
			{
				// This catch only covers scheduling the work, while errors inside the lambda go to
				// the inner catch.
				DiskCache.LogError("CustomerInformation.BindData()", ex);
			}
		}

		/// <summary>
		/// Adapts the focus-event signature so every entry's unfocus can reach the parameterless
		/// Save.
		/// </summary>
		private void Save(Object sender, FocusEventArgs e)
		{
			Save ();
		}

		private void Save()
		{
			try
			{
				// The customer is created on the first save so the fields below have an object to
				// land on.
				if (vehicle.Customer == null)
				{
					vehicle.Customer = new Customer();
				}
				// The null-conditional keeps null text null; whitespace-only text trims to empty,
				// which GetInvalidData treats as missing.
				vehicle.Customer.FirstName		= nameEntry.InputText?.Trim();
				vehicle.Customer.LastName		= lastNameEntry.InputText?.Trim();
				vehicle.Customer.Email			= emailEntry.InputText?.Trim();
				vehicle.Customer.HomePhone		= homePhoneEntry.InputText?.Trim();
				vehicle.Customer.WorkPhone		= workPhoneEntry.InputText?.Trim();
				vehicle.Customer.CellPhone		= cellPhoneEntry.InputText?.Trim();

				// The disk write runs on the thread pool without being awaited, so its exceptions
				// are not caught by this try, and it receives the same vehicle object the page
				// keeps editing.
				Task.Run(() => {
					DiskCache.VehicleEditCache.SaveCustomer(vehicle);
				});
			}
			catch (Exception ex)
			{
				DiskCache.LogError("CustomerInformation.Save()", ex);
			}
		}

		#region Data validation
		/// <summary>
		/// Gets any data required by this page that has yet to be entered.
		/// </summary>
		/// <returns>The name of any missing data items.</returns>
		public override Dictionary<string, string> GetInvalidData()
		{
			// Keys are field names and values are readable labels. A null vehicle or customer
			// reports both names, and an empty dictionary means the page is complete.
			Dictionary<string, string> errors = new Dictionary<string, string>();
			if(vehicle == null || vehicle.Customer == null || string.IsNullOrEmpty(vehicle.Customer.FirstName))
			{
				errors.Add("FirstName", "Customer's first name");
			}

			if(vehicle == null || vehicle.Customer == null || string.IsNullOrEmpty(vehicle.Customer.LastName))
			{
				errors.Add("LastName", "Customer's last name");
			}

			return errors;
		}
		#endregion
	}
}
