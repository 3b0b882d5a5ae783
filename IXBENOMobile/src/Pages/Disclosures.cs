/*
 * Builds one panel per disclosure question from the store's cached question list, fills those
 * panels from the current vehicle's answers, and writes every answer change back into the
 * vehicle's disclosure list and the edit cache. StoreDataAvailable runs SetupControls, which
 * creates the controls and records each question's outer panel in questionControls by QuestionId.
 * DataReady then runs BindData, which finds controls again by their StyleId strings, so
 * SetupControls must have run first. User input goes through the three-argument Save, which
 * updates the model question, re-runs InitializeChildren to show or hide child and explain panels,
 * and then starts a background save unless IsBinding is set.
 */
namespace IXBENO.Mobile.Pages {
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using CustomControls;
    using Helpers;
    using Service.Models.Vehicle;
    using Xamarin.Forms;

    /// <summary>
    /// A tab page whose controls are created from lookup data, not from the vehicle. The vehicle's
    /// answers are applied to those controls later, by question id.
    /// </summary>
    public class Disclosures : TabbedViewBase {
        /// <summary>
        /// Created in SetupControls and placed under the header. It re-applies default answers to
        /// every question.
        /// </summary>
        private Button btnDefaultValues;
        /// <summary>
        /// Read only by the parameterless Save. It is set and cleared by BindData.
        /// </summary>
        private bool IsBinding;
        private StackLayout mainLayout;
        /// <summary>
        /// Maps a QuestionId to that question's outer vertical panel. The panel holds the
        /// "{id}_QuestionLayout" panel and, when present, the "{id}_ExplainLayout" panel. Add
        /// throws on a duplicate id. The outer catch in SetupControls then logs it, and the page
        /// layout is left unchanged.
        /// </summary>
        private Dictionary<long, StackLayout> questionControls;
        /// <summary>
        /// Set by DataReady. Every handler reads and mutates the DisclosureQuestion objects in its
        /// Disclosures list.
        /// </summary>
        private Vehicle vehicle;

        public Disclosures() {
            this.StyleId = this.GetType().Name;
            // Builds the empty scrolling layout right away, so that SetupControls and BindData
            // have mainLayout to fill.
            this.Init();

            // BindData indexes questionControls by id. If store data has not arrived yet, that
            // lookup fails, and BindData's catch logs the error and clears IsBinding.
            this.DataReady += v => {
                this.vehicle = v;
                this.BindData();
            };

            this.StoreDataAvailable += this.SetupControls;
            this.Disappearing += this.Save;

            // Status updates may arrive off the UI thread. Editability changes touch controls, so
            // the work is marshalled to the main thread and any error is only logged.
            this.NewVehicleStatusReady += statusInfo => Device.BeginInvokeOnMainThread(
                () => {
                    try {
                        this.EvaluateVehicleEditability(this.mainLayout, statusInfo);
                    } catch (Exception ex) {
                        DiskCache.LogError(ex, "Disclosures.NewVehicleStatusReady()");
                    }
                });
        }

        /// <summary>
        /// Wraps mainLayout in a single vertical ScrollView inside an outer StackLayout.
        /// InitializeChildren relies on Content being that StackLayout to find the ScrollView.
        /// </summary>
        public void Init() {
            this.StyleId = this.GetType().Name;
            this.BackgroundColor = UIHelpers.BackgroundColour(typeof(ContentPage));

            var buttonHeight = Injection.Dimension.GetDimensionInDpi(30d);

            this.mainLayout = new StackLayout {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Padding = Dimensions.DefaultPadding
            };

            this.Content =
                new StackLayout() {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    Orientation = Xamarin.Forms.StackOrientation.Vertical,
                    Children = {
                        new ScrollView() {
                            // InitializeChildren looks up the ScrollView by this exact StyleId to
                            // save and restore the scroll offset.
                            StyleId = "Disclosures_ScrollView",
                            Content = this.mainLayout,
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                            VerticalOptions = LayoutOptions.FillAndExpand,
                            Orientation = ScrollOrientation.Vertical
                        }
                    }
                };
        }

