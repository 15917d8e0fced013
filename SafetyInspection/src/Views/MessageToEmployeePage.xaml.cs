/*
 * Shows a localized message page with the Shell nav bar visible, tab bar hidden and white/gray
 * colors, and moves to the login page when its handler fires. Also defines a small account record
 * read from short JSON keys.
 */
using Microsoft.Maui.Animations;
using Microsoft.Maui.Controls;
using Newtonsoft.Json;
using System;

namespace SafetyInspection.Views;

public partial class MessageToEmployeePage : ContentPage
{
	public MessageToEmployeePage()
	{
		InitializeComponent();

		MessageLbl.Text = ObdaRix.Resources.AppResources.MessageToEmployeeMsg;

		Microsoft.Maui.Controls.Shell.SetNavBarIsVisible(this, true);
		Microsoft.Maui.Controls.Shell.SetBackgroundColor(this, Microsoft.Maui.Graphics.Colors.White);
		Microsoft.Maui.Controls.Shell.SetForegroundColor(this, Microsoft.Maui.Graphics.Colors.Gray);
		Microsoft.Maui.Controls.Shell.SetTabBarIsVisible(this, false);
		
		
	}
	


	private async void GoToLoginPage(object sender, EventArgs e)
	{
		// Pushes the login page onto the main page's navigation stack, so going back returns here.
		await Application.Current.MainPage.Navigation.PushAsync(new NewLoginPage());
	}
}

public class MasterAccount
{
	/// <summary>
	/// Serialized JSON uses these short keys; renaming the properties keeps the wire format,
	/// changing the key strings breaks it.
	/// </summary>
	[JsonProperty("a")]
	public string accountId { get; set; }
	[JsonProperty("n")]
	public string name { get; set; }
	[JsonProperty("act")]
	public string active { get; set; }
}
