/*
 * Shows a popup with a title, a web view loading a URL, and optional OK and cross controls. The
 * constructor first applies the saved language culture. It then stores the title, height and URL
 * in bindable properties. Those values are copied onto the named controls each time the page
 * appears. Each button removes the top popup from the popup navigation stack and then raises its
 * matching event.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Storage;
using RGPopup.Maui.Pages;
using RGPopup.Maui.Services;
using Quararel.Maui.Helpers;
using Quararel.Maui.Resources.LocalizationResources;

namespace Quararel.Maui.Controls
{
    public partial class ContentPopup : PopupPage
    {
        public static readonly BindableProperty HeaderTitleProperty =
            BindableProperty.Create(nameof(HeaderTitle), typeof(string), typeof(ContentPopup), "");
        public string HeaderTitle
        {
            get => (string)GetValue(HeaderTitleProperty);
            set => SetValue(HeaderTitleProperty, value);
        }
        public static readonly BindableProperty SourceProperty =
           BindableProperty.Create(nameof(Source), typeof(string), typeof(ContentPopup), "");
        public string Source
        {
            get => (string)GetValue(SourceProperty);
            set => SetValue(SourceProperty, value);
        }
        public static readonly BindableProperty PopupHeightRequestProperty =
           BindableProperty.Create(nameof(PopupHeightRequest), typeof(double), typeof(ContentPopup), 300d);
        public double PopupHeightRequest
        {
            get => (double)GetValue(PopupHeightRequestProperty);
            set => SetValue(PopupHeightRequestProperty, value);
        }
        /// <summary>
        /// requestHeight is stored as a double, so 400 becomes 400.0. An empty btnOkText falls back
        /// to the localized DialogsOk text.
        /// </summary>
        public ContentPopup(string title, int requestHeight, string sourceUrl, string btnOkText = "", string btnCloseText = "", bool isShowClose = true, bool isShowOk = true, bool isShowCross = true)
        {
            InitializeComponent();
            // The culture is applied before any text is assigned in this constructor.
            LoadMultilingual();
            HeaderTitle = title;
            PopupHeightRequest = requestHeight;
            Source = sourceUrl;

            if (!string.IsNullOrEmpty(btnOkText))
                this.btnOk.Text = btnOkText;
            else
                this.btnOk.Text = AppResources.DialogsOk;

            btnOk.IsVisible = isShowOk;
            // isShowCross controls whether ViewTop is visible.
            ViewTop.IsVisible = isShowCross;

        }

        /// <summary>
        /// PopAsync is not awaited here, so CallbackCloseEvent can fire before the popup has
        /// finished closing.
        /// </summary>
        private void OnCloseButtonTapped(object sender, System.EventArgs e)
        {
            PopupNavigation.Instance.PopAsync();
            CallbackCloseEvent?.Invoke(this, e);
        }

        private async void OnOkayButtonTapped(object sender, System.EventArgs e)
        {
            // Here the pop is awaited, so CallbackOkayEvent runs only after the popup has been
            // removed.
            await PopupNavigation.Instance.PopAsync();
            CallbackOkayEvent?.Invoke(this, e);
        }

        /// <summary>
        /// The properties are read when the page appears, not when they are set. Changes made
        /// before the popup appears take effect, but later changes show only on the next
        /// OnAppearing.
        /// </summary>
        private void SetPopupSize()
        {
            webViewId.HeightRequest = PopupHeightRequest;
            webViewId.Source = Source;
            lblTitle.Text = HeaderTitle;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            SetPopupSize();
        }

        /// <summary>
        /// Both events pass the popup as the sender and the tap's EventArgs as the object argument.
        /// </summary>
        public event System.EventHandler<object>? CallbackCloseEvent;
        public event System.EventHandler<object>? CallbackOkayEvent;

        // MultiLAnguage

        private void LoadMultilingual()
        {
            // Both branches read the same key with an "en" default. A stored "fr" gives the fr
            // culture, and no stored value gives en. An unknown culture name makes GetCultureInfo
            // throw.
            if (Preferences.Get("UserPreferedLanguage", null) != null)
            {
                var lang = Preferences.Get("UserPreferedLanguage", "en");
                LocalizationResourceManager.Instance.SetCulture(System.Globalization.CultureInfo.GetCultureInfo(lang));
            }
            else
            {
                var currlang = Preferences.Get("UserPreferedLanguage", "en");
                LocalizationResourceManager.Instance.SetCulture(System.Globalization.CultureInfo.GetCultureInfo(currlang));
            }
        }
    }
}
