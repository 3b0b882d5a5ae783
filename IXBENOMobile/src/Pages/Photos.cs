/*
 * Builds the photos tab of a vehicle view. When DataReady supplies a vehicle, it stores a local
 * copy if no edit file exists yet, shows a loading label, then lays out one photo frame per slot
 * in a two-column grid. The slots are every required store tag; optional and visual-inspection
 * tags only where the vehicle already has a photo with that name; existing additional photos; and
 * one empty additional slot. AdditionalPhotoAdded puts another empty frame in the next free cell,
 * status updates re-run the editability check, and GetInvalidData reports required tags that have
 * no matching photo.
 */
using System;
using System.Linq;
using IXBENO.Mobile.CustomControls;
using IXBENO.Mobile.Helpers;
using IXBENO.Mobile.Service.Models;
using IXBENO.Mobile.Service.Models.Vehicle;
using Xamarin.Forms;

namespace IXBENO.Mobile.Pages
{
	public class Photos : TabbedViewBase
	{
		private Grid _grid;
		private StackLayout _mainContent;
	    private Vehicle _vehicle;
        /// <summary>
        /// Ten dpi converted to pixels, used as the scroll view's padding.
        /// </summary>
        private readonly int _padding = Injection.Dimension.GetPixelsFromDpi(10);

		#region Constructor

		public Photos()
		{
            StyleId = GetType().Name;

			BackgroundColor = UIHelpers.BackgroundColour(typeof(ContentPage));

			var loadingLabel = new TextViewBold
			{
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				VerticalOptions = LayoutOptions.CenterAndExpand,
				Text = "Loading Photos...",
                FontSize = Injection.Dimension.GetPixelsFromDpi(15),
				TextColor = UIHelpers.BlueColor
			};

			DataReady += v =>
			{
                _vehicle = v;

                // Writes a local copy only when no cached edit file matches both the vehicle's
                // mobile GUID and live inventory ID, so an existing local edit file is kept.
                if (_vehicle != null && !DiskCache.VehicleEditCache.GetFilesMatchingFilter(_vehicle.MobileGuid, _vehicle.LiveInventoryId).Any())
                    DiskCache.VehicleEditCache.SaveLocallyOnly(_vehicle);

				// The layout is rebuilt here with only the loading label; BindData then replaces
				// it with the header and grid.
				Device.BeginInvokeOnMainThread(() =>
				{
					_mainContent = new StackLayout
					{
						HorizontalOptions = LayoutOptions.Fill,
						Children = { loadingLabel }
					};

					var scrollView = new ScrollView
					{
						HorizontalOptions = LayoutOptions.Fill,
						VerticalOptions = LayoutOptions.FillAndExpand,
						Content = _mainContent,
						Padding = new Thickness(_padding)
					};

					Content = new StackLayout
					{
						HorizontalOptions = LayoutOptions.FillAndExpand,
						VerticalOptions = LayoutOptions.FillAndExpand,
						Orientation = StackOrientation.Vertical,
						Children = { scrollView }
					};

				    BindData();
				});
			};
            
			NewVehicleStatusReady += statusInfo =>
			{
				Device.BeginInvokeOnMainThread(() =>
				{
					try
					{
					    // If a status arrives before DataReady has built the layout, _mainContent
					    // is still null; any exception here is logged rather than thrown.
					    EvaluateVehicleEditability(_mainContent, statusInfo);
					}
					catch (Exception ex)
					{
                        DiskCache.LogError(ex, "Photos.NewVehicleStatusReady()");
					}
				});
			};

            Appearing += () =>
            {
            };

			AdditionalPhotoAdded += () =>
			{
				// Fills cells left to right: with 5 frames the new one goes to row 2, column 1;
				// with 4 it goes to row 2, column 0.
				var children = _grid.Children.Count;
                var row = children / 2; // because 2 cols
				var col = 0;

				if (children % 2 != 0)
				    col = 1;

                // A null name marks an empty additional slot, the same as the last slot in
                // BindData.
                _grid.Children.Add(ImageHelper.CreateEditableVehiclePhotoFrame(null, MobileVehiclePhotoType.AllAdditional, 500, _vehicle), col, row);
			};
		}

