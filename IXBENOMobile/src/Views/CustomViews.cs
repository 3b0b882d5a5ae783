/*
 * Defines list cells and the row model behind the vehicle list. MenuItemCell shows a centered
 * label bound to Title. VehicleListCell builds a framed card whose bindings (ImageSource,
 * VehicleSummary, AppraisalDate, Customer, AppraisalStatus) match properties of
 * VehicleListViewItem. That item resolves its thumbnail lazily: it uses a cached local file if one
 * exists, and otherwise shows the remote URL while an urgent background task downloads the image
 * to the local cache path.
 */
using IXBENO.Mobile.CustomControls;
using IXBENO.Mobile.Helpers;
using IXBENO.Mobile.TaskQueueing;
using System;
using System.Net;
using Xamarin.Forms;

namespace IXBENO.Mobile.Views
{
	public class MenuItemCell : ViewCell
	{
		public MenuItemCell()
		{
			var label = UIHelpers.Label ("", LayoutOptions.FillAndExpand, null, true);
			label.SetBinding (Label.TextProperty, "Title");
			label.FontSize = Injection.Dimension.GetLabelSize ();
			label.HorizontalTextAlignment = TextAlignment.Center;
			label.VerticalTextAlignment = TextAlignment.Center;
			View = label;
		}
	}

	public class VehicleListCell : ViewCell
	{
		public VehicleListCell()
		{
			View = GetView ();
		}

		/// <summary>
		/// Builds a new view tree on each call, so every cell gets its own controls: the image
		/// above an inner stack holding the summary, a "date - customer" row and the status box.
		/// </summary>
		static View GetView()
		{
			var image = new ThumbImageView ();
			image.SetBinding (Image.SourceProperty, "ImageSource");

			var contentLayout = new StackLayout
			{ 
				BackgroundColor = UIHelpers.ListCellItemBackgroundColor,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.CenterAndExpand,
				Orientation = StackOrientation.Vertical
			};

			var innerLayout = new StackLayout{
				BackgroundColor = UIHelpers.ListCellItemBackgroundColor,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.Center,
				Padding = UIHelpers.GetCustomPadding (4, 8, 4, 8),
				Spacing = Injection.Dimension.GetPixelsFromDpi (2),
				Orientation = StackOrientation.Vertical
			};

			var lblVehicleSummary = UIHelpers.Label (string.Empty, null, LayoutOptions.StartAndExpand, true);
			lblVehicleSummary.SetBinding (Label.TextProperty, "VehicleSummary");

			var txtStatus = new TextViewRound { 
				FontSize = Injection.Dimension.GetLabelSize () * 0.75, 
				HorizontalOptions = LayoutOptions.Start, 
				VerticalOptions = LayoutOptions.StartAndExpand, 
				VerticalTextAlignment = TextAlignment.Center,
				HorizontalTextAlignment = TextAlignment.Center,
				HeightRequest = Injection.Dimension.GetPixelsFromDpi(20)
            };

			// Re-runs the inner stack's layout whenever the status box's size changes, so the
			// stack's arrangement follows the box's new size.
			txtStatus.SizeChanged += (a, b) => {
				innerLayout.ForceLayout();
			};
			txtStatus.SetBinding (Label.TextProperty, "AppraisalStatus");

			var customerNameLabel = UIHelpers.Label (string.Empty, null, LayoutOptions.StartAndExpand, true, .65);
			customerNameLabel.LineBreakMode = LineBreakMode.WordWrap;
			customerNameLabel.SetBinding (Label.TextProperty, "Customer");
			customerNameLabel.TextColor = UIHelpers.ListCellElementColor;

			var dateLabel = UIHelpers.Label (string.Empty, null, LayoutOptions.StartAndExpand, true, .65);
			dateLabel.SetBinding (Label.TextProperty, "AppraisalDate");
			dateLabel.TextColor = UIHelpers.ListCellElementColor;

			var dateSeparatorLabel = UIHelpers.Label (" - ", null, LayoutOptions.StartAndExpand, true, .65);
			dateSeparatorLabel.TextColor = UIHelpers.ListCellElementColor;

			var dateLayout = new StackLayout { Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.FillAndExpand };

			dateLayout.Children.Add (dateLabel);
			dateLayout.Children.Add (dateSeparatorLabel);
			dateLayout.Children.Add (customerNameLabel);

			innerLayout.Children.Add (lblVehicleSummary);
			innerLayout.Children.Add (dateLayout);
			innerLayout.Children.Add (txtStatus);

			contentLayout.Children.Add (image);
			contentLayout.Children.Add (innerLayout);
            
			var borderSpace = Injection.Dimension.GetPixelsFromDpi (7);

			var frame = new Frame () { 
				Padding = new Thickness (borderSpace, borderSpace, borderSpace, borderSpace),  
				VerticalOptions = LayoutOptions.CenterAndExpand,
				BackgroundColor = UIHelpers.BackgroundColour (typeof(Frame)),
				Content = contentLayout,
				HasShadow = false
			};
			return frame;
		}

	}

