using Quararel.Xamarin.Resources;
using System.Globalization;
using System.Reflection;
using System.Threading;
using Xamarin.Essentials;

namespace Quararel.Xamarin.Helpers
{
    public class LocalizationResourceManager
    {
        const string LanguageKey = "LanguageKey";
        public LocalizationResourceManager()
        {
            // The saved language is a two-letter code, so any region is dropped: en-US is stored
            // and restored as en. With no saved value, the current culture's language is used.
            var language = CurrentCulture.TwoLetterISOLanguageName;
            SetCulture(new CultureInfo(HasPreferences ? Preferences.Get(LanguageKey, language) : language));
        }
        public string this[string text]
        {
            get
            {
                // Returns null when the key has no entry in the culture or its fallbacks.
                return AppResources.ResourceManager.GetString(text, AppResources.Culture);
            }
        }
        public void SetCulture(CultureInfo language)
        {
            // Both the thread UI culture and AppResources.Culture are set, so the generated
            // accessors and this indexer use the same language.
            System.Threading.Thread.CurrentThread.CurrentUICulture = language;
            AppResources.Culture = language;
            if (HasPreferences)
                Preferences.Set(LanguageKey, language.TwoLetterISOLanguageName);
        }

        public string GetValue(string text, string ResourceId)
        {
            //Here we are trying to take resource path from localisation files. We already refer and test Localization files 
            //within our xaml with help of  Localised Extension. So as per our reference for other files we are accessing
            //it from same location.
            var value = new System.Resources.ResourceManager(
                ResourceId,
                typeof(TranslateExtension)
                .GetTypeInfo().Assembly)
                .GetString(text, CurrentCulture);

            return value;
        }

        public CultureInfo CurrentCulture => AppResources.Culture ?? Thread.CurrentThread.CurrentUICulture;

        /// <summary>
        /// Xamarin.Essentials' portable assembly, which is all a host off a device has, reports an
        /// Unknown platform and has no preferences store (Preferences throws there), so the
        /// language is then neither read nor saved.
        /// </summary>
        static bool HasPreferences => DeviceInfo.Platform != DevicePlatform.Unknown;

        /// <summary>
        /// Created once, on first use, so the saved language is applied before any binding reads
        /// it.
        /// </summary>
        public static LocalizationResourceManager Instance { get; } = new LocalizationResourceManager();
    }

}
