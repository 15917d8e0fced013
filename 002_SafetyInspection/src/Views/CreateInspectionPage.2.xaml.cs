using Microsoft.Maui.Controls;
using Microsoft.Maui.Layouts;

namespace SafetyInspection.Views;

public partial class CreateInspectionPage : ContentPage
{
    public CreateInspectionPage()
    {
        InitializeComponent();
    }

}