        #region Overrides
        public override System.Collections.Generic.Dictionary<string, string> GetInvalidData()
        {
            var requiredErrors = new System.Collections.Generic.Dictionary<string, string>();
            try
            {
                // A tag counts as missing when the vehicle or its photo list is null, or when no
                // photo has type Required and a name equal to the tag value; on error, the entries
                // collected so far are returned.
                foreach (var photo in DiskCache.AppraisalLookups.Content.StorePhotoTags_Required.Where(p => _vehicle?.VehiclePhotos == null || !_vehicle.VehiclePhotos.Any(v => v.Type == MobileVehiclePhotoType.Required.ToString() && v.Name == p.Value)))
                {
                    requiredErrors.Add(photo.Key.ToString(), photo.Value);
                }
            }
            catch (Exception requiredErrorsExc)
            {
                DiskCache.LogError(requiredErrorsExc, "Photos.GetInvalidData()");
            }
            return requiredErrors;
        }
        #endregion

        #endregion

        #region Methods
        private void BindData()
		{
		    try
		    {
		        // Guarantees a list so the Any and Where calls below can run.
		        if (_vehicle.VehiclePhotos == null)
		            _vehicle.VehiclePhotos = new System.Collections.Generic.List<VehiclePhoto>();

				_grid = new Grid
				{
					VerticalOptions = LayoutOptions.FillAndExpand,
					ColumnDefinitions =
					{
						new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
						new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }
					}
				};

                var cachedAppraisalLookups = DiskCache.AppraisalLookups.Content;

			    // Union drops only pairs equal in both type and name and keeps first-seen order.
			    // For example, required tags A and B, an optional photo C and an additional photo
			    // D give A, B, C, D and then the empty additional slot. Optional and
			    // visual-inspection tags match a photo by name, whatever its type.
			    var photoSlots = cachedAppraisalLookups.StorePhotoTags_Required
                    .Select(r => new System.Collections.Generic.KeyValuePair<MobileVehiclePhotoType, string>(MobileVehiclePhotoType.Required, r.Value))
                    .Union(cachedAppraisalLookups.StorePhotoTags_Optional.Where(tag => _vehicle.VehiclePhotos.Any(vp => vp.Name == tag.Value)).Select(r => new System.Collections.Generic.KeyValuePair<MobileVehiclePhotoType, string>(MobileVehiclePhotoType.Optional, r.Value)))
                    .Union(cachedAppraisalLookups.StorePhotoTags_VisualInspection.Where(tag => _vehicle.VehiclePhotos.Any(vp => vp.Name == tag.Value)).Select(r => new System.Collections.Generic.KeyValuePair<MobileVehiclePhotoType, string>(MobileVehiclePhotoType.VisualInspection, r.Value)))
                    .Union(_vehicle.VehiclePhotos.Where(vp=>vp.Type == MobileVehiclePhotoType.AllAdditional.ToString()).Select(r => new System.Collections.Generic.KeyValuePair<MobileVehiclePhotoType, string>(MobileVehiclePhotoType.AllAdditional, r.Name)))
                    .Union(new[]{new System.Collections.Generic.KeyValuePair<MobileVehiclePhotoType, string>(MobileVehiclePhotoType.AllAdditional, null) }).ToList();

				// x is the column (0 or 1) and y is the row.
				var y = 0;
				var x = 0;

                foreach (var p in photoSlots)
				{
					// For five slots, slots 1 and 2 go in row 0, slots 3 and 4 in row 1, and slot
					// 5 in row 2, column 0.
					if (x > 1) // cols in [0,1]
					{
						_grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
						y++;
						x = 0;
					}
                    _grid.Children.Add(ImageHelper.CreateEditableVehiclePhotoFrame(p.Value, p.Key, 500, _vehicle), x++, y);
				}

				// BindData already runs on the main thread, so this posts a later step that swaps
				// out the loading label.
				Device.BeginInvokeOnMainThread(() =>
				{
				    try
				    {
				        _mainContent.Children.Clear();

				        _mainContent.Children.Add(new TextView { Text = "Photos", TextColor = Colours.HeaderColor, HorizontalOptions = LayoutOptions.StartAndExpand, FontSize = Dimensions.LabelSizeTimes2 });
				        _mainContent.Children.Add(_grid);

				        // Passes a null status when the vehicle or its details are missing.
				        EvaluateVehicleEditability(_mainContent, _vehicle?.Details?.StatusInfo);
				    }
				    catch (Exception invokeException)
				    {
				        DiskCache.LogError(invokeException, "Photos.BindData main invoke");
				    }
				});
			}
			catch (Exception ex)
			{
				// Catches failures while building the slots, such as missing lookup content.
				DiskCache.LogError("Photos.BindData()", ex);
			}
		}
		#endregion
	}
}