	public class VehicleListViewItem
	{
		/// <summary>
		/// Static, so the "no_image.png" placeholder is created once and shared by every item.
		/// </summary>
		static ImageSource _noImageFileSource;

		private ImageSource _imageSource;
		public string AppraisalDate { get; set; }

		public string AppraisalStatus { get; set; }

		public string Customer { get; set; }

		public string VIN { get; set; }

		public ImageSource ImageSource
		{
			get 
			{
				try
				{
					// The getter caches its result in _imageSource, so the file check and any
					// download task happen only on a read where the field is null. Assigning null
					// through the setter makes the next read resolve the image again.
					if (_noImageFileSource == null) {
						_noImageFileSource = ImageSource.FromFile ("no_image.png");
					}
					if (_imageSource == null) {
						if (string.IsNullOrEmpty (ImageUrl)) {
							_imageSource = _noImageFileSource;
						} else {
							var fileName = DiskCache.UrlToLocalFileName (ImageUrl);
							// The local name comes from DiskCache.UrlToLocalFileName, the same
							// mapping the download task writes to. Once a download finishes, a
							// later item with that URL reads the file instead of the web.
							if (Injection.IO.FileExists (fileName)) {
								_imageSource = new FileImageSource () { 
									File = IXBENO.Mobile.Helpers.ImageHelper.RotateAndShrinkJpeg (fileName, 2048, 300) 
								};
							} else {
								// The remote URI is shown right away while the download runs in
								// the background; this item keeps the URI source even after the
								// file arrives.
								_imageSource = new UriImageSource () { Uri = new Uri (ImageUrl) };
								BackgroundTaskQueue.Push (new QueueItem (QueueItemTypeEnum.Download_VehicleImage, 
									                  this.VehicleSummary + ": " + ImageUrl, 
									                  TaskQueuePriority.Urgent)
                                    .DoWork(() => 
								                {
								                    try
								                    {
                                                        // Network failures surface as WebException and are
                                                        // ignored without logging; any other failure is
                                                        // logged with the vehicle summary and URL.
                                                        using (var resp = Injection.Http.GetWebResponse(ImageUrl))
                                                        {
                                                            var filePath = DiskCache.UrlToLocalFileName(ImageUrl);
                                                            // The lock key is the file path under the Image
                                                            // category, so RunExclusively waits, polling each
                                                            // second, until no other caller holds that path
                                                            // (compared case-insensitively) before writing.
                                                            // Exceptions thrown inside the action are logged by
                                                            // RunExclusively and do not reach the catches below.
                                                            ResourceHelper.RunExclusively("VehicleListViewItem.BackgroundDownloadFromWeb", 
                                                                ResourceLockCategory.Image,
                                                                () => {
                                                                    using (var outputStream = resp.GetResponseStream())
                                                                        Injection.Utilities.StreamToFile(outputStream, filePath);
                                                                }, filePath);
                                                            IXBENO.Mobile.Helpers.ImageHelper.RotateAndShrinkJpeg (filePath, 
                                                                                  2048, 300);
                                                        }
                                                    }
                                                    catch (WebException) { }
                                                    catch (Exception ex)
								                    {
								                        DiskCache.LogError("BackgroundTaskQueue.Download_VehicleImage for vehicle " + this.VehicleSummary + " (" + this.ImageUrl + ")", ex);
								                    }
								                })
                                );
							}
						}
					}
					return _imageSource;
				}
				catch(Exception ex)
				{
					DiskCache.LogError(ex);
					// On any failure the shared placeholder is returned, and _imageSource stays as
					// it was at the moment of failure.
					return _noImageFileSource;
				}
			}
			set { _imageSource = value; }
		}

		/// <summary>
		/// Write-only from outside the class; the getter is private, so only ImageSource reads it.
		/// </summary>
		public string ImageUrl { private get; set; }

		public long LiveInventoryId { get; set; }

		public string MobileGuid { get; set; }

		public string VehicleSummary { get; set; }

	}



}
