/*
 * Thin service for alerts, action sheets, toasts, snackbars and opening URLs. It delegates to the
 * current application's main page, the Community Toolkit and Xamarin.Essentials. Each method
 * returns the underlying task, so callers can await the user's choice or the end of the display.
 * Every page-based method needs Application.Current.MainPage to be set.
 */
using System;
using System.Threading.Tasks;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.Essentials;
using Xamarin.Forms;
using Application = Xamarin.Forms.Application;

namespace Quararel.Xamarin.Services
{
	public class DialogService : IDialogService
	{
		public Task DisplayAlert(string title, string message, string cancelButtonLabel) 
			=> Application.Current.MainPage.DisplayAlert(title, message, cancelButtonLabel);

		public Task<bool> DisplayYesNoAlert(string title, string message, string yesLabel = "Yes", string noLabel = "No")
			=> Application.Current.MainPage.DisplayAlert(title, message, yesLabel, noLabel);

		public Task<string> DisplayMultipleChoiceAlert(string title, string cancelName, string destroyName, params string[] choices)
			=> Application.Current.MainPage.DisplayActionSheet(title, cancelName, destroyName, choices);

		public Task DisplayToast(string message, double displayTimeSeconds = 3.5)
		{
			// Seconds become whole milliseconds by truncation: the default 3.5 gives 3500, and
			// 0.0005 gives 0.
			var milliseconds = (int) (displayTimeSeconds * 1000);
			return Application.Current.MainPage.DisplayToastAsync(message, milliseconds);
		}

		public Task<bool> DisplaySnackbar(string message, string actionButtonText, Func<Task> executeWhenButtonTapped, double displayTimeSeconds = 3.5)
		{
			TimeSpan timeSpan = TimeSpan.FromSeconds(displayTimeSeconds);
			// The snackbar takes a TimeSpan, so the duration is not rounded here as it is for the
			// toast.
			return Application.Current.MainPage.DisplaySnackBarAsync(message, actionButtonText, executeWhenButtonTapped, timeSpan);
		}

		public Task OpenUrl(string url) => Launcher.OpenAsync(url);
	}
}
