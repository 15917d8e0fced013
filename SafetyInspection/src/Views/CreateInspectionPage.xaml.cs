using SafetyInspection.ViewModels;
using SafetyInspection.Services;

namespace SafetyInspection.Views;

public partial class CreateInspectionPage : ContentPage
{
    readonly IVariables _Variables;


    public CreateInspectionPage()
    {
        NavigationPage.SetHasNavigationBar(this, false);

        // Resolved before SetElementSize, which reads it; a missing IVariables registration leaves
        // it null.
        _Variables = Splat.Locator.Current.GetService<IVariables>();
        // InitializeComponent must run before SetElementSize, since RPSelectAllRemoveAllText is
        // created by the XAML and would still be null otherwise.
        InitializeComponent();
        SetElementSize();
    }

    /// <summary>
    /// Only non-English phones get the wider button; tablets keep the XAML size.
    /// </summary>
    private void SetElementSize()
    {
        // Check if the language is not English
        if (!_Variables.IsEnglish() && !_Variables.IsTablet())
        {
            // Update width
            RPSelectAllRemoveAllText.WidthRequest = 150;


            // Check if it's Android
            if (_Variables.IsAndroid())
            {
                // Update height for Android
                RPSelectAllRemoveAllText.HeightRequest = 60;
            }
        }
    }
}
