/*
 * Shows the sign-in screen: a loading view while app pre-caching runs on a background task, then a
 * form with user name, password, remember-me and, for some testers, a choice of target
 * environment. Init builds that form on the main thread once pre-caching ends. When a saved login
 * response exists and remember-me is set, Init fills the fields and starts the login with no user
 * input. btnLoginClicked does the network and disk work on a background task: it picks the
 * environment, calls the login service, then either clears the saved login or saves it, opens the
 * menu and queues decode-data downloads for the current year and the ten before it. Changes to the
 * UI from that task go through Device.BeginInvokeOnMainThread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using IXBENO.Mobile.Caching;
using IXBENO.Mobile.CustomControls;
using IXBENO.Mobile.Helpers;
using IXBENO.Mobile.Service.Models;
using IXBENO.Mobile.Service.Models.DecodeCache;
using IXBENO.Mobile.TaskQueueing;
using Xamarin.Forms;

namespace IXBENO.Mobile.Pages
{
    public class LoginPage : ContentPage
    {
        /// <summary>
        /// The control fields stay null until Init builds them, so nothing may read them before
        /// Init has run. btnLoginClicked reads them from a background task, after Init.
        /// </summary>
        private CustomCheckBox _chkRememberMe;
        private StackLayout _environmentPicker;
        private Picker _pickEnvironments;
        private Entry _txtPassword;
        private Entry _txtUserName;

        public LoginPage()
        {
            // StyleId is set to the class name, the same way every child control below gets a
            // fixed StyleId.
            StyleId = GetType().Name;

            // ContinueWith with no options runs whether PreCacheInit finished, failed or was
            // cancelled. So Init is always posted to the main thread and the form appears even
            // when pre-caching throws.
            Task.Run(() => IXBENOApp.PreCacheInit()).ContinueWith(task => Device.BeginInvokeOnMainThread(Init));
        }

        /// <summary>
        /// Shows the loading overlay, then does everything on a background task so the UI thread is
        /// never blocked by the login call or disk writes. Any exception in that task is caught at
        /// the bottom, which hides the overlay and shows a generic alert.
        /// </summary>
        private void btnLoginClicked()
        {
            IXBENOApp.ShowLoading(true, "Logging In...");

            Task.Run(() =>
                     {
                         try
                         {
                             // Remembered mode needs all three conditions: the saved flag, a
                             // cached response, and a cached user name equal to the typed one
                             // after trimming and lower-casing. For example, a cached "ABC"
                             // matches a typed " abc ". Editing the name to anything else switches
                             // to a normal login with the typed password.
                             var rememberMe = DiskCache.SavedSettings.Content.RememberMe && DiskCache.LoginResponseCache.Content != null && DiskCache.LoginResponseCache.Content.UserName.Trim().ToLower() == _txtUserName.Text.Trim().ToLower();

                             IXBENOEnvironment selectedEnvironment;
                             // TryParse ignores case. Only a successful parse changes
                             // MobileService.Environment; otherwise it keeps whatever value it
                             // already had.
                             if (Enum.TryParse(_pickEnvironments.GetSelectedListItem(IXBENOEnvironment.Production.ToString(), "-- Please Select"), true, out selectedEnvironment))
                                 MobileService.Environment = selectedEnvironment;

                             //check if a tester
                             if (IXBENOApp.ValidTesters.Any(vu => vu.UserName.ToLower().Trim() == _txtUserName.Text.Trim().ToLower()))
                             {
                                 // The tester lock is checked after the picker, so it overrides
                                 // any picker choice. LockedToDev is tested first, so a tester
                                 // flagged for both environments goes to LocalDev.
                                 var tester = IXBENOApp.ValidTesters.First(vu => vu.UserName.ToLower().Trim() == _txtUserName.Text.Trim().ToLower());
                                 if (tester.LockedToDev)
                                 {
                                     MobileService.Environment = IXBENOEnvironment.LocalDev;
                                     // The redirect is written through the error log so there is a
                                     // record of it. The name logged is the cached one in
                                     // remembered mode and the typed one otherwise, which matches
                                     // the name used for the login.
                                     DiskCache.LogError(string.Format("User {0} is logging in, but being silently redirected to Dev. Teester?", rememberMe ? DiskCache.LoginResponseCache.Content.UserName : _txtUserName.Text.Trim()), null);
                                 }
                                 else if (tester.LockedToQA)
                                 {
                                     MobileService.Environment = IXBENOEnvironment.QA;
                                     DiskCache.LogError(string.Format("User {0} is logging in, but being silently redirected to QA. Teester?", rememberMe ? DiskCache.LoginResponseCache.Content.UserName : _txtUserName.Text.Trim()), null);
                                 }
                             }

                             // Both values follow the same rememberMe split as the login call
                             // below.
                             var user = rememberMe ? DiskCache.LoginResponseCache.Content.UserName : _txtUserName.Text.Trim();
                             // In remembered mode the password box holds only the asterisk
                             // placeholder set by Init, and it is not read.
                             var password = rememberMe ? null : _txtPassword.Text.Trim();

                             // In remembered mode DoLogin gets null for both arguments, not the
                             // cached name. The user and password locals are only passed in the
                             // typed-credentials case.
                             var loginResponse = rememberMe ? MobileService.DoLogin(null, null) : MobileService.DoLogin(user, password);

                             // On failed authentication the saved response and the remember flag
                             // are both cleared and saved. The next start-up therefore skips
                             // auto-login, and a later click cannot take the remembered path.
                             if (!loginResponse.IsAuthenticated)
                             {
                                 // The overlay is hidden before the alert so the message is not
                                 // covered.
                                 IXBENOApp.ShowLoading(false);
                                 // DisplayAlert has to run on the main thread, and this code is on
                                 // the background task.
                                 Device.BeginInvokeOnMainThread(() => DisplayAlert("Login Failed", loginResponse.AuthenticationResponse, "Ok"));
                                 DiskCache.LoginResponseCache.Content = null;
                                 DiskCache.LoginResponseCache.Save();
                                 DiskCache.SavedSettings.Content.RememberMe = false;
                                 DiskCache.SavedSettings.Save();
                             }
                             else
                             {
                                 // The new response and the checkbox state are persisted before
                                 // IXBENOApp.Init and before any navigation.
                                 DiskCache.LoginResponseCache.Content = loginResponse;
                                 // Save is called right after each Content assignment; without it
                                 // the change would not be on disk for the next start-up.
                                 DiskCache.LoginResponseCache.Save();
                                 // The flag comes from the checkbox at click time. If it is
                                 // unchecked, the next start-up will not auto-login, even though
                                 // the new response stays cached.
                                 DiskCache.SavedSettings.Content.RememberMe = _chkRememberMe.Checked;
                                 DiskCache.SavedSettings.Save();

                                 // IXBENOApp.Init runs on the background task, and only after a
                                 // successful login has been saved.
                                 IXBENOApp.Init();

                                 // The menu page is built off the main thread. Only the modal push
                                 // below is marshalled.
                                 var menu = new MenuPage();

                                 Device.BeginInvokeOnMainThread(() =>
                                                                {
                                                                    // The push is not animated, and the overlay is
                                                                    // hidden only after the push has been started.
                                                                    Navigation.PushModalAsync(menu, false);
                                                                    IXBENOApp.ShowLoading(false);


                                                                    //start preloading
                                                                    Task.Run(() =>
                                                                             {
                                                                                 // Preloading runs on yet another task, so asking
                                                                                 // these seven pages to load their store data does
                                                                                 // not delay showing the menu.
                                                                                 foreach (var page in new[] {IXBENOApp.PAGE_CUSTOMER, IXBENOApp.PAGE_VEHICLE, IXBENOApp.PAGE_DISCLOSURES, IXBENOApp.PAGE_INSPECTION, IXBENOApp.PAGE_PHOTOS, IXBENOApp.PAGE_DISPOSITION, IXBENOApp.PAGE_AUCTION})
                                                                                 {
                                                                                     // Each page is called in turn on the same task, in
                                                                                     // the array's order.
                                                                                     page.InvokeStoreDataAvailable();
                                                                                 }
                                                                             });
                                                                });


                                 // The loop walks down from the current year Y to Y-10 inclusive,
                                 // which is eleven years. It ends with year equal to Y-11.
                                 var year = DateTime.Now.Year;
                                 while (year >= (DateTime.Now.Year - 10))
                                 {
                                     // Only years whose decode cache needs a mandatory refresh are
                                     // queued; the other years are skipped without a download.
                                     if (DiskCache.IsDecodeCacheRefreshMandatory(year))
                                     {
                                         // The lambda below runs later, after the loop has moved
                                         // on. Without this per-iteration copy every queued job
                                         // would read the shared loop variable, which finishes at
                                         // Y-11.
                                         var queuedYear = year;
                                         // Each year becomes its own queue item, tagged with the
                                         // year's text and normal priority. The download happens
                                         // whenever the queue runs it, so the login flow ends
                                         // without waiting for it.
                                         BackgroundTaskQueue.Push(new QueueItem(QueueItemTypeEnum.Download_DecodeData, year.ToString(), TaskQueuePriority.Normal).DoWork(() =>
                                                                                                                                                           {
                                                                                                                                                               // One year is requested per call, matching the
                                                                                                                                                               // single year that keys this queue item.
                                                                                                                                                               var response = MobileService.GetDecodeData(new[] {queuedYear});

                                                                                                                                                               // A null response writes nothing, and the item
                                                                                                                                                               // finishes quietly.
                                                                                                                                                               if (response != null)
                                                                                                                                                               {
                                                                                                                                                                   // Each key of a compressed cache is saved to its own
                                                                                                                                                                   // file in the app data folder. The file name comes
                                                                                                                                                                   // from GetDecodeCacheFileName for that data type and
                                                                                                                                                                   // key, and the save uses that type's lock category.
                                                                                                                                                                   foreach (var data in response.CompressedVehicleCache)
                                                                                                                                                                   {
                                                                                                                                                                       new DiskCacheFile<List<KeyValuePair<string, List<DecodeVehicleData>>>>(ResourceLockCategory.DecodeVehicleData, Injection.IO.AppDataFolder, DiskCache.GetDecodeCacheFileName<DecodeVehicleData>(data.Key)).Save(data.Value);
                                                                                                                                                                   }
                                                                                                                                                                   // Transmission data follows the same per-key file
                                                                                                                                                                   // pattern as vehicle data, with its own lock
                                                                                                                                                                   // category.
                                                                                                                                                                   foreach (var data in response.CompressedTransmissionCache)
                                                                                                                                                                   {
                                                                                                                                                                       new DiskCacheFile<List<KeyValuePair<string, List<DecodeTransmissionData>>>>(ResourceLockCategory.DecodeTransmissionData, Injection.IO.AppDataFolder, DiskCache.GetDecodeCacheFileName<DecodeTransmissionData>(data.Key)).Save(data.Value);
                                                                                                                                                                   }
                                                                                                                                                                   foreach (var data in response.CompressedEquipmentCache)
                                                                                                                                                                   {
                                                                                                                                                                       // For equipment, each key maps to a single
                                                                                                                                                                       // DecodeEquipmentData rather than a list, so the
                                                                                                                                                                       // file type differs from the two loops above.
                                                                                                                                                                       new DiskCacheFile<List<KeyValuePair<string, DecodeEquipmentData>>>(ResourceLockCategory.DecodeEquipmentData, Injection.IO.AppDataFolder, DiskCache.GetDecodeCacheFileName<DecodeEquipmentData>(data.Key)).Save(data.Value);
                                                                                                                                                                   }
                                                                                                                                                               }
                                                                                                                                                           }));
                                     }

                                     year--;
                                 }
                             }
                         }
                         catch (Exception ex)
                         {
                             // Unlike the failed-authentication branch, this path leaves the saved
                             // response and remember flag untouched. An exception during an
                             // auto-login will therefore be retried by the next start-up's
                             // auto-login.
                             IXBENOApp.ShowLoading(false);

                             // The full exception goes only to the log; the user sees only the
                             // fixed message below.
                             DiskCache.LogError("Error in Login.btnLoginClicked()", ex);

                             var msg = "I'm sorry, there was a problem logging you in. An unforseen error has occurred. Please contact the DealDesk for assistance";

                             // The alert is marshalled because this catch block runs on the
                             // background task.
                             Device.BeginInvokeOnMainThread(() => DisplayAlert("Login Failed", msg, "Go Back"));
                         }
                     });
        }

        /// <summary>
        /// Adapts the Button.Clicked event signature to the parameterless login method.
        /// </summary>
        private void BtnLoginOnClicked(object sender, EventArgs eventArgs)
        {
            btnLoginClicked();
        }

        /// <summary>
        /// Runs on the main thread after PreCacheInit finishes. It builds every control, swaps the
        /// loading view for the form, and then either starts the auto-login or sets the environment
        /// picker's visibility.
        /// </summary>
        private void Init()
        {
            try
            {
                // A remember flag with no cached response is an inconsistent state. The flag is
                // cleared and saved so auto-login never starts without a response to reuse.
                var runLogin = DiskCache.SavedSettings.Content.RememberMe;
                if (runLogin && DiskCache.LoginResponseCache.Content == null)
                {
                    runLogin = DiskCache.SavedSettings.Content.RememberMe = false;
                    DiskCache.SavedSettings.Save();
                }

                // Both values are filled only when a cached response will be reused. In every
                // other case they are empty, and the fields stay blank.
                var user = runLogin && DiskCache.LoginResponseCache.Content != null ? DiskCache.LoginResponseCache.Content.UserName : string.Empty;
                // Twenty asterisks only make the password box look filled. btnLoginClicked does
                // not send them in remembered mode.
                var password = runLogin && DiskCache.LoginResponseCache.Content != null ? new String('*', 20) : string.Empty;

                // The picker must exist before the wrapper layout below, which adds it as a child.
                _pickEnvironments = new Picker {StyleId = "pickEnvironments"};

                // The wrapper starts hidden. DecideIfCanShowEnvironmentPicker is the only code
                // that changes its visibility.
                _environmentPicker = new StackLayout
                                     {
                                         Children =
                                         {
                                             new Label
                                             {
                                                 StyleId = "lblPickEnvironment",
                                                 Text = "Connect To",
                                                 FontSize = Dimensions.LabelSize
                                             },
                                             _pickEnvironments
                                         },
                                         HorizontalOptions = LayoutOptions.CenterAndExpand,
                                         IsVisible = false,
                                         StyleId = "environmentPicker"
                                     };

                _txtUserName = new Entry
                               {
                                   BackgroundColor = Colours.BackgroundColourContentPage,
                                   FontSize = Dimensions.LabelSize,
                                   HorizontalOptions = LayoutOptions.FillAndExpand,
                                   Keyboard = Keyboard.Email,
                                   Placeholder = "Email Address",
                                   StyleId = "txtUserName",
                                   Text = string.Empty,
                                   TextColor = UIHelpers.EditTextInputColor,
                                   VerticalOptions = LayoutOptions.Center
                               };
                // Every edit to the name re-checks the tester list, so the picker appears or
                // disappears as the name is typed.
                _txtUserName.TextChanged += (sender, e) => DecideIfCanShowEnvironmentPicker();

                _txtPassword = new Entry
                               {
                                   FontSize = Dimensions.LabelSize,
                                   HorizontalOptions = LayoutOptions.FillAndExpand,
                                   IsPassword = true,
                                   Placeholder = "Password",
                                   StyleId = "txtPassword",
                                   Text = string.Empty,
                                   TextColor = UIHelpers.EditTextInputColor,
                                   VerticalOptions = LayoutOptions.Center
                               };

                // The button is a local because only its Clicked handler needs it after it is
                // built.
                var btnLogin = new Button
                               {
                                   BackgroundColor = Colours.LogInElementColor,
                                   FontSize = 16,
                                   HorizontalOptions = LayoutOptions.FillAndExpand,
                                   StyleId = "btnLogin",
                                   Text = "Login",
                                   VerticalOptions = LayoutOptions.CenterAndExpand
                               };
                // The handler is attached once, here, and Init is only called from the
                // constructor's continuation.
                btnLogin.Clicked += BtnLoginOnClicked;

                // Width and height use the same dpi-based size so the box stays square.
                _chkRememberMe = new CustomCheckBox
                                 {
                                     HeightRequest = Dimensions.GetPixelsFrom20Dpi,
                                     HorizontalOptions = LayoutOptions.Fill,
                                     StyleId = "chkRememberMe",
                                     VerticalOptions = LayoutOptions.Center,
                                     WidthRequest = Dimensions.GetPixelsFrom20Dpi
                                 };

                // The loading layout is built visible and the form hidden. The two swap only after
                // the form is filled, so a partly built form is never shown.
                var loadingLayout = new StackLayout
                                    {
                                        Children =
                                        {
                                            new Image
                                            {
                                                Aspect = Aspect.AspectFit,
                                                HorizontalOptions = LayoutOptions.FillAndExpand,
                                                Source = UIHelpers.ImgIXBENOLogo,
                                                StyleId = "imgLoadingLogo",
                                                VerticalOptions = LayoutOptions.CenterAndExpand
                                            },
                                            new Label
                                            {
                                                FontAttributes = FontAttributes.Bold,
                                                FontSize = Dimensions.LabelSize,
                                                HorizontalOptions = LayoutOptions.CenterAndExpand,
                                                StyleId = "loadingLabel",
                                                Text = "Loading...",
                                                TextColor = UIHelpers.EditTextInputColor,
                                                VerticalOptions = LayoutOptions.CenterAndExpand
                                            }
                                        },
                                        HorizontalOptions = LayoutOptions.CenterAndExpand,
                                        Orientation = StackOrientation.Vertical,
                                        StyleId = "loadingStack",
                                        VerticalOptions = LayoutOptions.CenterAndExpand
                                    };

                // The login form holds the logo, user name row, password row, button, remember-me
                // row and the hidden environment picker, in that order.
                var loginForm = new StackLayout
                                {
                                    Children =
                                    {
                                        new Image
                                        {
                                            Aspect = Aspect.AspectFit,
                                            HorizontalOptions = LayoutOptions.FillAndExpand,
                                            Source = UIHelpers.ImgIXBENOLogo,
                                            StyleId = "imgLoginLogo",
                                            VerticalOptions = LayoutOptions.CenterAndExpand
                                        },
                                        new StackLayout
                                        {
                                            Children =
                                            {
                                                new Image
                                                {
                                                    Aspect = Aspect.AspectFit,
                                                    HorizontalOptions = LayoutOptions.Center,
                                                    Source = UIHelpers.UserNameIcon,
                                                    StyleId = "imgUserName",
                                                    VerticalOptions = LayoutOptions.Center,
                                                    HeightRequest = Injection.Dimension.GetPixelsFromDpi(26)
                                                },
                                                _txtUserName
                                            },
                                            HorizontalOptions = LayoutOptions.FillAndExpand,
                                            Margin = Dimensions.DefaultPadding,
                                            Orientation = StackOrientation.Horizontal,
                                            StyleId = "usernameStack",
                                            VerticalOptions = LayoutOptions.FillAndExpand
                                        },
                                        new StackLayout
                                        {
                                            Children =
                                            {
                                                new Image
                                                {
                                                    Aspect = Aspect.AspectFit,
                                                    HorizontalOptions = LayoutOptions.Center,
                                                    Source = UIHelpers.PasswordIcon,
                                                    StyleId = "imgPassword",
                                                    VerticalOptions = LayoutOptions.Center,
                                                    HeightRequest = Injection.Dimension.GetPixelsFromDpi(26)
                                                },
                                                _txtPassword
                                            },
                                            HorizontalOptions = LayoutOptions.FillAndExpand,
                                            Margin = Dimensions.DefaultPadding,
                                            Orientation = StackOrientation.Horizontal,
                                            StyleId = "passwordStack",
                                            VerticalOptions = LayoutOptions.FillAndExpand
                                        },
                                        btnLogin,
                                        new StackLayout
                                        {
                                            Children =
                                            {
                                                new Label
                                                {
                                                    StyleId = "lblRememberMe",
                                                    Text = "Remember Me",
                                                    FontSize = Dimensions.LabelSizePlus2,
                                                    HorizontalOptions = LayoutOptions.Fill,
                                                    VerticalOptions = LayoutOptions.CenterAndExpand
                                                },
                                                _chkRememberMe
                                            },
                                            HorizontalOptions = LayoutOptions.CenterAndExpand,
                                            Orientation = StackOrientation.Horizontal,
                                            StyleId = "rememberMeStack"
                                        },
                                        _environmentPicker
                                    },
                                    HorizontalOptions = LayoutOptions.Fill,
                                    IsVisible = false,
                                    Orientation = StackOrientation.Vertical,
                                    Padding = Injection.Dimension.GetPixelsFromDpi(16),
                                    Spacing = Dimensions.GetPixelsFrom5Dpi,
                                    StyleId = "loginStack",
                                    VerticalOptions = LayoutOptions.CenterAndExpand
                                };

                // The build-info label sits below both the loading and form layouts and stays
                // visible in either state.
                Content = new StackLayout
                          {
                              BackgroundColor = Colours.BackgroundColourContentPage,
                              Children =
                              {
                                  loadingLayout,
                                  loginForm,
                                  new Label
                                  {
                                      HorizontalOptions = LayoutOptions.CenterAndExpand,
                                      StyleId = "lblBuildInfo",
                                      Text = UIHelpers.BuildInfo,
                                      VerticalOptions = LayoutOptions.End
                                  }
                              },
                              HorizontalOptions = LayoutOptions.CenterAndExpand,
                              Orientation = StackOrientation.Vertical,
                              VerticalOptions = LayoutOptions.FillAndExpand
                          };

                //load pickers
                _pickEnvironments.Items.Add(IXBENOEnvironment.Production.ToString());
                // Only Production and QA can be picked. LocalDev is reached only through a
                // tester's LockedToDev flag.
                _pickEnvironments.Items.Add(IXBENOEnvironment.QA.ToString());
                // Index 0 makes Production the default choice.
                _pickEnvironments.SelectedIndex = 0;

                //start login process
                if (!string.IsNullOrEmpty(user)
                    && !string.IsNullOrEmpty(password))
                {
                    // Setting the name text raises TextChanged, so the picker's visibility is
                    // worked out here even on the auto-login path.
                    _txtUserName.Text = user;
                    _txtPassword.Text = password;
                }
                // If an exception is thrown before this point, the catch below only logs it and
                // the loading view stays on screen.
                loadingLayout.IsVisible = false;
                loginForm.IsVisible = true;

                // A layout pass is forced so the visibility swap and the new field values show at
                // once.
                ForceLayout();
                UpdateChildrenLayout();

                // The checkbox mirrors runLogin. An auto-login therefore saves RememberMe as true
                // again on success unless the user unchecks it first.
                _chkRememberMe.Checked = runLogin;
                // The auto-login calls the same method as the button. That method starts its own
                // background task, so this outer Task.Run only adds another hop before it.
                if (runLogin)
                {
                    // force the login process
                    Task.Run(() => btnLoginClicked());
                }
                else
                {
                    // With no remembered login the name is usually empty here, and this call
                    // settles the picker's starting visibility.
                    DecideIfCanShowEnvironmentPicker();
                }
            }
            catch (Exception ex)
            {
                // Errors while building the page are logged only; no alert is shown to the user.
                DiskCache.LogError(ex, "Login.Init()");
            }
        }

        private void DecideIfCanShowEnvironmentPicker()
        {
            // The picker is shown only to a tester whose name matches the typed one, compared
            // trimmed and lower-cased on both sides, and who is locked to neither environment.
            // Locked testers are redirected silently at login instead.
            var ableToChoose = IXBENOApp.ValidTesters.Any(vu => vu.UserName.ToLower().Trim() == _txtUserName.Text.ToLower().Trim() && !vu.LockedToDev && !vu.LockedToQA);
            // The visibility is always set on the main thread, even when called from TextChanged,
            // which already runs there.
            Device.BeginInvokeOnMainThread(() => _environmentPicker.IsVisible = ableToChoose);
        }
    }
}
