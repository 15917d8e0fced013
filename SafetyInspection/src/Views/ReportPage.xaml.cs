using ObdaRix.Services;
using SafetyInspection.ViewModels;

namespace SafetyInspection.Views;

public partial class ReportPage : ContentPage, IHasScrollView
{
    ScrollView IHasScrollView.SView => Content is Quararel.Maui.Controls.WaitIndicatingLayout layout ? layout.Children.OfType<ScrollView>().FirstOrDefault() : null;

    public ReportPage()
    {
        InitializeComponent();
        var viewModel = new ReportViewModel();
        viewModel.View = this;
        BindingContext = viewModel;
    }
}
