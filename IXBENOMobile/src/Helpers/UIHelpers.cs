/*
 * Static helpers that hold the app's palette and give colours by control type, build labels,
 * buttons and padding scaled through Dimension, fill and read Pickers, read embedded text
 * resources, and switch controls on or off by vehicle status. Pickers can hold a placeholder item
 * at index 0; GetList and BindList add it, and GetSelectedListItem recognises it by its prefix.
 * Button lists keep no separate selection state. SetSelectButtonValue encodes selection as the
 * background colour, and GetButtonListSelectedItem finds the selected button by comparing that
 * colour again, so both must use SelectedBackgroundColour.
 */
using static IXBENO.Mobile.Injection;
using IXBENO.Mobile.CustomControls;
using IXBENO.Mobile.Pages;
using IXBENO.Mobile.Service.Models.Vehicle;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Xamarin.Forms;

namespace IXBENO.Mobile.Helpers
{
    public static partial class UIHelpers
    {

        #region Color Variables

        /// <summary>
        /// These are mutable static fields, not readonly, so a reassignment anywhere changes every
        /// later use across the app.
        /// </summary>
        public static Color GreenColor = Color.FromHex("#6dbb07");
        public static Color UpsellSeparatorColor = Color.FromHex("#ccced3");
        /// <summary>
        /// The hex strings are kept as well because EditTextInputColor and PlaceHolderColor below
        /// are built from them.
        /// </summary>
        public static string EditTextInputColorString = "#000000";
        public static string PlaceHolderColorString = "#b9b9b9";
        public static Color TitleHintColor = Color.FromHex("#666666");
        /// <summary>
        /// Static initializers run in textual order, so EditTextInputColorString must stay declared
        /// above this line or it would be read before it is assigned.
        /// </summary>
        public static Color EditTextInputColor = Color.FromHex(EditTextInputColorString);
        public static Color PlaceHolderColor = Color.FromHex(PlaceHolderColorString);
        public static Color BlueColor = Color.FromHex("#1c4780");
        public static Color GrayColor = Color.FromHex("#a8a8a8");
        public static Color VehicleDetailsFrameColor = Color.FromHex("#d6d8db");
        public static Color ListCellElementColor = Color.FromHex("#adb3b6");
        public static Color ListCellItemBackgroundColor = Color.White;
        public static Color HeaderColor = Color.FromHex("#babcbf");
        public static Color SelectedItemColor = Color.FromHex("#a4db2f");
        /// <summary>
        /// Eight hex digits are read as ARGB, so this is black at alpha D9, about 85% opaque.
        /// </summary>
        public static Color PopupBackgroundColor = Color.FromHex("#D9000000");

        #endregion

        #region Image Sources
        /// <summary>
        /// Each getter builds a new FileImageSource on every access, so no two callers share an
        /// instance.
        /// </summary>
        public static FileImageSource ImgVinSource { get { return new FileImageSource { File = "scan_bar_code.png" }; } }
        public static FileImageSource ImgSwipeRightSource { get { return new FileImageSource { File = "swiperight.png" }; } }
        public static FileImageSource ImgSwipeLeftSource { get { return new FileImageSource { File = "swipeleft.png" }; } }
        public static FileImageSource ImgIXBENOLogo { get { return new FileImageSource { File = "IXBENOLogo.png" }; } }
        public static FileImageSource UserNameIcon { get { return new FileImageSource { File = "user.png" }; } }
        public static FileImageSource PasswordIcon { get { return new FileImageSource { File = "password.png" }; } }

