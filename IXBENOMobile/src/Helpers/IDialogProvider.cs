/*
 * Shows and hides loading indicators and errors; Loading takes optional message, cancel action,
 * cancel text, visibility and type.
 */
using System;

namespace IXBENO.Mobile.Helpers
{
	public interface IDialogProvider
	{
		void ShowLoading(string msg);
		void Hide();
		void Loading(string msg = null, Action onCancel = null, string cancelText = null, bool show = true, int? type = null);
		void ShowError(string msg);
	}
}
