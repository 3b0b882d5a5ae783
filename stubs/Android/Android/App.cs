// Stand-in for Mono.Android's Android.App: activities and the application context. Activities behave as on a phone:
// a started activity runs after the current UI work; when it finishes, its result goes to the activity that started it.
using System;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Provider;
using AndroidStandIn;

namespace Android.App
{
	public enum Result
	{
		Canceled = 0,
		Ok = -1,
		FirstUser = 1
	}

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ActivityAttribute : Attribute
	{
		public string Label { get; set; }
		public string Icon { get; set; }
		public bool MainLauncher { get; set; }
		public ConfigChanges ConfigurationChanges { get; set; }
		public string Theme { get; set; }
	}

	public class Application : Context
	{
		private static readonly Application _context = new Application();

		// The application's context, as Android hands it to the app.
		public static Context Context
		{
			get { return _context; }
		}
	}

	public class Activity : Context
	{
		private Activity _caller;
		private int _requestCode;
		private Result _resultCode = Result.Canceled;
		private Intent _resultData;

		public virtual Intent Intent { get; set; }

		public bool IsFinishing { get; private set; }

		protected virtual void OnCreate(Bundle savedInstanceState)
		{
		}

		protected virtual void OnStart()
		{
		}

		protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data)
		{
		}

		public virtual void StartActivityForResult(Intent intent, int requestCode)
		{
			if (intent.ComponentType != null)
			{
				UiThread.Post(() => Start(intent.ComponentType, intent, this, requestCode));
			}
			else if (intent.Action == MediaStore.ActionImageCapture)
			{
				// The phone's camera app: it writes the picture to the Uri in the extra "output".
				var output = intent.Extras?.GetParcelable(MediaStore.ExtraOutput) as Android.Net.Uri;
				UiThread.Post(() =>
				{
					var taken = output != null && Phone.TakePicture(output.Path);
					if (requestCode >= 0)
						OnActivityResult(requestCode, taken ? Result.Ok : Result.Canceled, null);
				});
			}
			else
			{
				throw new ActivityNotFoundException("No activity found to handle " + intent);
			}
		}

		public void SetResult(Result resultCode)
		{
			SetResult(resultCode, null);
		}

		public void SetResult(Result resultCode, Intent data)
		{
			_resultCode = resultCode;
			_resultData = data;
		}

		public virtual void Finish()
		{
			if (IsFinishing)
				return;
			IsFinishing = true;
			var caller = _caller;
			if (caller != null && _requestCode >= 0)
				UiThread.Post(() => caller.OnActivityResult(_requestCode, _resultCode, _resultData));
		}

		internal static Activity Start(Type activityType, Intent intent, Activity caller, int requestCode)
		{
			var activity = (Activity)Activator.CreateInstance(activityType);
			activity.Intent = intent;
			activity._caller = caller;
			activity._requestCode = requestCode;
			activity.OnCreate(null);
			activity.OnStart();
			return activity;
		}
	}
}