        /// <summary>
        /// Creates three StackLayouts per question: an outer vertical panel, a horizontal main
        /// panel for the answer control, and a horizontal explain panel. StyleIds such as
        /// "{id}_QuestionLayout", "{id}_Yes" and "{id}_Explain" are the keys BindData and
        /// InitializeChildren search for, so they must stay in step. Controls are built on the
        /// calling thread. Only the change to mainLayout is posted to the main thread.
        /// </summary>
        private void SetupControls() {
            try {
                this.StyleId = "Disclosures";
                // A new map on each call, so controls from an earlier call are dropped.
                this.questionControls = new Dictionary<long, StackLayout>();
                // Uses the store's question list rather than the vehicle's. This is why BindData
                // fails when the vehicle holds a question id that is not in this list.
                List<DisclosureQuestion> lstQuestions = DiskCache.AppraisalLookups.Content.StoreDisclosureQuestions;

                foreach (DisclosureQuestion q in lstQuestions.OrderBy(d => d.Ordinal)) {
                    // Top-level questions (ParentQuestionId <= 0) start visible. A child question
                    // starts visible only when its Value equals its ExplainValue. For example,
                    // ParentQuestionId 5, ExplainValue 1 and Value 0 give a hidden panel.
                    var pnlQuestion = new StackLayout {
                        StyleId = q.QuestionId + "_MainQuestionLayout",
                        Orientation = StackOrientation.Vertical,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        VerticalOptions = LayoutOptions.FillAndExpand,
                        IsVisible = q.ParentQuestionId <= 0 || q.ExplainValue == q.Value
                    };
                    var pnlMain = new StackLayout {
                        StyleId = q.QuestionId + "_QuestionLayout",
                        Orientation = StackOrientation.Horizontal,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        VerticalOptions = LayoutOptions.FillAndExpand,
                        IsVisible = q.ParentQuestionId <= 0 || q.ExplainValue == q.Value,
                    };

                    // Visible only while the current answer equals the answer that needs an
                    // explanation.
                    var pnlExplain = new StackLayout {
                        StyleId = q.QuestionId + "_ExplainLayout",
                        Orientation = StackOrientation.Horizontal,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        VerticalOptions = LayoutOptions.FillAndExpand,
                        IsVisible = q.ExplainValue == q.Value
                    };

                    // Enum.Parse throws on an unknown Type string. The outer catch then stops the
                    // whole build before any control is shown.
                    var qType = (DisclosureQuestionType)Enum.Parse(typeof(DisclosureQuestionType), q.Type);

                    switch (qType) {
                        case DisclosureQuestionType.DataDropdown:
                            // The inner picker's StyleId is the bare question id. BindData uses it
                            // to pick the CustomPicker out of the PickerControl.
                            var picker = new PickerControl(q.Text, "-- Please Select --") { StyleId = q.QuestionId.ToString() };
                            picker.ViewPicker.StyleId = q.QuestionId.ToString();
                            if (q.ValidAnswersList != null) {
                                picker.ViewPicker.BindList(q.ValidAnswersList, "-- Please Select --", va => va.Value);
                            }

                            // Passes the selected display text as details. Save maps that text
                            // back to a numeric key, so the 0 passed here does not decide the
                            // stored Value.
                            picker.ViewPicker.SelectedIndexChanged += (sender, args)
                                => this.Save(q.QuestionId, 0, ((Picker)sender).GetSelectedListItem(string.Empty, "-- Please Select"));
                            pnlMain.Children.Add(picker);
                            break;
                        case DisclosureQuestionType.Text:
                            var entry = new InfoEntryVertical(q.Text, "Answer") { StyleId = q.QuestionId.ToString() };
                            entry.ViewEntry.StyleId = q.QuestionId.ToString();
                            // Saves only when the entry loses focus, with value null and the
                            // trimmed text as details. A null Text becomes an empty string.
                            entry.EditTextUnfocused += (sender, e) => this.Save(q.QuestionId, null, (entry.ViewEntry.Text ?? string.Empty).Trim());
                            pnlMain.Children.Add(entry);
                            pnlMain.Padding = UIHelpers.GetCustomPadding(0, 8, 0, 0);
                            break;
                        case DisclosureQuestionType.YesNo:
                        case DisclosureQuestionType.ProvinceBased: {
                                // The item and its answer button share the StyleId "{id}_{Type}".
                                // BindData matches on it to find the button again.
                                var yesNo = new YesNoQuestionItem(q.Text, false) { StyleId = q.QuestionId + "_" + q.Type };
                                pnlMain.Children.Add(yesNo);
                                yesNo.AnswerButton.StyleId = q.QuestionId + "_" + q.Type;

                                // An ExplainValue of -1 means the question has no explanation
                                // control.
                                if (q.ExplainValue != -1) {
                                    if (q.Type == DisclosureQuestionType.ProvinceBased.ToString()) {
                                        // A province-based explanation is a location picker bound
                                        // to the store's Locations. Its selected name goes to
                                        // Save, which turns it into a location key.
                                        var location = new PickerControl(q.Text, "-- Please Select --") { StyleId = q.QuestionId + "_Explain" };
                                        location.ViewPicker.StyleId = q.QuestionId.ToString();
                                        location.ViewPicker.BindList(DiskCache.AppraisalLookups.Content.Locations, "-- Please Select --", k => k.Value);
                                        location.ViewPicker.SelectedIndexChanged += (sender, args)
                                            => this.Save(q.QuestionId, null, ((Picker)sender).GetSelectedListItem(string.Empty, "-- Please Select"));
                                        pnlExplain.Children.Add(location);
                                    } else {
                                        // The prompt uses the YesNoNAEnum member name of
                                        // ExplainValue.
                                        var explainTextBox = new InfoEntryVertical("If " + ((YesNoNAEnum)q.ExplainValue).ToString() + ", explain:", "Answer") { StyleId = q.QuestionId + "_Explain" };
                                        explainTextBox.ViewEntry.StyleId = q.QuestionId.ToString();
                                        explainTextBox.EditTextUnfocused += (sender, e) => this.Save(q.QuestionId, null, (explainTextBox.ViewEntry.Text ?? string.Empty).Trim());
                                        pnlExplain.Children.Add(explainTextBox);
                                    }
                                }

                                // Yes saves 1 and No saves 0, with details null. Save therefore
                                // also sets Details and AnswerDetailText to null for YesNo
                                // questions, and sets AnswerDetailText to null and Details to "-1"
                                // for ProvinceBased questions.
                                yesNo.AnswerButton.YesClicked += (sender, args) => this.Save(q.QuestionId, 1);
                                yesNo.AnswerButton.NoClicked += (sender, args) => this.Save(q.QuestionId, 0);
                                break;
                            }
                        // A label plus Yes, No and N/A buttons. Their StyleIds end in "_Yes",
                        // "_No" and "_N/A", which BindData uses to find them, and they store the
                        // values 1, 0 and 2.
                        case DisclosureQuestionType.YesNoNa: {
                                pnlMain.Children.Add(
                                    UIHelpers.Label(
                                        q.Text,
                                        LayoutOptions.FillAndExpand,
                                        LayoutOptions.StartAndExpand,
                                        fontScale: 1));

                                var btnYes = UIHelpers.PaddedButton("Yes", true, false, $"{q.QuestionId}_Yes");
                                btnYes.VerticalOptions = LayoutOptions.Center;
                                var btnNo = UIHelpers.PaddedButton("No", true, false, $"{q.QuestionId}_No");
                                btnNo.VerticalOptions = LayoutOptions.Center;

                                var btnNa = qType == DisclosureQuestionType.YesNoNa ? UIHelpers.PaddedButton("N/A", true, false, $"{q.QuestionId}_N/A") : null;
                                if (btnNa != null) {
                                    btnNa.VerticalOptions = LayoutOptions.Center;
                                }

                                // Each button saves its value and then recolours all three buttons
                                // of this question.
                                btnYes.Clicked += (sender, args) => this.DisclosureButtonClick(q.QuestionId, btnYes, btnNo, btnNa, 1);
                                btnNo.Clicked += (sender, args) => this.DisclosureButtonClick(q.QuestionId, btnYes, btnNo, btnNa, 0);
                                pnlMain.Children.Add(btnYes);
                                pnlMain.Children.Add(btnNo);

                                if (btnNa != null) {
                                    btnNa.Clicked += (sender, args) => this.DisclosureButtonClick(q.QuestionId, btnYes, btnNo, btnNa, 2);
                                    pnlMain.Children.Add(btnNa);
                                }

                                if (q.ExplainValue != -1) {
                                    var explainTextBox = new InfoEntryVertical("If " + ((YesNoNAEnum)q.ExplainValue).ToString() + ", explain:", "Answer") { StyleId = q.QuestionId + "_Explain" };
                                    explainTextBox.ViewEntry.StyleId = q.QuestionId.ToString();
                                    explainTextBox.EditTextUnfocused += (sender, e) => this.Save(q.QuestionId, null, (explainTextBox.ViewEntry.Text ?? string.Empty).Trim());
                                    pnlExplain.Children.Add(explainTextBox);
                                }

                                break;
                            }
                    }

                    // A child question's main panel gets its visibility from ShouldBeVisible
                    // against its parent, replacing the value set above, and is indented 10 on the
                    // left. Single throws if the parent id is missing or duplicated, which stops
                    // the build.
                    if (q.ParentQuestionId > 0) {
                        DisclosureQuestion parentQuestion = lstQuestions.Single(pq => pq.QuestionId == q.ParentQuestionId);
                        pnlMain.IsVisible = q.ShouldBeVisible(parentQuestion);
                        pnlMain.Padding = UIHelpers.GetCustomPadding(10, 0, 0, 0);
                    }

                    pnlQuestion.Children.Add(pnlMain);
                    // The explain panel is attached only when it holds a control.
                    if (pnlExplain.Children.Any()) {
                        pnlQuestion.Children.Add(pnlExplain);
                    }

                    this.questionControls.Add(q.QuestionId, pnlQuestion);
                }

                this.btnDefaultValues = UIHelpers.PaddedButton("Default Values");
                this.btnDefaultValues.HorizontalOptions = LayoutOptions.StartAndExpand;
                this.btnDefaultValues.Clicked += this.btnDefaultValues_Clicked;

                // All layout changes are made on the main thread between BatchBegin and
                // BatchCommit. The page is cleared first, so a repeated call replaces the old
                // controls instead of appending to them.
                Device.BeginInvokeOnMainThread(() => {
                    try {
                        this.BatchBegin();
                        this.mainLayout.Children.Clear();
                        this.mainLayout.Children.Add(
                            new TextView {
                                Text = "Disclosures",
                                TextColor = Colours.HeaderColor,
                                HorizontalOptions = LayoutOptions.StartAndExpand,
                                FontSize = Dimensions.LabelSizeTimes2
                            });
                        this.mainLayout.Children.Add(this.btnDefaultValues);

                        // Question panels follow the enumeration order of questionControls, after
                        // the header and the Default Values button.
                        foreach (KeyValuePair<long, StackLayout> pnlQuestion in this.questionControls) {
                            this.mainLayout.Children.Add(pnlQuestion.Value);
                        }

                        this.BatchCommit();
                    } catch (Exception ex) {
                        DiskCache.LogError(ex, "Disclosures.SetupControls() mainInvoke");
                    }
                });
            } catch (Exception ex) {
                DiskCache.LogError(ex, "Disclosures.SetupControls()");
            }
        }

