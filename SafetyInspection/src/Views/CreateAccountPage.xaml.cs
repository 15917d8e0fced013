/*
 * Sets up the account-creation page with a white navigation bar and no tab bar, and lets a tap on
 * an image toggle whether the password entry masks its text.
 */
namespace SafetyInspection.Views;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class CreateAccountPage : ContentPage
{
	/// <summary>
	/// Initializes a new instance of the <see cref="CreateAccountPage"/> class.
	/// </summary>
	public CreateAccountPage()
	{
		InitializeComponent();
		Shell.SetNavBarIsVisible(this, true);
		Shell.SetBackgroundColor(this, Colors.White);
		Shell.SetForegroundColor(this, Colors.Gray);
		Shell.SetTabBarIsVisible(this, false);

		// Each tap runs RevealPassword through a command, which ignores the string it returns.
		RevealPasswordImg.GestureRecognizers.Add(new TapGestureRecognizer()
		{
			Command = new Command(() => this.RevealPassword()),
		});
	}

	private string RevealPassword()
	{
		// The icon and the masking change together, so they stay in step only while nothing else
		// sets IsPassword.
		if (this.PasswordEntry.IsPassword == true)
		{
			this.RevealPasswordImg.Source = "conceal.png";
			this.PasswordEntry.IsPassword = false;
		}
		else
		{
			this.RevealPasswordImg.Source = "reveal.png";
			this.PasswordEntry.IsPassword = true;
		}

		return "";
	}
}
