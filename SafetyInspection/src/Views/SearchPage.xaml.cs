/*
 * Search page code-behind: hides the navigation bar, then loads the XAML layout.
 */
using SafetyInspection.ViewModels;

namespace SafetyInspection.Views;

public partial class SearchPage : ContentPage
{
    public SearchPage()
    {
        NavigationPage.SetHasNavigationBar(this, false);
        InitializeComponent();
    }
}