        /// <summary>
        /// Runs after SetupControls. Reads each control's current state on the calling thread, but
        /// defers every write to a control into one posted main-thread pass.
        /// </summary>
        private void BindData() {
            try {
                // While this flag is set, Save() writes nothing to the edit cache. Filling pickers
                // and entries below can raise their change events, which route to Save. The flag
                // is cleared on the main thread, after the queued actions and
                // InitializeChildren have run, or at once when binding fails.
                this.IsBinding = true;
                // A vehicle with no disclosures gets the store's question list, which is saved in
                // the background straight away.
                if (this.vehicle.Disclosures == null) {
                    this.vehicle.Disclosures = DiskCache.AppraisalLookups.Content.StoreDisclosureQuestions;
                    Task.Run(
                        () => {
                            DiskCache.VehicleEditCache.SaveDisclosures(this.vehicle);
                        });
                }

                // Keyed by id, type and text. Explain actions add the "_esplain" suffix so they do
                // not clash with the main action for the same question. A duplicate key throws and
                // is caught by the outer catch.
                var toInvokeOnMainThread = new Dictionary<string, Action>();
                foreach (DisclosureQuestion q in this.vehicle.Disclosures.OrderBy(d => d.Ordinal)) {
                    StackLayout pnlQuestion = Find<StackLayout>(this.questionControls[q.QuestionId], $"{q.QuestionId}_QuestionLayout");
                    // Questions with ExplainValue -1 have no explain control, so no lookup is made
                    // for them.
                    StackLayout pnlExplain = q.ExplainValue == -1 ? null : Find<StackLayout>(this.questionControls[q.QuestionId], $"{q.QuestionId}_ExplainLayout");
                    var qType = (DisclosureQuestionType)Enum.Parse(typeof(DisclosureQuestionType), q.Type);
                    switch (qType) {
                        case DisclosureQuestionType.DataDropdown:
                            // Depends on how PickerControl is built inside: its first child is a
                            // Grid whose first child is a StackLayout holding the CustomPicker. A
                            // change in that structure makes these casts throw.
                            var pickerLayout = (StackLayout)((Grid)Find<PickerControl>(pnlQuestion, q.QuestionId.ToString()).Children.FirstOrDefault()).Children.FirstOrDefault();
                            var item = (CustomPicker)pickerLayout.Children.Single(c => c.StyleId == q.QuestionId.ToString());
                            var itemToSelect = default(string);
                            // Maps the stored numeric Value to the display text of the matching
                            // key. For example, Value 3 with the entry ("3", "B") selects "B".
                            // When no key matches, the list is rebound but nothing is selected.
                            if (q.ValidAnswersList != null && q.ValidAnswersList.Any(v => v.Key == q.Value.ToString())) {
                                itemToSelect = q.ValidAnswersList.First(v => v.Key == q.Value.ToString()).Value;
                            }

                            List<KeyValuePair<string, string>> itemList = q.ValidAnswersList ?? new List<KeyValuePair<string, string>>();

                            toInvokeOnMainThread.Add(
                                q.QuestionId + q.Type + q.Text,
                                () => {
                                    item.BindList(itemList, "-- Please Select --", va => va.Value);
                                    if (itemToSelect != null) {
                                        item.SetSelectedItem(itemToSelect, i => i.Trim().StartsWith("-- Please Select"));
                                    }
                                });

                            break;
                        case DisclosureQuestionType.Text:
                            var entryLayout = (StackLayout)Find<InfoEntryVertical>(pnlQuestion, q.QuestionId.ToString()).Children.FirstOrDefault();
                            var entry = (EntryWithoutPadding)entryLayout.Children.Single(c => c.StyleId == q.QuestionId.ToString());
                            // The text is read now, while the loop runs. The action writes it
                            // later on the main thread.
                            string toSet = q.Details;
                            toInvokeOnMainThread.Add(q.QuestionId + q.Type + q.Text, () => { entry.Text = toSet; });
                            break;

                        case DisclosureQuestionType.YesNo:
                        case DisclosureQuestionType.ProvinceBased:
                            // When the item has no Grid child, no recolour action is queued for
                            // this question.
                            var yesNoGrid = (Grid)Find<YesNoQuestionItem>(pnlQuestion, $"{q.QuestionId}_{q.Type}").Children.FirstOrDefault();
                            if (yesNoGrid != null) {
                                var yesNoButton = (YesNoChoiceButton)yesNoGrid.Children.Single(c => c.StyleId == q.QuestionId + "_" + q.Type);
                                toInvokeOnMainThread.Add(
                                    q.QuestionId + q.Type + q.Text,
                                    () => { this.RecolourButtons(q.QuestionId, yesNoButton); });
                            }

                            if (q.ExplainValue != -1) {
                                // A YesNo explanation shows the free text in Details. A
                                // ProvinceBased picker shows AnswerDetailText, because Save keeps
                                // the location name there and the location key in Details.
                                if (qType == DisclosureQuestionType.YesNo) {
                                    InfoEntryVertical explain = Find<InfoEntryVertical>(pnlExplain, q.QuestionId + "_Explain");
                                    if (explain != null) {
                                        string textdetails = q.Details ?? string.Empty;
                                        toInvokeOnMainThread.Add(
                                            q.QuestionId + q.Type + q.Text + "_esplain",
                                            () => { explain.ViewEntry.Text = textdetails; });
                                    }
                                } else {
                                    PickerControl explain = Find<PickerControl>(pnlExplain, q.QuestionId + "_Explain");
                                    if (explain != null) {
                                        string locationToSet = q.AnswerDetailText;
                                        toInvokeOnMainThread.Add(
                                            q.QuestionId + q.Type + q.Text + "_esplain",
                                            () => {
                                                explain.ViewPicker.SetSelectedItem(locationToSet, i => i.Trim().StartsWith("-- Please Select"));
                                            });
                                    }
                                }
                            }

                            break;

                        case DisclosureQuestionType.YesNoNa:
                            Button btnYes = Find<Button>(pnlQuestion, q.QuestionId + "_Yes");
                            Button btnNo = Find<Button>(pnlQuestion, q.QuestionId + "_No");
                            Button btnNa = Find<Button>(pnlQuestion, q.QuestionId + "_N/A");
                            toInvokeOnMainThread.Add(
                                q.QuestionId + q.Type + q.Text,
                                () => { this.RecolourButtons(q.QuestionId, btnYes, btnNo, btnNa); });
                            break;
                    }
                }

                // Each queued action runs in its own try, so one failing control does not stop the
                // others. InitializeChildren then sets child and explain visibility for all
                // questions. IsBinding is cleared only after that, so change events raised while
                // binding do not trigger a save.
                Device.BeginInvokeOnMainThread(() => {
                    try {
                        foreach (KeyValuePair<string, Action> action in toInvokeOnMainThread) {
                            try {
                                action.Value.Invoke();
                            } catch (Exception ex) {
                                DiskCache.LogError(ex, "Disclosures.BindData() While trying to run main thread invoke: " + action.Key);
                            }
                        }

                        try {
                            this.InitializeChildren(this.vehicle.Disclosures.ToArray());
                        } catch (Exception ex) {
                            DiskCache.LogError(ex, "Disclosures.BindData(): InitializeChildren()");
                        }

                        this.IsBinding = false;
                    } catch (Exception ex) {
                        DiskCache.LogError(ex, "Disclosures.BindData() invoking actions");
                    }
                });

                // Runs right away on the calling thread. The null-conditional chain passes null
                // when the vehicle has no details or status.
                this.EvaluateVehicleEditability(this.mainLayout, this.vehicle?.Details?.StatusInfo);
            } catch (Exception ex) {
                DiskCache.LogError("Disclosures.BindData()", ex);
                this.IsBinding = false;
            }
        }

