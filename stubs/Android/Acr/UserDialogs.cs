// Stand-in for Acr.UserDialogs (Android), which NuGet does not serve for net10.0: the loading dialog and error
// messages show on the phone's screen (Phone.LoadingText, Phone.Messages).
using System;
using Android.App;
using AndroidStandIn;

namespace Acr.UserDialogs
{
	public enum MaskType
	{
		Black,
		Clear,
		Gradient,
		None
	}

	public interface IProgressDialog : IDisposable
	{
		string Title { get; set; }
		bool IsShowing { get; }
		void Show();
		void Hide();
	}

	public interface IUserDialogs
	{
		void ShowLoading(string title = null, MaskType? maskType = null);
		void HideLoading();
		IProgressDialog Loading(string title = null, Action onCancel = null, string cancelText = null, bool show = true, MaskType? maskType = null);
		void ShowError(string message, int timeoutMillis = 2000);
	}

	public static class UserDialogs
	{
		private static IUserDialogs _instance;

		public static void Init(Activity activity)
		{
			_instance = new UserDialogsImpl();
		}

		public static IUserDialogs Instance
		{
			get
			{
				if (_instance == null)
					throw new ArgumentException("In android, you must call UserDialogs.Init(Activity) from your first activity");
				return _instance;
			}
			set { _instance = value; }
		}

		private class UserDialogsImpl : IUserDialogs
		{
			private IProgressDialog _loading;

			public void ShowLoading(string title = null, MaskType? maskType = null)
			{
				if (_loading == null)
					_loading = Loading(title, null, null, true, maskType);
				else
					_loading.Title = title;
			}

			public void HideLoading()
			{
				_loading?.Dispose();
				_loading = null;
			}

			/// <summary>
			/// onCancel, cancelText and maskType are ignored in this stub, so no cancel button
			/// appears, unlike the library, which shows one when onCancel is given.
			/// </summary>
			public IProgressDialog Loading(string title = null, Action onCancel = null, string cancelText = null, bool show = true, MaskType? maskType = null)
			{
				var dialog = new ProgressDialog { Title = title };
				if (show)
					dialog.Show();
				return dialog;
			}

			/// <summary>
			/// timeoutMillis is ignored in this stub, whereas the library closes the error after
			/// that time.
			/// </summary>
			public void ShowError(string message, int timeoutMillis = 2000)
			{
				Phone.ShowMessage(message);
			}
		}

		private class ProgressDialog : IProgressDialog
		{
			private string _title;

			public string Title
			{
				get { return _title; }
				set
				{
					_title = value;
					if (IsShowing)
						Phone.ShowLoading(this, value ?? string.Empty);
				}
			}

			public bool IsShowing { get; private set; }

			public void Show()
			{
				IsShowing = true;
				Phone.ShowLoading(this, Title ?? string.Empty);
			}

			public void Hide()
			{
				IsShowing = false;
				Phone.HideLoading(this);
			}

			public void Dispose()
			{
				Hide();
			}
		}
	}
}
