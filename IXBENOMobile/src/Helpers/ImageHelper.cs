/*
 * Builds a tappable tile for one named vehicle photo slot and runs the camera capture behind it.
 * The tile shows a photo found in the vehicle's photos or exterior inspection, or a placeholder if
 * none is found, and a tap opens the rear camera through a media picker that is set up lazily. A
 * captured file is first shrunk to a thumbnail and shown dimmed with a spinner. A background task
 * then resizes it to full size, records it on the vehicle and saves it to the edit cache, while a
 * second task polls the push queue and clears the busy state. GetImageSource loads local paths,
 * cached copies or remote URLs, and downloads a remote image into the disk cache on first use.
 */
using System;
using System.IO;
using System.Linq;
using IXBENO.Mobile.Service.Models.Vehicle;
using XLabs.Platform.Services.Media;
using Rectangle = Xamarin.Forms.Rectangle;
using Color = Xamarin.Forms.Color;
using Orientation = Xamarin.Forms.StackOrientation;
using System.Threading.Tasks;
using System.Collections.Generic;
using XLabs.Ioc;
using XLabs.Platform.Device;
using Xamarin.Forms;

namespace IXBENO.Mobile.Helpers
{
    /// <summary>
    ///     Helper methods for handling image snapping and loading.
    /// </summary>
    public static class ImageHelper
    {
        /// <summary>
        /// Largest pixel dimension for camera capture and for the full-size resize, and the default
        /// bounds of RotateAndShrinkJpeg.
        /// </summary>
        public const int ImageWidthFullSize = 1024;

        /// <summary>
        /// Null until the first tap calls Setup; after that every tile shares it.
        /// </summary>
        private static IMediaPicker _mediaPicker;