        /// <summary>
        /// Works on the given questions and their direct children only. BindData passes every
        /// question, so nested children are handled when their own parent comes up in the array.
        /// Save passes one question, so only that question's children are updated.
        /// </summary>
        private void InitializeChildren(params DisclosureQuestion[] questions) {
            foreach (DisclosureQuestion parent in questions) {
                this.DecideIfExplainControlShouldBeVisible(parent);
                if (parent.ChildQuestionIds != null && parent.ChildQuestionIds.Any()) {
                    foreach (long id in parent.ChildQuestionIds) {
                        // Single throws when a child id is not in the vehicle's list.
                        DisclosureQuestion myQuestion = this.vehicle.Disclosures.Single(d => d.QuestionId == id);
                        var myControls = new[] {
                            this.questionControls[id],
                            Find<StackLayout>(this.questionControls[id], $"{id}_QuestionLayout")
                        };

                        // A child that becomes visible gets its answer filled in.
                        if (myQuestion.ShouldBeVisible(parent)) {
                            switch ((DisclosureQuestionType)Enum.Parse(typeof(DisclosureQuestionType), myQuestion.Type)) {
                                case DisclosureQuestionType.YesNo: {
                                        // An unanswered value (below zero) is replaced by
                                        // DefaultValue. For example, Value -1 with DefaultValue 0
                                        // becomes 0. A null AnswerDetailText or Details falls back
                                        // to AnswerText.
                                        myQuestion.Value = myQuestion.Value < 0 ? myQuestion.DefaultValue : myQuestion.Value;
                                        myQuestion.AnswerDetailText = myQuestion.AnswerDetailText ?? myQuestion.AnswerText;
                                        myQuestion.Details = myQuestion.Details ?? myQuestion.AnswerText;
                                        break;
                                    }
                                case DisclosureQuestionType.YesNoNa: {
                                        myQuestion.Value = myQuestion.Value < 0 ? myQuestion.DefaultValue : myQuestion.Value;
                                        myQuestion.AnswerDetailText = myQuestion.AnswerDetailText ?? myQuestion.AnswerText;
                                        myQuestion.Details = myQuestion.Details ?? myQuestion.AnswerText;
                                        break;
                                    }
                                case DisclosureQuestionType.ProvinceBased: {
                                        myQuestion.Value = myQuestion.Value < 0 ? myQuestion.DefaultValue : myQuestion.Value;
                                        // The answer text comes from the value: 1 gives "Yes", and
                                        // any other value gives "No". Details is cleared.
                                        myQuestion.AnswerText = myQuestion.Value == 1 ? "Yes" : "No";
                                        myQuestion.Details = null;
                                        break;
                                    }

                                case DisclosureQuestionType.DataDropdown: {
                                        break;
                                    }
                            }

                            // The outer panel and the main panel are both switched, because
                            // SetupControls may have hidden either one.
                            foreach (StackLayout c in myControls) {
                                c.IsVisible = true;
                            }
                        } else {
                            foreach (StackLayout c in myControls) {
                                c.IsVisible = false;
                            }
                        }

                        this.DecideIfExplainControlShouldBeVisible(myQuestion);
                    }
                }
            }

            // The offset is read before UpdateChildrenLayout and written back afterwards on the
            // main thread, with no animation, so that shown or hidden panels do not move the
            // scroll position.
            ScrollView scrollView = Find<ScrollView>((this.Content as StackLayout), "Disclosures_ScrollView");
            double scrollToY = scrollView.ScrollY;
            double scrollToX = scrollView.ScrollX;

            this.UpdateChildrenLayout();
            Device.BeginInvokeOnMainThread(
                () => {
                    scrollView.ScrollToAsync(scrollToX, scrollToY, animated: false);
                });
        }

