// Stand-in for Xamarin.Forms.Platform.Android's Platform, headless: what is on the screen (the main page, modal
// pages pushed over it, and everything added to them) is platform-enabled and gets the registered renderer of its
// type; the pages that come into view get Appearing, those that leave it Disappearing.
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using AndroidStandIn;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Android
{
	internal class Platform
	{
		private static readonly string[] NavigationProperties = { "MainPage", "CurrentPage", "Detail", "Flyout", "Master", "IsPresented" };

		private readonly global::Android.Content.Context _context;
		private readonly Application _application;
		private readonly ConditionalWeakTable<Element, object> _shown = new ConditionalWeakTable<Element, object>();
		private List<Page> _appeared = new List<Page>();
		private int _updatePending;

		internal Platform(global::Android.Content.Context context, Application application)
		{
			_context = context;
			_application = application;
			application.PropertyChanged += OnNavigationChanged;
			// Added anywhere under the application, also inside modal pages (their parent is the application).
			application.DescendantAdded += (sender, e) => Show(e.Element);
			application.ModalPushed += (sender, e) =>
			{
				ShowTree(e.Modal);
				ScheduleAppearing();
			};
			application.ModalPopped += (sender, e) => ScheduleAppearing();

			if (application.MainPage != null)
				ShowTree(application.MainPage);
			ScheduleAppearing();
		}

		private void ShowTree(Element element)
		{
			Show(element);
			foreach (var child in ((IElementController)element).LogicalChildren.ToList())
				ShowTree(child);
		}

		private void Show(Element element)
		{
			object renderer;
			if (_shown.TryGetValue(element, out renderer))
				return;

			var visual = element as VisualElement;
			renderer = visual != null ? Registrar.Registered.GetHandlerForObject<IVisualElementRenderer>(visual, _context) : null;
			_shown.Add(element, renderer ?? new object());

			if (element is Page)
				element.PropertyChanged += OnNavigationChanged;
			if (visual != null)
				visual.IsPlatformEnabled = true;
			((IVisualElementRenderer)renderer)?.SetElement(visual);
		}

		private void OnNavigationChanged(object sender, PropertyChangedEventArgs e)
		{
			if (NavigationProperties.Contains(e.PropertyName))
				ScheduleAppearing();
		}

		private void ScheduleAppearing()
		{
			if (Interlocked.Exchange(ref _updatePending, 1) == 0)
				UiThread.Post(UpdateAppearing);
		}

		private void UpdateAppearing()
		{
			Interlocked.Exchange(ref _updatePending, 0);
			var visible = new List<Page>();
			var main = _application.MainPage;
			if (main != null)
				Collect(main.Navigation.ModalStack.LastOrDefault() ?? main, visible);

			var gone = _appeared.Where(p => !visible.Contains(p)).Reverse().ToList();
			var come = visible.Where(p => !_appeared.Contains(p)).ToList();
			_appeared = visible;
			foreach (var page in gone)
				page.SendDisappearing();
			foreach (var page in come)
				page.SendAppearing();
		}

		// The page and, inside it, the pages on the screen: a navigation or multi page's current page, a flyout page's
		// detail and, when presented, its flyout.
		private static void Collect(Page page, List<Page> visible)
		{
			if (page == null)
				return;
			visible.Add(page);
			var flyout = page as FlyoutPage;
			if (flyout != null)
			{
				if (flyout.IsPresented)
					Collect(flyout.Flyout, visible);
				Collect(flyout.Detail, visible);
			}
			else
			{
				Collect((page as IPageContainer<Page>)?.CurrentPage, visible);
			}
		}
	}
}
