// Stand-in for Xamarin.Forms.Platform.Android's Forms.Init and ExportRendererAttribute (the real ones need Mono.Android).
// Init installs a headless platform: the phone's UI thread behind Device.PlatformServices, Device.Info from the
// screen, an ISystemResourcesProvider, the app's exported renderers, and alerts / action sheets shown on the phone.
using System;
using System.Linq;
using AndroidStandIn;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;

namespace Xamarin.Forms
{
	public static class Forms
	{
		private static readonly object Subscriber = new object();

		public static bool IsInitialized { get; private set; }

		public static void Init(global::Android.Content.Context activity, global::Android.OS.Bundle bundle)
		{
			if (IsInitialized)
				return;

			Device.SetIdiom(TargetIdiom.Phone);
			Device.PlatformServices = new AndroidPlatformServices();
			Device.Info = new AndroidDeviceInfo(activity.Resources.DisplayMetrics);
			DependencyService.Register<ISystemResourcesProvider, ResourcesProvider>();
			Registrar.RegisterAll(new[] { typeof(ExportRendererAttribute) });

			MessagingCenter.Subscribe<Page, AlertArguments>(Subscriber, "Xamarin.SendAlert", (page, args) =>
				Phone.ShowDialog(new PhoneDialog(args.Title, args.Message, new[] { args.Cancel, args.Accept },
					button => args.SetResult(button == args.Accept))));
			MessagingCenter.Subscribe<Page, ActionSheetArguments>(Subscriber, "Xamarin.ShowActionSheet", (page, args) =>
				Phone.ShowDialog(new PhoneDialog(args.Title, null, new[] { args.Cancel, args.Destruction }.Concat(args.Buttons ?? Enumerable.Empty<string>()),
					args.SetResult)));

			IsInitialized = true;
		}
	}

	[AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
	public sealed class ExportRendererAttribute : HandlerAttribute
	{
		public ExportRendererAttribute(Type handler, Type target) : base(handler, target)
		{
		}
	}
}
