// Stand-in for the phone itself and its touch screen: starts the app as Android does (the MainLauncher
// activity of IXBENOMobileDroid, with the device storage folder given by --storage), shows the current screen as text
// and turns each line of input (tap, type, pick, swipe, menu, back, answer, camera, wait, quit) into the
// touch the app would get. Everything on the screen is read and touched on the UI thread of stubs/Android.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using AndroidStandIn;
using Xamarin.Forms;
using CheckBoxImage = IXBENO.Mobile.CustomControls.CustomCheckBox;

namespace DeviceStandIn
{
	// One thing on the screen that can be named: a view, a toolbar item or a list row.
	class Node
	{
		public Element Element;
		public ListView List;
		public int Row;
		public int Depth;
		public string Kind;
		public string Value;
		public string Text;
		public bool Hidden;
		public readonly List<string> Keys = new List<string>();
		public List<Element> Ancestors = new List<Element>();
	}

	class Screen
	{
		public readonly List<Page> Chain = new List<Page>();
		public readonly List<Node> Nodes = new List<Node>();
		public readonly Dictionary<Element, Node> ByElement = new Dictionary<Element, Node>();
		public string Title;
	}

	public static class Program
	{
		static readonly TimeSpan Settle = TimeSpan.FromSeconds(10);
		static readonly TimeSpan WaitLimit = TimeSpan.FromSeconds(30);
		const int MaxRows = 40;

		static int Main(string[] args)
		{
			var home = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
			var storage = Path.Combine(string.IsNullOrEmpty(home) ? Path.GetTempPath() : home, ".ixbeno-device");
			for (var i = 0; i < args.Length; i++)
			{
				if (args[i] == "--storage" && i + 1 < args.Length)
					storage = args[++i];
				else
				{
					Console.Error.WriteLine("usage: Device [--storage DIR]   (commands on standard input)");
					return 2;
				}
			}
			Directory.CreateDirectory(storage);
			Phone.StorageFolder = Path.GetFullPath(storage);
			Console.WriteLine("storage: " + Phone.StorageFolder);
			Phone.LaunchMain(typeof(IXBENO.Mobile.Droid.MainActivity).Assembly);
			Phone.WaitForIdle(Settle);
			Show();

			string line;
			while ((line = Console.ReadLine()) != null)
			{
				line = line.Trim();
				if (line.Length == 0 || line.StartsWith("#"))
					continue;
				if (Console.IsInputRedirected)
					Console.WriteLine("> " + line);
				if (line == "quit")
					break;
				try
				{
					var error = Run(line);
					if (error != null)
					{
						Console.WriteLine("error: " + error);
						continue;
					}
				}
				catch (Exception ex)
				{
					Console.WriteLine("error: the app threw " + Message(ex));
				}
				Phone.WaitForIdle(Settle);
				Show();
			}
			// The app's UI thread and background work would keep the process alive.
			Environment.Exit(0);
			return 0;
		}

		public static string Run(string line)
		{
			var rest = line;
			var cmd = Next(ref rest);
			switch (cmd)
			{
				case "tap":
					return OnScreen(Unquote(rest), Tappable, Tap);
				case "type":
				{
					var id = Next(ref rest);
					var text = Unquote(rest);
					return OnScreen(id, n => n.Element is InputView, n => Type(n, text));
				}
				case "pick":
				{
					var id = Next(ref rest);
					var item = Unquote(rest);
					return OnScreen(id, n => n.Element is Picker || n.Element is DatePicker, n => Pick(n, item));
				}
				case "swipe":
					return Phone.RunOnUiThread(() => Swipe(Unquote(rest)));
				case "menu":
					return Phone.RunOnUiThread(Menu);
				case "back":
					return Phone.RunOnUiThread(Back);
				case "answer":
					return Answer(Unquote(rest));
				case "camera":
					return Camera(Unquote(rest));
				case "wait":
					return Wait(Unquote(rest));
				default:
					return "unknown command '" + cmd + "' (tap, type, pick, swipe, menu, back, answer, camera, wait, quit)";
			}
		}

		// ---- commands ----

		static string OnScreen(string id, Func<Node, bool> fits, Func<Node, string> act)
		{
			return Phone.RunOnUiThread(() =>
			{
				var node = Find(Collect(), id, fits);
				return node == null ? "nothing named '" + id + "' on the screen" : act(node);
			});
		}

