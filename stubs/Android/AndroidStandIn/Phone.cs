// Stand-in for the phone itself as the console phone (stubs/Device) and the tests see it: it starts the app the way
// Android does, owns the app's one UI thread, shows what the OS puts over the app (alerts and action sheets, the
// loading dialog, error messages) and holds the picture that the camera takes next. Never used by IXBENOMobile or IXBENOMobileDroid.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Android.App;

namespace AndroidStandIn
{
	public static class Phone
	{
		private static string _storageFolder;
		private static string _nextCameraPicture;
		private static readonly List<PhoneDialog> _dialogs = new List<PhoneDialog>();
		private static readonly List<KeyValuePair<object, string>> _loading = new List<KeyValuePair<object, string>>();

		// Device storage folder (what the app keeps between starts). Application.Context.FilesDir returns it.
		public static string StorageFolder
		{
			get { return _storageFolder ?? (_storageFolder = Path.Combine(Path.GetTempPath(), "AndroidStandIn", "files")); }
			set { _storageFolder = value; }
		}

		// Starts the app as Android does: creates the activity and runs its OnCreate(null) on the UI thread.
		public static Activity Launch(Type activityType)
		{
			if (activityType == null || !typeof(Activity).IsAssignableFrom(activityType))
				throw new ArgumentException("Not an activity: " + activityType, nameof(activityType));

			// The phone's language and region, whatever the machine's are.
			System.Globalization.CultureInfo.DefaultThreadCurrentCulture = System.Globalization.CultureInfo.DefaultThreadCurrentUICulture = new System.Globalization.CultureInfo("en-CA");

			// A new start of the app: nothing that the OS showed over an earlier one is left on the screen.
			lock (_dialogs)
				_dialogs.Clear();
			lock (_loading)
				_loading.Clear();
			lock (Messages)
				Messages.Clear();

			return RunOnUiThread(() => Activity.Start(activityType, null, null, -1));
		}

		// Finds the activity marked [Activity(MainLauncher = true)] in the app and launches it.
		public static Activity LaunchMain(Assembly appAssembly)
		{
			var launchers = appAssembly.GetTypes()
				.Where(t => typeof(Activity).IsAssignableFrom(t) && t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true)
				.ToList();
			if (launchers.Count != 1)
				throw new InvalidOperationException(appAssembly.GetName().Name + " has " + launchers.Count + " main launcher activities, not one.");
			return Launch(launchers[0]);
		}

		public static void RunOnUiThread(Action action)
		{
			RunOnUiThread<object>(() =>
			{
				action();
				return null;
			});
		}

		public static T RunOnUiThread<T>(Func<T> func)
		{
			return UiThread.Invoke(func);
		}

		// Waits until the UI thread has run everything queued so far and, within the timeout, until nothing is queued
		// and no loading dialog shows (as a user waits for the spinner to go).
		public static void WaitForIdle(TimeSpan timeout)
		{
			var deadline = DateTime.UtcNow + timeout;
			int pending;
			do
			{
				var left = deadline - DateTime.UtcNow;
				if (!UiThread.RunQueued(left > TimeSpan.Zero ? left : TimeSpan.Zero, out pending))
					return;
				if (pending == 0 && LoadingText != null)
					Thread.Sleep(50);
			} while ((pending > 0 || LoadingText != null) && DateTime.UtcNow < deadline);
		}

		// The alert or action sheet waiting for an answer (the oldest first), else null.
		public static PhoneDialog CurrentDialog
		{
			get
			{
				lock (_dialogs)
					return _dialogs.FirstOrDefault();
			}
		}

		// The loading dialog's text; null when no loading dialog shows.
		public static string LoadingText
		{
			get
			{
				lock (_loading)
					return _loading.Count == 0 ? null : _loading[_loading.Count - 1].Value;
			}
		}

		// Messages shown by UserDialogs (errors, toasts), oldest first; the console prints and clears them. Lock it to use it.
		public static List<string> Messages { get; } = new List<string>();

		// The picture file the camera takes next (used once).
		public static string NextCameraPicture
		{
			get { return _nextCameraPicture; }
			set { _nextCameraPicture = value; }
		}

		internal static void ShowDialog(PhoneDialog dialog)
		{
			lock (_dialogs)
				_dialogs.Add(dialog);
		}

		internal static void CloseDialog(PhoneDialog dialog)
		{
			lock (_dialogs)
				_dialogs.Remove(dialog);
		}

		internal static void ShowLoading(object dialog, string text)
		{
			lock (_loading)
			{
				var at = _loading.FindIndex(l => l.Key == dialog);
				if (at >= 0)
					_loading[at] = new KeyValuePair<object, string>(dialog, text);
				else
					_loading.Add(new KeyValuePair<object, string>(dialog, text));
			}
		}

		internal static void HideLoading(object dialog)
		{
			lock (_loading)
				_loading.RemoveAll(l => l.Key == dialog);
		}

		internal static void ShowMessage(string message)
		{
			lock (Messages)
				Messages.Add(message);
		}

		// The camera: the picture handed to the phone becomes the file at outputPath. False when there is none to take.
		internal static bool TakePicture(string outputPath)
		{
			var picture = Interlocked.Exchange(ref _nextCameraPicture, null);
			if (string.IsNullOrEmpty(picture) || !File.Exists(picture))
				return false;
			Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(outputPath)));
			File.Copy(picture, outputPath, true);
			return true;
		}
	}

	public class PhoneDialog
	{
		private readonly Action<string> _answer;

		internal PhoneDialog(string title, string message, IEnumerable<string> buttons, Action<string> answer)
		{
			Title = title;
			Message = message;
			Buttons = buttons.Where(b => b != null).ToList().AsReadOnly();
			_answer = answer;
		}

		public string Title { get; }
		public string Message { get; }

		// alert: cancel, accept; action sheet: cancel, destruction, buttons
		public IReadOnlyList<string> Buttons { get; }

		// Taps the button: the page's awaited task completes (alert: accept => true).
		public void Answer(string button)
		{
			if (!Buttons.Contains(button))
				throw new ArgumentException("No button '" + button + "' on the dialog; it has: " + string.Join(", ", Buttons), nameof(button));
			Phone.RunOnUiThread(() =>
			{
				Phone.CloseDialog(this);
				_answer(button);
			});
		}
	}
}
