namespace SafetyInspection.Views;

/// <summary>
/// The page of the InspectObservation route, on the program's InspectObservationViewModel (the
/// other app's InspectObservationPage in Views/ stays out of the build).
/// </summary>
public partial class InspectObservationPage : ContentPage
{
    public InspectObservationPage()
    {
        InitializeComponent();
    }
}