		static IEnumerable<TapGestureRecognizer> Taps(Element e) =>
			(e as View)?.GestureRecognizers.OfType<TapGestureRecognizer>() ?? Enumerable.Empty<TapGestureRecognizer>();

		static bool Tappable(Node n)
		{
			var e = n.Element;
			return n.List != null || e is Button || e is ToolbarItem || e is CheckBoxImage
				|| new[] { e }.Concat(n.Ancestors).Any(a => Taps(a).Any());
		}

		static string Tap(Node n)
		{
			var e = n.Element;
			// A disabled control on a phone simply ignores the touch. Here the command reports it
			// as an error and raises nothing, and Main then skips the wait and the screen print
			// that follow a successful command.
			if (e is VisualElement ve && !ve.IsEnabled || e is MenuItem mi && !mi.IsEnabled || e is Cell c && !c.IsEnabled)
				return Name(n) + " is disabled";
			switch (e)
			{
				case ToolbarItem t:
					((IMenuItemController)t).Activate();
					return null;
				case Button b:
					// Raises only Clicked, whereas a touch on a Xamarin.Forms button on Android
					// also raises Pressed before it and Released after it.
					b.SendClicked();
					return null;
				case CheckBoxImage ci:
					ci.Checked = !ci.Checked;
					return null;
			}
			if (n.List != null)
			{
				n.List.NotifyRowTapped(n.Row, (Cell)e);
				return null;
			}
			// The touch goes to the nearest view that listens for taps: the element or a parent.
			foreach (var v in new[] { e }.Concat(Enumerable.Reverse(n.Ancestors)).OfType<View>())
			{
				var taps = Taps(v).ToList();
				if (taps.Count == 0)
					continue;
				foreach (var tap in taps)
					tap.SendTapped(v);
				return null;
			}
			return Name(n) + " does not take a tap";
		}