        /// <summary>
        /// Skips the lookup only when the question has no explain answer and no ParentToggleValue.
        /// The panel is visible only when ExplainValue is zero or more and equals Value. For
        /// example, ExplainValue 1 with Value 1 shows it, and Value 0 hides it. ExplainValue -1
        /// with a ParentToggleValue finds the panel but always hides it.
        /// </summary>
        private void DecideIfExplainControlShouldBeVisible(DisclosureQuestion question)
        {
            var pnlExplain = question.ExplainValue < 0 && !question.ParentToggleValue.HasValue
                ? null
                : Find<StackLayout>(this.questionControls[question.QuestionId], $"{question.QuestionId}_ExplainLayout");
            if (pnlExplain != null)
            {
                pnlExplain.IsVisible = question.ExplainValue >= 0 && question.ExplainValue == question.Value;
            }
        }

        /// <summary>
        /// Save runs first, so the recolour posted afterwards reads the value just stored.
        /// </summary>
        private void DisclosureButtonClick(long questionId, Button btnYes, Button btnNo, Button btnNa, int? value, string details = null) {
            var q = this.vehicle.Disclosures.First(q2 => q2.QuestionId == questionId);
            this.Save(q.QuestionId, value, details);

            Device.BeginInvokeOnMainThread(
                () => {
                    try {
                        this.RecolourButtons(questionId, btnYes, btnNo, btnNa);
                    } catch (Exception ex) {
                        DiskCache.LogError(ex, "Disclosures.DisclosureButtonClick({0})", questionId.ToString());
                    }
                });
        }

