using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Quararel.Maui.Models;
using Quararel.Maui.Resources.LocalizationResources;
using Quararel.Maui.Services;
using Syncfusion.Maui.TreeView;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Storage;
using Microsoft.Maui.Controls.Xaml;
using Quararel.Maui.Helpers;
using System.Globalization;

namespace Quararel.Maui.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SafetyDocsPage : ContentPage
    {
        public static readonly BindableProperty SafetyDocProviderProperty =
            BindableProperty.Create(nameof(SafetyDocProvider), typeof(ISafetyDocItemProvider), typeof(SafetyDocsPage));

        public static readonly BindableProperty FilterTextProperty =
            BindableProperty.Create(nameof(FilterText), typeof(string), typeof(SafetyDocsPage), string.Empty);

        public static readonly BindableProperty ShellTitleViewProperty =
            BindableProperty.Create(nameof(ShellTitleView), typeof(View), typeof(SafetyDocsPage), default,
                BindingMode.OneWay);

        public static readonly BindableProperty ShowMessageProperty =
            BindableProperty.Create(nameof(ShowMessage), typeof(bool), typeof(SafetyDocsPage), false,
                BindingMode.OneWay);

        public static readonly BindableProperty MessageProperty =
            BindableProperty.Create(nameof(Message), typeof(string), typeof(SafetyDocsPage), string.Empty,
                BindingMode.OneWay);

        public static readonly BindableProperty PlaceholderTextProperty =
            BindableProperty.Create(nameof(PlaceholderText), typeof(string), typeof(SafetyDocsPage),
                AppResources.LabelSearchSafetyDocs,
                BindingMode.OneWay);

        public ISafetyDocItemProvider SafetyDocProvider
        {
            get => (ISafetyDocItemProvider) GetValue(SafetyDocProviderProperty);
            set => SetValue(SafetyDocProviderProperty, value);
        }

        public string FilterText
        {
            get => (string) GetValue(FilterTextProperty);
            set => SetValue(FilterTextProperty, value);
        }

        public View ShellTitleView
        {
            get => (View) GetValue(ShellTitleViewProperty);
            set => SetValue(ShellTitleViewProperty, value);
        }

        public bool ShowMessage
        {
            get => (bool) GetValue(ShowMessageProperty);
            set => SetValue(ShowMessageProperty, value);
        }

        public string Message
        {
            get => (string) GetValue(MessageProperty);
            set => SetValue(MessageProperty, value);
        }

        public string PlaceholderText
        {
            get => (string) GetValue(PlaceholderTextProperty);
            set => SetValue(PlaceholderTextProperty, value);
        }

        public Command SearchCommand { get; }

        public bool UseAsPicker { get; set; }
        public SafetyDocItem SelectedItem { get; set; }

        public SafetyDocsPage()
        {
            LoadMultilingual();
            // Assigned before InitializeComponent because this property raises no change
            // notification, so the XAML bindings must find the command already set.
            SearchCommand = new Command(Search);
            InitializeComponent();
        }

        protected override async void OnAppearing()
        {
            // The tree loads only while ItemsSource is null, so it loads on first appearance, and
            // again later only if the previous load failed.
            if (treeView.ItemsSource == null)
            {
                await GetTreeViewItems();
            }

            // The alert appears on every appearance for as long as ShowMessage stays true.
            if (ShowMessage)
            {
                var dialogService = new DialogService();
                await dialogService.DisplayAlert(string.Empty, Message, AppResources.DialogsOk);
            }
        }

        private async void Search()
        {
            await GetTreeViewItems();
        }

        private async Task GetTreeViewItems()
        {
            if (SafetyDocProvider == null) return;

            // A null result from a failed load clears the tree.
            var items = await TryToGetAllFromProvider();

            // The awaited provider call may resume off the UI thread, so the tree is updated
            // through the dispatcher.
            Dispatcher.Dispatch(() => { treeView.ItemsSource = items; });
        }

        private async Task<List<SafetyDocItem>> TryToGetAllFromProvider()
        {
            try
            {
                return await SafetyDocProvider.GetAll(FilterText);
            }
            catch
            {
                return null;
            }
        }

        private async void ItemTapped(object sender, Syncfusion.Maui.TreeView.ItemTappedEventArgs e)
        {
            var selectedItem = (SafetyDocItem) e.Node.Content;

            if (selectedItem.DocumentType == SafetyDocType.Pdf)
            {
                if (UseAsPicker)
                {
                    // Set before PopAsync so whoever reads SelectedItem after the pop finds the
                    // picked item.
                    SelectedItem = selectedItem;

                    await Navigation.PopAsync();
                }
                else
                {
                    await Launcher.OpenAsync(selectedItem.FullName);
                }
            }

            // Only folders toggle. Item types other than Pdf and Folder do nothing when tapped.
            if (selectedItem.DocumentType == SafetyDocType.Folder)
                e.Node.IsExpanded = !e.Node.IsExpanded;
        }

        private void LoadMultilingual()
        {
            string language;

            if (Preferences.Get("UserPreferedLanguage", null) != null)
            {
                language = Preferences.Get("UserPreferedLanguage", null);
                LocalizationResourceManager.Instance.SetCulture(CultureInfo.GetCultureInfo(language));
            }
            else
            {
                // With no stored preference the culture falls back to "en". An unknown stored name
                // makes GetCultureInfo throw inside the constructor.
                language = Preferences.Get("UserPreferedLanguage", "en");
                LocalizationResourceManager.Instance.SetCulture(CultureInfo.GetCultureInfo(language));
            }
        }
    }
}
