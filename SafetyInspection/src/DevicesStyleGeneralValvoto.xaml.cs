/*
 * Code-behind for a MAUI resource dictionary whose XAML is compiled at build time.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;

namespace SafetyInspection;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class DevicesStyleGeneralValvoto : ResourceDictionary
{
	public DevicesStyleGeneralValvoto()
	{
		// Loads the XAML-declared resources into this dictionary.
		InitializeComponent();
	}
}