        /// <summary>
        /// Replaces the vehicle's answers with defaults worked out from the store's locations and
        /// questions, then rebinds. Because BindData sets IsBinding, rebinding causes no saves, so
        /// the defaults are saved here in the background, and the loading indicator is hidden once
        /// that save returns.
        /// </summary>
        private void btnDefaultValues_Clicked(object sender, EventArgs e) {
            try {
                IXBENOApp.ShowLoading(true, "Setting Defaults...");

                this.vehicle.SetDisclosureDefaultAnswers(DiskCache.AppraisalLookups.Content.Locations, DiskCache.AppraisalLookups.Content.StoreDisclosureQuestions);

                this.BindData();
                Task.Run(
                    () => {
                        DiskCache.VehicleEditCache.SaveDisclosures(this.vehicle);
                        IXBENOApp.ShowLoading(false);
                    });
            } catch (Exception ex) {
                DiskCache.LogError(ex, "Disclosures.btnDefaultValues_Clicked");
            }
        }

        /// <summary>
        /// Each button's colour depends on whether its value (Yes 1, No 0, N/A 2) is the stored
        /// answer. The N/A button is optional.
        /// </summary>
        private void RecolourButtons(long questionId, Button btnYes, Button btnNo, Button btnNa) {
            try {
                DisclosureQuestion q = this.vehicle.Disclosures.First(q2 => q2.QuestionId == questionId);
                btnYes.BackgroundColor = GetButtonBackgroundColour(q, 1);
                btnNo.BackgroundColor = GetButtonBackgroundColour(q, 0);
                if (btnNa != null) {
                    btnNa.BackgroundColor = GetButtonBackgroundColour(q, 2);
                }
            } catch (Exception ex) {
                DiskCache.LogError(ex, "Disclosures:RecolourButtons (" + questionId + ")");
            }
        }

