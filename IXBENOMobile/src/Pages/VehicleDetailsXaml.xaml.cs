/*
 * Provides the tabbed page that edits one vehicle's details for an appraisal. It covers VIN entry
 * or camera scan, cascading year, make, model, trim and transmission pickers fed from a per-year
 * decode cache, colours, mileage, equipment buttons, and yes/no questions, several of which open
 * modal forms. A vehicle arrives through DataReady, which stores it in the vehicle field and calls
 * BindData; handlers then write user edits straight into vehicle.Details and call Save, which
 * queues a background write to DiskCache.VehicleEditCache unless IsBinding is set. The picker
 * cascade runs BindYears, BindMakes, BindModels, BindTrims, BindTransmissions and
 * BindEquipmentData in turn, each building its list from the caches that GetDecodeCache loads, so
 * callers chain the Bind calls after that task. GetInvalidData reports which required answers are
 * still missing.
 */
namespace IXBENO.Mobile.Pages
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using CustomControls;
    using Helpers;
    using static IXBENO.Mobile.Injection;
    using IXBENO.Mobile.Service.Models.Vehicle;
    using Service.Models.DecodeCache;
    using Views;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    public partial class VehicleDetailsXaml : TabbedViewBase
    {
        /// <summary>
        /// Backs the public ScanResult property near the end of the class, in two-way mode with
        /// null as its default value.
        /// </summary>
        public static readonly BindableProperty ScanResultProperty = BindableProperty.Create("ScanResult",
            typeof(ScanResult), typeof(VehicleDetailsXaml), null, BindingMode.TwoWay);

        /// <summary>
        /// Placeholder shown as the year picker's empty choice. The picker helpers compare against
        /// it to tell "nothing chosen" from a real year, and the extended warranty form reuses it
        /// for its expiry year picker.
        /// </summary>
        static string yearDefault = "-- Select Year --";

        /// <summary>
        /// Placeholder for the make picker, passed by BindMakes when binding and by
        /// lstMake_SelectedIndexChanged when reading the choice back.
        /// </summary>
        static string makeDefault = "-- Select Make --";

        /// <summary>
        /// Placeholder for the model picker, used by BindModels and lstModel_SelectedIndexChanged
        /// in the same way.
        /// </summary>
        static string modelDefault = "-- Select Model --";

        /// <summary>
        /// Placeholder for the trim picker, used by BindTrims and lstTrim_SelectedIndexChanged.
        /// </summary>
        static string trimDefault = "-- Select Trim --";

        /// <summary>
        /// Placeholder for the transmission picker, used by BindTransmissions and
        /// lstTransmission_SelectedIndexChanged.
        /// </summary>
        static string transmissionDefault = "-- Select Transmission --";

        /// <summary>
        /// Placeholder for the exterior colour picker. Init binds it with the fixed colour list,
        /// and BindData matches it when no colour is stored.
        /// </summary>
        static string exteriorDefault = "-- Select Exterior --";

        /// <summary>
        /// Placeholder for the interior colour picker, bound in Init and matched in BindData.
        /// </summary>
        static string interiorDefault = "-- Select Interior --";

        /// <summary>
        /// Placeholder for the upholstery picker, bound in Init and matched in BindData.
        /// </summary>
        static string upholsteryDefault = "-- Select Upholstery --";

        /// <summary>
        /// Decode rows for the year held in _decodeCacheYear, grouped under a string key. The same
        /// keys index _transmissionCache and _equipmentCache, which is how BindTransmissions ties a
        /// chosen year, make, model and trim to transmissions and equipment. The field stays null
        /// until GetDecodeCache first loads it.
        /// </summary>
        List<KeyValuePair<string, List<DecodeVehicleData>>> _decodeCache = null;

        /// <summary>
        /// Equipment data per decode key. BindEquipmentData intersects the EQ lists of every key
        /// that matches the current selection.
        /// </summary>
        List<KeyValuePair<string, DecodeEquipmentData>> _equipmentCache = null;

        /// <summary>
        /// Transmission rows per decode key. BindTransmissions lists them as "D|T|S", and
        /// lstTransmission_SelectedIndexChanged finds the chosen one by its D value.
        /// </summary>
        List<KeyValuePair<string, List<DecodeTransmissionData>>> _transmissionCache = null;

        PickerControl exteriorItem;

        Grid gridBottom;

        Image imgVinScan;

        PickerControl interiorItem;

        /// <summary>
        /// True while BindData is filling the controls, so Save ignores the selection-changed
        /// events that the filling itself raises. It is cleared at the end of BindData's
        /// main-thread block, not when BindData returns.
        /// </summary>
        bool IsBinding;

        /// <summary>
        /// Holds the equipment buttons. Each button's StyleId is "Equipment_" followed by the item
        /// name that is stored in vehicle.Details.Equipment.
        /// </summary>
        WrapLayout layoutEquipmentItems;

        Label lblEquipmentLabel;

        Label lblUpsellQuestionsLabel;

        /// <summary>
        /// Unit picker for mileage. Init adds "KM" and then "Miles", and the stored MileageUnit is
        /// the chosen text.
        /// </summary>
        PickerControl lstMileageUnit;

        /// <summary>
        /// Root StackLayout inside mainScrollView. Init's lookups search under it, and it is the
        /// container passed to EvaluateVehicleEditability.
        /// </summary>
        StackLayout mainlayout;

        PickerControl makeItem;

        PickerControl modelItem;

        PickerControl transmissionItem;

        PickerControl trimItem;

        EntryWithoutPadding txtMileage;

        PickerControl upholsteryItem;

        YesNoQuestionItem upsellExtendedWaranties;

        YesNoQuestionItem upsellInteriorProtected;

        /// <summary>
        /// Key fob count control. Its CountLayout.Count and CountLabel are kept in step with
        /// UpsellQuestions.NumberOfKeyFobs, where -1 is shown as "N/A".
        /// </summary>
        UpsellQuestionNAItem upsellKeyFobs;

        /// <summary>
        /// Key count control, kept in step with UpsellQuestions.NumberOfKeys in the same way as the
        /// key fob control.
        /// </summary>
        UpsellQuestionNAItem upsellKeys;

        /// <summary>
        /// Three-way answer for the navigation CD question. It is shown only when the equipment
        /// list contains "Navigation".
        /// </summary>
        YesNoNAQuestionItem upsellNavigationCdRequired;

        YesNoQuestionItem upsellNonSmokersVehicle;

        YesNoQuestionItem upsellPaintProtected;

        StackLayout upsellQuestionsStackLayout;

        YesNoQuestionItem upsellRegisteredLien;

        YesNoQuestionItem upsellRustProofed;

        YesNoQuestionItem upsellServicesRecord;

        YesNoQuestionItem upsellVehicleManual;

        /// <summary>
        /// The vehicle being edited, replaced whenever DataReady fires. Handlers mutate its Details
        /// in place, from both the main thread and background tasks, and Save writes the whole
        /// object.
        /// </summary>
        Vehicle vehicle;

        StackLayout vehicleDetailsStackLayout;

        StackLayout vehicleYearStackLayout;

        StackLayout vinEntryLayout;

        /// <summary>
        /// VIN entry. Besides holding the VIN, its hint text is reused as a status line, for
        /// example "Decoding vin..." while a decode or cache load runs.
        /// </summary>
        InfoEntry vinItem;
		
        PickerControl yearItem;

        /// <summary>
        /// Kept so OnScanResult can unsubscribe from the scanner that raised the result.
        /// </summary>
        private NativeScannerPage _scanner;
		
        /// <summary>
        /// Year the three caches were loaded for, with -1 meaning never loaded. GetDecodeCache
        /// reloads the caches whenever this differs from vehicle.Details.Year.
        /// </summary>
        int _decodeCacheYear = -1;

        public VehicleDetailsXaml()
        {
            // Names the page after its class, so StyleId is "VehicleDetailsXaml".
            StyleId = GetType().Name;
            // Controls are located and wired before the events below are hooked, so BindData never
            // runs against unassigned control fields.
            Init();
            // The vehicle must be stored before BindData runs, because BindData and every handler
            // it triggers read the field rather than the argument.
            DataReady += v =>
            {
                vehicle = v;
                BindData();
            };

            // Status updates can arrive off the UI thread, so editability is re-evaluated on the
            // main thread. A failure is logged rather than thrown, so it cannot escape the queued
            // callback.
            NewVehicleStatusReady += statusInfo => Device.BeginInvokeOnMainThread(() =>
            {
                try
                {
                    EvaluateVehicleEditability(mainlayout, statusInfo);
                }
                catch (Exception ex)
                {
                    DiskCache.LogError(ex, "VehicleDetailsXaml.NewVehicleStatusReady()");
                }
            });
        }

        
        /// <summary>
        /// Locates every named control by walking down from Content, fills the fixed colour,
        /// upholstery and mileage-unit lists, and hooks the handlers for the mileage, unit, colour
        /// and upholstery controls. An exception partway is logged, and any control fields after
        /// the failing lookup stay unassigned.
        /// </summary>
        private void Init()
        {
            try
            {
                InitializeComponent();

                // Fixed exterior colour names. The chosen name itself is what gets stored in
                // ExteriorColour.
                var exteriorColoursList = new List<string>
                {
                    "Beige",
                        "Black",
                        "Blue",
                        "Brown",
                        "Burgundy",
                        "Gold",
                        "Green",
                        "Grey",
                        "Maroon",
                        "Orange",
                        "Pink",
                        "Purple",
                        "Red",
                        "Silver",
                        "Tan",
                        "White",
                        "Yellow"
                };
                // Fixed interior colour names. This list matches the exterior list minus Gold and
                // Silver, giving 15 entries against 17.
                var interiorColoursList = new List<string>
                {
                    "Beige",
                        "Black",
                        "Blue",
                        "Brown",
                        "Burgundy",
                        "Green",
                        "Grey",
                        "Maroon",
                        "Orange",
                        "Pink",
                        "Purple",
                        "Red",
                        "Tan",
                        "White",
                        "Yellow"
                };
                // Three upholstery choices, stored by name in Upholstery.
                var upholsteryList = new List<string>
                {
                    "Leather",
                        "Cloth",
                        "Vinyl"
                };

                // Expects Content to be a StackLayout containing a ScrollView named mainScrollView
                // whose content is also a StackLayout. If the XAML changes this shape, the cast
                // here yields null and the lookups below fail.
                mainlayout = Find<ScrollView>(Content as StackLayout, "mainScrollView").Content as StackLayout;

                vinEntryLayout = Find<StackLayout>(mainlayout, "vinEntryLayout");
                vinItem = Find<InfoEntry>(vinEntryLayout, "vinItem");
                imgVinScan = Find<Image>(vinEntryLayout, "imgVinScan");
                // Tapping the scan image runs ImgVinScanClick, which opens the camera scanner.
                imgVinScan.GestureRecognizers.Add(
                    new TapGestureRecognizer {Command = new Command(ImgVinScanClick)});

                // The year picker sits in its own layout, so ProcessControlVisibility can show it
                // on its own for AUS before a VIN is valid.
                vehicleYearStackLayout = Find<StackLayout>(mainlayout, "vehicleYearStackLayout");
                yearItem = Find<PickerControl>(vehicleYearStackLayout, "yearItem");

                // Make, model, trim and transmission pickers are only found here. Their change
                // handlers are attached by the Bind methods, which detach and reattach them around
                // each rebind.
                vehicleDetailsStackLayout = Find<StackLayout>(mainlayout, "vehicleDetailsStackLayout");
                makeItem = Find<PickerControl>(vehicleDetailsStackLayout, "makeItem");
                modelItem = Find<PickerControl>(vehicleDetailsStackLayout, "modelItem");
                trimItem = Find<PickerControl>(vehicleDetailsStackLayout, "trimItem");
                transmissionItem = Find<PickerControl>(vehicleDetailsStackLayout, "transmissionItem");

                // Colour and upholstery lists are fixed, so they are bound once here rather than
                // in the Bind cascade.
                exteriorItem = Find<PickerControl>(vehicleDetailsStackLayout, "exteriorItem");
                exteriorItem.ViewPicker.BindList(exteriorColoursList.ToArray() ?? new string[] {}, exteriorDefault);
                interiorItem = Find<PickerControl>(vehicleDetailsStackLayout, "interiorItem");
                interiorItem.ViewPicker.BindList(interiorColoursList.ToArray() ?? new string[] {}, interiorDefault);
                upholsteryItem = Find<PickerControl>(vehicleDetailsStackLayout, "upholsteryItem");
                upholsteryItem.ViewPicker.BindList(upholsteryList.ToArray() ?? new string[] {}, upholsteryDefault);

                lblEquipmentLabel = Find<Label>(mainlayout, "lblEquipmentLabel");
                layoutEquipmentItems = Find<WrapLayout>(mainlayout, "layoutEquipmentItems");

                lblUpsellQuestionsLabel = Find<Label>(mainlayout, "lblUpsellQuestionsLabel");
                upsellQuestionsStackLayout = Find<StackLayout>(mainlayout, "upsellQuestionsStackLayout");
                upsellRegisteredLien =
                    Find<YesNoQuestionItem>(upsellQuestionsStackLayout, "upsellRegisteredLien");
                upsellExtendedWaranties =
                    Find<YesNoQuestionItem>(upsellQuestionsStackLayout, "upsellExtendedWaranties");
                upsellRustProofed =
                    Find<YesNoQuestionItem>(upsellQuestionsStackLayout, "upsellRustProofed");
                upsellPaintProtected =
                    Find<YesNoQuestionItem>(upsellQuestionsStackLayout, "upsellPaintProtected");
                upsellInteriorProtected =
                    Find<YesNoQuestionItem>(upsellQuestionsStackLayout, "upsellInteriorProtected");
                upsellNonSmokersVehicle =
                    Find<YesNoQuestionItem>(upsellQuestionsStackLayout, "upsellNonSmokersVehicle");
                upsellKeyFobs = Find<UpsellQuestionNAItem>(upsellQuestionsStackLayout, "upsellKeyFobs");
                upsellKeys = Find<UpsellQuestionNAItem>(upsellQuestionsStackLayout, "upsellKeys");
                upsellServicesRecord =
                    Find<YesNoQuestionItem>(upsellQuestionsStackLayout, "upsellServicesRecord");
                upsellVehicleManual =
                    Find<YesNoQuestionItem>(upsellQuestionsStackLayout, "upsellVehicleManual");
                upsellNavigationCdRequired =
                    Find<YesNoNAQuestionItem>(upsellQuestionsStackLayout, "upsellNavigationCdRequired");

                // Mileage controls live in the bottom grid, which is hidden together with the
                // other details until the VIN is valid.
                gridBottom = Find<Grid>(mainlayout, "gridBottom");
                var mileageStackInnerLayout = Find<StackLayout>(gridBottom, "mileageStackInnerLayout");
                txtMileage = Find<EntryWithoutPadding>(mileageStackInnerLayout, "txtMileage");
                lstMileageUnit = Find<PickerControl>(gridBottom, "lstMileageUnit");
                // Unit order is KM then Miles. The stored value is the chosen text, not an index.
                lstMileageUnit.ViewPicker.Items.Add("KM");
                lstMileageUnit.ViewPicker.Items.Add("Miles");
                lstMileageUnit.HorizontalOptions = LayoutOptions.FillAndExpand;


                // Mileage is parsed and saved only when the entry loses focus, not on each
                // keystroke.
                txtMileage.Unfocused += (sender, args) => { txtMileage_Unfocused(); };

                // These four handlers are hooked once here and never detached, so BindData's
                // SetSelectedItem calls raise them; IsBinding keeps those calls from saving.
                lstMileageUnit.ViewPicker.SelectedIndexChanged += lstMileageUnit_SelectedIndexChanged;
                upholsteryItem.ViewPicker.SelectedIndexChanged += lstUpholstery_SelectedIndexChanged;
                interiorItem.ViewPicker.SelectedIndexChanged += lstInteriorColour_SelectedIndexChanged;
                exteriorItem.ViewPicker.SelectedIndexChanged += lstExteriorColour_SelectedIndexChanged;
            }
            catch (Exception e)
            {
                DiskCache.LogError("VehicleDetailsXaml.Init()", e);
            }
        }

        /// <summary>
        /// Recomputes which sections are shown. The queued block asks the parent tab host to
        /// re-evaluate tab visibility, then gates everything below the VIN row on a valid VIN.
        /// Example: a vehicle with no VIN in AUS shows only the VIN row and the year picker;
        /// elsewhere it shows only the VIN row.
        /// </summary>
        private void ProcessControlVisibility()
        {
            // Runs on the main thread because callers include background continuations in
            // DecodeVehicle.
            Device.BeginInvokeOnMainThread(() =>
            {
                try
                {
                    (Parent as AppraisalInformation).ReEvaluateTabVisibility(vehicle);

                    // A VIN counts as valid only when it is non-empty and VinHelper.VinIsValid
                    // accepts it. A null vehicle or null Details also yields false.
                    var validVin = !string.IsNullOrEmpty(vehicle?.Details?.Vin) && VinHelper.VinIsValid(vehicle.Details.Vin);

                    // While no valid VIN is set, the entry shows the "VIN" hint as its label.
                    vinItem.IsHintVisible = !validVin;
                    vinItem.HintText = "VIN";
                    // The VIN can be edited only when there is no vehicle or its LiveInventoryId
                    // is zero or negative, meaning it has not yet been matched to live inventory.
                    vinItem.IsEnabled = vehicle == null || vehicle.LiveInventoryId <= 0;
                    // AUS needs the year before its decode can run (SetVin calls DecodeAus only
                    // once Year > 0), so there the year picker is shown even without a valid VIN.
                    vehicleYearStackLayout.IsVisible =
                        DiskCache.AppraisalLookups.Content.CountryCode == "AUS" || validVin;
                    vehicleDetailsStackLayout.IsVisible = validVin;

                    lblEquipmentLabel.IsVisible = validVin;
                    layoutEquipmentItems.IsVisible = validVin;

                    lblUpsellQuestionsLabel.IsVisible = validVin;
                    upsellQuestionsStackLayout.IsVisible = validVin;

                    gridBottom.IsVisible = validVin;

                    // Nav CD visibility is reapplied last, so the equipment state decides it even
                    // when the section itself is visible.
                    DecideIfNavigationUpsellIsShown();
                }
                catch (Exception e)
                {
                    DiskCache.LogError(e, "VehicleDetails: ProcessControlVisibility");
                }
            });
        }

        /// <summary>
        /// Toggles one equipment item. The item name is the button's StyleId minus the "Equipment_"
        /// prefix: "Equipment_Navigation" gives "Navigation". A name already in the list is removed
        /// and the button deselected; otherwise the name is added and the button selected.
        /// Navigation changes also update the nav CD question, and every click saves.
        /// </summary>
        private void EquipmentButton_OnClicked(object sender, EventArgs e)
        {
            try
            {
                var btn = (Button) sender;
                // The equipment list is created on first use, so the Contains and Add calls below
                // always have a list.
                if (vehicle.Details.Equipment == null)
                {
                    vehicle.Details.Equipment = new List<string>();
                }

                // Assumes StyleId starts with "Equipment_". A shorter StyleId throws, which the
                // catch logs with the StyleId.
                var btnItem = btn.StyleId.Substring("Equipment_".Length);
                var selected = false;
                if (vehicle.Details.Equipment.Contains(btnItem))
                {
                    vehicle.Details.Equipment.Remove(btnItem);
                }
                else
                {
                    vehicle.Details.Equipment.Add(btnItem);
                    selected = true;
                }

                // Only the item named exactly "Navigation" affects the nav CD question, matching
                // the check in DecideIfNavigationUpsellIsShown.
                if (btnItem == "Navigation")
                {
                    DecideIfNavigationUpsellIsShown();
                }

                // The button's look is updated on the main thread with the state computed above.
                Device.BeginInvokeOnMainThread(() => { btn.SetSelectButtonValue(selected); });

                Save();
            }
            catch (Exception ex)
            {
                DiskCache.LogError(ex, "Problem with: " + ((Button) sender).StyleId);
            }
        }

        /// <summary>
        /// Shows the nav CD question only when the equipment list exists and contains "Navigation",
        /// compared case-sensitively. A null vehicle, null Details or null list hides it.
        /// </summary>
        private void DecideIfNavigationUpsellIsShown()
        {
            upsellNavigationCdRequired.IsVisible = vehicle?.Details?.Equipment != null &&
                                                   vehicle.Details.Equipment.Contains("Navigation");
        }

        /// <summary>
        /// Stores the typed mileage when the entry loses focus. A whole number is stored as is. A
        /// blank entry makes TryParse fail with mileage left at 0, and the second test stores that
        /// 0, which GetInvalidData reports as missing. Any other text, such as "12,000", fails both
        /// tests, and the previous value and unit stay unchanged.
        /// </summary>
        private void txtMileage_Unfocused()
        {
            int mileage;
            if (int.TryParse(txtMileage.Text.Trim(), out mileage) || string.IsNullOrEmpty(txtMileage.Text.Trim()))
            {
                vehicle.Details.Mileage = mileage;

                // The unit is reread and saved together with the mileage, falling back to "Miles"
                // in the USA and "KM" elsewhere.
                var isUsa = DiskCache.AppraisalLookups.Content.CountryCode == "USA";
                vehicle.Details.MileageUnit =
                    lstMileageUnit.ViewPicker.GetSelectedListItem(isUsa ? "Miles" : "KM", isUsa ? "Miles" : "KM");

                Save();
            }
        }

        /// <summary>
        /// Stores the chosen mileage unit immediately, using the same country-based fallback as
        /// txtMileage_Unfocused.
        /// </summary>
        private void lstMileageUnit_SelectedIndexChanged(object sender, EventArgs args)
        {
            var isUsa = DiskCache.AppraisalLookups.Content.CountryCode == "USA";
            vehicle.Details.MileageUnit =
                lstMileageUnit.ViewPicker.GetSelectedListItem(isUsa ? "Miles" : "KM", isUsa ? "Miles" : "KM");

            Save();
        }

        /// <summary>
        /// Stores the upholstery name, with "-1" as the value for no choice. GetInvalidData treats
        /// "-1" as missing.
        /// </summary>
        private void lstUpholstery_SelectedIndexChanged(object sender, EventArgs args)
        {
            vehicle.Details.Upholstery = upholsteryItem.ViewPicker.GetSelectedListItem("-1", upholsteryDefault);

            Save();
        }

        /// <summary>
        /// Stores the interior colour name, with "-1" for no choice.
        /// </summary>
        private void lstInteriorColour_SelectedIndexChanged(object sender, EventArgs args)
        {
            vehicle.Details.InteriorColour = interiorItem.ViewPicker.GetSelectedListItem("-1", interiorDefault);

            Save();
        }

        /// <summary>
        /// Stores the exterior colour name, with "-1" for no choice.
        /// </summary>
        private void lstExteriorColour_SelectedIndexChanged(object sender, EventArgs args)
        {
            vehicle.Details.ExteriorColour = exteriorItem.ViewPicker.GetSelectedListItem("-1", exteriorDefault);

            Save();
        }

        /// <summary>
        /// Applies a newly entered or scanned VIN. A vehicle in the cached full list with the exact
        /// same VIN lends its MobileGuid and LiveInventoryId, so the page edits that record instead
        /// of creating a duplicate. A GUID is generated if none is known, and Details is reset.
        /// Then: AUS with a year set decodes on the server at once; AUS without a year waits for
        /// the year picker; every other country runs DecodeVehicle.
        /// </summary>
        private void SetVin(string validVin)
        {
            // Matching is an exact, case-sensitive string comparison, and the first cached vehicle
            // found wins.
            var possibleLiveInventory =
                DiskCache.VehicleListCache.VehicleListCacheAll.Content.FirstOrDefault(x => x.Details.Vin == validVin);
            if (possibleLiveInventory != null)
            {
                vehicle.MobileGuid = possibleLiveInventory.MobileGuid;
                vehicle.LiveInventoryId = possibleLiveInventory.LiveInventoryId;
            }

            // A new GUID is created only when neither the current vehicle nor a matched inventory
            // vehicle supplied one.
            if (string.IsNullOrEmpty(vehicle.MobileGuid))
            {
                vehicle.MobileGuid = Guid.NewGuid().ToString();
            }

            // Details are replaced by a fresh object holding only the VIN, and for AUS the year
            // chosen, which the AUS decode needs. Earlier colours, mileage, equipment and answers
            // are discarded.
            vehicle.Details = new VehicleDetails {Vin = validVin, Year = DiskCache.AppraisalLookups.Content.CountryCode == "AUS" ? vehicle.Details.Year : 0};

            // The AUS branch with no year falls through and does nothing;
            // lstYear_SelectedIndexChanged later calls DecodeAus once a year is picked.
            if (DiskCache.AppraisalLookups.Content.CountryCode == "AUS" && vehicle.Details.Year > 0)
            {
                DecodeAus();
            }
            else if (DiskCache.AppraisalLookups.Content.CountryCode != "AUS")
            {
                DecodeVehicle();
            }
        }

        /// <summary>
        /// Decodes a VIN outside AUS. The queued UI update and the background task run
        /// independently. The task first asks the service for a stored vehicle by LiveInventoryId
        /// and VIN; if one exists, it is re-raised through DataReady and replaces the page's
        /// vehicle. Otherwise the year is guessed, the vehicle is created on the server, and the
        /// decode cache prefills make, model and trim where the squished VIN leaves only one
        /// choice.
        /// </summary>
        private void DecodeVehicle()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                vinItem.InputText = vehicle.Details.Vin;
                vinItem.IsHintVisible = true;
                vinItem.HintText = "Decoding vin...";

                // A vehicle not yet in live inventory gets both counts reset: passing 0 falls to
                // the default branch, which stores -1 and shows "N/A".
                if (vehicle.LiveInventoryId == 0)
                {
                    SaveUpsellKeys(0);
                    SaveUpsellKeyFobs(0);
                }
            });

            Task.Run(() =>
            {
                try
                {
                    // Runs on a pool thread because it calls the service synchronously.
                    var storedVehicle = MobileService.LoadVehicle(vehicle.LiveInventoryId, vehicle.Details.Vin);
                    // A stored vehicle without a GUID gets a fresh one before it is handed to
                    // DataReady, since later saves read vehicle.MobileGuid.
                    if (storedVehicle != null && string.IsNullOrEmpty(storedVehicle.MobileGuid))
                    {
                        storedVehicle.MobileGuid = Guid.NewGuid().ToString();
                    }

                    if (storedVehicle != null)
                    {
                        // Raising DataReady runs the constructor's handler, which replaces the
                        // vehicle field and rebinds the whole page from the stored record.
                        InvokeDataReady(storedVehicle);
                    }
                    else
                    {
                        // A missing year is guessed from the VIN so the new record and the cache
                        // load below have a year to work with.
                        if (vehicle.Details.Year <= 0)
                        {
                            vehicle.Details.Year = GetBestGuessYearFromVin();
                        }

                        // If the service returns null, nothing further happens here: the pickers
                        // are not rebound and visibility is not recomputed.
                        var response = MobileService.SaveNewVehicle(vehicle);
                        if (response != null)
                        {
                            // LiveInventoryId is 0 when the response carries no vehicle.
                            vehicle.LiveInventoryId = response.Vehicle?.LiveInventoryId ?? 0;
                            // The cache for vehicle.Details.Year must load before the squish VIN
                            // search reads _decodeCache, hence the continuation.
                            GetDecodeCache().ContinueWith(task =>
                            {
                                // Groups match when any of their rows' SQV contains the squished
                                // form of the VIN.
                                var squishVin = VinHelper.ConvertToSquishVin(vehicle.Details.Vin);
                                var decodedSquishVinData =
                                    _decodeCache.Where(d => d.Value.Any(d2 => d2.SQV.Contains(squishVin))).ToList();
                                if (decodedSquishVinData.Any())
                                {
                                    // Only the first matching group is used. The make is set only
                                    // when every row in that group has the same Mk. The model is
                                    // then set only when Md is also unique, and the trim only when
                                    // "T:S" is unique. Example: one make over two models sets Make
                                    // and leaves Model and trim unchanged.
                                    var distinctDecodeMakes =
                                        decodedSquishVinData[0].Value.Select(d => d.Mk).Distinct().ToList();
                                    if (distinctDecodeMakes.Count == 1)
                                    {
                                        vehicle.Details.Make = distinctDecodeMakes[0];

                                        var distinctDecodeModels =
                                            decodedSquishVinData[0].Value.Select(d => d.Md).Distinct().ToList();
                                        if (distinctDecodeModels.Count == 1)
                                        {
                                            vehicle.Details.Model = distinctDecodeModels[0];

                                            // Trims are keyed as T + ":" + S, the same form
                                            // BindTrims lists and SelectedTrimStyle stores.
                                            var distinctDecodeTrims =
                                                decodedSquishVinData[0].Value.Select(d => d.T + ":" + d.S)
                                                    .Distinct()
                                                    .ToList();
                                            if (distinctDecodeTrims.Count == 1)
                                            {
                                                vehicle.Details.SelectedTrimStyle = distinctDecodeTrims[0];
                                            }
                                        }
                                        // This direct save bypasses IsBinding and happens only
                                        // when a make was resolved.
                                        DiskCache.VehicleEditCache.SaveVehicleDetails(vehicle);
                                    }
                                }

                                // BindYears rebuilds the whole picker cascade from the newly
                                // decoded details, and ProcessControlVisibility then reveals the
                                // sections for the now-valid VIN.
                                BindYears();
                                ProcessControlVisibility();
                            });
                        }
                    }
                }
                catch (Exception ex)
                {
                    // The log call reads vehicle.Details.Vin before it checks vehicle for null.
                    DiskCache.LogError(ex, "Setting vin {0} for vehicle {1}", vehicle.Details.Vin ?? "nullvin",
                        vehicle?.MobileGuid ?? "nullGuid");
                }
            });
        }

        /// <summary>
        /// Fills every control from the vehicle delivered by DataReady. Details is created if
        /// missing, with a unit default of Miles in the USA and KM elsewhere. The control work is
        /// queued to the main thread with IsBinding set, so change events raised while filling do
        /// not save. Afterwards visibility and editability are recomputed.
        /// </summary>
        private void BindData()
        {
            try
            {
                // Set before the main-thread block is queued and cleared at its end, covering the
                // events that the SetSelectedItem calls raise.
                IsBinding = true;

                if (vehicle.Details == null)
                {
                    var isUsa = DiskCache.AppraisalLookups.Content.CountryCode == "USA";
                    vehicle.Details = new VehicleDetails
                    {
                        MileageUnit = isUsa ? "Miles" : "KM"
                    };
                }

                Device.BeginInvokeOnMainThread(() =>
                {
                    try
                    {
                        // A present VIN is shown uppercased and trimmed.
                        vinItem.InputText = string.IsNullOrEmpty(vehicle.Details.Vin)
                            ? string.Empty
                            : vehicle.Details.Vin.ToUpper().Trim();
                        // Only a valid VIN loads the decode cache and the year list. A missing
                        // year is first guessed from the VIN, so the cache is that year's.
                        if (VinHelper.VinIsValid(vehicle.Details.Vin))
                        {
                            if (vehicle.Details.Year <= 0)
                            {
                                vehicle.Details.Year = GetBestGuessYearFromVin();
                            }
                            // BindYears runs only after the cache task finishes, so the make,
                            // model and trim lists are built from the loaded caches.
                            GetDecodeCache().ContinueWith(task => { BindYears(); });
                        }
                        else
                        {
                            // An invalid VIN is shown exactly as stored, not uppercased, and no
                            // cache load or year binding happens.
                            vinItem.InputText = vehicle.Details.Vin ?? string.Empty;
                        }

                        // "-1" is passed for an unset colour or upholstery, so the picker falls
                        // back to its placeholder.
                        exteriorItem.ViewPicker.SetSelectedItem(vehicle.Details.ExteriorColour ?? "-1",
                            i => i == exteriorDefault);
                        interiorItem.ViewPicker.SetSelectedItem(vehicle.Details.InteriorColour ?? "-1",
                            i => i == interiorDefault);
                        upholsteryItem.ViewPicker.SetSelectedItem(vehicle.Details.Upholstery ?? "-1",
                            i => i == upholsteryDefault);

                        // Zero or negative mileage shows as an empty entry.
                        txtMileage.Text = vehicle.Details.Mileage <= 0
                            ? string.Empty
                            : vehicle.Details.Mileage.ToString();
                        // The unit picker falls back to Miles in the USA and KM elsewhere.
                        var isUsa = DiskCache.AppraisalLookups.Content.CountryCode == "USA";
                        lstMileageUnit.ViewPicker.SetSelectedItem(vehicle.Details.MileageUnit ?? "-1",
                            i => i == (isUsa ? "Miles" : "KM"));

                        // UpsellQuestions is created here so the count and answer code below can
                        // dereference it.
                        if (vehicle.Details.UpsellQuestions == null)
                        {
                            vehicle.Details.UpsellQuestions = new UpsellQuestions();
                        }
                        // A null count is shown as "-1", which UpdateDisplayUpsellKeyFobs and
                        // UpdateDisplayUpsellKeys turn into "N/A" with a count of 0.
                        UpdateDisplayUpsellKeyFobs((vehicle.Details.UpsellQuestions.NumberOfKeyFobs ?? -1).ToString());
                        UpdateDisplayUpsellKeys((vehicle.Details.UpsellQuestions.NumberOfKeys ?? -1).ToString());

                        // Answer buttons are synced to the stored answers. Only buttons whose
                        // state differs are reassigned.
                        UpdateAnswerButtonSelecteds();

                        DecideIfNavigationUpsellIsShown();

                        // These direct count assignments run now; the UpdateDisplay calls above
                        // were queued, so they run afterwards and set the same counts again.
                        if (vehicle != null)
                        {
                            if (vehicle.Details?.UpsellQuestions?.NumberOfKeys != null)
                            {
                                upsellKeys.CountLayout.Count = (int)vehicle.Details.UpsellQuestions.NumberOfKeys;
                            }
                            if (vehicle.Details?.UpsellQuestions?.NumberOfKeyFobs != null)
                            {
                                upsellKeyFobs.CountLayout.Count =
                                    (int) vehicle.Details.UpsellQuestions.NumberOfKeyFobs;
                            }
                        }

                        // Visibility and editability are evaluated last, after the controls hold
                        // the vehicle's values.
                        ProcessControlVisibility();
                        EvaluateVehicleEditability(mainlayout, vehicle?.Details?.StatusInfo);
                    }
                    catch (Exception e)
                    {
                        DiskCache.LogError(e, "VehicleDetails.BindData()");
                    }
                    // This runs outside the inner try, so IsBinding is cleared even when filling
                    // fails. Saves from cache continuations that finish later are no longer
                    // suppressed.
                    IsBinding = false;
                });
            }
            catch (Exception e)
            {
                DiskCache.LogError(e, "VehicleDetails.BindData");
            }
        }

        /// <summary>
        /// Copies the stored yes/no answers onto the answer buttons, assigning only where the
        /// button differs from the stored value. The nav CD question stores an int?, so the
        /// button's enum is first mapped to an int for comparison and, on mismatch, the stored int
        /// is mapped back. Any stored value other than Yes, No or NA, including null, becomes
        /// (YesNoNAEnum)(-1).
        /// </summary>
        private void UpdateAnswerButtonSelecteds()
        {
            if (upsellRegisteredLien.AnswerButton.Selected != vehicle.Details.UpsellQuestions.HasRegisteredLien)
            {
                upsellRegisteredLien.AnswerButton.Selected = vehicle.Details.UpsellQuestions.HasRegisteredLien;
            }
            if (upsellExtendedWaranties.AnswerButton.Selected != vehicle.Details.UpsellQuestions.HasExtendedWarranty)
            {
                upsellExtendedWaranties.AnswerButton.Selected = vehicle.Details.UpsellQuestions.HasExtendedWarranty;
            }
            if (upsellRustProofed.AnswerButton.Selected != vehicle.Details.UpsellQuestions.HasRustProofing)
            {
                upsellRustProofed.AnswerButton.Selected = vehicle.Details.UpsellQuestions.HasRustProofing;
            }
            if (upsellPaintProtected.AnswerButton.Selected != vehicle.Details.UpsellQuestions.PaintProtected)
            {
                upsellPaintProtected.AnswerButton.Selected = vehicle.Details.UpsellQuestions.PaintProtected;
            }
            if (upsellInteriorProtected.AnswerButton.Selected != vehicle.Details.UpsellQuestions.InteriorProtected)
            {
                upsellInteriorProtected.AnswerButton.Selected = vehicle.Details.UpsellQuestions.InteriorProtected;
            }

            if (upsellNonSmokersVehicle.AnswerButton.Selected != vehicle.Details.UpsellQuestions.NonSmokerVehicle)
            {
                upsellNonSmokersVehicle.AnswerButton.Selected = vehicle.Details.UpsellQuestions.NonSmokerVehicle;
            }
            if (upsellServicesRecord.AnswerButton.Selected !=
                vehicle.Details.UpsellQuestions.ServiceRecordsProvided)
            {
                upsellServicesRecord.AnswerButton.Selected =
                    vehicle.Details.UpsellQuestions.ServiceRecordsProvided;
            }

            if (upsellVehicleManual.AnswerButton.Selected != vehicle.Details.UpsellQuestions.VehicleManual)
            {
                upsellVehicleManual.AnswerButton.Selected = vehicle.Details.UpsellQuestions.VehicleManual;
            }

            // selected stays null when the button holds a value outside the three named cases.
            int? selected = null;
            switch (upsellNavigationCdRequired.AnswerButton.Selected)
            {
                case YesNoNAEnum.Yes:
                    selected = (int) YesNoNAEnum.Yes;
                    break;
                case YesNoNAEnum.No:
                    selected = (int) YesNoNAEnum.No;
                    break;
                case YesNoNAEnum.NA:
                    selected = (int) YesNoNAEnum.NA;
                    break;
            }
            // Example: stored null and the button showing Yes gives Yes compared with null, which
            // differ, so the button is set to (YesNoNAEnum)(-1).
            if (selected != vehicle.Details.UpsellQuestions.NavigationCdAvailable)
            {
                upsellNavigationCdRequired.AnswerButton.Selected =
                    vehicle.Details.UpsellQuestions.NavigationCdAvailable == (int) YesNoNAEnum.Yes
                        ? YesNoNAEnum.Yes
                        : vehicle.Details.UpsellQuestions.NavigationCdAvailable == (int) YesNoNAEnum.No
                            ? YesNoNAEnum.No
                            : vehicle.Details.UpsellQuestions.NavigationCdAvailable == (int) YesNoNAEnum.NA
                                ? YesNoNAEnum.NA
                                : (YesNoNAEnum) (-1);
            }
        }

        /// <summary>
        /// The count control reports its new value here.
        /// </summary>
        private void upsellKeys_OnChanged(object sender, int e)
        {
            SaveUpsellKeys(e);
        }

        /// <summary>
        /// Stores the key count. 1, 2 and 3 are kept; any other value, such as 0 or 4, becomes -1
        /// (shown as "N/A"), and the control's count is reset to 0. Example: 4 falls to the default
        /// branch, so NumberOfKeys is stored as -1.
        /// </summary>
        void SaveUpsellKeys(int currentValue)
        {
            string newValue;
            switch (currentValue)
            {
                case 1:
                    newValue = "1";
                    break;
                case 2:
                    newValue = "2";
                    break;
                case 3:
                    newValue = "3";
                    break;
                default:
                    newValue = "-1";
                    upsellKeys.CountLayout.Count = 0;
                    break;
            }
            // The display update is queued to the main thread, while the model is updated at once
            // below.
            UpdateDisplayUpsellKeys(newValue);

            if (vehicle.Details.UpsellQuestions == null)
            {
                vehicle.Details.UpsellQuestions = new UpsellQuestions();
            }
            // newValue is always one of "1", "2", "3" or "-1", so this parse cannot fail.
            vehicle.Details.UpsellQuestions.NumberOfKeys = int.Parse(newValue);

            Save();
        }

        /// <summary>
        /// Shows a key count, where -1 shows "N/A" with count 0 and any other value shows the
        /// number and sets the count to it.
        /// </summary>
        private void UpdateDisplayUpsellKeys(string newValue)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                var parsedKeys = int.Parse(newValue);
                upsellKeys.CountLayout.CountLabel.Text = parsedKeys == -1 ? "N/A" : parsedKeys.ToString();
                upsellKeys.CountLayout.Count = parsedKeys == -1 ? 0 : parsedKeys;
            });
        }

        /// <summary>
        /// Queues a background write of the whole vehicle to the edit cache. Nothing is written
        /// while IsBinding is set, and no result or error from the task is observed here.
        /// </summary>
        private void Save()
        {
            if (!IsBinding)
            {
                Task.Run(() => { DiskCache.VehicleEditCache.SaveVehicleDetails(vehicle); });
            }
        }

        /// <summary>
        /// The key fob count control reports its new value here.
        /// </summary>
        private void upsellKeyFobs_OnChanged(object sender, int e)
        {
            SaveUpsellKeyFobs(e);
        }

        /// <summary>
        /// Stores the key fob count with the same rule as SaveUpsellKeys: 1 to 3 kept, anything
        /// else stored as -1, shown as "N/A", and the count reset to 0.
        /// </summary>
        void SaveUpsellKeyFobs(int currentValue)
        {
            string newValue;
            switch (currentValue)
            {
                case 1:
                    newValue = "1";
                    break;
                case 2:
                    newValue = "2";
                    break;
                case 3:
                    newValue = "3";
                    break;
                default:
                    newValue = "-1";
                    upsellKeyFobs.CountLayout.Count = 0;
                    break;
            }
            UpdateDisplayUpsellKeyFobs(newValue);

            if (vehicle.Details.UpsellQuestions == null)
            {
                vehicle.Details.UpsellQuestions = new UpsellQuestions();
            }
            vehicle.Details.UpsellQuestions.NumberOfKeyFobs = int.Parse(newValue);

            Save();
        }

        /// <summary>
        /// Shows a key fob count, where -1 shows "N/A" with count 0 and any other value shows the
        /// number.
        /// </summary>
        private void UpdateDisplayUpsellKeyFobs(string newValue)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                var parsedKeyFobs = int.Parse(newValue);
                upsellKeyFobs.CountLayout.CountLabel.Text = parsedKeyFobs == -1 ? "N/A" : parsedKeyFobs.ToString();
                upsellKeyFobs.CountLayout.Count = parsedKeyFobs == -1 ? 0 : parsedKeyFobs;
            });
        }

        /// <summary>
        /// A plain yes/no answer with no follow-up form.
        /// </summary>
        private void upsellNonSmokersVehicle_OnYesClicked(object sender, EventArgs e)
        {
            SaveUpsellNonSmoker(true);
        }

        private void upsellNonSmokersVehicle_OnNoClicked(object sender, EventArgs e)
        {
            SaveUpsellNonSmoker(false);
        }

        /// <summary>
        /// Stores the non-smoker answer, creating UpsellQuestions if needed, then saves and resyncs
        /// all answer buttons.
        /// </summary>
        private void SaveUpsellNonSmoker(bool value)
        {
            if (vehicle.Details.UpsellQuestions == null)
            {
                vehicle.Details.UpsellQuestions = new UpsellQuestions();
            }
            vehicle.Details.UpsellQuestions.NonSmokerVehicle = value;

            SaveAndRefreshSelectButtons();
        }

        /// <summary>
        /// A plain yes/no answer with no follow-up form.
        /// </summary>
        private void upsellInteriorProtected_OnYesClicked(object sender, EventArgs e)
        {
            SaveUpsellInteriorProtected(true);
        }

        private void upsellInteriorProtected_OnNoClicked(object sender, EventArgs e)
        {
            SaveUpsellInteriorProtected(false);
        }

        /// <summary>
        /// Stores the interior protection answer, then saves and resyncs the answer buttons.
        /// </summary>
        private void SaveUpsellInteriorProtected(bool value)
        {
            if (vehicle.Details.UpsellQuestions == null)
            {
                vehicle.Details.UpsellQuestions = new UpsellQuestions();
            }
            vehicle.Details.UpsellQuestions.InteriorProtected = value;

            SaveAndRefreshSelectButtons();
        }

        /// <summary>
        /// A plain yes/no answer with no follow-up form.
        /// </summary>
        private void upsellPaintProtected_OnYesClicked(object sender, EventArgs e)
        {
            SaveUpsellPaintProtected(true);
        }

        private void upsellPaintProtected_OnNoClicked(object sender, EventArgs e)
        {
            SaveUpsellPaintProtected(false);
        }

        /// <summary>
        /// Stores the paint protection answer, then saves and resyncs the answer buttons.
        /// </summary>
        private void SaveUpsellPaintProtected(bool value)
        {
            if (vehicle.Details.UpsellQuestions == null)
            {
                vehicle.Details.UpsellQuestions = new UpsellQuestions();
            }
            vehicle.Details.UpsellQuestions.PaintProtected = value;

            SaveAndRefreshSelectButtons();
        }

        /// <summary>
        /// Stores the manual answer, then saves and resyncs the answer buttons.
        /// </summary>
        private void SaveUpsellVehicleManual(bool value)
        {
            if (vehicle.Details.UpsellQuestions == null)
            {
                vehicle.Details.UpsellQuestions = new UpsellQuestions();
            }
            vehicle.Details.UpsellQuestions.VehicleManual = value;

            SaveAndRefreshSelectButtons();
        }

        private void upsellVehicleManual_OnYesClicked(object sender, EventArgs e)
        {
            SaveUpsellVehicleManual(true);
        }

        private void upsellVehicleManual_OnNoClicked(object sender, EventArgs e)
        {
            SaveUpsellVehicleManual(false);
        }

        /// <summary>
        /// Yes opens the rust proofing form; No below stores false without a form.
        /// </summary>
        private void upsellRustProofed_OnYesClicked(object sender, EventArgs e)
        {
            SaveUpsellRustProofed();
        }

        private void upsellRustProofed_OnNoClicked(object sender, EventArgs e)
        {
            if (vehicle.Details.UpsellQuestions == null)
            {
                vehicle.Details.UpsellQuestions = new UpsellQuestions();
            }
            vehicle.Details.UpsellQuestions.HasRustProofing = false;

            SaveAndRefreshSelectButtons();
        }

        /// <summary>
        /// Records rust proofing as present, then opens a modal form for its type and comments. The
        /// true answer is set before the form is built, so it stands even if the form fails to
        /// open. Each entry writes its trimmed text back when it loses focus, and the page's
        /// Disappearing event saves and resyncs the answer buttons.
        /// </summary>
        private async void SaveUpsellRustProofed()
        {
            if (vehicle.Details.UpsellQuestions == null)
            {
                vehicle.Details.UpsellQuestions = new UpsellQuestions();
            }
            try
            {
                vehicle.Details.UpsellQuestions.HasRustProofing = true;
                var detailsPage = new ContentPage
                {
                    BackgroundColor = UIHelpers.PopupBackgroundColor,
                    Padding = UIHelpers.GetDefaultPadding(20)
                };

                var contentLayout = new StackLayout
                {
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    BackgroundColor =
                        UIHelpers.BackgroundColour(typeof (RelativeLayout)),
                    Spacing = Dimension.GetPixelsFromDpi(10),
                    Orientation = StackOrientation.Vertical,
                    Padding = new Thickness(0, Dimension.GetPixelsFromDpi(10), 0, 0)
                };

                // Negative spacing of one frame thickness makes the two entries overlap by their
                // frame width.
                var innerContentLayout = new StackLayout
                {
                    Padding = UIHelpers.GetDefaultPadding(10),
                    Spacing = InfoEntry.FrameThickness*-1,
                    Orientation = StackOrientation.Vertical,
                    VerticalOptions = LayoutOptions.CenterAndExpand
                };
                var txtHeader = UIHelpers.TitleHeader("Rust Proofing");
                txtHeader.HorizontalOptions = LayoutOptions.CenterAndExpand;
                txtHeader.HorizontalTextAlignment = TextAlignment.Center;
                // Header size changes force a relayout of the form.
                txtHeader.SizeChanged += (a, b) => { contentLayout.ForceLayout(); };

                // The entry starts with the stored type, trimmed, or empty when none is stored.
                var typeEntry = new InfoEntry
                {
                    HintText = "TYPE",
                    InputPlaceHolder = "Type",
                    InputText = (vehicle.Details.UpsellQuestions.RustProofType ?? string.Empty).Trim()
                };
                // The type is written back trimmed when the entry loses focus; an empty entry
                // stores an empty string.
                typeEntry.EditTextUnfocused += (sender, args) =>
                {
                    vehicle.Details.UpsellQuestions.RustProofType = typeEntry.InputText?.Trim();
                };

                var commentEntry = new InfoEntry
                {
                    HintText = "COMMENTS",
                    InputPlaceHolder = "Comment",
                    InputText = (vehicle.Details.UpsellQuestions.RustProofDetails ?? string.Empty).Trim(),
                };
                commentEntry.EditTextUnfocused += (sender, args) =>
                {
                    vehicle.Details.UpsellQuestions.RustProofDetails = commentEntry.InputText?.Trim();
                };

                innerContentLayout.Children.Add(typeEntry);
                innerContentLayout.Children.Add(commentEntry);

                var saveAndClose = UIHelpers.SaveAndCloseButton();
                saveAndClose.HorizontalOptions = LayoutOptions.FillAndExpand;
                // The button closes the modal by simulating a back press; the Disappearing handler
                // then saves.
                saveAndClose.Clicked += (sender, args) => { detailsPage.SendBackButtonPressed(); };

                contentLayout.Children.Add(txtHeader);
                contentLayout.Children.Add(innerContentLayout);
                contentLayout.Children.Add(saveAndClose);

                detailsPage.Content = new StackLayout
                {
                    BackgroundColor = Color.White,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Children =
                    {
                        contentLayout
                    }
                };

                // Leaving the form by any route saves the vehicle and resyncs the main page's
                // buttons.
                detailsPage.Disappearing += (sender, args) => { SaveAndRefreshSelectButtons(); };

                // Pushed without animation.
                await Navigation.PushModalAsync(detailsPage, false);
            }
            catch
            {
                DiskCache.LogError("VehicleDetails.SaveUpsellRustProofed", null);
            }
        }

        /// <summary>
        /// Yes opens the extended warranty form; No below stores false without a form.
        /// </summary>
        private void upsellExtendedWaranties_OnYesClicked(object sender, EventArgs e)
        {
            SaveUpsellExtendedWarranty();
        }

        private void upsellExtendedWaranties_OnNoClicked(object sender, EventArgs e)
        {
            if (vehicle.Details.UpsellQuestions == null)
            {
                vehicle.Details.UpsellQuestions = new UpsellQuestions();
            }
            vehicle.Details.UpsellQuestions.HasExtendedWarranty = false;

            SaveAndRefreshSelectButtons();
        }

        /// <summary>
        /// Records an extended warranty as present, then opens a modal form for company, coverage
        /// type, expiry mileage, expiry month and year, transferability and deductible. Each field
        /// writes into UpsellQuestions as it is edited, and closing the page saves. Items sit in a
        /// RelativeLayout where each one's Y is tied to the bottom of the one above.
        /// </summary>
        private async void SaveUpsellExtendedWarranty()
        {
            if (vehicle.Details.UpsellQuestions == null)
            {
                vehicle.Details.UpsellQuestions = new UpsellQuestions();
            }
            try
            {
                vehicle.Details.UpsellQuestions.HasExtendedWarranty = true;
                var detailsPage = new ContentPage
                {
                    BackgroundColor = UIHelpers.PopupBackgroundColor,
                    Padding = UIHelpers.GetDefaultPadding(10)
                };

                var contentLayout = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.Center
                };

                var scrollView = new ScrollView();

                var relativeLayout = new RelativeLayout
                {
                    BackgroundColor = Color.White,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.Center
                };

                var contentStackLayout = new StackLayout
                {
                    Padding = UIHelpers.GetDefaultPadding(10),
                    Orientation = StackOrientation.Vertical
                };

                var itemsLayout = new RelativeLayout
                {
                    BackgroundColor = Color.White,
                    HorizontalOptions = LayoutOptions.FillAndExpand
                };

                var txtHeader = UIHelpers.TitleHeader("Extended Warranty");
                txtHeader.HorizontalOptions = LayoutOptions.FillAndExpand;
                txtHeader.HorizontalTextAlignment = TextAlignment.Center;
                txtHeader.SizeChanged += (a, b) => { itemsLayout.ForceLayout(); };

                var nameEntry = new InfoEntry
                {
                    HintText = "COMPANY NAME",
                    InputPlaceHolder = "Name",
                    InputText = (vehicle.Details.UpsellQuestions.ExtendedWarrantyCompanyName ?? string.Empty).Trim(),
                };
                nameEntry.EditTextUnfocused += (sender, args) =>
                {
                    vehicle.Details.UpsellQuestions.ExtendedWarrantyCompanyName = nameEntry.InputText?.Trim();
                };

                var typeEntry = new InfoEntry
                {
                    HintText = "COVERAGE TYPE",
                    InputPlaceHolder = "Type",
                    InputText = (vehicle.Details.UpsellQuestions.ExtendedWarrantyCoverageType ?? string.Empty).Trim()
                };
                typeEntry.EditTextUnfocused += (sender, args) =>
                {
                    vehicle.Details.UpsellQuestions.ExtendedWarrantyCoverageType = typeEntry.InputText?.Trim();
                };

                // Expiry mileage is stored as trimmed text, not parsed to a number.
                var expireMileageEntry = new InfoEntry
                {
                    HintText = "EXPIRES AT MILEAGE",
                    InputPlaceHolder = "Mileage",
                    InputText =
                        (vehicle.Details.UpsellQuestions.ExtendedWarrantyExpiresAtMileage ?? string.Empty).Trim(),
                    Keyboard = Keyboard.Numeric
                };
                expireMileageEntry.EditTextUnfocused += (sender, args) =>
                {
                    vehicle.Details.UpsellQuestions.ExtendedWarrantyExpiresAtMileage =
                        expireMileageEntry.InputText?.Trim();
                };

                // The amount entry is visible only when a deductible is recorded as true; null
                // counts as no.
                var deductibleEntry = new InfoEntry
                {
                    HintText = "DEDUCTIBLE AMOUNT",
                    InputText =
                        (vehicle.Details.UpsellQuestions.ExtendedWarrantyDeductibleAmount ?? string.Empty).Trim(),
                    InputPlaceHolder = "Amount",
                    Keyboard = Keyboard.Numeric,
                    Visibility = vehicle.Details.UpsellQuestions.ExtendedWarrantyHasDeductible ?? false
                };
                deductibleEntry.EditTextUnfocused += (sender, args) =>
                {
                    vehicle.Details.UpsellQuestions.ExtendedWarrantyDeductibleAmount = deductibleEntry.InputText?.Trim();
                };

                // Starts selected only when transferability is stored as true; null and false both
                // start unselected.
                var transferrableQuestion = new YesNoQuestionItem("Transferrable?", false)
                {
                    BackgroundColor = Color.White,
                    AnswerButton =
                    {
                        Selected =
                            vehicle.Details.UpsellQuestions.ExtendedWarrantyIsTransferrable != null &&
                            (bool) vehicle.Details.UpsellQuestions.ExtendedWarrantyIsTransferrable
                    }
                };
                transferrableQuestion.AnswerButton.YesClicked += (sender, args) =>
                {
                    vehicle.Details.UpsellQuestions.ExtendedWarrantyIsTransferrable = true;
                };
                transferrableQuestion.AnswerButton.NoClicked += (sender, args) =>
                {
                    vehicle.Details.UpsellQuestions.ExtendedWarrantyIsTransferrable = false;
                };

                var deductibleQuestion = new YesNoQuestionItem("Deductible?", false)
                {
                    BackgroundColor = Color.White,
                    AnswerButton =
                    {
                        Selected =
                            vehicle.Details.UpsellQuestions.ExtendedWarrantyHasDeductible != null &&
                            (bool) vehicle.Details.UpsellQuestions.ExtendedWarrantyHasDeductible
                    }
                };
                // Deductible answers also show or hide the amount entry, so the form reflects the
                // answer at once.
                deductibleQuestion.AnswerButton.YesClicked += (sender, args) =>
                {
                    vehicle.Details.UpsellQuestions.ExtendedWarrantyHasDeductible = true;
                    deductibleEntry.Visibility = true;
                };
                deductibleQuestion.AnswerButton.NoClicked += (sender, args) =>
                {
                    vehicle.Details.UpsellQuestions.ExtendedWarrantyHasDeductible = false;
                    deductibleEntry.Visibility = false;
                };

                // The expiry year list runs from the current year through nine years ahead, ten
                // entries in all.
                var expireYearPicker = new PickerControl("Expiry Year", yearDefault)
                {
                    HorizontalOptions = LayoutOptions.EndAndExpand
                };
                var expireYears = new List<string>();
                for (var i = 0; i < 10; i++)
                {
                    expireYears.Add(DateTime.Now.AddYears(i).Year.ToString());
                }
                expireYearPicker.ViewPicker.BindList(expireYears, yearDefault);
                expireYearPicker.ViewPicker.SelectedIndexChanged += (sender, args) =>
                {
                    // With the placeholder selected, the lookup yields null, "-1" is substituted,
                    // and null is stored. A real year is parsed and stored as an int.
                    var year = UIHelpers.GetSelectedListItem(expireYearPicker.ViewPicker, null, yearDefault) ?? "-1";
                    var selected = int.Parse(year);
                    vehicle.Details.UpsellQuestions.ExtendedWarrantyExpiryYear = selected != -1 ? selected : (int?) null;
                };

                var expireMonthPicker = new PickerControl("Expiry Month", "Month");
                // This overrides the EndAndExpand alignment set in the initializer above, leaving
                // the year picker aligned to Start.
                expireYearPicker.HorizontalOptions = LayoutOptions.Start;
                expireMonthPicker.ViewPicker.BindList(UIHelpers.MonthsList().ToList(), "Month");
                expireMonthPicker.ViewPicker.SelectedIndexChanged += (sender, args) =>
                {
                    // The month is stored as its zero-based position in UIHelpers.MonthsList, so
                    // the first month stores 0. The placeholder gives -1 from FindIndex, which is
                    // stored as null.
                    var month = UIHelpers.MonthsList().ToList().FindIndex(f => f == (UIHelpers.GetSelectedListItem(expireMonthPicker.ViewPicker, null, "Month") ?? string.Empty));
                    vehicle.Details.UpsellQuestions.ExtendedWarrantyExpiryMonth = month != -1 ? month : (int?) null;
                };

                var expireDateHeader = UIHelpers.TitleHeader("Expiry Date");
                expireDateHeader.HorizontalOptions = LayoutOptions.FillAndExpand;
                expireDateHeader.HorizontalTextAlignment = TextAlignment.Center;
                expireDateHeader.SizeChanged += (a, b) => { itemsLayout.ForceLayout(); };

                var expireDateLayout = new RelativeLayout {HorizontalOptions = LayoutOptions.FillAndExpand};
                // The month picker is half the width plus one frame thickness wide. The year
                // picker starts one frame thickness before the month's right edge and is half the
                // width wide, so their borders overlap.
                expireDateLayout.Children.Add(expireMonthPicker, null, null,
                    Constraint.RelativeToParent(parent => { return parent.Width/2 + InfoEntry.FrameThickness; }));

                expireDateLayout.Children.Add(expireYearPicker, Constraint.RelativeToView(expireMonthPicker,
                    (parent, view) => { return view.X + view.Width - InfoEntry.FrameThickness; }),
                    null, Constraint.RelativeToParent(parent => { return parent.Width/2; }));

                // The header is centred horizontally, and each later item is placed below the
                // bottom of the one before it.
                itemsLayout.Children.Add(txtHeader,
                    Constraint.RelativeToParent(
                        parent => { return (parent.X + parent.Width - txtHeader.Width)/2; }),
                    Constraint.RelativeToParent(parent => { return parent.Y; }));

                itemsLayout.Children.Add(nameEntry,
                    null, Constraint.RelativeToView(txtHeader,
                        (parent, view) => { return view.Y + view.Height + Dimension.GetPixelsFromDpi(10); }),
                    Constraint.RelativeToParent(parent => { return parent.Width; }));

                // Subtracting FrameThickness overlaps consecutive entries by their frame, matching
                // the negative spacing used in the other forms.
                itemsLayout.Children.Add(typeEntry,
                    null, Constraint.RelativeToView(nameEntry,
                        (parent, view) => { return view.Y + view.Height - InfoEntry.FrameThickness; }),
                    Constraint.RelativeToParent(parent => { return parent.Width; }));

                itemsLayout.Children.Add(expireMileageEntry,
                    null, Constraint.RelativeToView(typeEntry,
                        (parent, view) => { return view.Y + view.Height - InfoEntry.FrameThickness; }),
                    Constraint.RelativeToParent(parent => { return parent.Width; }));

                itemsLayout.Children.Add(expireDateHeader,
                    Constraint.RelativeToParent(
                        parent => { return (parent.X + parent.Width - expireDateHeader.Width)/2; }),
                    Constraint.RelativeToView(expireMileageEntry,
                        (parent, view) => { return view.Y + view.Height + Dimension.GetPixelsFromDpi(5); }));

                itemsLayout.Children.Add(expireDateLayout,
                    null, Constraint.RelativeToView(expireDateHeader,
                        (parent, view) => { return view.Y + view.Height + Dimension.GetPixelsFromDpi(5); }),
                    Constraint.RelativeToParent(parent => { return parent.Width; }));

                itemsLayout.Children.Add(transferrableQuestion,
                    null, Constraint.RelativeToView(expireDateLayout,
                        (parent, view) => { return view.Y + view.Height + Dimension.GetPixelsFromDpi(5); }),
                    Constraint.RelativeToParent(parent => { return parent.Width; }));

                itemsLayout.Children.Add(deductibleQuestion,
                    null, Constraint.RelativeToView(transferrableQuestion,
                        (parent, view) => { return view.Y + view.Height + Dimension.GetPixelsFromDpi(3); }),
                    Constraint.RelativeToParent(parent => { return parent.Width; }));

                itemsLayout.Children.Add(deductibleEntry,
                    null, Constraint.RelativeToView(deductibleQuestion,
                        (parent, view) => { return view.Y + view.Height + Dimension.GetPixelsFromDpi(5); }),
                    Constraint.RelativeToParent(parent => { return parent.Width; }));

                contentStackLayout.Children.Add(itemsLayout);

                var saveAndClose = UIHelpers.SaveAndCloseButton();
                saveAndClose.HorizontalOptions = LayoutOptions.FillAndExpand;
                saveAndClose.Clicked += (sender, args) => { detailsPage.SendBackButtonPressed(); };

                relativeLayout.Children.Add(contentStackLayout,
                    null, null, Constraint.RelativeToParent(parent => { return parent.Width; }));
                // Save-and-close sits 10 dp below the content so it moves with the content's
                // height.
                relativeLayout.Children.Add(saveAndClose,
                    null, Constraint.RelativeToView(contentStackLayout,
                        (parent, view) => { return view.Y + view.Height + Dimension.GetPixelsFromDpi(15); }),
                    Constraint.RelativeToParent(parent => { return parent.Width; }));

                // The scroll view lets the tall form fit smaller screens.
                scrollView.Content = relativeLayout;
                contentLayout.Children.Add(scrollView);
                detailsPage.Content = contentLayout;

                // Leaving the form saves the vehicle and resyncs the main page's buttons.
                detailsPage.Disappearing += (sender, args) => { SaveAndRefreshSelectButtons(); };

                await Navigation.PushModalAsync(detailsPage, false);
            }
            catch
            {
                DiskCache.LogError("VehicleDetails.SaveUpsellExtendedWarranty", null);
            }
        }

        /// <summary>
        /// Yes opens the lien form; No below stores false without a form.
        /// </summary>
        private void upsellRegisteredLien_OnYesClicked(object sender, EventArgs e)
        {
            SaveUpsellRegisteredLien();
        }

        private void upsellRegisteredLien_OnNoClicked(object sender, EventArgs e)
        {
            if (vehicle.Details.UpsellQuestions == null)
            {
                vehicle.Details.UpsellQuestions = new UpsellQuestions();
            }
            vehicle.Details.UpsellQuestions.HasRegisteredLien = false;

            SaveAndRefreshSelectButtons();
        }

        /// <summary>
        /// Records a registered lien as present, then opens a modal form for holder and amount.
        /// Both write back trimmed text when they lose focus, and closing the page saves and
        /// resyncs the answer buttons. The amount is kept as text, with only a numeric keyboard
        /// hinting at its form.
        /// </summary>
        private async void SaveUpsellRegisteredLien()
        {
            if (vehicle.Details.UpsellQuestions == null)
            {
                vehicle.Details.UpsellQuestions = new UpsellQuestions();
            }
            try
            {
                vehicle.Details.UpsellQuestions.HasRegisteredLien = true;
                var detailsPage = new ContentPage
                {
                    BackgroundColor = UIHelpers.PopupBackgroundColor,
                    Padding = UIHelpers.GetDefaultPadding(20)
                };
                var contentLayout = new StackLayout
                {
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    BackgroundColor =
                        UIHelpers.BackgroundColour(typeof (RelativeLayout)),
                    Spacing = Dimension.GetPixelsFromDpi(10),
                    Orientation = StackOrientation.Vertical,
                    Padding = UIHelpers.GetCustomPadding(0, 10, 0, 0)
                };

                var innerContentLayout = new StackLayout
                {
                    Padding = UIHelpers.GetDefaultPadding(10),
                    Spacing = InfoEntry.FrameThickness*-1,
                    Orientation = StackOrientation.Vertical,
                    VerticalOptions = LayoutOptions.CenterAndExpand
                };
                var txtHeader = UIHelpers.TitleHeader("Registered Lien");
                txtHeader.HorizontalOptions = LayoutOptions.CenterAndExpand;
                txtHeader.HorizontalTextAlignment = TextAlignment.Center;
                txtHeader.SizeChanged += (a, b) => { contentLayout.ForceLayout(); };

                var lienHolderEntry = new InfoEntry
                {
                    HintText = "LIEN HOLDER",
                    InputPlaceHolder = "Holder",
                    InputText = (vehicle.Details.UpsellQuestions.RegisteredLienHolder ?? string.Empty).Trim()
                };
                lienHolderEntry.EditTextUnfocused += (sender, args) =>
                {
                    vehicle.Details.UpsellQuestions.RegisteredLienHolder = lienHolderEntry.InputText?.Trim();
                };

                var lienAmountEntry = new InfoEntry
                {
                    HintText = "LIEN AMOUNT",
                    InputPlaceHolder = "Amount",
                    InputText = (vehicle.Details.UpsellQuestions.RegisteredLienAmount ?? string.Empty).Trim(),
                    Keyboard = Keyboard.Numeric
                };
                lienAmountEntry.EditTextUnfocused += (sender, args) =>
                {
                    vehicle.Details.UpsellQuestions.RegisteredLienAmount = lienAmountEntry.InputText?.Trim();
                };

                innerContentLayout.Children.Add(lienHolderEntry);
                innerContentLayout.Children.Add(lienAmountEntry);

                var saveAndClose = UIHelpers.SaveAndCloseButton();
                saveAndClose.HorizontalOptions = LayoutOptions.FillAndExpand;
                saveAndClose.Clicked += (sender, args) => { detailsPage.SendBackButtonPressed(); };

                contentLayout.Children.Add(txtHeader);
                contentLayout.Children.Add(innerContentLayout);
                contentLayout.Children.Add(saveAndClose);

                var pageLayout = new StackLayout
                {
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Orientation = StackOrientation.Vertical,
                    Children =
                    {
                        contentLayout
                    }
                };
                txtHeader.SizeChanged += (a, b) => { contentLayout.ForceLayout(); };
                detailsPage.Content = pageLayout;

                // Leaving the form saves the vehicle and resyncs the main page's buttons.
                detailsPage.Disappearing += (sender, args) => { SaveAndRefreshSelectButtons(); };

                await Navigation.PushModalAsync(detailsPage, false);
            }
            catch (Exception ex)
            {
                DiskCache.LogError("VehicleDetails.SaveUpsellRegisteredLien", ex);
            }
        }

        /// <summary>
        /// Yes opens the service records form; No below stores false without a form.
        /// </summary>
        private void upsellServicesRecord_OnYesClicked(object sender, EventArgs e)
        {
            SaveUpsellServiceRecords();
        }

        private void upsellServicesRecord_OnNoClicked(object sender, EventArgs e)
        {
            if (vehicle.Details.UpsellQuestions == null)
            {
                vehicle.Details.UpsellQuestions = new UpsellQuestions();
            }
            vehicle.Details.UpsellQuestions.ServiceRecordsProvided = false;

            SaveAndRefreshSelectButtons();
        }

        /// <summary>
        /// Records service records as provided, then opens a modal form of button groups: where the
        /// car was serviced, whether it was done at this dealership, and oil, minor and major
        /// service coverage. Each button's last PaddedButton argument is the value compared with
        /// its StyleId when recolouring, and it is the text stored when the button is clicked.
        /// </summary>
        private async void SaveUpsellServiceRecords()
        {
            if (vehicle.Details.UpsellQuestions == null)
            {
                vehicle.Details.UpsellQuestions = new UpsellQuestions();
            }
            try
            {
                vehicle.Details.UpsellQuestions.ServiceRecordsProvided = true;
                var detailsPage = new ContentPage
                {
                    BackgroundColor = UIHelpers.PopupBackgroundColor,
                    Padding = UIHelpers.GetDefaultPadding(10)
                };
                var contentLayout = new StackLayout
                {
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    BackgroundColor =
                        UIHelpers.BackgroundColour(typeof (RelativeLayout)),
                    Spacing = Dimension.GetPixelsFromDpi(10),
                    Orientation = StackOrientation.Vertical,
                    Padding = UIHelpers.GetCustomPadding(0, 10, 0, 0)
                };

                // The stored record type decides both which "where serviced" button starts
                // selected and whether the "done here" question starts visible.
                var recordTypeSelected = vehicle.Details.UpsellQuestions.ServiceRecordsType ?? string.Empty;

                var btnServicedDealership = UIHelpers.PaddedButton("Dealership", true,
                    recordTypeSelected == MobileServiceRecordType.Dealership.ToString(),
                    MobileServiceRecordType.Dealership.ToString());
                var btnServiceThirdParty = UIHelpers.PaddedButton("Third Party", true,
                    (vehicle.Details.UpsellQuestions.ServiceRecordsType ?? string.Empty) ==
                    MobileServiceRecordType.Third_Party.ToString(), MobileServiceRecordType.Third_Party.ToString());
                var btnServiceMix = UIHelpers.PaddedButton("Mix", true,
                    (vehicle.Details.UpsellQuestions.ServiceRecordsType ?? string.Empty) ==
                    MobileServiceRecordType.Mix.ToString(), MobileServiceRecordType.Mix.ToString());

                // Yes starts selected only when the answer is true; No only when it is non-null
                // and false.
                var btnServiceWasDoneHereYes = UIHelpers.PaddedButton("Yes", true,
                    vehicle.Details.UpsellQuestions.ServiceWasDoneAtThisDealership.GetValueOrDefault(), true.ToString());
                var btnServiceWasDoneHereNo = UIHelpers.PaddedButton("No", true,
                    vehicle.Details.UpsellQuestions.ServiceWasDoneAtThisDealership != null &&
                    (bool) !vehicle.Details.UpsellQuestions.ServiceWasDoneAtThisDealership, false.ToString());

                var btnOilChangeAll = UIHelpers.PaddedButton("All", true,
                    (vehicle.Details.UpsellQuestions.ServiceRecordsOilChanges ?? string.Empty) ==
                    MobileServiceRecordsOilChanges.All.ToString(),
                    MobileServiceRecordsOilChanges.All.ToString());
                var btnOilChangeSome = UIHelpers.PaddedButton("Some", true,
                    (vehicle.Details.UpsellQuestions.ServiceRecordsOilChanges ?? string.Empty) ==
                    MobileServiceRecordsOilChanges.Some.ToString(),
                    MobileServiceRecordsOilChanges.Some.ToString());
                var btnOilChangeNone = UIHelpers.PaddedButton("None", true,
                    (vehicle.Details.UpsellQuestions.ServiceRecordsOilChanges ?? string.Empty) ==
                    MobileServiceRecordsOilChanges.None.ToString(),
                    MobileServiceRecordsOilChanges.None.ToString());
                var btnMinorServiceAll = UIHelpers.PaddedButton("All", true,
                    (vehicle.Details.UpsellQuestions.ServiceRecordsMinor ?? string.Empty) ==
                    MobileServiceRecordsMinor.All.ToString(),
                    MobileServiceRecordsMinor.All.ToString());
                var btnMinorServiceSome = UIHelpers.PaddedButton("Some", true,
                    (vehicle.Details.UpsellQuestions.ServiceRecordsMinor ?? string.Empty) ==
                    MobileServiceRecordsMinor.Some.ToString(),
                    MobileServiceRecordsMinor.Some.ToString());
                var btnMinorServiceNone = UIHelpers.PaddedButton("None", true,
                    (vehicle.Details.UpsellQuestions.ServiceRecordsMinor ?? string.Empty) ==
                    MobileServiceRecordsMinor.None.ToString(),
                    MobileServiceRecordsMinor.None.ToString());
                var btnMajorServiceAll = UIHelpers.PaddedButton("All", true,
                    (vehicle.Details.UpsellQuestions.ServiceRecordsMajor ?? string.Empty) ==
                    MobileServiceRecordsMajor.All.ToString(),
                    MobileServiceRecordsMajor.All.ToString());
                var btnMajorServiceSome = UIHelpers.PaddedButton("Some", true,
                    (vehicle.Details.UpsellQuestions.ServiceRecordsMajor ?? string.Empty) ==
                    MobileServiceRecordsMajor.Some.ToString(),
                    MobileServiceRecordsMajor.Some.ToString());
                var btnMajorServiceNone = UIHelpers.PaddedButton("None", true,
                    (vehicle.Details.UpsellQuestions.ServiceRecordsMajor ?? string.Empty) ==
                    MobileServiceRecordsMajor.None.ToString(),
                    MobileServiceRecordsMajor.None.ToString());

                var whereServicedLabel = UIHelpers.Label("Where was the vehicle serviced?", LayoutOptions.Start);
                var whereServicedLayout = new WrapLayout
                {
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    Orientation = StackOrientation.Horizontal,
                    Children =
                    {
                        btnServicedDealership,
                        btnServiceThirdParty,
                        btnServiceMix
                    }
                };

                // The "done here" question applies only to dealership servicing, so it starts
                // hidden for other or missing types.
                var serviceDoneHereQuestion = UIHelpers.Label("Was service done here?", LayoutOptions.Start);
                serviceDoneHereQuestion.IsVisible = recordTypeSelected == MobileServiceRecordType.Dealership.ToString();
                var serviceDoneHereLayout = new StackLayout
                {
                    IsVisible = recordTypeSelected == MobileServiceRecordType.Dealership.ToString(),
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    Orientation = StackOrientation.Horizontal,
                    Children =
                    {
                        btnServiceWasDoneHereYes,
                        btnServiceWasDoneHereNo
                    }
                };

                var oilChangesQuestion = UIHelpers.Label("Oil change records available??", LayoutOptions.Start);
                var oilChangesLayout = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    Orientation = StackOrientation.Horizontal,
                    Children =
                    {
                        btnOilChangeAll,
                        btnOilChangeSome,
                        btnOilChangeNone
                    }
                };

                var minorServiceQuestion = UIHelpers.Label("Minor Service records available?", LayoutOptions.Start);
                var minorServiceLayout = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    Orientation = StackOrientation.Horizontal,
                    Children =
                    {
                        btnMinorServiceAll,
                        btnMinorServiceSome,
                        btnMinorServiceNone
                    }
                };

                var majorServiceQuestion = UIHelpers.Label("Major Service records available?", LayoutOptions.Start);
                var majorServiceLayout = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    Orientation = StackOrientation.Horizontal,
                    Children =
                    {
                        btnMajorServiceAll,
                        btnMajorServiceSome,
                        btnMajorServiceNone
                    }
                };

                // Picking a record type stores the enum name, shows or hides the "done here"
                // question, and recolours the three type buttons so only the picked one looks
                // selected.
                btnServicedDealership.Clicked += (sender, args) =>
                {
                    vehicle.Details.UpsellQuestions.ServiceRecordsType =
                        MobileServiceRecordType.Dealership.ToString();
                    serviceDoneHereLayout.IsVisible = true;
                    serviceDoneHereQuestion.IsVisible = true;
                    SaveAndRefreshSelectButtons(vehicle.Details.UpsellQuestions.ServiceRecordsType,
                        btnServicedDealership, btnServiceThirdParty, btnServiceMix);
                };
                btnServiceThirdParty.Clicked += (sender, args) =>
                {
                    vehicle.Details.UpsellQuestions.ServiceRecordsType =
                        MobileServiceRecordType.Third_Party.ToString();
                    serviceDoneHereLayout.IsVisible = false;
                    serviceDoneHereQuestion.IsVisible = false;
                    SaveAndRefreshSelectButtons(vehicle.Details.UpsellQuestions.ServiceRecordsType,
                        btnServicedDealership, btnServiceThirdParty, btnServiceMix);
                };
                btnServiceMix.Clicked += (sender, args) =>
                {
                    vehicle.Details.UpsellQuestions.ServiceRecordsType = MobileServiceRecordType.Mix.ToString();
                    serviceDoneHereLayout.IsVisible = false;
                    serviceDoneHereQuestion.IsVisible = false;
                    SaveAndRefreshSelectButtons(vehicle.Details.UpsellQuestions.ServiceRecordsType,
                        btnServicedDealership, btnServiceThirdParty, btnServiceMix);
                };

                // The answer is stored as a bool and passed on as its ToString text, which matches
                // the StyleId given to the Yes and No buttons.
                btnServiceWasDoneHereYes.Clicked += (sender, args) =>
                {
                    vehicle.Details.UpsellQuestions.ServiceWasDoneAtThisDealership = true;
                    SaveAndRefreshSelectButtons(
                        vehicle.Details.UpsellQuestions.ServiceWasDoneAtThisDealership.GetValueOrDefault().ToString(),
                        btnServiceWasDoneHereYes, btnServiceWasDoneHereNo);
                };
                btnServiceWasDoneHereNo.Clicked += (sender, args) =>
                {
                    vehicle.Details.UpsellQuestions.ServiceWasDoneAtThisDealership = false;
                    SaveAndRefreshSelectButtons(
                        vehicle.Details.UpsellQuestions.ServiceWasDoneAtThisDealership.GetValueOrDefault().ToString(),
                        btnServiceWasDoneHereYes, btnServiceWasDoneHereNo);
                };

                // Each group shares one handler that stores the clicked button's StyleId into the
                // field picked by the enum type and recolours only that group's buttons.
                var oilChangeButtons = new[] {btnOilChangeAll, btnOilChangeNone, btnOilChangeSome};
                var minorServiceButtons = new[] {btnMinorServiceAll, btnMinorServiceNone, btnMinorServiceSome};
                var majorServiceButtons = new[] {btnMajorServiceAll, btnMajorServiceSome, btnMajorServiceNone};
                foreach (var button in oilChangeButtons)
                {
                    button.Clicked +=
                        (sender, args) =>
                        {
                            SaveUpsellServiceRecordTypes(typeof (MobileServiceRecordsOilChanges), ((Button) sender).StyleId,
                                oilChangeButtons);
                        };
                }
                foreach (var button in minorServiceButtons)
                {
                    button.Clicked +=
                        (sender, args) =>
                        {
                            SaveUpsellServiceRecordTypes(typeof (MobileServiceRecordsMinor), ((Button) sender).StyleId,
                                minorServiceButtons);
                        };
                }
                foreach (var button in majorServiceButtons)
                {
                    button.Clicked +=
                        (sender, args) =>
                        {
                            SaveUpsellServiceRecordTypes(typeof (MobileServiceRecordsMajor), ((Button) sender).StyleId,
                                majorServiceButtons);
                        };
                }

                var txtHeader = UIHelpers.TitleHeader("Service Records");
                txtHeader.HorizontalOptions = LayoutOptions.Center;

                var contentInnerLayout = new StackLayout
                {
                    Padding = UIHelpers.GetDefaultPadding(10),
                    BackgroundColor = Color.White,
                    Children =
                    {
                        whereServicedLabel,
                        whereServicedLayout,
                        serviceDoneHereQuestion,
                        serviceDoneHereLayout,
                        oilChangesQuestion,
                        oilChangesLayout,
                        minorServiceQuestion,
                        minorServiceLayout,
                        majorServiceQuestion,
                        majorServiceLayout
                    }
                };

                var saveClose = UIHelpers.SaveAndCloseButton();
                saveClose.HorizontalOptions = LayoutOptions.FillAndExpand;
                saveClose.Clicked += (sender, args) => { detailsPage.SendBackButtonPressed(); };

                contentLayout.Children.Add(txtHeader);
                contentLayout.Children.Add(contentInnerLayout);
                contentLayout.Children.Add(saveClose);

                var scroller = new ScrollView {Content = contentLayout};
                var innerDetailsPage = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.Center,
                    Children =
                    {
                        scroller
                    }
                };

                txtHeader.SizeChanged += (a, b) => { contentLayout.ForceLayout(); };
                detailsPage.Content = innerDetailsPage;

                // Leaving the form saves the vehicle and resyncs the main page's buttons.
                detailsPage.Disappearing += (sender, args) => { SaveAndRefreshSelectButtons(); };

                await Navigation.PushModalAsync(detailsPage, false);
            }
            catch
            {
                DiskCache.LogError("VehicleDetails.SaveUpsellRegisteredLien", null);
            }
        }

        /// <summary>
        /// Stores a service record answer in the field that the enum type selects; a type outside
        /// the three still saves and recolours but stores nothing. Example:
        /// typeof(MobileServiceRecordsMinor) with StyleId "Some" sets ServiceRecordsMinor to
        /// "Some".
        /// </summary>
        void SaveUpsellServiceRecordTypes(Type type, string selectedStyleId, params Button[] buttons)
        {
            if (type == typeof (MobileServiceRecordsOilChanges))
            {
                vehicle.Details.UpsellQuestions.ServiceRecordsOilChanges = selectedStyleId;
            }
            else if (type == typeof (MobileServiceRecordsMinor))
            {
                vehicle.Details.UpsellQuestions.ServiceRecordsMinor = selectedStyleId;
            }
            else if (type == typeof (MobileServiceRecordsMajor))
            {
                vehicle.Details.UpsellQuestions.ServiceRecordsMajor = selectedStyleId;
            }
            SaveAndRefreshSelectButtons(selectedStyleId, buttons);
        }

        /// <summary>
        /// Saves the vehicle (skipped while IsBinding is set), then queues an answer button resync,
        /// so closing a modal form updates the main page's buttons.
        /// </summary>
        void SaveAndRefreshSelectButtons()
        {
            try
            {
                Save();

                Device.BeginInvokeOnMainThread(UpdateAnswerButtonSelecteds);
            }
            catch (Exception ex)
            {
                DiskCache.LogError(ex, "VehicleDetailsXaml.SaveAndRefreshSelectButtons()");
            }
        }

        /// <summary>
        /// Saves, then recolours the given buttons, marking as selected only the one whose StyleId
        /// equals value. Example: value "Mix" highlights only the Mix button among the three record
        /// type buttons.
        /// </summary>
        void SaveAndRefreshSelectButtons(string value, params Button[] buttons)
        {
            SaveAndRefreshSelectButtons();
            Device.BeginInvokeOnMainThread(() =>
            {
                foreach (var button in buttons)
                {
                    button.BackgroundColor = UIHelpers.SelectedBackgroundColour(typeof (Button),
                        button.StyleId == value);
                }
            });
        }

        /// <summary>
        /// Guesses the model year from the VIN's tenth character. The helper lists candidate years,
        /// any later than next year are dropped, and the latest remaining year is returned.
        /// Example: candidates C-30 and C+29, with C the current year, leave C-30. No candidates
        /// give -1.
        /// </summary>
        private int GetBestGuessYearFromVin()
        {
            var yearList = VinHelper.GetYearListFromVinDigitTen(vehicle.Details.Vin);
            yearList.RemoveAll(y => y > DateTime.Now.Year + 1);

            return yearList.Any() ? yearList.Max() : -1;
        }

        /// <summary>
        /// Handles a year choice. The placeholder gives "0". AUS hands the vehicle to the server
        /// decode and stops there. Elsewhere make, model, trim and transmission are reset to "-1",
        /// the caches are reloaded for the new year, and the makes are rebound. Year must be set
        /// first because GetDecodeCache compares it with _decodeCacheYear.
        /// </summary>
        private async void lstYear_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                vehicle.Details.Year = int.Parse(yearItem.ViewPicker.GetSelectedListItem("0", yearDefault));

                if (DiskCache.AppraisalLookups.Content.CountryCode == "AUS")
                {
                    DecodeAus();

                    return;
                }

                vehicle.Details.Make = "-1";
                vehicle.Details.Model = "-1";
                vehicle.Details.SelectedTrimStyle = "-1";
                vehicle.Details.SelectedTransmission = "-1";

                // BindMakes waits for the cache load, and the save waits for BindMakes. This save
                // goes straight to the edit cache and does not check IsBinding.
                await GetDecodeCache().ContinueWith(task => { BindMakes(); })
                    .ContinueWith(task => { DiskCache.VehicleEditCache.SaveVehicleDetails(vehicle); });
            }
            catch (Exception ex)
            {
                DiskCache.LogError(ex, "VehicleDetails.lstYear_SelectedIndexChanged filtering and binding makes");
            }
        }

        /// <summary>
        /// Decodes an AUS vehicle on the server. An existing inventory vehicle is updated;
        /// otherwise a new vehicle is created. The returned Details and LiveInventoryId replace the
        /// local ones, are cached locally only, and are re-raised through DataReady so BindData
        /// redraws the page. The loading overlay is hidden after both success and failure.
        /// </summary>
        private void DecodeAus()
        {
            IXBENOApp.ShowLoading(true, "Decoding vin...", false);
            Task.Run(() =>
            {
                try
                {
                    var updatedVehicle = vehicle.LiveInventoryId > 0
                        ? MobileService.SaveVehicleDetails(vehicle).Vehicle
                        : MobileService.SaveNewVehicle(vehicle).Vehicle;
                    vehicle.Details = updatedVehicle.Details;
                    vehicle.LiveInventoryId = updatedVehicle.LiveInventoryId;
                    DiskCache.VehicleEditCache.SaveLocallyOnly(vehicle);
                    InvokeDataReady(vehicle);
                }
                catch (Exception ex)
                {
                    DiskCache.LogError(ex, "VehicleDetails.lstYear_SelectedIndexChanged decoding AUS vin: " +
                                           vehicle.Details.Vin);
                }
                IXBENOApp.ShowLoading(false, "Loading...", false);
            });
        }

        /// <summary>
        /// A make choice resets model, trim and transmission to "-1", then rebinds models from the
        /// cache and saves.
        /// </summary>
        private async void lstMake_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                vehicle.Details.Make = makeItem.ViewPicker.GetSelectedListItem("-1", makeDefault);
                vehicle.Details.Model = "-1";
                vehicle.Details.SelectedTrimStyle = "-1";
                vehicle.Details.SelectedTransmission = "-1";

                await GetDecodeCache().ContinueWith(task => { BindModels(); })
                    .ContinueWith(task => { DiskCache.VehicleEditCache.SaveVehicleDetails(vehicle); });
            }
            catch (Exception ex)
            {
                DiskCache.LogError(ex, "VehicleDetails.lstMake_SelectedIndexChanged filtering and binding models");
            }
        }

        /// <summary>
        /// A model choice resets trim and transmission to "-1", then rebinds trims and saves.
        /// </summary>
        private async void lstModel_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                vehicle.Details.Model = modelItem.ViewPicker.GetSelectedListItem("-1", modelDefault);
                vehicle.Details.SelectedTrimStyle = "-1";
                vehicle.Details.SelectedTransmission = "-1";

                await GetDecodeCache().ContinueWith(task => { BindTrims(); })
                    .ContinueWith(task => { DiskCache.VehicleEditCache.SaveVehicleDetails(vehicle); });
            }
            catch (Exception ex)
            {
                DiskCache.LogError(ex, "VehicleDetails.lstModel_SelectedIndexChanged filtering and binding trims");
            }
        }

        /// <summary>
        /// Maps the displayed trim back to its stored key. BindTrims shows "T S", so the first
        /// cache row whose "T S" equals the choice is found and stored as "T:S"; for example "LX
        /// 4dr" is stored as "LX:4dr". A resolved trim resets the transmission, rebinds the
        /// transmissions and saves. The placeholder sets "-1" but nothing is saved here.
        /// </summary>
        private async void lstTrim_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                var selectedItem = trimItem.ViewPicker.GetSelectedListItem("-1", trimDefault);
                if (selectedItem == "-1")
                {
                    vehicle.Details.SelectedTrimStyle = "-1";
                }
                else
                {
                    var selected =
                        _decodeCache.SelectMany(d => d.Value).FirstOrDefault(d => $"{d.T} {d.S}" == selectedItem);
                    vehicle.Details.SelectedTrimStyle = selected == null ? "-1" : $"{selected.T}:{selected.S}";
                }
                if (vehicle.Details.SelectedTrimStyle != "-1")
                {
                    vehicle.Details.SelectedTransmission = "-1";

                    await GetDecodeCache().ContinueWith(task => { BindTransmissions(); })
                        .ContinueWith(task => { DiskCache.VehicleEditCache.SaveVehicleDetails(vehicle); });
                }
            }
            catch (Exception ex)
            {
                DiskCache.LogError(ex, "VehicleDetails.lstTrim_SelectedIndexChanged filtering and binding transmissions");
            }
        }

        /// <summary>
        /// The picker shows only the D part of each transmission, so the first cached row with that
        /// D is taken and stored as "D|T|S". Only a real choice is saved; the placeholder sets "-1"
        /// without saving.
        /// </summary>
        private void lstTransmission_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                var selectedItem = transmissionItem.ViewPicker.GetSelectedListItem("-1", transmissionDefault);
                if (selectedItem == "-1")
                {
                    vehicle.Details.SelectedTransmission = "-1";
                }
                else
                {
                    var selected =
                        _transmissionCache.SelectMany(d => d.Value).FirstOrDefault(d => d.D == selectedItem);
                    vehicle.Details.SelectedTransmission = selected == null
                        ? "-1"
                        : $"{selected.D}|{selected.T}|{selected.S}";

                    Save();
                }
            }
            catch (Exception ex)
            {
                DiskCache.LogError(ex, "VehicleDetails.lstTransmission_SelectedIndexChanged");
            }
        }

        /// <summary>
        /// Rebuilds the year list from 1980 through next year, selecting the stored year or the
        /// placeholder, with the handler detached so this does not reset make and model. BindMakes
        /// then runs on a pool thread, alongside the queued year binding.
        /// </summary>
        void BindYears()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                try
                {
                    yearItem.ViewPicker.SelectedIndexChanged -= lstYear_SelectedIndexChanged;

                    var years = new List<string>();
                    for (var i = 1980; i <= DateTime.Now.Year + 1; i++)
                    {
                        years.Add(i.ToString());
                    }

                    yearItem.ViewPicker.BindList(years, yearDefault);
                    // A year of 0 or less selects the placeholder.
                    yearItem.ViewPicker.SetSelectedItem(vehicle.Details.Year > 0
                        ? vehicle.Details.Year.ToString() : "-1", i => i == yearDefault);

                    yearItem.ViewPicker.SelectedIndexChanged += lstYear_SelectedIndexChanged;
                }
                catch (Exception ex)
                {
                    DiskCache.LogError(ex,
                        "VehicleDetails.BindYears - filtering decode cache then binding makes.");
                }
            });
            // BindMakes continues the cascade off the UI thread; each Bind method queues its own
            // picker update.
            Task.Run(() => { BindMakes(); });
        }

        /// <summary>
        /// Lists the distinct makes in the cache for the vehicle's year, or none when there is no
        /// cache or no year. A stored make missing from that list is appended so the current value
        /// stays selectable. BindModels then runs synchronously, continuing the cascade.
        /// </summary>
        void BindMakes()
        {
            var makeList = _decodeCache == null || vehicle.Details.Year <= 0
                ? new List<string>()
                : _decodeCache.SelectMany(d => d.Value).Where(d => d.Y == vehicle.Details.Year)
                    .Select(d => d.Mk)
                    .Distinct().ToList();
            if (!string.IsNullOrEmpty(vehicle.Details.Make) && vehicle.Details.Make != "-1" &&
                !makeList.Contains(vehicle.Details.Make))
            {
                makeList.Add(vehicle.Details.Make);
            }

            Device.BeginInvokeOnMainThread(() =>
            {
                try
                {
                    // Detached while rebinding so SetSelectedItem does not run
                    // lstMake_SelectedIndexChanged, which would reset model, trim and
                    // transmission.
                    makeItem.ViewPicker.SelectedIndexChanged -= lstMake_SelectedIndexChanged;

                    makeItem.ViewPicker.BindList(makeList, makeDefault, d => d);

                    makeItem.ViewPicker.SetSelectedItem(
                        !string.IsNullOrEmpty(vehicle.Details.Make) ? vehicle.Details.Make : "-1",
                        i => i == makeDefault);
                    makeItem.ViewPicker.SelectedIndexChanged += lstMake_SelectedIndexChanged;
                }
                catch (Exception ex)
                {
                    DiskCache.LogError(ex,
                        "VehicleDetails.BindMakes - filtering decode cache then binding models.");
                }
            });

            BindModels();
        }

        /// <summary>
        /// Lists the distinct models for the vehicle's year and make, matching make
        /// case-insensitively. The list is empty when no make is set, and a stored model missing
        /// from it is appended. BindTrims then runs.
        /// </summary>
        void BindModels()
        {
            var modelList = _decodeCache == null || string.IsNullOrEmpty(vehicle.Details.Make) ||
                            vehicle.Details.Make == "-1"
                ? new List<string>()
                : _decodeCache.SelectMany(d => d.Value)
                    .Where(d => d.Y == vehicle.Details.Year &&
                                string.Equals(d.Mk, vehicle.Details.Make, StringComparison.CurrentCultureIgnoreCase))
                    .Select(d => d.Md).Distinct().ToList();
            if (!string.IsNullOrEmpty(vehicle.Details.Model) && vehicle.Details.Model != "-1" &&
                !modelList.Contains(vehicle.Details.Model))
            {
                modelList.Add(vehicle.Details.Model);
            }

            Device.BeginInvokeOnMainThread(() =>
            {
                try
                {
                    // Detached while rebinding so the model handler does not reset trim and
                    // transmission.
                    modelItem.ViewPicker.SelectedIndexChanged -= lstModel_SelectedIndexChanged;

                    modelItem.ViewPicker.BindList(modelList, modelDefault, d => d);

                    modelItem.ViewPicker.SetSelectedItem(
                        !string.IsNullOrEmpty(vehicle.Details.Model) ? vehicle.Details.Model : "-1",
                        i => i == modelDefault);
                    modelItem.ViewPicker.SelectedIndexChanged += lstModel_SelectedIndexChanged;
                }
                catch (Exception ex)
                {
                    DiskCache.LogError(ex,
                        "VehicleDetails.BindMakes - filtering decode cache then BindModels trims.");
                }
            });

            BindTrims();
        }

        /// <summary>
        /// Lists the distinct "T:S" trim keys for the year, make and model, matched
        /// case-insensitively, and displays them with the colon replaced by a space. A stored trim
        /// missing from the list is appended. BindTransmissions then runs.
        /// </summary>
        void BindTrims()
        {
            try
            {
                var trimList = _decodeCache == null || string.IsNullOrEmpty(vehicle.Details.Model) ||
                               vehicle.Details.Model == "-1"
                    ? new List<string>()
                    : _decodeCache.SelectMany(d => d.Value)
                        .Where(d => d.Y == vehicle.Details.Year &&
                                    string.Equals(d.Mk, vehicle.Details.Make, StringComparison.CurrentCultureIgnoreCase) &&
                                    string.Equals(d.Md, vehicle.Details.Model, StringComparison.CurrentCultureIgnoreCase))
                        .Select(d => d.T + ":" + d.S)
                        .Distinct().ToList();
                if (!string.IsNullOrEmpty(vehicle.Details.SelectedTrimStyle) &&
                    vehicle.Details.SelectedTrimStyle != "-1" &&
                    !trimList.Contains(vehicle.Details.SelectedTrimStyle))
                {
                    trimList.Add(vehicle.Details.SelectedTrimStyle);
                }

                Device.BeginInvokeOnMainThread(() =>
                {
                    try
                    {
                        trimItem.ViewPicker.SelectedIndexChanged -= lstTrim_SelectedIndexChanged;

                        trimItem.ViewPicker.BindList(trimList, trimDefault, d => d.Replace(":", " "));

                        // Selection uses the same space-joined form as the displayed items.
                        trimItem.ViewPicker.SetSelectedItem(
                            !string.IsNullOrEmpty(vehicle.Details.SelectedTrimStyle) ? vehicle.Details.SelectedTrimStyle.Replace(":", " ") : "-1",
                            i => i == trimDefault);
                        trimItem.ViewPicker.SelectedIndexChanged += lstTrim_SelectedIndexChanged;
                    }
                    catch (Exception ex)
                    {
                        DiskCache.LogError(ex, "VehicleDetails.BindTrims()");
                    }
                });

                BindTransmissions();
            }
            catch (Exception ex)
            {
                DiskCache.LogError(ex, "VehicleDetails.BindTrims");
            }
        }

        /// <summary>
        /// Finds the decode keys whose groups contain a row matching the current year, make, model
        /// and trim, where any unset criterion (year ≤ 0, or empty or "-1" text) matches every row.
        /// The transmissions under those keys are listed as "D|T|S", but only once a trim is
        /// chosen. A stored transmission missing from the list is appended. The same keys then
        /// drive BindEquipmentData.
        /// </summary>
        void BindTransmissions()
        {
            var decodes = _decodeCache
                .Where(d => d.Value.Any(dc =>
                {
                    if (vehicle.Details.Year <= 0 ||
                        (vehicle.Details.Year > 0 && dc.Y == vehicle.Details.Year))
                    {
                        if (string.IsNullOrEmpty(vehicle.Details.Make) || vehicle.Details.Make == "-1" ||
                            (!string.IsNullOrEmpty(vehicle.Details.Make) &&
                             dc.Mk.ToLower() == vehicle.Details.Make.ToLower()))
                        {
                            if (string.IsNullOrEmpty(vehicle.Details.Model) || vehicle.Details.Model == "-1" ||
                                (!string.IsNullOrEmpty(vehicle.Details.Model) &&
                                 dc.Md.ToLower() == vehicle.Details.Model.ToLower()))
                            {
                                if (string.IsNullOrEmpty(vehicle.Details.SelectedTrimStyle) ||
                                    vehicle.Details.SelectedTrimStyle == "-1" ||
                                    (!string.IsNullOrEmpty(vehicle.Details.SelectedTrimStyle) &&
                                     (dc.T + ":" + dc.S).ToLower() ==
                                     vehicle.Details.SelectedTrimStyle.ToLower()))
                                {
                                    return true;
                                }
                            }
                        }
                    }
                    return false;
                }))
                .Select(d => d.Key)
                .ToList();
            // Without a chosen trim the transmission list stays empty, even when the matching keys
            // are known.
            var transmissionList = _transmissionCache == null || string.IsNullOrEmpty(vehicle.Details.SelectedTrimStyle) ||
                            vehicle.Details.SelectedTrimStyle == "-1"
                ? new List<string>()
                : _transmissionCache.Where(t => decodes.Contains(t.Key)).SelectMany(d => d.Value)
                    .Select(t => $"{t.D}|{t.T}|{t.S}")
                    .ToList();
            if (!string.IsNullOrEmpty(vehicle.Details.SelectedTransmission) &&
                vehicle.Details.SelectedTransmission != "-1" &&
                !transmissionList.Contains(vehicle.Details.SelectedTransmission))
            {
                transmissionList.Add(vehicle.Details.SelectedTransmission);
            }

            Device.BeginInvokeOnMainThread(() =>
            {
                try
                {
                    // With exactly one transmission on offer, it is written to the vehicle without
                    // the user picking it, and shown as picked.
                    if (transmissionList.Count == 1 && transmissionList[0] != vehicle.Details.SelectedTransmission)
                    {
                        vehicle.Details.SelectedTransmission = transmissionList[0];
                    }
                    // The stored transmission is matched case-insensitively, and only its D part
                    // is kept because the picker displays D alone.
                    var selected = string.IsNullOrEmpty(vehicle.Details.SelectedTransmission)
                        ? "-1"
                        : transmissionList.FirstOrDefault(
                            t => t.ToLower() == vehicle.Details.SelectedTransmission.ToLower()) ?? "-1";
                    if (selected.Contains("|"))
                    {
                        selected = selected.Split('|')[0];
                    }

                    // Detached while rebinding so selecting the stored value does not run
                    // lstTransmission_SelectedIndexChanged and save again.
                    transmissionItem.ViewPicker.SelectedIndexChanged -= lstTransmission_SelectedIndexChanged;
                    transmissionItem.ViewPicker.BindList(transmissionList, transmissionDefault,
                        d => d.Split('|')[0]);
                    transmissionItem.ViewPicker.SetSelectedItem(selected ?? "-1", i => i == transmissionDefault);
                    transmissionItem.ViewPicker.SelectedIndexChanged += lstTransmission_SelectedIndexChanged;
                }
                catch (Exception ex)
                {
                    DiskCache.LogError(ex, "VehicleDetails.BindTransmissions");
                }
            });

            // Equipment is derived from the same matching decode keys as the transmissions.
            BindEquipmentData(decodes);
        }

        /// <summary>
        /// When the vehicle has no equipment yet, fills it with the items common to every matching
        /// decode key's EQ list; for example {A,B,C} and {B,C,D} give {B,C}. Without a chosen trim
        /// or equipment cache no lists match and Equipment is set to null. In every case the
        /// equipment buttons and the nav CD question are then synced on the main thread.
        /// </summary>
        private void BindEquipmentData(List<string> decodes)
        {
            if (vehicle.Details.Equipment == null || !vehicle.Details.Equipment.Any())
            {
                var equipmentLists = _equipmentCache != null && !string.IsNullOrEmpty(vehicle.Details.SelectedTrimStyle) &&
                                           !(vehicle.Details.SelectedTrimStyle == "-1")
                    ? _equipmentCache.Where(t => decodes.Contains(t.Key)).Select(d => d.Value)
                        .Select(d => d.EQ).ToList()
                    : new List<List<string>>();
                List<string> equipmentList = null;
                foreach (var groupEquipment in equipmentLists)
                {
                    equipmentList = equipmentList != null
                        ? equipmentList.Intersect(groupEquipment).ToList()
                        : groupEquipment.ToList();
                }
                vehicle.Details.Equipment = equipmentList;

                // Saved only when equipment was derived here; existing equipment is left
                // unchanged.
                Save();
            }

            Device.BeginInvokeOnMainThread(() =>
            {
                try
                {
                    // Buttons are matched by their StyleId with the "Equipment_" prefix removed.
                    // The navigation CD question follows the equipment chosen.
                    UIHelpers.SelectButtonList(layoutEquipmentItems.Children, c => c.StyleId.Replace("Equipment_", string.Empty),
                        vehicle.Details?.Equipment != null && vehicle.Details.Equipment.Any()
                            ? vehicle.Details.Equipment.ToArray()
                            : new string[] {});
                    DecideIfNavigationUpsellIsShown();
                }
                catch (Exception ex)
                {
                    DiskCache.LogError(ex, "VehicleDetails.BindEquipmentData()");
                }
            });
        }

        /// <summary>
        /// Opens the camera scanner modally inside a NavigationPage and listens for its result.
        /// CameraIsOn tells OnScanResult that the modal is still up and must be popped.
        /// </summary>
        private void ImgVinScanClick()
        {
            try
            {
                IXBENOApp.CameraIsOn = true;
                _scanner = new NativeScannerPage();
                // Binds the scanner's ScanResultProperty to the path "ScanResult".
                _scanner.SetBinding(NativeScannerPage.ScanResultProperty, new Binding("ScanResult"));
                _scanner.OnScanResult += OnScanResult;
                Navigation.PushModalAsync(new NavigationPage(_scanner));
            }
            catch (Exception e)
            {
                DiskCache.LogError("VehicleDetails.ImgVinScanClick()", e);
            }
        }

        /// <summary>
        /// Handles a scan. The handler is unhooked first, so each scanner delivers one result. The
        /// modal is popped only while CameraIsOn is set. An empty result does nothing, and
        /// otherwise the first valid VIN found in the raw text goes to SetVin.
        /// </summary>
        private void OnScanResult(ScanResult result)
        {
            _scanner.OnScanResult -= OnScanResult;
            Device.BeginInvokeOnMainThread(() =>
            {
                if (IXBENOApp.CameraIsOn)
                {
                    Navigation.PopModalAsync(true);
                }
                IXBENOApp.CameraIsOn = false;

                if (string.IsNullOrEmpty(result.Text))
                {
                    return;
                }

                // Raw scan text can hold more than a VIN, so a valid VIN is searched for within
                // it; if none is found, nothing changes.
                var validVin = VinHelper.FindValidVinInRawText(result.Text);
                if (!string.IsNullOrEmpty(validVin))
                {
                    SetVin(validVin);
                }
            });
        }

        /// <summary>
        /// Bindable ScanResult value stored in ScanResultProperty.
        /// </summary>
        public ScanResult ScanResult
        {
            get { return (ScanResult) GetValue(ScanResultProperty); }
            set { SetValue(ScanResultProperty, value); }
        }

        /// <summary>
        /// Returns a task that loads the three caches for vehicle.Details.Year when any cache is
        /// null or the year has changed since the last load. The hint shows "Decoding " plus the
        /// year, or "Decoding vin..." when no year is set. Item1, Item2 and Item3 of
        /// DiskCache.GetDecodeCache fill the decode, transmission and equipment caches. Errors are
        /// logged and leave the previous caches in place.
        /// </summary>
        private Task GetDecodeCache()
        {
            return Task.Run(() =>
            {
                try
                {
                    if (_decodeCache == null ||
                        _transmissionCache == null ||
                        _decodeCacheYear != vehicle.Details.Year)
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            vinItem.IsHintVisible = true;
                            vinItem.HintText = vehicle.Details.Year > 0
                                ? "Decoding " + vehicle.Details.Year
                                : "Decoding vin...";
                        });

                        // The year is recorded before the load, so a failed load still counts as
                        // loaded for that year until the year changes.
                        _decodeCacheYear = vehicle.Details.Year;
                        var decodeGroups = DiskCache.GetDecodeCache(_decodeCacheYear);
                        _decodeCache = decodeGroups.Item1;
                        _transmissionCache = decodeGroups.Item2;
                        _equipmentCache = decodeGroups.Item3;

                        Device.BeginInvokeOnMainThread(() => { vinItem.IsHintVisible = false; });
                    }
                }
                catch (Exception ex)
                {
                    DiskCache.LogError(ex, "VehicleDetails.GetDecodeCache");
                }
            });
        }

        /// <summary>
        /// Manual decode accepts the typed VIN only if VinHelper.VinIsValid passes; otherwise an
        /// error is shown and nothing changes.
        /// </summary>
        private void vntVinManualDecode_OnClicked(object sender, EventArgs e)
        {
            if (VinHelper.VinIsValid(vinItem.InputText))
            {
                SetVin(vinItem.InputText);
            }
            else
            {
                IXBENOApp.ShowError("That VIN appears invalid");
            }
        }

        /// <summary>
        /// The answer is stored as the int value of the enum, which UpdateAnswerButtonSelecteds
        /// maps back to the button.
        /// </summary>
        private void upsellNavigationCdRequired_OnYesClicked(object sender, EventArgs e)
        {
            if (vehicle.Details.UpsellQuestions == null)
            {
                vehicle.Details.UpsellQuestions = new UpsellQuestions();
            }
            vehicle.Details.UpsellQuestions.NavigationCdAvailable = (int) YesNoNAEnum.Yes;

            SaveAndRefreshSelectButtons();
        }

        /// <summary>
        /// Stores No as its int value, then saves and resyncs the buttons.
        /// </summary>
        private void upsellNavigationCdRequired_OnNoClicked(object sender, EventArgs e)
        {
            if (vehicle.Details.UpsellQuestions == null)
            {
                vehicle.Details.UpsellQuestions = new UpsellQuestions();
            }
            vehicle.Details.UpsellQuestions.NavigationCdAvailable = (int) YesNoNAEnum.No;

            SaveAndRefreshSelectButtons();
        }

        /// <summary>
        /// Stores NA as its int value, then saves and resyncs the buttons.
        /// </summary>
        private void upsellNavigationCdRequired_OnNAClicked(object sender, EventArgs e)
        {
            if (vehicle.Details.UpsellQuestions == null)
            {
                vehicle.Details.UpsellQuestions = new UpsellQuestions();
            }
            vehicle.Details.UpsellQuestions.NavigationCdAvailable = (int) YesNoNAEnum.NA;

            SaveAndRefreshSelectButtons();
        }

        /// <summary>
        /// Returns field keys mapped to prompts for each required answer still missing. Text fields
        /// count as missing when empty or "-1", numbers when ≤ 0, and yes/no answers when null.
        /// Keys and key fobs are reported together, and only when both counts are missing, null or
        /// ≤ 0; for example 0 keys and 2 fobs passes. An exception is logged and the entries found
        /// so far are returned.
        /// </summary>
        public override Dictionary<string, string> GetInvalidData()
        {
            var missing = new Dictionary<string, string>();
            try
            {
                if (vehicle?.Details == null || vehicle.Details.Year <= 0)
                {
                    missing.Add("Vehicle Year", "Vehicle's year");
                }
                if (string.IsNullOrEmpty(vehicle?.Details?.Make) || vehicle.Details.Make == "-1")
                {
                    missing.Add("Make", "Vehicle's make");
                }
                if (string.IsNullOrEmpty(vehicle?.Details?.Model) || vehicle.Details.Model == "-1")
                {
                    missing.Add("Model", "Vehicle's model");
                }
                if (string.IsNullOrEmpty(vehicle?.Details?.SelectedTrimStyle) ||
                    vehicle.Details.SelectedTrimStyle == "-1")
                {
                    missing.Add("SelectedTrimStyle", "Vehicle's trim/style");
                }
                if (string.IsNullOrEmpty(vehicle?.Details?.SelectedTransmission) ||
                    vehicle.Details.SelectedTransmission == "-1")
                {
                    missing.Add("SelectedTransmission", "Vehicle's transmission");
                }
                if (string.IsNullOrEmpty(vehicle?.Details?.ExteriorColour) ||
                    vehicle.Details.ExteriorColour == "-1")
                {
                    missing.Add("ExteriorColour", "Vehicle's exterior colour");
                }
                if (string.IsNullOrEmpty(vehicle?.Details?.InteriorColour) ||
                    vehicle.Details.InteriorColour == "-1")
                {
                    missing.Add("InteriorColour", "Vehicle's interior colour");
                }
                if (string.IsNullOrEmpty(vehicle?.Details?.Upholstery) || vehicle.Details.Upholstery == "-1")
                {
                    missing.Add("Upholstery", "Vehicle's interior type");
                }
                // Mileage 0, which a blank entry stores, counts as missing.
                if (vehicle?.Details == null || vehicle.Details.Mileage <= 0)
                {
                    missing.Add("Mileage", "Vehicle's mileage");
                }
                if (string.IsNullOrEmpty(vehicle?.Details?.MileageUnit) || vehicle.Details.MileageUnit == "-1")
                {
                    missing.Add("MileageUnit", "Vehicle's mileage unit");
                }

                if (vehicle == null || vehicle.Details == null || vehicle.Details.UpsellQuestions == null ||
                    vehicle.Details.UpsellQuestions.HasRegisteredLien == null)
                {
                    missing.Add("HasRegisteredLien", "Does the vehicle have a lien?");
                }
                if (vehicle == null || vehicle.Details == null || vehicle.Details.UpsellQuestions == null ||
                    vehicle.Details.UpsellQuestions.HasExtendedWarranty == null)
                {
                    missing.Add("HasExtendedWarranty", "Does the vehicle have an extended warranty?");
                }
                if (vehicle == null || vehicle.Details == null || vehicle.Details.UpsellQuestions == null ||
                    vehicle.Details.UpsellQuestions.HasRustProofing == null)
                {
                    missing.Add("HasRustProofing", "Does the vehicle have rust proofing?");
                }
                if (vehicle == null || vehicle.Details == null || vehicle.Details.UpsellQuestions == null ||
                    vehicle.Details.UpsellQuestions.PaintProtected == null)
                {
                    missing.Add("PaintProtected", "Does the vehicle have paint protection?");
                }
                if (vehicle == null || vehicle.Details == null || vehicle.Details.UpsellQuestions == null ||
                    vehicle.Details.UpsellQuestions.InteriorProtected == null)
                {
                    missing.Add("InteriorProtected", "Does the vehicle have interior protection?");
                }
                if (vehicle == null || vehicle.Details == null || vehicle.Details.UpsellQuestions == null ||
                    vehicle.Details.UpsellQuestions.NonSmokerVehicle == null)
                {
                    missing.Add("NonSmokerVehicle", "Is this a non-smoker vehicle?");
                }
                if (vehicle == null || vehicle.Details == null || vehicle.Details.UpsellQuestions == null ||
                    vehicle.Details.UpsellQuestions.ServiceRecordsProvided == null)
                {
                    missing.Add("ServiceRecordsProvided", "Are the service records available?");
                }
                if (vehicle == null || vehicle.Details == null || vehicle.Details.UpsellQuestions == null ||
                    vehicle.Details.UpsellQuestions.VehicleManual == null)
                {
                    missing.Add("VehicleManual", "Is the vehicle manual available?");
                }
                // The "N/A" count of -1 counts as missing, so at least one of keys or fobs must be
                // 1 or more.
                if ((vehicle == null || vehicle.Details == null || vehicle.Details.UpsellQuestions == null ||
                    vehicle.Details.UpsellQuestions.NumberOfKeys == null ||
                    vehicle.Details?.UpsellQuestions?.NumberOfKeys <= 0)
                    && (vehicle == null || vehicle.Details == null || vehicle.Details.UpsellQuestions == null ||
                    vehicle.Details.UpsellQuestions.NumberOfKeyFobs == null ||
                    vehicle.Details?.UpsellQuestions?.NumberOfKeyFobs <= 0))
                {
                    missing.Add("NumberOfKeys", "How many keys?");
                    missing.Add("NumberOfKeyFobs", "How many key fobs?");
                }
                // The navigation CD answer is required only when Navigation is in the equipment
                // list and UpsellQuestions exists.
                if (vehicle?.Details?.Equipment != null &&
                    vehicle.Details.UpsellQuestions != null &&
                    vehicle.Details.Equipment.Contains("Navigation") &&
                    vehicle.Details.UpsellQuestions.NavigationCdAvailable == null)
                {
                    missing.Add("Navigation", "Navigation?");
                }
            }
            catch (Exception ex)
            {
                DiskCache.LogError(ex, "VehicleDetails.GetInvalidData()");
            }

            return missing;
        }
    }
}
