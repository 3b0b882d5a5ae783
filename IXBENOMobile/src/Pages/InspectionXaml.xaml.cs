/*
 * Lets a user record a vehicle's interior, exterior and mechanical inspection. Three tab buttons
 * choose which button group is visible, and each button opens a modal page that edits one
 * inspection item of the shared vehicle in place. The DataReady handler stores the vehicle and
 * calls BindData, which fills missing inspections from blank lookups and refreshes every button
 * caption on the main thread through UpdateState actions. Each edit re-runs UpdateState for its
 * button. Save() hands the whole vehicle to the edit cache on a background task unless IsBinding
 * is set. Init must run before any handler, since all of them use the layouts it resolves.
 */
using IXBENO.Mobile.CustomControls;
using IXBENO.Mobile.Helpers;
using IXBENO.Mobile.Service.Models.Vehicle;
using IXBENO.Mobile.Views;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IXBENO.Mobile.Pages
{
    public partial class InspectionXaml : TabbedViewBase
    {
        /// <summary>
        /// Last exterior modal built. PickerControlExterior_OnClicked returns early while this page
        /// is on the modal stack and visible, so a second tap does not push a duplicate. It is
        /// replaced by a new page on every open.
        /// </summary>
        private ContentPage exteriorDetailsPage;
        /// <summary>
        /// Same guard role as exteriorDetailsPage, for the interior modal.
        /// </summary>
        private ContentPage interiorDetailsPage;
        /// <summary>
        /// While true, Save() writes nothing. BindData sets it before collecting state updates and
        /// clears it after they have run on the main thread, or at once when binding fails.
        /// </summary>
        private bool IsBinding;
        /// <summary>
        /// Resolved in Init by name. BindData searches it for one StackLayout per exterior section,
        /// named layoutExteriorSubSections_ plus the section Type, and looks for the sub-section
        /// buttons inside those.
        /// </summary>
        private StackLayout layoutExteriorSections;
        /// <summary>
        /// Holds the interior buttons. BindData looks each one up by an interior item's Type, and
        /// the click handler parses the button's StyleId back into MobileInspectionInteriorType.
        /// </summary>
        private StackLayout layoutInteriorButtons;
        /// <summary>
        /// Holds the mechanical buttons, looked up by BindData from each mechanical item's Type,
        /// with their StyleId parsed back into MobileInspectionMechanicalType on click.
        /// </summary>
        private StackLayout layoutMechanicalButtons;
        /// <summary>
        /// Content of scrollView, and the root passed to EvaluateVehicleEditability.
        /// </summary>
        private StackLayout mainLayout;
        /// <summary>
        /// Same guard role as exteriorDetailsPage, for the mechanical modal.
        /// </summary>
        private ContentPage mechanicalDetailsPage;
        /// <summary>
        /// Scrolled to the top on every tab switch. SetTopButtonClicked shows or hides the children
        /// of its content.
        /// </summary>
        private ScrollView scrollView;
        /// <summary>
        /// Parent of the tab buttons that SetTopButtonClicked recolours.
        /// </summary>
        private StackLayout tabStackLayout;

        /// <summary>
        /// Model shared by every handler. The modals edit its inspection items in place, and Save()
        /// passes the whole object to the cache. It is set only by the DataReady handler.
        /// </summary>
        private Vehicle vehicle;

        /// <summary>
        /// Init runs first because the handlers below and BindData read the layouts it resolves.
        /// </summary>
        public InspectionXaml()
        {
            StyleId = GetType().Name;
            Init();
            // Each raise replaces the vehicle and rebinds the buttons from it.
            DataReady += v =>
            {
                vehicle = v;
                BindData();
            };
            // Runs the editability check on the main thread for each new status. Failures are
            // logged, not thrown.
            NewVehicleStatusReady += (statusInfo) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    try
                    {
                        EvaluateVehicleEditability(mainLayout, statusInfo);
                    }
                    catch (Exception ex)
                    {
                        DiskCache.LogError(ex, $"{nameof(InspectionXaml)}.NewVehicleStatusReady()");
                    }
                });
            };
            // When leaving the page, make sure we have a valid base structure to save
            Disappearing += () =>
            {
                try
                {
                    if (vehicle.InteriorInspection == null)
                    {
                        vehicle.InteriorInspection = DiskCache.AppraisalLookups.Content.BlankInteriorInspection;
                    }
                    if (vehicle.ExteriorInspection == null)
                    {
                        vehicle.ExteriorInspection = DiskCache.AppraisalLookups.Content.BlankExteriorInspection;
                    }
                    if (vehicle.MechanicalInspection == null)
                    {
                        vehicle.MechanicalInspection = DiskCache.AppraisalLookups.Content.BlankMechanicalInspection;
                    }
                    // Save() does nothing while IsBinding is set, so leaving the page during a
                    // bind writes nothing.
                    Save();
                }
                catch (Exception ex)
                {
                    DiskCache.LogError(ex, $"{nameof(InspectionXaml)}.Disappearing");
                }
            };
        }

        /// <summary>
        /// No field on this page is reported as invalid; the result is always an empty dictionary.
        /// </summary>
        public override Dictionary<string, string> GetInvalidData()
        {
            return new Dictionary<string, string>();
        }

        /// <summary>
        /// Returns the caption update as an action so callers can run it later on the main thread.
        /// The caption is the first selected condition with the item's Type removed and underscores
        /// made spaces; with no condition it is the comments. For example, Type Tires with
        /// condition Tires_New gives "_New", then " New". Only the first condition is shown,
        /// however many are selected. The item itself is not changed.
        /// </summary>
        private static Action UpdateState(PickerControlInspection btnSender, MechanicalInspectionDetail md)
        {
            return () =>
            {
                try
                {
                    btnSender.ChangeSelectedItem(md.Conditions != null && md.Conditions.Count > 0 ? md.Conditions.First().Replace(md.Type, "").Replace('_', ' ') : md.Comments);
                }
                catch (Exception exception)
                {
                    DiskCache.LogError($"{nameof(InspectionXaml)}.{nameof(UpdateState)}(Mechanical.{md?.Type ?? "nullType"})", exception);
                }
            };
        }

        /// <summary>
        /// Unlike the mechanical variant, this also changes the model. A Clean item with comments
        /// is promoted to Minor_repair when UpdateState is called, not when the action runs. The
        /// action shows an empty caption for Clean; any other state is shown with underscores as
        /// spaces, so Minor_repair shows as "Minor repair".
        /// </summary>
        private static Action UpdateState(PickerControlInspection btnSender, InteriorInspectionDetail subType)
        {
            if (subType.State == MobileExteriorStateTypes.Clean.ToString() && !string.IsNullOrEmpty(subType.Comments))
            {
                // Selecting a comment should override the status from default clean
                subType.State = MobileInteriorStateTypes.Minor_repair.ToString();
            }

            return () =>
            {
                try
                {
                    btnSender.ChangeSelectedItem(subType.State == MobileExteriorStateTypes.Clean.ToString() ? string.Empty : subType.State.Replace('_', ' '));
                }
                catch (Exception exception)
                {
                    DiskCache.LogError($"{nameof(InspectionXaml)}.{nameof(UpdateState)}(Interior.{subType?.Type ?? "nullType"})", exception);
                }
            };
        }

        /// <summary>
        /// Same pattern for an exterior sub-section. A Clean state with at least one damage type
        /// becomes Lot_repair at once, so choosing Clean in the picker while damage types remain
        /// ticked still ends as Lot_repair. Clean shows an empty caption.
        /// </summary>
        private static Action UpdateState(PickerControlInspection btnSender, ExteriorInspectionSubSection subType)
        {
            if (subType.State == MobileExteriorStateTypes.Clean.ToString() && subType.DamageTypes != null && subType.DamageTypes.Any())
            {
                subType.State = MobileExteriorStateTypes.Lot_repair.ToString();
            }

            return () =>
            {
                try
                {
                    btnSender.ChangeSelectedItem(subType.State == MobileExteriorStateTypes.Clean.ToString() ? string.Empty : subType.State.Replace('_', ' '));
                }
                catch (Exception exception)
                {
                    DiskCache.LogError($"{nameof(InspectionXaml)}.{nameof(UpdateState)}(Exterior.{subType?.Type ?? "nullType"})", exception);
                }
            };
        }
        /// <summary>
        /// Rebuilds every button caption from the vehicle. The UpdateState actions are created on
        /// the calling thread, and creating them may already change item states. All captions are
        /// then set in one main-thread call, followed by the editability check.
        /// </summary>
        private void BindData()
        {
            try
            {
                // Set first so any Save() triggered while captions change is skipped. It is
                // cleared only after the queued actions run, or in the catch below if building
                // them fails.
                IsBinding = true;
                // Missing inspections are filled from the blank lookups so the loops below and the
                // modals have items to walk.
                if (vehicle.InteriorInspection == null)
                {
                    vehicle.InteriorInspection = DiskCache.AppraisalLookups.Content.BlankInteriorInspection;
                }
                if (vehicle.ExteriorInspection == null)
                {
                    vehicle.ExteriorInspection = DiskCache.AppraisalLookups.Content.BlankExteriorInspection;
                }
                if (vehicle.MechanicalInspection == null)
                {
                    vehicle.MechanicalInspection = DiskCache.AppraisalLookups.Content.BlankMechanicalInspection;
                }
                // Collected first, then run together in a single main-thread call.
                var toInvokeOnMain = new List<Action>();
                foreach (var interiorType in vehicle.InteriorInspection)
                {
                    var btnSender = Find<PickerControlInspection>(layoutInteriorButtons, interiorType.Type);
                    toInvokeOnMain.Add(UpdateState(btnSender, interiorType));
                }
                foreach (var mainSection in vehicle.ExteriorInspection)
                {
                    // Exterior buttons sit one level deeper. Each section's sub-section buttons
                    // are looked up inside the StackLayout named after that section's Type.
                    var layoutParent = Find<StackLayout>(layoutExteriorSections, $"layoutExteriorSubSections_{mainSection.Type}");
                    foreach (var subType in mainSection.SubSections)
                    {
                        var btnSender = Find<PickerControlInspection>(layoutParent, subType.Type);
                        toInvokeOnMain.Add(UpdateState(btnSender, subType));
                    }
                }
                foreach (var mechanicalType in vehicle.MechanicalInspection)
                {
                    var btnSender = Find<PickerControlInspection>(layoutMechanicalButtons, mechanicalType.Type);
                    toInvokeOnMain.Add(UpdateState(btnSender, mechanicalType));
                }

                // Each action catches and logs its own error, so one failing button does not stop
                // the rest. EvaluateVehicleEditability runs after all of them.
                Device.BeginInvokeOnMainThread(() =>
                {
                    try
                    {
                        foreach (var updateState in toInvokeOnMain)
                        {
                            updateState();
                        }
                        EvaluateVehicleEditability(mainLayout, vehicle?.Details?.StatusInfo);
                    }
                    catch (Exception ex)
                    {
                        DiskCache.LogError(ex, "Inspection.BindData() invoking on main");
                    }
                    // Cleared outside the try so a failed editability check still ends binding.
                    IsBinding = false;
                });
            }
            catch (Exception e)
            {
                DiskCache.LogError($"{nameof(InspectionXaml)}.BindData()", e);
                // Nothing was queued to the main thread when this catch runs, so binding must end
                // here instead.
                IsBinding = false;
            }
        }

        /// <summary>
        /// Tab handler. It jumps to the top without animation (the scroll task is not awaited) and
        /// shows only the exterior section layout.
        /// </summary>
        private void ExteriorClicked(object sender, EventArgs e)
        {
            scrollView.ScrollToAsync(0, 0, false);
            SetTopButtonClicked("btnExterior");
        }

        /// <summary>
        /// InitializeComponent must come first, since the lookups search the tree it builds. The
        /// page Content and scrollView.Content are both taken as StackLayouts. The page starts with
        /// the interior tab selected.
        /// </summary>
        private void Init()
        {
            InitializeComponent();
            tabStackLayout = Find<StackLayout>(Content as StackLayout, nameof(tabStackLayout));
            scrollView = Find<ScrollView>(Content as StackLayout, nameof(scrollView));
            mainLayout = scrollView.Content as StackLayout;
            layoutInteriorButtons = Find<StackLayout>(mainLayout, nameof(layoutInteriorButtons));
            layoutExteriorSections = Find<StackLayout>(mainLayout, nameof(layoutExteriorSections));
            layoutMechanicalButtons = Find<StackLayout>(mainLayout, nameof(layoutMechanicalButtons));
            SetTopButtonClicked("btnInterior");
        }

        private void InteriorClicked(object sender, EventArgs e)
        {
            scrollView.ScrollToAsync(0, 0, false);
            SetTopButtonClicked("btnInterior");
        }

        private void MechanicalClicked(object sender, EventArgs e)
        {
            scrollView.ScrollToAsync(0, 0, false);
            SetTopButtonClicked("btnMechanical");
        }

        /// <summary>
        /// Opens a modal editor for one exterior sub-section. The button's StyleId must be a
        /// MobileInspectionExteriorSubType name, or Enum.Parse throws. That failure, a missing
        /// section, or a missing lookup name is caught and logged, and no page opens. The picker,
        /// the comment box and the damage buttons each change the sub-section in place and requeue
        /// UpdateState for the button that opened the page.
        /// </summary>
        private void PickerControlExterior_OnClicked(object btnSender, EventArgs e)
        {
            if (exteriorDetailsPage != null && Navigation.ModalStack.Contains(exteriorDetailsPage) && exteriorDetailsPage.IsVisible)
            {
                return;
            }
            try
            {
                var actualExteriorType = (MobileInspectionExteriorSubType)Enum.Parse(typeof(MobileInspectionExteriorSubType), (btnSender as PickerControlInspection).StyleId);
                // First section that owns a sub-section of this Type; First throws when none does.
                var exterior = vehicle.ExteriorInspection.First(et => et.SubSections.Any(st => st.Type == actualExteriorType.ToString()));
                var subType = exterior.SubSections.First(s => s.Type == actualExteriorType.ToString());
                exteriorDetailsPage = new ContentPage
                {
                    BackgroundColor = Colours.PopupBackgroundColor,
                    Padding = Dimensions.DefaultPadding20,
                };
                var contentLayout = new StackLayout
                {
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    BackgroundColor = Colours.BackgroundColour(typeof(RelativeLayout)),
                    Spacing = Dimensions.GetPixelsFrom10Dpi,
                    Orientation = StackOrientation.Vertical,
                    Padding = new Thickness(0, Dimensions.GetPixelsFrom10Dpi, 0, 0)
                };
                var inputsLayout = new StackLayout
                {
                    Padding = Dimensions.DefaultPadding,
                    Spacing = Injection.Dimension.GetPixelsFromDpi(2),
                    Orientation = StackOrientation.Vertical
                };
                var damageTypesLayout = new StackLayout
                {
                    Padding = Dimensions.DefaultPadding,
                    Spacing = Dimensions.GetPixelsFrom3Dpi,
                    Orientation = StackOrientation.Vertical
                };
                var lblTitle = UIHelpers.TitleHeader(DiskCache.AppraisalLookups.Content.ExteriorSubTypeNames.Single(i => i.Key == subType.Type).Value);
                lblTitle.HorizontalOptions = LayoutOptions.CenterAndExpand;
                // Forces the content to lay out again when the title size changes, so the rows
                // below move with it.
                lblTitle.SizeChanged += (sender, args) => { contentLayout.ForceLayout(); };

                #region ========== STATE PICKER ==========

                var lstStates = new PickerControl("State:", string.Empty);
                foreach (var name in Injection.Utilities.ListOfEnumValues<MobileExteriorStateTypes>())
                {
                    // Picker items are the enum names with underscores as spaces. The handler
                    // turns spaces back into underscores to rebuild the name.
                    lstStates.ViewPicker.Items.Add(name.ToString().Replace("_", " "));
                }
                // Preselects the current state, or Clean when none is set.
                UIHelpers.SetSelectedItem(lstStates.ViewPicker, (subType.State ?? MobileInteriorStateTypes.Clean.ToString()).Replace("_", " "), i => i.Trim().StartsWith("-- Please Select"));
                lstStates.ViewPicker.SelectedIndexChanged += (sender, args) =>
                {
                    // Converts the picked text back to an enum name, so "Lot repair" becomes
                    // "Lot_repair". Clean is passed as the default value.
                    subType.State = UIHelpers.GetSelectedListItem(lstStates.ViewPicker, MobileExteriorStateTypes.Clean.ToString(), "-- Please Select").Replace(" ", "_");
                    // UpdateState may overwrite the choice: Clean with damage types still ticked
                    // is stored as Lot_repair.
                    Device.BeginInvokeOnMainThread(UpdateState(btnSender as PickerControlInspection, subType));
                };
                var commentEntry = new InfoEntryVertical("COMMENTS", "Comment")
                {
                    ViewEntry = { Text = subType.Comments }
                };
                commentEntry.EditTextUnfocused += (sender, args) =>
                {
                    // Stored when the entry loses focus, trimmed, with null text stored as an
                    // empty string.
                    subType.Comments = (commentEntry.ViewEntry.Text ?? string.Empty).Trim();
                    Device.BeginInvokeOnMainThread(UpdateState(btnSender as PickerControlInspection, subType));
                };

                inputsLayout.Children.Add(lstStates);
                inputsLayout.Children.Add(commentEntry);

                #endregion

                #region ========== TYPE DAMAGE BUTTONS ==========
                var lblStatesTypes = UIHelpers.TitleHeader("Type");
                var buttons = new List<Button>();
                foreach (var name in Injection.Utilities.ListOfEnumValues<MobileExteriorDamageTypes>())
                {
                    // One toggle button per damage type. StyleId keeps the enum name that is
                    // stored in DamageTypes, and the starting colour shows whether that name is
                    // already listed.
                    var button = new Button
                    {
                        Text = name.ToString().Replace("_", " "),
                        StyleId = name.ToString(),
                        BackgroundColor = Colours.HighlightedBackgroundColour(typeof(Button), subType.DamageTypes != null && subType.DamageTypes.Contains(name.ToString()), false),
                        FontSize = Injection.Dimension.GetLabelSize(),
                        TextColor = Colours.Colour(typeof(Button)),
                        BorderRadius = 2
                    };
                    button.Clicked += (sender, args) =>
                    {
                        try
                        {
                            var clickedOff = Colours.HighlightedBackgroundColour(typeof(Button), false);
                            var clickedOn = Colours.HighlightedBackgroundColour(typeof(Button), true);
                            // The highlight colour is the toggle state. The new colour decides
                            // below whether the name is added or removed.
                            button.BackgroundColor = button.BackgroundColor == clickedOn ? clickedOff : clickedOn;
                            if (subType.DamageTypes == null)
                            {
                                subType.DamageTypes = new List<string>();
                            }
                            // The name is added only when the button is turned on and the name is
                            // absent, so the list holds no duplicates. In every other case the
                            // name is removed if present.
                            if (button.BackgroundColor == clickedOn && !subType.DamageTypes.Contains(button.StyleId))
                            {
                                subType.DamageTypes.Add(button.StyleId);
                            }
                            else if (subType.DamageTypes.Contains(button.StyleId))
                            {
                                subType.DamageTypes.Remove(button.StyleId);
                            }
                            Device.BeginInvokeOnMainThread(UpdateState(btnSender as PickerControlInspection, subType));
                        }
                        catch (Exception exception)
                        {
                            DiskCache.LogError($"{nameof(InspectionXaml)}.ExteriorDamageTypes.damageTypeClick()", exception);
                        }
                    };
                    buttons.Add(button);
                }
                // WrapLayout lets the buttons flow onto further rows.
                var layoutDamageTypes = new WrapLayout
                {
                    Orientation = StackOrientation.Horizontal
                };
                foreach (var button in buttons)
                {
                    layoutDamageTypes.Children.Add(button);
                }
                damageTypesLayout.Children.Add(lblStatesTypes);
                damageTypesLayout.Children.Add(layoutDamageTypes);
                #endregion

                var btnClose = UIHelpers.SaveAndCloseButton();
                btnClose.HorizontalOptions = LayoutOptions.FillAndExpand;
                btnClose.Clicked += (sender, args) =>
                {
                    // Every edit is already written to the model as it happens. This persists the
                    // whole vehicle, then closes the modal through its back-button handling.
                    Save();
                    exteriorDetailsPage.SendBackButtonPressed();
                };
                contentLayout.Children.Add(lblTitle);
                contentLayout.Children.Add(inputsLayout);
                contentLayout.Children.Add(damageTypesLayout);
                // The photo caption is the section and the sub-section with the section prefix
                // dropped. For example, section Front and sub-section Front_Bumper give
                // "Front:Bumper".
                contentLayout.Children.Add(ImageHelper.CreateEditableVehiclePhotoFrame($"{exterior.Type.Replace("_", " ")}:{subType.Type.Replace($"{exterior.Type}_", string.Empty).Replace("_", " ")}", MobileVehiclePhotoType.VisualInspection, 250, vehicle));
                contentLayout.Children.Add(btnClose);
                var scroll = new ScrollView
                {
                    Content = contentLayout
                };
                exteriorDetailsPage.Content = new StackLayout
                {
                    BackgroundColor = Color.White,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Children = { scroll }
                };
                // Pushed with animation and not awaited.
                Navigation.PushModalAsync(exteriorDetailsPage);
            }
            catch (Exception exc)
            {
                DiskCache.LogError($"{nameof(InspectionXaml)}.{nameof(PickerControlExterior_OnClicked)}()", exc);
            }
        }

        /// <summary>
        /// Opens a modal editor for one interior item. Single throws when the vehicle has zero or
        /// several items of the parsed Type. Such failures, and unknown StyleIds, are logged and no
        /// page opens. Both inputs go through the four-argument Save, which also reads the other
        /// input's current value, so state and comments are always written together.
        /// </summary>
        private void PickerControlInterior_OnClicked(object btnSender, EventArgs e)
        {
            if (interiorDetailsPage != null && Navigation.ModalStack.Contains(interiorDetailsPage) && interiorDetailsPage.IsVisible)
            {
                return;
            }
            try
            {
                var actualInteriorType = (MobileInspectionInteriorType)Enum.Parse(typeof(MobileInspectionInteriorType), (btnSender as PickerControlInspection).StyleId);
                var interiorType = vehicle.InteriorInspection.Single(i => i.Type == actualInteriorType.ToString());
                interiorDetailsPage = new ContentPage
                {
                    BackgroundColor = Colours.PopupBackgroundColor,
                    Padding = Dimensions.DefaultPadding20,
                };
                var contentLayout = new StackLayout
                {
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    BackgroundColor = Colours.BackgroundColour(typeof(RelativeLayout)),
                    Spacing = Dimensions.GetPixelsFrom10Dpi,
                    Orientation = StackOrientation.Vertical,
                    Padding = new Thickness(0, Dimensions.GetPixelsFrom10Dpi, 0, 0)
                };
                var inputsLayout = new StackLayout
                {
                    Padding = Dimensions.DefaultPadding,
                    Spacing = Injection.Dimension.GetPixelsFromDpi(2),
                    Orientation = StackOrientation.Vertical,
                    VerticalOptions = LayoutOptions.CenterAndExpand
                };
                var lblTitle = UIHelpers.TitleHeader(DiskCache.AppraisalLookups.Content.InteriorTypeNames.Single(i => i.Key == actualInteriorType.ToString()).Value);
                lblTitle.HorizontalOptions = LayoutOptions.CenterAndExpand;
                lblTitle.SizeChanged += (sender, args) => { contentLayout.ForceLayout(); };

                #region ========== STATE PICKER ==========

                var lstStates = new PickerControl("State:", string.Empty);
                foreach (var name in Injection.Utilities.ListOfEnumValues<MobileInteriorStateTypes>())
                {
                    lstStates.ViewPicker.Items.Add(name.ToString().Replace("_", " "));
                }
                UIHelpers.SetSelectedItem(lstStates.ViewPicker, (interiorType.State ?? MobileInteriorStateTypes.Clean.ToString()).Replace("_", " "), i => i.Trim().StartsWith("-- Please Select"));
                var commentEntry = new InfoEntryVertical("COMMENTS", "Comment")
                {
                    ViewEntry = { Text = interiorType.Comments }
                };
                // Both handlers pass the current comment text and picker choice, whichever input
                // changed.
                commentEntry.EditTextUnfocused += (sender, args) => Save(btnSender as PickerControlInspection, interiorType, commentEntry.ViewEntry.Text, UIHelpers.GetSelectedListItem(lstStates.ViewPicker, MobileInteriorStateTypes.Clean.ToString(), "-- Please Select"));
                lstStates.ViewPicker.SelectedIndexChanged += (sender, args) => Save(btnSender as PickerControlInspection, interiorType, commentEntry.ViewEntry.Text, UIHelpers.GetSelectedListItem(lstStates.ViewPicker, MobileInteriorStateTypes.Clean.ToString(), "-- Please Select"));

                inputsLayout.Children.Add(lstStates);
                inputsLayout.Children.Add(commentEntry);

                #endregion

                var btnClose = UIHelpers.SaveAndCloseButton();
                btnClose.HorizontalOptions = LayoutOptions.FillAndExpand;
                btnClose.Clicked += (sender, args) =>
                {
                    Save();
                    interiorDetailsPage.SendBackButtonPressed();
                }; contentLayout.Children.Add(lblTitle);
                contentLayout.Children.Add(inputsLayout);
                contentLayout.Children.Add(btnClose);
                var pageContainer = new StackLayout
                {
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Orientation = StackOrientation.Vertical,
                    Children = { contentLayout }
                };
                interiorDetailsPage.Content = pageContainer;
                // Pushed without animation and not awaited. Unlike the other two modals, this one
                // has no ScrollView.
                Navigation.PushModalAsync(interiorDetailsPage, false);
            }
            catch (Exception exc)
            {
                DiskCache.LogError($"{nameof(InspectionXaml)}.{nameof(PickerControlInterior_OnClicked)}()", exc);
            }
        }

        /// <summary>
        /// Opens a modal editor for one mechanical item. It offers toggle buttons for the
        /// conditions the lookups list for its Type, extra single-choice groups for tires, and a
        /// comment box. Each condition or comment change edits md in place and requeues
        /// UpdateState, so the button caption follows the first selected condition or the comments.
        /// </summary>
        private void PickerControlMechanical_OnClicked(object btnSender, EventArgs e)
        {
            if (mechanicalDetailsPage != null && Navigation.ModalStack.Contains(mechanicalDetailsPage) && mechanicalDetailsPage.IsVisible)
            {
                return;
            }
            try
            {
                var actualMechanicalType = (MobileInspectionMechanicalType)Enum.Parse(typeof(MobileInspectionMechanicalType), (btnSender as PickerControlInspection).StyleId);
                var md = vehicle.MechanicalInspection.Single(i => i.Type == actualMechanicalType.ToString());
                mechanicalDetailsPage = new ContentPage
                {
                    BackgroundColor = Colours.PopupBackgroundColor,
                    Padding = Dimensions.DefaultPadding20,
                };
                var contentLayout = new StackLayout
                {
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    BackgroundColor = Colours.BackgroundColour(typeof(RelativeLayout)),
                    Spacing = Dimensions.GetPixelsFrom10Dpi,
                    Orientation = StackOrientation.Vertical,
                    Padding = new Thickness(0, Dimensions.GetPixelsFrom10Dpi, 0, 0)
                };
                var inputsLayout = new StackLayout
                {
                    Padding = Dimensions.DefaultPadding,
                    Spacing = Injection.Dimension.GetPixelsFromDpi(2),
                    Orientation = StackOrientation.Vertical,
                    VerticalOptions = LayoutOptions.CenterAndExpand
                };
                var choicesLayout = new StackLayout
                {
                    Padding = Dimensions.DefaultPadding,
                    Spacing = Dimensions.GetPixelsFrom3Dpi,
                    Orientation = StackOrientation.Vertical
                };
                var lblTitle = UIHelpers.TitleHeader(DiskCache.AppraisalLookups.Content.MechanicalTypeNames.Single(i => i.Key == md.Type).Value);
                lblTitle.HorizontalOptions = LayoutOptions.CenterAndExpand;
                lblTitle.SizeChanged += (sender, args) => { contentLayout.ForceLayout(); };

                #region ========== BUTTONS ==========
                var lblStatesTypes = UIHelpers.TitleHeader("Conditions");
                var buttons = new List<Button>();
                // Conditions come from MechanicalTypesAndConditions for this Type, and each label
                // from MechanicalConditionTypeNames. Single throws when an entry is missing or
                // listed twice.
                foreach (var condition in DiskCache.AppraisalLookups.Content.MechanicalTypesAndConditions.Single(mc => mc.Key == md.Type).Value)
                {
                    var button = new Button
                    {
                        Text = DiskCache.AppraisalLookups.Content.MechanicalConditionTypeNames.Single(mc => mc.Key == condition).Value,
                        StyleId = condition,
                        BackgroundColor = Colours.HighlightedBackgroundColour(typeof(Button), md.Conditions != null && md.Conditions.Contains(condition), false),
                        FontSize = Dimensions.LabelSize80Percent,
                        TextColor = Colours.Colour(typeof(Button)),
                        BorderRadius = 2
                    };
                    button.Clicked += (sender, args) =>
                    {
                        try
                        {
                            var clickedOff = Colours.HighlightedBackgroundColour(typeof(Button), false);
                            var clickedOn = Colours.HighlightedBackgroundColour(typeof(Button), true);
                            // Same colour-as-state toggle as the exterior damage buttons, here
                            // keeping md.Conditions in step.
                            button.BackgroundColor = button.BackgroundColor == clickedOn ? clickedOff : clickedOn;
                            if (md.Conditions == null)
                            {
                                md.Conditions = new List<string>();
                            }
                            if (button.BackgroundColor == clickedOn && !md.Conditions.Contains(button.StyleId))
                            {
                                md.Conditions.Add(button.StyleId);
                            }
                            else if (md.Conditions.Contains(button.StyleId))
                            {
                                md.Conditions.Remove(button.StyleId);
                            }
                            Device.BeginInvokeOnMainThread(UpdateState(btnSender as PickerControlInspection, md));
                        }
                        catch (Exception exception)
                        {
                            DiskCache.LogError($"{nameof(InspectionXaml)}.ExteriorDamageTypes.damageTypeClick()", exception);
                        }
                    };
                    buttons.Add(button);
                }
                var layoutTypeConditions = new WrapLayout
                {
                    Orientation = StackOrientation.Horizontal
                };
                foreach (var button in buttons)
                {
                    layoutTypeConditions.Children.Add(button);
                }
                // Hidden container, shown only once a tire group has been added to it.
                var tiresSubType = new StackLayout
                {
                    IsVisible = false
                };
                if (md.Type == MobileInspectionMechanicalType.Tires.ToString())
                {
                    // Specialized optional extra choices
                    var controlGroups = new Dictionary<string, List<string>>
                    {
                        {"Overall Condition", new List<string>
                            {
                                MobileInspectionMechanicalConditionType.Tires_New.ToString(),
                                MobileInspectionMechanicalConditionType.Tires_Lot_ready_ready_for_retail.ToString(),
                                MobileInspectionMechanicalConditionType.Tires_Pass_safety.ToString(),
                                MobileInspectionMechanicalConditionType.Tires_Need_replacing.ToString()}},
                        {"Type", new List<string>
                            {
                                MobileInspectionMechanicalConditionType.Tires_Snow.ToString(),
                                MobileInspectionMechanicalConditionType.Tires_All_Season.ToString(),
                                MobileInspectionMechanicalConditionType.Tires_Both.ToString()}},
                    };

                    foreach (var oec in controlGroups)
                    {
                        // Each group's variable is captured by that group's click handlers. A
                        // group created on the first click is reused by later clicks instead of
                        // being added again.
                        var controlGroup = md.OptionalExtraChoices.SingleOrDefault(c => c.ControlGroup == oec.Key);
                        var label = UIHelpers.TitleHeader(oec.Key);
                        var layoutChoices = new WrapLayout
                        {
                            Orientation = StackOrientation.Horizontal
                        };
                        foreach (var choice in oec.Value)
                        {
                            var name = DiskCache.AppraisalLookups.Content.MechanicalConditionTypeNames.Single(ct => ct.Key == choice);
                            var button = UIHelpers.Button(name.Value, true, false, choice);
                            button.Clicked += (sender, args) =>
                            {
                                try
                                {
                                    // Each group keeps exactly one selection: a click replaces
                                    // Selected, and the list is re-highlighted to match. A group
                                    // that the item lacks is added, holding the choice.
                                    if (controlGroup == null)
                                    {
                                        controlGroup = new MechanicalInspectionOptionalExtraChoice { ControlGroup = oec.Key, Options = oec.Value };
                                        md.OptionalExtraChoices.Add(controlGroup);
                                    }
                                    controlGroup.Selected = (sender as Button).StyleId;

                                    UIHelpers.SelectButtonList(layoutChoices.Children, c => c.StyleId, controlGroup.Selected);
                                }
                                catch (Exception exception)
                                {
                                    DiskCache.LogError($"{nameof(InspectionXaml)}.OptionalExtraChoices.ExtraChoiceClick()", exception);
                                }
                            };
                            layoutChoices.Children.Add(button);
                        }
                        // Highlights the group's stored selection, if any, when the page opens.
                        UIHelpers.SelectButtonList(layoutChoices.Children, c => c.StyleId, controlGroup?.Selected);
                        tiresSubType.Children.Add(label);
                        tiresSubType.Children.Add(layoutChoices);
                        // Set inside the loop, so the container stays hidden unless at least one
                        // group is built.
                        tiresSubType.IsVisible = true;
                    }
                }
                #endregion
                choicesLayout.Children.Add(lblStatesTypes);
                choicesLayout.Children.Add(layoutTypeConditions);
                choicesLayout.Children.Add(tiresSubType);
                var commentEntry = new InfoEntryVertical("COMMENTS", "Comment")
                {
                    ViewEntry = { Text = (md.Comments ?? string.Empty).Trim() }
                };
                commentEntry.EditTextUnfocused += (sender, args) =>
                {
                    // Written when the entry loses focus, trimmed before it is stored.
                    md.Comments = commentEntry.ViewEntry.Text.Trim();
                    Device.BeginInvokeOnMainThread(UpdateState(btnSender as PickerControlInspection, md));
                };
                inputsLayout.Children.Add(commentEntry);
                var btnClose = UIHelpers.SaveAndCloseButton();
                btnClose.HorizontalOptions = LayoutOptions.FillAndExpand;
                btnClose.Clicked += (sender, args) =>
                {
                    Save();
                    mechanicalDetailsPage.SendBackButtonPressed();
                }; contentLayout.Children.Add(lblTitle);
                contentLayout.Children.Add(inputsLayout);
                contentLayout.Children.Add(choicesLayout);
                contentLayout.Children.Add(btnClose);
                var scroll = new ScrollView
                {
                    Content = contentLayout,
                };
                mechanicalDetailsPage.Content = new StackLayout
                {
                    BackgroundColor = Color.White,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Children = { scroll }
                };
                // Pushed without animation and not awaited.
                Navigation.PushModalAsync(mechanicalDetailsPage, false);
            }
            catch (Exception exc)
            {
                // The log names the StyleId of the button that opened the page.
                DiskCache.LogError($"{nameof(InspectionXaml)}.ShowDetails({(btnSender as PickerControlInspection).StyleId})", exc);
            }
        }

        /// <summary>
        /// Writes an interior edit. Comments are trimmed first. A Clean state with a comment
        /// becomes Minor_repair; any other picker text is parsed back to a MobileInteriorStateTypes
        /// name, so "Minor repair" becomes "Minor_repair". Text that is no enum name throws in
        /// Enum.Parse and is logged. In that case the new comments stay stored, but the state is
        /// unchanged and no caption update is queued.
        /// </summary>
        private void Save(PickerControlInspection btnSender, InteriorInspectionDetail interiorType, string comments, string state)
        {
            try
            {
                interiorType.Comments = (comments ?? string.Empty).Trim();
                interiorType.State = state == MobileInteriorStateTypes.Clean.ToString() && !string.IsNullOrEmpty(interiorType.Comments)
                    ? MobileInteriorStateTypes.Minor_repair.ToString()
                    : ((MobileInteriorStateTypes)Enum.Parse(typeof(MobileInteriorStateTypes), state.Replace(" ", "_"))).ToString();
                Device.BeginInvokeOnMainThread(UpdateState(btnSender, interiorType));
            }
            catch (Exception e)
            {
                DiskCache.LogError($"{nameof(InspectionXaml)}.{nameof(Save)}()", e);
            }
        }

        /// <summary>
        /// Queues the whole vehicle to the edit cache on a thread-pool task that is not awaited, so
        /// callers return before the write ends.
        /// </summary>
        private void Save()
        {
            if (!IsBinding)
            {
                Task.Run(() => DiskCache.VehicleEditCache.SaveInspection(vehicle));
            }
        }

        /// <summary>
        /// Colours the chosen tab button and shows only its section. The ids map links each tab
        /// button StyleId to the StyleId of its section layout. Every call in this class passes one
        /// of its three keys; any other key would throw in the indexer below.
        /// </summary>
        private void SetTopButtonClicked(string clickedStyleId)
        {
            var ids = new Dictionary<string, string>
            {
                {"btnInterior", nameof(layoutInteriorButtons)},
                {"btnExterior", nameof(layoutExteriorSections)},
                {"btnMechanical", nameof(layoutMechanicalButtons)}
            };
            // Only children whose StyleId is a key in ids are recoloured.
            foreach (var button in tabStackLayout.Children.Where(c => ids.ContainsKey(c.StyleId)).Select(
                c =>
                    c as ButtonTitillium))
            {
                button.TextColor = button.StyleId == clickedStyleId
                    ? Colours.BaseColor(typeof(Button))
                    : Colours.EnabledColor(typeof(Button));
            }
            // Every section layout is hidden except the one mapped from the clicked button.
            foreach (var content in (scrollView.Content as StackLayout).Children.Where(c => ids.Values.ToList().Contains(c.StyleId)))
            {
                content.IsVisible = ids[clickedStyleId] == content.StyleId;
            }
        }
    }
}