        private void RecolourButtons(long questionId, YesNoChoiceButton yesNoButton) {
            try {
                DisclosureQuestion q = this.vehicle.Disclosures.First(q2 => q2.QuestionId == questionId);
                // Selected only for the value 1. Zero and unanswered both show as not selected.
                yesNoButton.Selected = q.Value == 1;
            } catch (Exception ex) {
                DiskCache.LogError(ex, "Disclosures:RecolourButtons (" + questionId + ")");
            }
        }

        /// <summary>
        /// The second argument is true only for the button whose value equals a non-negative stored
        /// answer. The third argument says whether the stored answer equals the default. For
        /// example, Value 0 with DefaultValue 0 highlights No with the default flag set, while Yes
        /// is not highlighted and gets the same flag. Black is returned if the helper throws.
        /// </summary>
        private static Color GetButtonBackgroundColour(DisclosureQuestion q, int myValue) {
            try {
                return UIHelpers.HighlightedBackgroundColour(typeof(Button), q.Value >= 0 && q.Value == myValue, q.Value == q.DefaultValue);
            } catch (Exception ex) {
                DiskCache.LogError(ex, "Disclosures:GetButtonBackgoundColour(" + q.QuestionId + ", value: " + myValue + ")");
            }

            return Color.Black;
        }

