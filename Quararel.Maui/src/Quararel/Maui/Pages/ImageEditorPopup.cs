namespace Quararel.Maui.Pages
{
    /// <summary>
    /// Shows an image in the editor page and tells its caller when the editor closes.
    /// </summary>
    public class ImageEditorPopup
    {
        private readonly byte[] _ImageData;
        private readonly ImageEditorPage _EditorPage;

        public event EventHandler Closed;

        public ImageEditorPopup(byte[] imageData, ImageEditorPage editorPage)
        {
            _ImageData = imageData;
            _EditorPage = editorPage;
        }

        public async void Show()
        {
            _EditorPage.ImageSource = ImageSource.FromStream(() => new MemoryStream(_ImageData));
            _EditorPage.Disappearing += EditorPage_Disappearing;
            await Application.Current.Windows[0].Page.Navigation.PushAsync(_EditorPage);
        }

        private void EditorPage_Disappearing(object sender, EventArgs e)
        {
            _EditorPage.Disappearing -= EditorPage_Disappearing;
            Closed?.Invoke(this, EventArgs.Empty);
        }
    }
}