        #endregion
        public static string BuildInfo
        {
            get
            {
                // A missing resource gives an empty string, so the result is then just "Build - ".
                var buildText = GetResourceContent("IXBENO.Mobile.BuildDate.txt");
                return String.Format("Build - {0}", buildText);
            }
        }
        /// <summary>
        /// The item "-1" means "pick the default": the single item matching defaultItemPredicate is
        /// selected. If no item matches, nothing is added and SelectedIndex is left as it was. Any
        /// other non-null item that is not in the list is appended and selected, e.g. items [A,B]
        /// with item "C" gives [A,B,C] and SelectedIndex 2.
        /// </summary>
        public static void SetSelectedItem(this Picker lst, string item, Func<string, bool> defaultItemPredicate)
        {
            var itemFinal = item;
            if (item == "-1" && lst.Items.Any(defaultItemPredicate))
            {
                // Any above guarantees at least one match, but Single throws if more than one item
                // satisfies the predicate.
                itemFinal = lst.Items.Single(defaultItemPredicate);
            }

            if (item != null && item != "-1" && !lst.Items.Contains(itemFinal))
            {
                lst.Items.Add(itemFinal);
            }

            // The first equal item wins. If none is equal, SelectedIndex keeps its previous value.
            for (var x = 0; x < lst.Items.Count; x++)
            {
                if (lst.Items[x] == itemFinal)
                {
                    lst.SelectedIndex = x;
                    break;
                }
            }
        }
        /// <summary>
        /// data is enumerated twice. With data {A,B} and default "Select", the items become
        /// [Select,A,B] and nothing is selected. With default "B", the items become [A,B] and index
        /// 1 is selected.
        /// </summary>
        public static void BindList<T>(this Picker picker, IEnumerable<T> data, string defaultItem)
        {
            picker.Items.Clear();
            bool found = false;
            foreach (var d in data)
            {
                if (d.ToString() == defaultItem)
                    found = true;
            }

            if (!found) picker.Items.Add(defaultItem);
            foreach (var d in data)
                picker.Items.Add(d.ToString());

            // defaultItem is already in Items here, so SetSelectedItem adds nothing and only
            // selects its first occurrence.
            if (found) SetSelectedItem(picker, defaultItem, (d) => d == defaultItem);

        }
        /// <summary>
        /// Unlike the other overload, this one never sets a selection.
        /// </summary>
        public static void BindList<T>(this Picker picker, IEnumerable<T> data, string defaultItem, Func<T, string> selector)
        {
            picker.Items.Clear();
            foreach (var l in GetList(data, defaultItem, selector))
            {
                picker.Items.Add(l);
            }
        }
        public static List<string> GetList<T>(IEnumerable<T> data, string defaultItem, Func<T, string> selector)
        {
            // Union drops duplicates and keeps first-seen order, so defaultItem stays at index 0
            // and appears only once even if a projection equals it. For example, projections
            // {b,a,b} with default "All" give [All,a,b].
            return new[] { defaultItem }.Union(data.Select(selector).Distinct().OrderBy(d => d)).ToList();
        }

        /// <summary>
        /// A null picker, no selection, or a trimmed selected text that starts with the prefix all
        /// return valueIfDefault. An empty prefix matches every item. The returned text is
        /// untrimmed.
        /// </summary>
        public static string GetSelectedListItem(this Picker pick, string valueIfDefault, string defaultItemTextStartsWith)
        {
            if (pick == null || pick.SelectedIndex == -1 || pick.Items[pick.SelectedIndex].Trim().StartsWith(defaultItemTextStartsWith))
                return valueIfDefault;

            return pick.Items[pick.SelectedIndex];
        }

        public static Thickness GetDefaultPadding(int value = 10)
        {
            // The same value is applied to all four sides after conversion by
            // Dimension.GetPixelsFromDpi.
            return new Thickness(
                Dimension.GetPixelsFromDpi(value),
                Dimension.GetPixelsFromDpi(value),
                Dimension.GetPixelsFromDpi(value),
                Dimension.GetPixelsFromDpi(value));
        }

        public static Thickness GetCustomPadding(int left, int top, int right, int bottom)
        {
            // The argument order matches the Thickness constructor: left, top, right, bottom.
            return new Thickness(
                 Dimension.GetPixelsFromDpi(left),
                 Dimension.GetPixelsFromDpi(top),
                 Dimension.GetPixelsFromDpi(right),
                 Dimension.GetPixelsFromDpi(bottom));
        }

