using SafetyInspection.ViewModels;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;

namespace SafetyInspection.Views
{
    public partial class ItemDetailPage : ContentPage
    {

    }
}
