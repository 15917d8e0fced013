namespace SafetyInspection.Views;

public partial class PhotoPage : ContentPage
{
    public PhotoPage()
    {
        InitializeComponent();
    }
}
