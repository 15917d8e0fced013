/*
 * Lets the user pick a safety document by pushing a SafetyDocsPage in picker mode and taking its
 * SelectedItem when that page disappears. The result is stored in SelectedDocument, whose change
 * callback keeps the read-only IsDocumentSelected flag in step. ClearCommand sets the selection to
 * null, which clears the flag the same way. The control's SafetyDocProvider is passed to a fresh
 * page each time the picker opens.
 */
using Quararel.Xamarin.Models;
using Quararel.Xamarin.Pages;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Quararel.Xamarin.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SafetyDocsPicker : PrimaryControlBase
    {
        /// <summary>
        /// Provider handed to every picker page this control opens; null unless bound or set.
        /// </summary>
        public static readonly BindableProperty SafetyDocProviderProperty = BindableProperty.Create("SafetyDocProvider", typeof(ISafetyDocItemProvider), typeof(SafetyDocsPicker), null, BindingMode.OneWay, null, null);
        public ISafetyDocItemProvider SafetyDocProvider
        {
            get { return (ISafetyDocItemProvider)GetValue(SafetyDocsPicker.SafetyDocProviderProperty); }
            set
            {
                SetValue(SafetyDocsPicker.SafetyDocProviderProperty, value);
            }
        }


        public static readonly BindableProperty SelectedDocumentProperty = BindableProperty.Create("SelectedDocument", typeof(SafetyDocItem), typeof(SafetyDocsPicker), null, BindingMode.OneWay, null, SelectedDocumentPropertyChanged);

        /// <summary>
        /// Runs for every change of SelectedDocument, whether it comes from a binding, from the add
        /// button or from Clear. The flag becomes true exactly when the new value is non-null, and
        /// the update is posted to the main thread.
        /// </summary>
        static void SelectedDocumentPropertyChanged(BindableObject bindable, object oldValue, object newValue) 
        {
            var docsPicker = (SafetyDocsPicker)bindable;
            Device.BeginInvokeOnMainThread(() => { docsPicker.IsDocumentSelected = newValue != null; });
        }
        
        public SafetyDocItem SelectedDocument
        {
            get { return (SafetyDocItem)GetValue(SafetyDocsPicker.SelectedDocumentProperty); }
            set { SetValue(SafetyDocsPicker.SelectedDocumentProperty, value); }
        }

        public static readonly BindableProperty ClearCommandProperty = BindableProperty.Create("ClearCommand", typeof(Command), typeof(SafetyDocsPicker), null, BindingMode.OneWay, null, null);

        public Command ClearCommand
        {
            get { return (Command)GetValue(SafetyDocsPicker.ClearCommandProperty); }
            set { SetValue(SafetyDocsPicker.ClearCommandProperty, value); }
        }
        

        public static readonly BindableProperty IsDocumentSelectedProperty = BindableProperty.Create("IsDocumentSelected", typeof(bool), typeof(SafetyDocsPicker), null, BindingMode.OneWay, null, null);

        /// <summary>
        /// The setter is private, so only the constructor and the SelectedDocument callback change
        /// this flag.
        /// </summary>
        public bool IsDocumentSelected
        {
            get { return (bool)GetValue(SafetyDocsPicker.IsDocumentSelectedProperty); }
            private set { SetValue(SafetyDocsPicker.IsDocumentSelectedProperty, value); }
        }

        public SafetyDocsPicker()
        {
            // The command is created before InitializeComponent, so it is already set when the
            // XAML is loaded.
            ClearCommand = new Command(Clear);
            IsDocumentSelected = false;
            InitializeComponent();                        
        }

        private async void AddButton_Clicked(object sender, EventArgs e)
        {            
            // This handler is async void, so it resumes only after the picker page closes. Backing
            // out without a pick returns the current document, so the selection stays the same.
            SelectedDocument = await SelectSafetyDoc();
        }

        private void Clear() 
        {
            SelectedDocument = null;
        }

        /// <summary>
        /// Returns a task that completes only when the pushed page disappears.
        /// </summary>
        Task<SafetyDocItem> SelectSafetyDoc()
        {
            var safetyDocs = new SafetyDocsPage { UseAsPicker = true, SafetyDocProvider = SafetyDocProvider };
            var tcs = new TaskCompletionSource<SafetyDocItem>();
            this.Dispatcher.BeginInvokeOnMainThread(async () =>
            {
                // The handler is first declared as null so the lambda can remove itself. Removing
                // it means SetResult runs only once, because a second call on an already completed
                // source would throw.
                EventHandler disappearingHandler = null;
                disappearingHandler = (sender, e) =>
                {
                    safetyDocs.Disappearing -= disappearingHandler;
                    // The page's SelectedItem is read when it disappears; going back without a
                    // pick keeps the current selection.
                    tcs.SetResult(safetyDocs.SelectedItem ?? SelectedDocument);
                };
                safetyDocs.Disappearing += disappearingHandler;
                // The returned task waits for the page to close, not for the push to finish.
                await Navigation.PushAsync(safetyDocs);
            });
            return tcs.Task;
        }
    }
}
