using System;
using Acr.UserDialogs;
using IXBENO.Mobile.Helpers;

namespace IXBENO.Mobile.Droid.Helpers
{
	/// <summary>
	/// Loading and error dialogs through Acr.UserDialogs. Hide closes both the plain loading dialog and the one
	/// opened by Loading.
	/// </summary>
	public class DialogProvider : IDialogProvider
	{
		private IProgressDialog _progress;

		public void ShowLoading(string msg)
		{
			UserDialogs.Instance.ShowLoading(msg);
		}

		public void Hide()
		{
			UserDialogs.Instance.HideLoading();
			if (_progress != null)
			{
				_progress.Dispose();
				_progress = null;
			}
		}

		public void Loading(string msg = null, Action onCancel = null, string cancelText = null, bool show = true, int? type = null)
		{
			_progress?.Dispose();
			_progress = UserDialogs.Instance.Loading(msg, onCancel, cancelText, show, (MaskType?)type);
		}

		public void ShowError(string msg)
		{
			UserDialogs.Instance.ShowError(msg);
		}
	}
}
