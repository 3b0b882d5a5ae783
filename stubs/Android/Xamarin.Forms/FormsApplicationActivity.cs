// Stand-in for Xamarin.Forms.Platform.Android's FormsApplicationActivity: the activity that shows a Forms application.
using System;

namespace Xamarin.Forms.Platform.Android
{
	public class FormsApplicationActivity : global::Android.App.Activity
	{
		private Application _application;
		private Platform _platform;

		protected FormsApplicationActivity()
		{
		}

		protected void LoadApplication(Application application)
		{
			if (application == null)
				throw new ArgumentNullException(nameof(application));
			_application = application;
			Application.SetCurrentApplication(application);
			_platform = new Platform(this, application);
		}

		/// <summary>
		/// Only start reaches the application here; Android's activity also sends sleep and resume.
		/// </summary>
		protected override void OnStart()
		{
			base.OnStart();
			_application?.SendStart();
		}
	}
}