        /// <summary>
        ///     Create a photo frame, that when taked invokes the camera button for capturing
        ///     and saving a photo.
        /// </summary>
        /// <param name="tagName"></param>
        /// <param name="photoType"></param>
        /// <param name="maxImageWidth"></param>
        /// <param name="v"></param>
        /// <param name="lastChild"></param>
        /// <returns></returns>
        public static StackLayout CreateEditableVehiclePhotoFrame(string tagName, MobileVehiclePhotoType photoType, int maxImageWidth, Vehicle v, bool lastChild = false)
        {
            // A null tagName marks the "add extra photo" tile: it gets a display label, skips both
            // lookups below, and on capture gets a generated numbered name.
            var isExtraPhoto = false;
            if (tagName == null)
            {
                isExtraPhoto = true;
                tagName = "Add Extra Photo";
            }

            #region DetermineImageToUseForViewImage
            // below we are getting the tagname of the image to use(used for display) for the demanded photo tag
            // get photo in VehiclePhotos
            string vehiclePhoto = null;
            if (v.VehiclePhotos != null && !isExtraPhoto)
            {
                // The first photo with a matching Name wins; later duplicates are ignored.
                vehiclePhoto = v.VehiclePhotos.Where(vp => vp.Name == tagName).Select(vp => vp.PhotoUrl)
                                .FirstOrDefault();
            }
            // if VehiclePhoto not found then check in VehicleInspections
            if (string.IsNullOrEmpty(vehiclePhoto) && !isExtraPhoto && v.ExteriorInspection != null)
            {
                // Flattens the subsections of all exterior inspection entries and matches on Type
                // rather than Name.
                vehiclePhoto = v.ExteriorInspection.SelectMany(et => et.SubSections).Where(est => est.Type == tagName)
                                .Select(est => est.PhotoUrl)
                                .FirstOrDefault();
            }
            ImageSource src = null;
            // Placeholder chosen by slot type: Required slots get "Photos.png", all others
            // "add_vehicle_photo.png".
            if (string.IsNullOrEmpty(vehiclePhoto))
            {
                vehiclePhoto = photoType == MobileVehiclePhotoType.Required ? "Photos.png" : "add_vehicle_photo.png";
                src = ImageSource.FromFile(vehiclePhoto);
            }
            else
            {
                // An existing photo is decoded with the tile width as both the width and the
                // height bound.
                src = GetImageSource(vehiclePhoto, maxImageWidth, maxImageWidth);
            }

            #endregion

            // StyleId carries the tag name, which also serves as the display label below.
            var img = new CustomControls.ThumbImageView
            {
                HorizontalOptions = LayoutOptions.Center, 
                VerticalOptions = LayoutOptions.Center, 
                WidthRequest = maxImageWidth, 
                Source = src, 
                StyleId = tagName,
                TransparentBackground = true,
                Scale = CustomControls.ScaleType.FitCenter 
            };

            // Starts hidden; it is shown while a capture is processed and hidden again when the
            // polling task ends.
            var activityIndicator = new ActivityIndicator
            {
                BindingContext = img, 
                IsRunning = false, 
                IsVisible = false
            };

            var descriptor = new CustomControls.TextViewBold
            {
                Text = tagName,
                FontSize = Injection.Dimension.GetLabelSize() * 0.85,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                TextColor = photoType == MobileVehiclePhotoType.Required ? UIHelpers.TitleHintColor : Color.White
            };

            var descriptorZstack = new StackLayout
            {
                Spacing = 0, 
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand, 
                Orientation = StackOrientation.Vertical, 
            };
            descriptorZstack.Children.Add(img);
            descriptorZstack.Children.Add(descriptor);
            // The whole capture flow runs in this handler; exceptions from the continuation
            // surface through the await and are logged by the catch at the end.
            descriptorZstack.GestureRecognizers.Add(new TapGestureRecognizer {
                Command = new Command(async () => {
                    try
                    {
                        Setup();
                        // Set before the camera opens and cleared in the continuation, whatever
                        // the capture outcome.
                        IXBENOApp.CameraIsOn = true;
                        var task = _mediaPicker.TakePhotoAsync(new CameraMediaStorageOptions {
                            DefaultCamera = CameraDevice.Rear,
                            MaxPixelDimension = ImageWidthFullSize
                        });
                        await task.ContinueWith(t =>
                        {
                            IXBENOApp.CameraIsOn = false;

                            // A failed or cancelled capture leaves the tile and the vehicle
                            // unchanged.
                            if (t.IsFaulted || t.IsCanceled)
                                return;

                            var file = t.Result;

                            // Also returns when lastChild is true, so a tile built with lastChild
                            // set never stores a capture.
                            if (string.IsNullOrEmpty(file?.Path)
                                || !Injection.IO.FileExists(file.Path)
                                || lastChild)
                                return;

                            // Both background tasks below capture this variable; for an extra
                            // photo, resizeAndSync replaces it with the numbered name that the
                            // polling loop matches against.
                            var extraTagName = "_additional";
                            // Set once the resize and save are over, whether they worked or not.
                            var resizeAndSyncIsOver = false;

                            // Writes the full-size copy and records it; resizeAndSyncIsOver is set
                            // after the try, so it becomes true even when a step throws and is
                            // only logged.
                            Action resizeAndSync = () =>
                            {
                                try
                                {
                                    #region manageImageDimensions
                                    // below logic determines the image size of the 'Photos' directory image 
                                    var path = RotateAndShrinkJpeg(file.Path, ImageWidthFullSize, ImageWidthFullSize);
                                    #endregion

                                    if (v.VehiclePhotos == null)
                                        v.VehiclePhotos = new List<VehiclePhoto>();
                                    // A normal slot holds one photo: any earlier entries with the
                                    // same name are removed before the new one is added.
                                    if (!isExtraPhoto)
                                    {
                                        if (v.VehiclePhotos.Any(vp => vp.Name == tagName))
                                            v.VehiclePhotos.RemoveAll(vp => vp.Name == tagName);
                                    }
                                    extraTagName = "_additional";
                                    if (isExtraPhoto)
                                    {
                                        // Picks the lowest free suffix starting at 1: if
                                        // "_additional1" and "_additional2" exist, the name
                                        // becomes "_additional3"; if all 10000 are taken, it stays
                                        // "_additional".
                                        for (int i = 1; i <= 10000; i++)
                                        {
                                            if (!v.VehiclePhotos.Any(vp => vp.Name == extraTagName + i))
                                            {
                                                extraTagName = extraTagName + i;
                                                break;
                                            }
                                        }
                                    }

                                    // PhotoUrl points at the resized local file, and the id is set
                                    // to -1.
                                    var photo = new VehiclePhoto
                                    {
                                        Name = isExtraPhoto ? extraTagName : tagName,
                                        Type = photoType.ToString(),
                                        IXBENOVehiclePhotoId = -1,
                                        PhotoUrl = path
                                    };
                                    v.VehiclePhotos.Add(photo);
                                    // The polling loop below matches pending entries named "Photo:
                                    // " plus this photo's Name.
                                    DiskCache.VehicleEditCache.SavePhoto(v, photo);

                                }
                                catch (Exception ex)
                                {
                                    DiskCache.LogError(ex, string.Format("error while Resizing, scheduleing photo for upload: {0} {1} {2} ", tagName, photoType, v));
                                }
                                resizeAndSyncIsOver = true;
                            };

                            // The thumbnail is made off the UI thread; the UI update and the start
                            // of resizeAndSync are posted to the main thread. If this task faults,
                            // the OnlyOnFaulted continuation marks the save as over so the polling
                            // loop can end.
                            Task.Run(() =>
                            {
                                var thumbnailPath = RotateAndShrinkJpeg(file.Path, maxImageWidth, maxImageWidth);
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    img.Source = ImageSource.FromFile(thumbnailPath);
                                    activityIndicator.IsVisible = true;
                                    activityIndicator.IsRunning = true;
                                    // The dimmed image and running spinner mark the tile as busy
                                    // until the polling task restores them.
                                    img.Opacity = 0.6;
                                    if (isExtraPhoto)
                                    { // makes the CreateEditableVehiclePhotoFrame of the additional image appear on the additional page
                                        // For an extra photo, tells the photos page that a new
                                        // additional photo was added.
                                        IXBENOApp.PAGE_PHOTOS.InvokeAdditionalPhotoAdded();
                                    }

                                    // schedule image for uploading while the UI shows the thumbnail
                                    Task.Run(resizeAndSync);
                                });
                            }).ContinueWith(t => resizeAndSyncIsOver = true, TaskContinuationOptions.OnlyOnFaulted);
                            // Let the uploader be biased and wait for uploading to finish before we remove the ActiveIndicator
                            Task.Run(() =>
                            {
                                // Polls the pending push list until this photo's entry has
                                // appeared and then left, or is not there once the save is over,
                                // before clearing the busy state.
                                var actionIsCompleted = false;
                                while (!actionIsCompleted)
                                {
                                    //NOTE: in mobile, unlike server, we don't account for case "photoname$Extra*n" can existing together
                                    //however in the server"photoname$Extra*n" can exist together 

                                    // Read before the queue: a photo saved by then is in the queue
                                    // or already sent.
                                    var saveIsOver = resizeAndSyncIsOver;
                                    // Pending entries for this vehicle, found by its MobileGuid
                                    // and matched on the Item1 text.
                                    var pendingItems = DiskCache.VehiclePushQueue.GetPendingList(v.MobileGuid);
                                    var isPhotoInQueue = pendingItems.Any(x =>
                                        x.Item1 == "Photo: " + (isExtraPhoto ? extraTagName : tagName));
                                    if (isPhotoInQueue)
                                    {
                                        // Keeps reading the pending list with no delay until the
                                        // entry leaves it, then marks the work as done.
                                        while ((pendingItems = DiskCache.VehiclePushQueue.GetPendingList(v.MobileGuid)).Any(x => x.Item1 == "Photo: " + (isExtraPhoto ? extraTagName : tagName)))
                                        {
                                            actionIsCompleted = false;
                                        }
                                        actionIsCompleted = true;
                                    }
                                    else
                                    {
                                        // Not in the queue once the save is over: sent, or never
                                        // queued because the resize or save failed.
                                        actionIsCompleted = saveIsOver;
                                    }
                                }

                                // The busy state is restored on the main thread because these are
                                // UI elements.
                                Device.BeginInvokeOnMainThread(() => {
                                    activityIndicator.IsRunning = false;
                                    activityIndicator.IsVisible = false;
                                    img.Opacity = 1;
                                });
                                
                            });
                        });
                    }
                    catch (Exception ex)
                    {
                        // Only logged; the tile keeps whatever state it reached.
                        DiskCache.LogError(ex,
                            "ImageHelper.CreateEditableVehiclePhotoFrame_FrameOnClick");
                    }
                })
            });