        /// <summary>
        /// Null layout options fall back to Fill. The font size is the standard label size times
        /// fontScale, so 1.5 gives half again as large.
        /// </summary>
        public static Label Label(string txt, LayoutOptions? horiz = null, LayoutOptions? vert = null, bool isVisible = true, double fontScale = 1d, FontAttributes? fontAttributes = null, Color? textColoured = null)
        {

            // Without textColoured, the colour comes from Colour(typeof(Label)), which is black.
            var label = new Label
            {
                Text = txt,
                FontSize = Dimension.GetLabelSize() * fontScale,
                IsVisible = isVisible,
                HorizontalOptions = horiz ?? LayoutOptions.Fill,
                VerticalOptions = vert ?? LayoutOptions.Fill,
                TextColor = textColoured ?? Colour(typeof(Label)),
                FontAttributes = fontAttributes ?? FontAttributes.None
            };
            // Vertical centring is applied to every label, whatever the vert argument.
            label.VerticalTextAlignment = TextAlignment.Center;
            return label;
        }

        public static TextView TitleHeader(string name)
        {
            // The font is 80% of the label size, e.g. 20 becomes 16.
            return new TextView
            {
                TextColor = HeaderColor,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                Text = name,
                FontSize = (Dimension.GetLabelSize() * .80)
            };
        }

        /// <summary>
        /// Select buttons start grey or blue by isSelected. Other buttons always get BlueColor.
        /// </summary>
        public static Button Button(string txt, bool isSelectButton = false, bool isSelected = false, string id = null)
        {
            var b = new Button
            {
                Text = txt,
                FontSize = Dimensions.LabelSize,
                TextColor = Colour(typeof(Button)),
                StyleId = id,
                BorderRadius = 2
            };
            // For select buttons, this background colour is the selection state that
            // GetButtonListSelectedItem reads back later.
            if (isSelectButton)
                SetSelectButtonValue(b, isSelected);
            else
                b.BackgroundColor = BackgroundColour(typeof(Button));

            return b;
        }

        /// <summary>
        /// Same as Button but creates a ButtonRound. GetButtonListSelectedItem returns styleId as
        /// the selection.
        /// </summary>
        public static ButtonRound PaddedButton(string txt, bool isSelectButton = false, bool isSelected = false, string styleId = null)
        {
            var b = new ButtonRound
            {

                Text = txt,
                FontSize = Dimensions.LabelSize,
                TextColor = Colour(typeof(Button)),
                StyleId = styleId,
                BorderRadius = 2
            };
            if (isSelectButton)
                SetSelectButtonValue(b, isSelected);
            else
                b.BackgroundColor = BackgroundColour(typeof(Button));

            return b;
        }

        public static ButtonTitilliumBold SaveAndCloseButton()
        {
            // Square corners, fixed text and a BlueColor background via BaseColor.
            return new ButtonTitilliumBold
            {
                Text = "SAVE & CLOSE",
                HorizontalOptions = LayoutOptions.StartAndExpand,
                BackgroundColor = BaseColor(typeof(Button)),
                FontSize = Dimension.GetLabelSize(),
                TextColor = Colour(typeof(Button)),
                BorderRadius = 0
            };
        }

        /// <summary>
        /// Selected gives BlueColor; unselected gives grey #91969e.
        /// </summary>
        public static void SetSelectButtonValue(this Button btn, bool isSelected)
        {
            btn.BackgroundColor = SelectedBackgroundColour(typeof(Button), isSelected);
        }
        /// <summary>
        /// Month names follow the current culture's "MMMM" format. Index 0 is January, and the year
        /// only makes the date valid.
        /// </summary>
        public static string[] MonthsList()
        {
            var months = new List<string>();
            for (var i = 1; i <= 12; i++)
            {
                months.Add(new DateTime(DateTime.Now.Year, i, 1).ToString("MMMM"));
            }
            return months.ToArray();
        }

        /// <summary>
        /// resourceName must be the full manifest name. A missing resource returns an empty string
        /// rather than throwing. Disposing the reader also disposes the stream.
        /// </summary>
        public static string GetResourceContent(string resourceName)
        {
            var assem = typeof(UIHelpers).GetTypeInfo().Assembly;
            Stream stream = assem.GetManifestResourceStream(resourceName);
            string contents = "";
            if (stream != null)
            {
                using (var sr = new StreamReader(stream))
                {
                    contents = sr.ReadToEnd().Trim();
                }
            }
            return contents;
        }

