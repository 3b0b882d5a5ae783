/*
 * These tests drive the app through its screens and check that disclosure answers and inspection
 * choices made on the phone end up in the vehicle files the service keeps. OnTheService writes a
 * vehicle's JSON file into the harness's store folder before anyone logs in. Open then launches
 * the app, logs in and taps that vehicle. Stored parses the service's files back, so assertions
 * can poll them through Harness.Eventually. AllSent waits for the push queue to empty before a
 * test leaves its using block, and the last test calls the Vehicle validation and default methods
 * directly, with no screen involved.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AndroidStandIn;
using IXBENO.Mobile;
using IXBENO.Mobile.Service.Models.Vehicle;
using Xamarin.Forms;
using Xunit;

namespace IXBENO.Tests
{
	public class InspectionTests
	{
		/// <summary>A vehicle appraised earlier: on the service before the user logs in, its details complete and its
		/// customer named, with no disclosures, inspection or photos yet.</summary>
		internal static Vehicle OnTheService(Harness h, long liveInventoryId, string firstName, string lastName, Action<Vehicle> with = null)
		{
			// Each call gets a new MobileGuid and complete details, but leaves Disclosures, the
			// inspections and VehiclePhotos unset, so the app sees nothing answered yet.
			var vehicle = new Vehicle
			{
				MobileGuid = Guid.NewGuid().ToString(),
				LiveInventoryId = liveInventoryId,
				Customer = new Customer { FirstName = firstName, LastName = lastName },
				Details = new VehicleDetails
				{
					ServerCreatedDate = DateTime.Now,
					Vin = "2HGFE2F56TH000001",
					Year = 2026, Make = "Honda", Model = "Civic", SelectedTrimStyle = "LX Sedan", SelectedTransmission = "CVT",
					ExteriorColour = "White", InteriorColour = "Black", Upholstery = "Cloth", Mileage = 12000, MileageUnit = "KM",
					Equipment = new List<string>(),
					UpsellQuestions = new UpsellQuestions
					{
						PaintProtected = false, InteriorProtected = false, NonSmokerVehicle = true, ServiceRecordsProvided = false,
						VehicleManual = true, HasRegisteredLien = false, HasExtendedWarranty = false, HasRustProofing = false,
						NumberOfKeyFobs = 1, NumberOfKeys = 2, NavigationCdAvailable = 0
					}
				}
			};
			// The callback runs before the file is written, so whatever it sets, such as older
			// disclosure answers, is part of what the service holds from the start.
			with?.Invoke(vehicle);
			// The layout is Store/vehicles/StoreId/LiveInventoryId.json; the VIN test that
			// rewrites 700031.json relies on the same path.
			var folder = Path.Combine(h.Store, "vehicles", Harness.StoreId.ToString());
			// CreateDirectory does nothing if the folder already exists, so several vehicles
			// seeded in one test share it.
			Directory.CreateDirectory(folder);
			// The file is named by LiveInventoryId alone, so seeding the same id twice replaces
			// the first vehicle.
			File.WriteAllText(Path.Combine(folder, liveInventoryId + ".json"), vehicle.ToJson());
			return vehicle;
		}

		/// <summary>The user logs in and opens the vehicle from the appraisal list, once the tabs have the store's data.</summary>
		internal static void Open(Harness h, Vehicle vehicle)
		{
			h.Launch();
			h.Login();
			// The check reads page content, so it runs on the UI thread; it passes only once the
			// Disclosures page's scroll view holds at least one question, meaning the store's
			// questions have reached the tabs.
			Harness.Eventually(() => Phone.RunOnUiThread(() =>
				IXBENOApp.PAGE_DISCLOSURES.Content is StackLayout s && s.Children.OfType<ScrollView>().Single().Content is StackLayout questions && questions.Children.Count > 0));
			// The quotes make the commands take the whole name, spaces included, as one target.
			var name = "\"" + vehicle.Customer.FirstName + " " + vehicle.Customer.LastName + "\"";
			// with no photos yet it opens on the Photos tab
			h.Do("wait " + name, "tap " + name, "wait Photos");
		}

		/// <summary>The vehicle as the service holds it; null while the service is writing its file.</summary>
		internal static Vehicle Stored(Harness h, Vehicle vehicle)
		{
			try
			{
				// SingleOrDefault gives null when no file has this id, and v?. skips entries that
				// came back null.
				return h.StoredVehicles().SingleOrDefault(v => v?.LiveInventoryId == vehicle.LiveInventoryId);
			}
			catch (Newtonsoft.Json.JsonException)
			{
				// A file caught half-written fails to parse, and returning null lets the caller's
				// Eventually simply poll again.
				return null;
			}
		}

		/// <summary>Waits until the upload queue has sent everything, so no upload of this test is left running.</summary>
		internal static void AllSent() => Harness.Eventually(() => !DiskCache.VehiclePushQueue.Any());

		[Fact]
		public void DisclosuresAnsweredReachTheService()
		{
			using (var h = new Harness())
			{
				var vehicle = OnTheService(h, 600101, "Ada", "Brook");
				// The older vehicle already holds answers to questions 6 and 99; the later block
				// treats 99 as a question the store no longer asks.
				var older = OnTheService(h, 600105, "Kit", "Lowe", v => v.Disclosures = new List<DisclosureQuestion> { Question(6, "Text"), Question(99, "YesNo") });
				Open(h, vehicle);
				// A target such as "1_YesNo>yes_disabled.png" names the image inside that
				// question's row; typing into "1_Explain>1" fills the explanation box that the Yes
				// answer needs.
				h.Do("swipe Disclosures", "wait 1_YesNo",
					"tap \"1_YesNo>yes_disabled.png\"", "type \"1_Explain>1\" Rear bumper repainted",
					"tap \"2_ProvinceBased>no_enabled.png\"",
					"tap 3_N/A",
					"tap \"4_YesNo>yes_disabled.png\"",
					"pick 5 Two",
					"type 6 Second set of keys lost");

				// Polls for the last answer typed; AllSent then waits out any uploads still
				// queued, so the file is read once, complete.
				Harness.Eventually(() => Stored(h, vehicle)?.Disclosures?.SingleOrDefault(d => d.QuestionId == 6)?.Details == "Second set of keys lost");
				AllSent();
				// ToDictionary throws on a repeated QuestionId, so this also checks that each
				// question is stored only once.
				var answers = Stored(h, vehicle).Disclosures.ToDictionary(d => d.QuestionId);
				// Worked mapping: Yes is Value 1 with the explanation in Details, No in question 2
				// is 0, N/A in question 3 is 2 with AnswerText "Not Applicable", and picking "Two"
				// in question 5 stores 2.
				Assert.Equal(1, answers[1].Value);
				Assert.Equal("Rear bumper repainted", answers[1].Details);
				Assert.Equal(0, answers[2].Value);
				Assert.Equal(2, answers[3].Value);
				Assert.Equal("Not Applicable", answers[3].AnswerText);
				Assert.Equal(1, answers[4].Value);
				Assert.Equal(2, answers[5].Value);
				// An empty result means the page finds every shown question acceptably answered.
				Assert.Empty(Phone.RunOnUiThread(() => IXBENOApp.PAGE_DISCLOSURES.GetInvalidData()));

				// a vehicle answered against a question that the store has since dropped: the others are still saved
				h.Do("back", "wait \"Kit Lowe\"", "tap \"Kit Lowe\"", "wait Photos", "swipe Disclosures", "wait 1_YesNo", "type 6 Manual missing");
				// Question 6 of the older vehicle is saved even though that vehicle still carries
				// question 99.
				Harness.Eventually(() => Stored(h, older)?.Disclosures?.Single(d => d.QuestionId == 6).Details == "Manual missing");
				AllSent();
			}
		}

		[Fact]
		public void AnInspectionChoiceReachesTheService()
		{
			using (var h = new Harness())
			{
				// its tires were inspected before, with no conditions stored, beside an item that this app has no button for
				var vehicle = OnTheService(h, 600102, "Cy", "Dale", v => v.MechanicalInspection = new List<MechanicalInspectionDetail> { new MechanicalInspectionDetail
					{ Type = "Tires", OptionalExtraChoices = new[] { "Overall Condition", "Type" }.Select(g => new MechanicalInspectionOptionalExtraChoice { ControlGroup = g }).ToList() },
					new MechanicalInspectionDetail { Type = "Wipers" } });
				Open(h, vehicle);
				// "pick Clean Major repair" moves the upholstery picker from Clean to "Major
				// repair", which is stored as "Major_repair".
				h.Do("swipe InspectionXaml", "tap Upholstery_Front", "pick Clean Major repair", "tap \"SAVE & CLOSE\"", "tap btnExterior", "tap Drivers_Side_Front_Door");
				// the user goes into the comments of a panel that has none and leaves without typing
				Phone.RunOnUiThread(() =>
				{
					// The panel's dialog is the last page on the modal stack, and Single requires
					// it to hold exactly one Entry, the comments box.
					var comments = VehicleListTests.All(Application.Current.MainPage.Navigation.ModalStack.Last()).OfType<Entry>().Single();
					// Setting IsFocused through the renderer key acts like a user entering the
					// box; the next line leaves it again with nothing typed.
					comments.SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, true);
					comments.SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, false);
				});
				// On the tires panel, Worn is a condition, while Pass_safety and Snow are choices
				// in the "Overall Condition" and "Type" groups.
				h.Do("tap \"SAVE & CLOSE\"", "tap btnMechanical", "tap Tires", "tap Tires_Worn", "tap Tires_Pass_safety", "tap Tires_Snow", "tap \"SAVE & CLOSE\"");

				// Waits on Tires_Snow, the last choice tapped, before AllSent lets the remaining
				// uploads finish.
				Harness.Eventually(() => Stored(h, vehicle)?.MechanicalInspection?.Single(m => m.Type == "Tires").OptionalExtraChoices.Any(c => c.Selected == "Tires_Snow") == true);
				AllSent();
				var stored = Stored(h, vehicle);
				Assert.Equal("Major_repair", stored.InteriorInspection.Single(i => i.Type == "Upholstery_Front").State);
				var tires = stored.MechanicalInspection.Single(m => m.Type == "Tires");
				// Only Worn lands in Conditions; the two group choices go into
				// OptionalExtraChoices instead.
				Assert.Equal(new[] { "Tires_Worn" }, tires.Conditions);
				// the group the store's lookups hold, which the Disposition tab reads too
				Assert.Equal("Tires_Pass_safety", tires.OptionalExtraChoices.Single(c => c.ControlGroup == "Overall Condition").Selected);
				// Each group keeps its own Selected value, so the tire type does not overwrite the
				// overall condition.
				Assert.Equal("Tires_Snow", tires.OptionalExtraChoices.Single(c => c.ControlGroup == "Type").Selected);
			}
		}

		[Fact]
		public void AVehicleOpenedAfterAnotherGetsItsOwnBlankDisclosuresAndInspection()
		{
			using (var h = new Harness())
			{
				// Both vehicles are seeded before login, so both appear in the appraisal list.
				var first = OnTheService(h, 600103, "Hal", "Ives");
				var second = OnTheService(h, 600104, "Ivy", "Jones");
				Open(h, first);
				// Swiping through to Disposition after the inspection change leaves every tab of
				// the first vehicle visited.
				h.Do("swipe Disclosures", "wait 1_YesNo", "type 6 Spare tire missing",
					"swipe InspectionXaml", "wait Upholstery_Front", "tap Carpet_Rear", "pick Clean Minor repair", "tap \"SAVE & CLOSE\"", "swipe Disposition");
				// The is-pattern both rejects a null read and names the parsed vehicle for the
				// checks that follow.
				Harness.Eventually(() => Stored(h, first) is Vehicle v && v.Disclosures?.Single(d => d.QuestionId == 6).Details == "Spare tire missing"
					&& v.InteriorInspection?.Single(i => i.Type == "Carpet_Rear").State == "Minor_repair");
				AllSent();

				// The second vehicle's tabs are visited in the same order but nothing is answered.
				h.Do("back", "wait \"Ivy Jones\"", "tap \"Ivy Jones\"", "wait Photos", "swipe Disclosures", "wait 1_YesNo", "swipe InspectionXaml", "swipe Disposition");
				// Visiting the tabs is enough to give the second vehicle stored disclosures and
				// interior inspection lists.
				Harness.Eventually(() => Stored(h, second) is Vehicle v && v.Disclosures != null && v.InteriorInspection != null);
				AllSent();
				var stored = Stored(h, second);
				// None of the first vehicle's answers leak into the second: every Details is null
				// and every interior item is still Clean.
				Assert.All(stored.Disclosures, d => Assert.Null(d.Details));
				Assert.All(stored.InteriorInspection, i => Assert.Equal("Clean", i.State));
				// Opening the second vehicle leaves the first one's saved answer untouched.
				Assert.Equal("Spare tire missing", Stored(h, first).Disclosures.Single(d => d.QuestionId == 6).Details);
			}
		}

		/// <summary>
		/// Value -1 marks a question as unanswered. Text questions default to -1 with the string
		/// "None", and the others default to 0. Ordinal follows the id, and only DataDropdown
		/// questions get valid answers, "0" for None and "3" for Three.
		/// </summary>
		static DisclosureQuestion Question(long id, string type, int explainValue = -1, long parent = -1, int? toggle = null) => new DisclosureQuestion
		{
			QuestionId = id, Type = type, Text = "Q" + id, Ordinal = (int)id, Value = -1, DefaultValue = type == "Text" ? -1 : 0,
			DefaultStringValue = type == "Text" ? "None" : null, ExplainValue = explainValue, ParentQuestionId = parent, ParentToggleValue = toggle,
			ValidAnswersList = type == "DataDropdown" ? new List<KeyValuePair<string, string>> { new KeyValuePair<string, string>("0", "None"), new KeyValuePair<string, string>("3", "Three") } : null
		};

		[Fact]
		public void DisclosureAnswersAreValidOnceAnsweredAndDefaultsAnswerThemAll()
		{
			// The only known location is key 7, "Ontario", which is what a province-based Yes
			// answer is checked against.
			var locations = new List<KeyValuePair<int, string>> { new KeyValuePair<int, string>(7, "Ontario") };
			var vehicle = new Vehicle
			{
				Disclosures = new List<DisclosureQuestion>
				{
					Question(1, "YesNo", explainValue: 1), Question(2, "ProvinceBased", explainValue: 1), Question(3, "YesNoNa"),
					Question(4, "DataDropdown"), Question(5, "Text"), Question(6, "YesNo", parent: 1, toggle: 1)
				}
			};
			// unanswered: all of them, the child too while its parent has no answer
			Assert.Equal(new long[] { 1, 2, 3, 4, 5, 6 }, vehicle.GetInvalidDisclosureQuestionAnswers(locations));

			// Question 6 is the child of question 1 and is shown when question 1's Value is 1.
			var q = vehicle.Disclosures.ToDictionary(d => d.QuestionId);
			q[1].Value = 1;                                       // Yes needs its explanation
			q[2].Value = 1; q[2].AnswerDetailText = "Nowhere";    // Yes needs a known location
			q[3].Value = 2;                                       // N/A is an answer here
			q[4].Value = 3;
			q[5].Details = "  ";
			q[6].Value = 0;
			// Questions 1 (Yes with no explanation), 2 ("Nowhere" is not a known location) and 5
			// (whitespace only) fail. N/A for question 3, dropdown value 3 and the child's 0 all
			// pass.
			Assert.Equal(new long[] { 1, 2, 5 }, vehicle.GetInvalidDisclosureQuestionAnswers(locations));

			q[1].Details = "Hail damage";
			q[2].AnswerDetailText = "Ontario";
			q[5].Details = "Nothing else";
			// Once the explanation, a known location and real text are supplied, nothing is
			// invalid.
			Assert.Empty(vehicle.GetInvalidDisclosureQuestionAnswers(locations));

			var fresh = new Vehicle();
			// The three questions are filled with their defaults: No (0) for both Yes/No kinds and
			// "None" for text. Since question 1's ExplainValue is 1, a No needs no explanation.
			fresh.SetDisclosureDefaultAnswers(locations, new List<DisclosureQuestion> { Question(1, "YesNo", explainValue: 1), Question(3, "YesNoNa"), Question(5, "Text") });
			Assert.Empty(fresh.GetInvalidDisclosureQuestionAnswers(locations));
			Assert.Equal("No", fresh.Disclosures[0].AnswerText);
		}
	}
}
