namespace SafetyInspection.Views;

[QueryProperty(nameof(Rec), "rec")]
public partial class ViewRecommendation : ContentPage
{
    public string Rec
    {
        set => RecommendationLbl.Text = Uri.UnescapeDataString(value ?? string.Empty);
    }

    public ViewRecommendation()
    {
        InitializeComponent();
    }
}