            // The image and label stack fills the whole absolute layout (proportional bounds
            // 0,0,1,1), while the spinner is centred at its natural size on top of it.
            AbsoluteLayout.SetLayoutFlags(descriptorZstack, AbsoluteLayoutFlags.All);
            AbsoluteLayout.SetLayoutBounds(descriptorZstack, new Rectangle(0, 0, 1, 1));

            AbsoluteLayout.SetLayoutFlags(activityIndicator, AbsoluteLayoutFlags.PositionProportional);
            AbsoluteLayout.SetLayoutBounds(activityIndicator, new Rectangle(0.5, 0.5, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
            
            var zstack = new AbsoluteLayout {VerticalOptions = LayoutOptions.FillAndExpand, HorizontalOptions = LayoutOptions.FillAndExpand};
            zstack.Children.Add(descriptorZstack);
            zstack.Children.Add(activityIndicator);

            // The frame gets the same 5-dpi padding on all four sides.
            var framePadding = Injection.Dimension.GetPixelsFromDpi(5);
            var photoFrame = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                StyleId = photoType == MobileVehiclePhotoType.AllAdditional ? "add_vehicle" : "",
                Children = {zstack},
                BackgroundColor = photoType == MobileVehiclePhotoType.Required ? UIHelpers.VehicleDetailsFrameColor : UIHelpers.GreenColor,
                Padding = new Xamarin.Forms.Thickness(framePadding, framePadding, framePadding, framePadding)
            };

            return photoFrame;
        }

