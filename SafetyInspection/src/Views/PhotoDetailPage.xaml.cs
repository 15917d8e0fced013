using Microsoft.Maui.Controls;
using SafetyInspection.ViewModels;
using Splat;
using System.IO;
using static Quararel.Maui.Controls.PhotoEditor;

namespace SafetyInspection.Views;

public partial class PhotoDetailPage : ContentPage
{
	private readonly IVariables _Variables;
	public PhotoDetailPage()
	{
		NavigationPage.SetHasNavigationBar(this, false);
		// The service must be resolved before SetElementSize runs, because that method reads it.
		_Variables = Splat.Locator.Current.GetService<IVariables>();
		InitializeComponent();
		// The row template builds the row's grid; a ListView row is a cell holding it.
		ChecklistView.ItemTemplate = new DataTemplate(() => new ViewCell { View = (View)new ChecklistRowTemplate().LoadDataTemplate() });
        SetElementSize();
    }

    private void SetElementSize()
    {
        bool isPhone = !_Variables.IsEnglish() && !_Variables.IsTablet();
        if (!isPhone)
        {
            return;
        }

        // Only devices that are neither English nor tablet reach this point, and the height is
        // changed on Android alone.
        BtnAddNewParties.WidthRequest = 300;

        if (_Variables.IsAndroid())
        {
            BtnAddNewParties.HeightRequest = 60;
        }
    }

    private void Editor_ImageEditorSave(object sender, ImageEditorSaveEventArgs e)
    {
        // If the file is missing, the current image stays unchanged, but the view still returns to
        // the main stack.
        bool isTemporaryFileExists = File.Exists(e.Location);

        PhotoDetailViewModel photoDetailViewModel = BindingContext as PhotoDetailViewModel;

        if (isTemporaryFileExists)
        {
            photoDetailViewModel.CurrentImage2 = File.ReadAllBytes(e.Location);
            // The file is deleted only after its bytes have been read into the view model.
            DeleteTemporaryFile(e.Location);
        }

        // BeginInvokeOnMainThread
        this.Dispatcher.Dispatch(async () =>
        {
            photoDetailViewModel.EditPhotoIsVisible = false;
            photoDetailViewModel.MainStackIsVisible = true;
            photoDetailViewModel.RPStackOneIsVisible = false;
            photoDetailViewModel.RPStackTwoIsVisible = false;
        });
    }

    private void DeleteTemporaryFile(string filePath)
    {
        if (!File.Exists(filePath))
        {
            return; // if the file does not exist, we don't need to delete it
        }

        // A failed delete is swallowed, so a leftover file never stops the save flow.
        try
        {
            File.Delete(filePath);
        }
        catch
        {
            // If it fails, we ignore it, since it is not a big problem.
            return;
        }
    }
}