        /// <summary>
        /// Updates one model question from a control event, refreshes the visibility that depends
        /// on it, then persists. Value changes only when a value is passed. Details is always
        /// overwritten, including with null. Any exception, such as an unknown id, is logged and
        /// nothing is saved.
        /// </summary>
        private void Save(long questionId, int? value, string details = null) {
            try {
                DisclosureQuestion q = this.vehicle.Disclosures.First(q2 => q2.QuestionId == questionId);

                if (value != null) {
                    q.Value = value.Value;
                }
                
                q.Details = details;

                var qType = (DisclosureQuestionType)Enum.Parse(typeof(DisclosureQuestionType), q.Type);
                switch (qType) {
                    case DisclosureQuestionType.YesNo:
                    case DisclosureQuestionType.YesNoNa:
                        if (value != null) {
                            // Answer text is regenerated only when a new value was passed, so
                            // edits to the explanation text keep the current answer text.
                            q.AnswerText = q.GetAnswerText();
                        }
                        
                        q.AnswerDetailText = details;
                        q.Details = details;
                        break;
                    case DisclosureQuestionType.Text:
                        // Free text has no numeric value, so Value is set to -1 and the trimmed
                        // text becomes both answer texts.
                        q.Value = -1;
                        q.AnswerText = q.AnswerDetailText = q.Details;
                        break;
                    case DisclosureQuestionType.DataDropdown:
                        q.Details = null;
                        q.AnswerText = details;
                        int qValue = 0;
                        // The display text is matched case-insensitively against ValidAnswersList
                        // values, and the matching key is parsed. For example, "b" with the entry
                        // ("3", "B") gives Value 3. No match, the placeholder or a non-numeric key
                        // leaves Value at 0.
                        if (!string.IsNullOrEmpty(details) && q.ValidAnswersList != null && q.ValidAnswersList.Any(v => v.Value.ToLower() == details.ToLower())) {
                            int.TryParse(q.ValidAnswersList.First(v => v.Value.ToLower() == details.ToLower()).Key, out qValue);
                        }

                        q.Value = qValue;
                        break;
                    case DisclosureQuestionType.ProvinceBased: {
                            if (value != null) {
                                q.AnswerText = value == 1 ? "Yes" : "No";
                            }

                            // The location name is matched case-insensitively against Locations.
                            // No name or no match gives -1.
                            int qlocId = -1;
                            if (!string.IsNullOrEmpty(details) && DiskCache.AppraisalLookups.Content.Locations != null && DiskCache.AppraisalLookups.Content.Locations.Any(v => v.Value.ToLower() == details.ToLower())) {
                                qlocId = DiskCache.AppraisalLookups.Content.Locations.First(v => v.Value.ToLower() == details.ToLower()).Key;
                            }

                            // The name (set into Details above) moves to AnswerDetailText, and
                            // Details then holds the location key as text. For example, key 7
                            // gives "7".
                            q.AnswerDetailText = q.Details;
                            q.Details = qlocId.ToString();
                            break;
                        }
                }

                // Re-evaluates this question's explain panel and its direct children before the
                // save is started.
                this.InitializeChildren(q);
                this.Save();
            } catch (Exception ex) {
                DiskCache.LogError(ex, "Disclosures:Save (" + questionId + ", value: " + value + ", details: " + (details ?? "null") + ")");
            }
        }

        /// <summary>
        /// Each call starts its own fire-and-forget task that writes the whole vehicle's
        /// disclosures.
        /// </summary>
        private void Save() {
            if (!this.IsBinding) {
                Task.Run(() => { DiskCache.VehicleEditCache.SaveDisclosures(this.vehicle); });
            }
        }

        /// <summary>
        /// Returns the question id as a string mapped to that question's text, one entry per
        /// invalid answer reported by the vehicle. Add throws on a repeated id and Single throws on
        /// a missing one. Either error is logged, and the entries added before it are still
        /// returned.
        /// </summary>
        public override Dictionary<string, string> GetInvalidData() {
            var lstRetVal = new Dictionary<string, string>();
            try {
                List<long> lstInvalidQuestions = this.vehicle.GetInvalidDisclosureQuestionAnswers(DiskCache.AppraisalLookups.Content.Locations);
                foreach (long invalidQuestionId in lstInvalidQuestions) {
                    lstRetVal.Add(invalidQuestionId.ToString(), this.vehicle.Disclosures.Single(d => d.QuestionId == invalidQuestionId).Text);
                }
            }
            catch (Exception ex) {
                DiskCache.LogError(ex, "VehicleDetails.GetInvalidData()");
            }

            return lstRetVal;
        }
    }
}