        /// <summary>
        ///     Shrink and rotate the jpeg depending on its size and return its filepath.
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="maxwidth"></param>
        /// <param name="maxHeight"></param>
        /// <returns></returns>
        public static string RotateAndShrinkJpeg(string filePath, int maxwidth=ImageWidthFullSize, int maxHeight=ImageWidthFullSize)
        {
            // Callers use the returned path instead of the input path, because the image provider
            // decides where the resized file goes.
            return Injection.ImageProvider.ResizeAndRotateJpeg(filePath, maxwidth, maxHeight);
        }

        private static void Setup()
        {
            // Only the first call resolves a picker; later calls return at once.
            if (_mediaPicker != null)
            {
                return;
            }

            var device = Resolver.Resolve<IDevice>();
            // A picker from DependencyService is preferred; otherwise the XLabs device's picker is
            // used. The device is resolved either way.
            _mediaPicker = DependencyService.Get<IMediaPicker>() ?? device.MediaPicker;
        }
  
 
        /// <summary>
        ///     Get image by String path, webpath, assets
        /// </summary>
        /// <param name="imageUrl"></param>
        /// <returns></returns>
        public static ImageSource GetImageSource(string imageUrl, int maxWidth, int maxHeight)
        {
            ImageSource src = null;
            try
            {
                // A null or empty URL returns null.
                if (!string.IsNullOrEmpty(imageUrl))
                {
                    if (!imageUrl.ToLower().StartsWith("http"))
                    {
                        src = ImageSource.FromFile(RotateAndShrinkJpeg(imageUrl, maxWidth, maxHeight));
                    }
                    else
                    {
                        //We store the images in appData directory after the first time we load them
                        //mostly for performance gains on scrolls
                        string scaledImgPath = DiskCache.UrlToLocalFileName(imageUrl);
                        // A copy already cached under the mapped local file name is reused without
                        // going to the network.
                        if (Injection.IO.FileExists(scaledImgPath)) 
                        {
                            src = ImageSource.FromFile(RotateAndShrinkJpeg(scaledImgPath, maxWidth, maxHeight));
                        }
                        else 
                        {
                            // A string that starts with "http" but is not a well-formed absolute
                            // URI is passed as a file name, unresized.
                            if (Uri.IsWellFormedUriString(imageUrl, UriKind.Absolute))
                            {
                                try
                                {
                                    // The first load downloads the image, writes it to the cache
                                    // file the check above looks for, and then resizes it.
                                    using (var resp = Injection.Http.GetWebResponse(imageUrl))
                                    {
                                        var filePath = DiskCache.UrlToLocalFileName(imageUrl);

                                        // The write runs through ResourceHelper.RunExclusively,
                                        // with the image category and the target file path as its
                                        // key.
                                        ResourceHelper.RunExclusively("ImageHelper.GetImageSource for url: "+imageUrl, ResourceLockCategory.Image, () => {
                                            using(var fileStream = resp.GetResponseStream())
                                            Injection.Utilities.StreamToFile( fileStream,
                                                filePath );
                                        }, filePath);
                                        // Assigning the returned path relies on ImageSource's
                                        // implicit conversion from a string.
                                        src = RotateAndShrinkJpeg( filePath, maxWidth, maxHeight);
                                    }
                                }
                                catch (System.Net.WebException)
                                {
                                    // Web errors give a null source without logging; any other
                                    // error is logged first.
                                    src = null;
                                }
                                catch (Exception ex)
                                {
                                    DiskCache.LogError("ImageHelper.GetImageSource(" + imageUrl + ")", ex);
                                    src = null;
                                }
                            }

                            else
                            {
                                src = new FileImageSource
                                {
                                    File = imageUrl
                                };
                            }
                        }//end check if scalled version image was already cached
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors here are logged, and the method returns whatever src held, which is null
                // unless it had already been set.
                DiskCache.LogError(ex, "GetImageSource");
            }

            return src;
        }
    }
}
