/*
 * A picker control that lets the user choose a safety document by pushing a SafetyDocsPage in
 * picker mode and keeping the result in the bindable SelectedDocument. The click handler awaits a
 * task that completes when that page disappears. ClearCommand resets the choice. Every change to
 * SelectedDocument runs a callback that recomputes IsDocumentSelected on the main thread.
 */
namespace Quararel.Maui.Controls;
using Quararel.Maui.Models;
using Quararel.Maui.Pages;

public partial class SafetyDocsPicker: PrimaryControlBase
{
	/// <summary>
	/// Handed to each SafetyDocsPage the picker opens, so the page lists this provider's items.
	/// </summary>
	public ISafetyDocItemProvider SafetyDocProvider
    {
        get { return (ISafetyDocItemProvider)GetValue(SafetyDocProviderProperty); }
        set { SetValue(SafetyDocProviderProperty, value); }
    }

    public static readonly BindableProperty SafetyDocProviderProperty =
        BindableProperty.Create(nameof(SafetyDocProvider), typeof(ISafetyDocItemProvider), typeof(SafetyDocsPicker), propertyChanged: null);

    public static readonly BindableProperty SelectedDocumentProperty =
        BindableProperty.Create(nameof(SelectedDocument), typeof(SafetyDocItem), typeof(SafetyDocsPicker), propertyChanged:SelectedDocumentPropertyChanged, defaultValue: null);

    /// <summary>
    /// Derives IsDocumentSelected from the new value. A document gives true and null gives false.
    /// The update is posted to the main thread.
    /// </summary>
    private static void SelectedDocumentPropertyChanged(BindableObject bindable, object oldValue, object newValue)
    {
        var docsPicker = (SafetyDocsPicker)bindable;
        MainThread.BeginInvokeOnMainThread(() =>
        {
            docsPicker.IsDocumentSelected = newValue != null;
        });
    }

    public SafetyDocItem SelectedDocument
    {
        get { return (SafetyDocItem)GetValue(SelectedDocumentProperty); }
        set { SetValue(SelectedDocumentProperty, value); }
    }

    /// <summary>
    /// Created in the constructor to call Clear.
    /// </summary>
    public Command ClearCommand
    {
        get { return (Command)GetValue(ClearCommandProperty); }
        set { SetValue(ClearCommandProperty, value); }
    }

    public static readonly BindableProperty ClearCommandProperty =
        BindableProperty.Create(nameof(ClearCommand), typeof(Microsoft.Maui.Controls.Command), typeof(SafetyDocsPicker), defaultValue: null);

    public static readonly BindableProperty IsDocumentSelectedProperty =
        BindableProperty.Create(nameof(IsDocumentSelected), typeof(bool), typeof(SafetyDocsPicker), defaultValue: null);

    /// <summary>
    /// The setter is private, so only the constructor and the SelectedDocument callback change this
    /// value.
    /// </summary>
    public bool IsDocumentSelected
    {
        get => (bool)GetValue(IsDocumentSelectedProperty);
        private set
        {
            SetValue(IsDocumentSelectedProperty, value);
        }
    }

    public static readonly BindableProperty ImageAddDocofProperty =
        BindableProperty.Create(nameof(ImageAddDocOf), typeof(ImageSource), typeof(SafetyDocsPicker), defaultValue: null);

    public ImageSource ImageAddDocOf
    {
        get { return (ImageSource)GetValue(ImageAddDocofProperty); }
        set { SetValue(ImageAddDocofProperty, value); }
    }

    public static readonly BindableProperty ImageRemoveDocofProperty =
        BindableProperty.Create(nameof(ImageRemoveDocOf), typeof(ImageSource), typeof(SafetyDocsPicker), defaultValue: null);

    public ImageSource ImageRemoveDocOf
    {
        get { return (ImageSource)GetValue(ImageRemoveDocofProperty); }
        set { SetValue(ImageRemoveDocofProperty, value); }
    }

    
    /// <summary>
    /// The two image file names become ImageSource values through the implicit conversion from
    /// string.
    /// </summary>
    public SafetyDocsPicker()
	{
        ClearCommand = new Command(Clear);
        IsDocumentSelected = false;
        InitializeComponent();
		ImageAddDocOf = "imagedocspickeradd.png";
		ImageRemoveDocOf = "imagedocspickerremove.png";

    }

	/// <summary>
	/// Assigning the awaited result raises the SelectedDocument callback. This happens only after
	/// the pushed page has disappeared.
	/// </summary>
	private async void AddButton_Clicked(object sender, EventArgs e)
	{
		SelectedDocument = await SelectSafetyDoc();
    }

    /// <summary>
    /// Setting null makes the callback turn IsDocumentSelected false.
    /// </summary>
    private void Clear()
	{
		SelectedDocument = null;		
    }

    /// <summary>
    /// Returns a task that the page's Disappearing handler completes. It is not the navigation
    /// task.
    /// </summary>
    private Task<SafetyDocItem> SelectSafetyDoc()
    {
        var safetyDocs = new SafetyDocsPage()
		{
			UseAsPicker = true,
			SafetyDocProvider = this.SafetyDocProvider
        };
        var tcs = new TaskCompletionSource<SafetyDocItem>();
		MainThread.BeginInvokeOnMainThread(async () =>
		{
            // Declared null first so the lambda can refer to itself and unsubscribe. Without this,
            // a later reappearance of the page would complete the task again.
            EventHandler disappearingHandler = null;
            disappearingHandler = (sender, e) =>
            {
                safetyDocs.Disappearing -= disappearingHandler;
                // SelectedItem is read at the moment the page leaves; going back without a pick
                // keeps the current SelectedDocument.
                tcs.SetResult(safetyDocs.SelectedItem ?? SelectedDocument);
            };

            safetyDocs.Disappearing += disappearingHandler;

            await Navigation.PushAsync(safetyDocs);			
        });        

        // Returned at once, before the posted navigation has run.
        return tcs.Task;
    }
}