		// The user focuses the field, changes it and moves on, so Focused and Unfocused are raised as on a phone.
		static void Edit(VisualElement e, Action change)
		{
			e.SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, true);
			change();
			e.SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, false);
		}

		static string Type(Node n, string text)
		{
			if (!(n.Element is InputView input))
				return Name(n) + " is no text field";
			if (!input.IsEnabled || input.IsReadOnly)
				return Name(n) + " is disabled";
			// The whole text is set in one step, so TextChanged is raised once, or not at all if
			// the text is unchanged. Typing on a phone raises it for each keystroke.
			Edit(input, () => input.Text = text);
			return null;
		}

		static string Pick(Node n, string item)
		{
			if (n.Element is DatePicker dp)
			{
				if (!DateTime.TryParse(item, CultureInfo.InvariantCulture, DateTimeStyles.None, out var date))
					return "'" + item + "' is no date (yyyy-MM-dd)";
				Edit(dp, () => dp.Date = date.Date);
				return null;
			}
			if (!(n.Element is Picker p))
				return Name(n) + " is no picker";
			if (!p.IsEnabled)
				return Name(n) + " is disabled";
			var index = p.Items.IndexOf(item);
			if (index < 0)
				index = p.Items.ToList().FindIndex(i => string.Equals(i, item, StringComparison.OrdinalIgnoreCase));
			if (index < 0)
				return Name(n) + " has no item '" + item + "' (" + string.Join(" | ", p.Items) + ")";
			Edit(p, () => p.SelectedIndex = index);
			return null;
		}

		static string Swipe(string id)
		{
			if (id == "down")
			{
				// Pulls the list on the screen down, to refresh it.
				var list = Collect().Nodes.Select(n => n.Element).OfType<ListView>().FirstOrDefault(l => l.IsPullToRefreshEnabled);
				if (list == null)
					return "no list to pull down on the screen";
				((IListViewController)list).SendRefreshing();
				return null;
			}
			var carousel = Chain().OfType<CarouselPage>().LastOrDefault();
			if (carousel == null)
				return "no carousel on the screen";
			var page = carousel.Children.FirstOrDefault(c => c.StyleId == id) ?? carousel.Children.FirstOrDefault(c => c.Title == id);
			if (page == null)
				return "the carousel has no page '" + id + "' (" + string.Join(" | ", carousel.Children.Select(PageName)) + ")";
			carousel.CurrentPage = page;
			return null;
		}

		static string Menu()
		{
			var md = Chain().OfType<MasterDetailPage>().LastOrDefault();
			if (md == null)
				return "no menu on the screen";
			md.IsPresented = !md.IsPresented;
			return null;
		}

		// As the phone's back key: close an open menu, else go back in the navigation, else close the modal page.
		static string Back()
		{
			// A real back key goes to the activity's OnBackPressed and then to
			// Application.MainPage.SendBackButtonPressed, where a page that overrides
			// OnBackButtonPressed can handle or cancel it. None of that is called here: the menu
			// is closed or the page is popped directly.
			var chain = Chain();
			var md = chain.OfType<MasterDetailPage>().LastOrDefault(m => m.IsPresented);
			if (md != null)
			{
				md.IsPresented = false;
				return null;
			}
			var nav = chain.OfType<NavigationPage>().LastOrDefault(p => ((INavigationPageController)p).StackDepth > 1);
			if (nav != null)
			{
				nav.PopAsync();
				return null;
			}
			var main = Application.Current?.MainPage;
			if (main != null && main.Navigation.ModalStack.Count > 0)
			{
				main.Navigation.PopModalAsync();
				return null;
			}
			return "nothing to go back to (the phone would leave the app)";
		}

		static string Answer(string button)
		{
			return Phone.RunOnUiThread(() =>
			{
				var dialog = Phone.CurrentDialog;
				if (dialog == null)
					return "no dialog on the screen";
				if (!dialog.Buttons.Contains(button))
					return "the dialog has no button '" + button + "' (" + string.Join(" | ", dialog.Buttons) + ")";
				dialog.Answer(button);
				return null;
			});
		}

		static string Camera(string file)
		{
			if (!File.Exists(file))
				return "no file '" + file + "'";
			Phone.NextCameraPicture = Path.GetFullPath(file);
			return null;
		}

		static string Wait(string id)
		{
			var until = DateTime.UtcNow + WaitLimit;
			while (true)
			{
				var found = Phone.RunOnUiThread(() =>
				{
					var dialog = Phone.CurrentDialog;
					var chain = Chain();
					return Find(Collect(), id, n => true) != null
						|| chain.Any(p => p.StyleId == id || p.Title == id)
						|| dialog != null && (dialog.Title == id || dialog.Buttons.Contains(id));
				});
				if (found)
					return null;
				if (DateTime.UtcNow > until)
					return "'" + id + "' did not show within " + WaitLimit.TotalSeconds + " s";
				Thread.Sleep(200);
			}
		}

		// ---- reading the screen ----

		// The pages shown, outermost first: the top modal page (else the main page) and the pages shown inside it.
		static List<Page> Chain()
		{
			var chain = new List<Page>();
			var main = Application.Current?.MainPage;
			if (main == null)
				return chain;
			var modals = main.Navigation.ModalStack;
			var page = modals.Count > 0 ? modals[modals.Count - 1] : main;
			while (page != null)
			{
				chain.Add(page);
				if (page is NavigationPage np)
					page = np.CurrentPage;
				else if (page is MasterDetailPage md)
					page = md.IsPresented ? md.Master : md.Detail;
				else if (page is CarouselPage cp)
					page = cp.CurrentPage;
				else
					page = null;
			}
			return chain;
		}

		static Screen Collect()
		{
			var screen = new Screen();
			screen.Chain.AddRange(Chain());
			if (screen.Chain.Count == 0)
				return screen;
			var leaf = screen.Chain[screen.Chain.Count - 1];
			screen.Title = screen.Chain.LastOrDefault(p => !string.IsNullOrEmpty(p.Title))?.Title;
			foreach (var item in screen.Chain.SelectMany(p => p.ToolbarItems).Distinct())
			{
				var node = new Node { Element = item, Kind = "ToolbarItem", Text = item.Text ?? Source(item.IconImageSource) };
				node.Value = string.IsNullOrEmpty(item.Text) ? Source(item.IconImageSource) : item.Text;
				node.Keys.AddRange(new[] { item.StyleId, item.AutomationId, item.Text, Source(item.IconImageSource) });
				screen.Nodes.Add(node);
			}
			Walk(leaf, screen, new List<Element>(), 0);
			return screen;
		}

		static void Walk(Element e, Screen screen, List<Element> path, int depth)
		{
			if (e is VisualElement ve && !ve.IsVisible)
				return;
			var node = e is Page ? null : Describe(e);
			if (node != null)
			{
				node.Ancestors = path.ToList();
				node.Depth = depth;
				screen.Nodes.Add(node);
				screen.ByElement[e] = node;
				if (e is Layout)
					depth++;
			}
			path.Add(e);
			if (e is ListView lv)
			{
				var lc = (IListViewController)lv;
				if (lc.HeaderElement != null)
					Walk(lc.HeaderElement, screen, path, depth + 1);
				var items = ((ITemplatedItemsView<Cell>)lv).TemplatedItems;
				node.Value = items.Count + " rows" + (lv.IsRefreshing ? " (refreshing)" : "");
				for (var i = 0; i < items.Count; i++)
					screen.Nodes.Add(DescribeRow(lv, i, items[i], path, depth + 1));
			}
			else
			{
				foreach (var child in ((IElementController)e).LogicalChildren.ToList())
					Walk(child, screen, path, depth);
			}
			path.RemoveAt(path.Count - 1);
		}

		static Node DescribeRow(ListView lv, int row, Cell cell, List<Element> path, int depth)
		{
			var node = new Node { Element = cell, List = lv, Row = row, Kind = "row", Depth = depth, Ancestors = path.ToList(), Hidden = row >= MaxRows };
			var texts = new List<string>();
			if (cell is ViewCell vc && vc.View != null)
			{
				var inner = new Screen();
				Walk(vc.View, inner, new List<Element>(), 0);
				texts.AddRange(inner.Nodes.Where(n => !(n.Element is Image)).Select(n => n.Text));
				node.Keys.AddRange(inner.Nodes.SelectMany(n => n.Keys));
			}
			texts.RemoveAll(string.IsNullOrEmpty);
			node.Text = node.Value = string.Join(" | ", texts);
			node.Keys.Add(node.Text);
			node.Keys.AddRange(texts);
			return node;
		}

		// A node for what the user sees of an element, or null for a plain layout.
		static Node Describe(Element e)
		{
			var node = new Node { Element = e, Kind = e.GetType().Name };
			string text = null, value = null;
			switch (e)
			{
				case Label l:
					text = l.FormattedText?.ToString() ?? l.Text;
					value = Quote(text);
					break;
				case InputView i:
					text = i.Text;
					value = Quote(i is Entry en && en.IsPassword ? new string('*', (text ?? "").Length) : text);
					if (!string.IsNullOrEmpty(i.Placeholder))
					{
						value += " (" + i.Placeholder + ")";
						node.Keys.Add(i.Placeholder);
					}
					break;
				case Button b:
					text = string.IsNullOrEmpty(b.Text) ? Source(b.ImageSource) : b.Text;
					value = string.IsNullOrEmpty(b.Text) ? "[" + text + "]" : Quote(text);
					break;
				case CheckBoxImage ci:
					value = ci.Checked ? "[x]" : "[ ]";
					break;
				case Image im:
					value = text = Source(im.Source);
					break;
				case Picker p:
					text = p.SelectedIndex >= 0 && p.SelectedIndex < p.Items.Count ? p.Items[p.SelectedIndex] : null;
					value = Quote(text) + (string.IsNullOrEmpty(p.Title) ? "" : " (" + p.Title + ")") + " of " + Shorten(string.Join(" | ", p.Items));
					node.Keys.Add(p.Title);
					break;
				case DatePicker dp:
					value = text = dp.Date.ToString("yyyy-MM-dd");
					break;
				case ActivityIndicator a:
					if (!a.IsRunning)
						return null;
					value = "running";
					break;
				case ListView _:
					break;
				case Layout _:
					// Layouts show only when they take taps, or when they are one of the app's own controls with a name.
					var own = !e.GetType().Namespace.StartsWith("Xamarin.Forms");
					if (!Taps(e).Any() && !(own && !string.IsNullOrEmpty(e.StyleId ?? e.AutomationId)))
						return null;
					break;
				default:
					if (!Taps(e).Any() && string.IsNullOrEmpty(e.StyleId ?? e.AutomationId))
						return null;
					break;
			}
			if (Taps(e).Any())
				value += " (tap)";
			if (e is VisualElement v && !v.IsEnabled)
				value += " (disabled)";
			node.Text = text;
			node.Value = value;
			node.Keys.AddRange(new[] { e.StyleId, e.AutomationId, text });
			return node;
		}

		// The node named id: by StyleId (or AutomationId) or visible text; "A>B" is B inside A.
		// Of several, the first that fits the command.
		static Node Find(Screen screen, string id, Func<Node, bool> fits)
		{
			var found = screen.Nodes.Where(n => n.Keys.Contains(id)).ToList();
			var split = id.LastIndexOf('>');
			if (found.Count == 0 && split > 0)
			{
				var outer = id.Substring(0, split).Trim();
				var inner = id.Substring(split + 1).Trim();
				found = screen.Nodes.Where(n => n.Keys.Contains(inner) && n.Ancestors.Any(a =>
					a.StyleId == outer || screen.ByElement.TryGetValue(a, out var an) && an.Keys.Contains(outer))).ToList();
			}
			return found.FirstOrDefault(fits) ?? found.FirstOrDefault();
		}

		static void Show()
		{
			try
			{
				Console.WriteLine(Screenshot());
			}
			catch (Exception ex)
			{
				Console.WriteLine("error: the screen cannot be read: " + Message(ex));
			}
		}

		public static string Screenshot()
		{
			return Phone.RunOnUiThread(() =>
			{
				var lines = new List<string>();
				var screen = Collect();
				if (screen.Chain.Count == 0)
					lines.Add("--- (no page) ---");
				else
				{
					var leaf = screen.Chain[screen.Chain.Count - 1];
					lines.Add("--- " + PageName(leaf) + (string.IsNullOrEmpty(screen.Title) ? "" : " \"" + screen.Title + "\"") + " ---");
				}
				var carousel = screen.Chain.OfType<CarouselPage>().LastOrDefault();
				if (carousel != null)
					lines.Add("tabs: " + string.Join(" | ", carousel.Children.Select(c => c == carousel.CurrentPage ? "*" + PageName(c) + "*" : PageName(c))));
				var tools = screen.Nodes.Where(n => n.Element is ToolbarItem).ToList();
				if (tools.Count > 0)
					lines.Add("toolbar: " + string.Join(" ", tools.Select(t => "[" + t.Value + "]")));
				foreach (var n in screen.Nodes.Where(n => !(n.Element is ToolbarItem) && !n.Hidden))
				{
					var id = n.Element.StyleId ?? n.Element.AutomationId;
					var name = n.List != null ? "row " + n.Row : (string.IsNullOrEmpty(id) ? "-" : id) + " " + n.Kind;
					lines.Add(new string(' ', 2 + 2 * n.Depth) + name + (string.IsNullOrEmpty(n.Value) ? "" : ": " + n.Value));
				}
				var more = screen.Nodes.Count(n => n.Hidden);
				if (more > 0)
					lines.Add("  ... " + more + " more rows");
				var dialog = Phone.CurrentDialog;
				if (dialog != null)
					lines.Add("!! dialog \"" + dialog.Title + "\": " + dialog.Message + "  " + string.Join(" ", dialog.Buttons.Where(b => b != null).Select(b => "[" + b + "]")));
				if (Phone.LoadingText != null)
					lines.Add(".. loading: " + Phone.LoadingText);
				var messages = Phone.Messages;
				lock (messages)
				{
					lines.AddRange(messages.Select(m => ">> " + m));
					messages.Clear();
				}
				return string.Join(Environment.NewLine, lines);
			});
		}

		// ---- small helpers ----

		static string Message(Exception ex)
		{
			while (ex.InnerException != null && (ex is AggregateException || ex is System.Reflection.TargetInvocationException))
				ex = ex.InnerException;
			return ex.GetType().Name + ": " + ex.Message;
		}

		static string Name(Node n) => "'" + (string.IsNullOrEmpty(n.Element.StyleId) ? n.Text : n.Element.StyleId) + "' (" + n.Kind + ")";

		static string PageName(Page p) => string.IsNullOrEmpty(p.StyleId) ? p.GetType().Name : p.StyleId;

		static string Source(ImageSource s) => s is FileImageSource f ? f.File : s is UriImageSource u ? u.Uri?.ToString() : s == null ? "" : s.GetType().Name;

		static string Quote(string s) => "\"" + s + "\"";

		static string Shorten(string s) => s.Length > 100 ? s.Substring(0, 97) + "..." : s;

		static string Unquote(string s) => s.Length >= 2 && s[0] == '"' && s[s.Length - 1] == '"' ? s.Substring(1, s.Length - 2) : s;

		// The next word of rest (or "quoted words"); rest keeps what follows.
		static string Next(ref string rest)
		{
			var quoted = rest.StartsWith("\"") ? 1 : 0;
			var end = quoted == 1 ? rest.IndexOf('"', 1) : rest.IndexOf(' ');
			if (end < 0)
				end = rest.Length;
			var word = rest.Substring(quoted, end - quoted);
			rest = rest.Substring(Math.Min(end + 1, rest.Length)).Trim();
			return word;
		}
	}
}