        /// <summary>
        /// Every button is set, so any button not in selectedIds is cleared. Views that are not
        /// buttons are skipped.
        /// </summary>
        public static void SelectButtonList(IList<View> controlList, Func<Button, string> controlIdSelector, params string[] selectedIds)
        {
            foreach (var btn in controlList.OfType<Button>())
            {
                SetSelectButtonValue(btn, selectedIds.Contains(controlIdSelector(btn)));
            }
        }
        public static string GetButtonListSelectedItem(IList<View> controlList)
        {
            // Buttons made with isSelectButton false also have BlueColor, so they match too if
            // they are in the list. With no match, the result is null.
            return controlList.OfType<Button>().Where(b => b.BackgroundColor == UIHelpers.SelectedBackgroundColour(typeof(Button), true)).Select(b => b.StyleId).FirstOrDefault();
        }
        public static void EvaluateVehicleEditability(VisualElement element, MobileVehicleStatusInfo mobileVehicleStatusInfo, params VisualElement[] excludeTheseElements)
        {
            // A null status counts as editable.
            var isEditable = mobileVehicleStatusInfo == null || mobileVehicleStatusInfo.IsEditable;
            if (!excludeTheseElements.Any(e => e.Id == element.Id))
                element.IsEnabled = isEditable;

            // The same flag is then passed down to the children, with the same exclusions.
            recurseAllChildren(element, isEditable, excludeTheseElements);
        }

        public static T Find<T>(Layout<View> parent, string id) where T : View
        {
            try
            {
                // Only direct children are searched. First throws when no child has that StyleId.
                return parent.Children.OfType<T>().First(c => c.StyleId == id);
            }
            catch (Exception ex)
            {
                // The error is logged with the parent's StyleId and then rethrown with its stack
                // intact, so callers still see the exception.
                DiskCache.LogError("Error trying to find " + id + " within " + (parent.StyleId ?? "nullparentId"), ex);
                throw;
            }
        }

        /// <summary>
        /// Types are compared exactly, so subclasses such as ButtonRound get the fallback colour,
        /// not the Button one.
        /// </summary>
        public static Color Colour(Type t)
        {
            if (t == typeof(Label))
                return Color.Black;

            if (t == typeof(Button))
                return Color.White;

            if (t == typeof(Frame))
                return Color.FromHex("#0071bc");

            return Color.Black;
        }
        public static Color BaseColor(Type t)
        {
            if (t == typeof(Button))
                return BlueColor;

            return Color.Black;
        }
        /// <summary>
        /// Buttons get GrayColor.
        /// </summary>
        public static Color EnabledColor(Type t)
        {
            if (t == typeof(Button))
                return GrayColor;

            return Color.Black;
        }
        /// <summary>
        /// The first matching branch wins, and any unlisted type gets white.
        /// </summary>
        public static Color BackgroundColour(Type t)
        {
            if (t == typeof(Label) || t == typeof(Entry) || t == typeof(Image))
                return Color.FromHex("#ebf3fc");

            if (t == typeof(Button) || t == typeof(NavigationPageWithoutIcon))
                return BlueColor;

            if (t == typeof(ListView) || t == typeof(Frame))
                return Color.FromHex("#ebebec");

            if (t == typeof(ContentPage) || t == typeof(StackLayout))
                return Color.FromHex("#f7f7f7");

            return Color.White;
        }
        public static Color SelectedBackgroundColour(Type t, bool selected)
        {
            // A selected button uses the normal button background, BlueColor, which is why
            // selection can be detected by colour.
            if (t == typeof(Button))
            {
                if (!selected)
                    return Color.FromHex("#91969e");
                return BackgroundColour(t);
            }

            return Color.White;
        }
        /// <summary>
        /// Unselected buttons are grey, selected and not good are red #e6412b, and selected and
        /// good are GreenColor.
        /// </summary>
        public static Color HighlightedBackgroundColour(Type t, bool selected, bool good)
        {
            if (t == typeof(Button))
            {
                if (!selected)
                    return SelectedBackgroundColour(typeof(Button), false);
                if (!good)
                    return Color.FromHex("#e6412b");
                return GreenColor;
            }
            return Color.White;
        }
    }
}
