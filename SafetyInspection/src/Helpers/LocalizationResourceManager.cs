using System.ComponentModel;
using System.Globalization;
using System.Reflection;
using System.Resources;
using System.Threading;
using Microsoft.Maui.Storage;
using ObdaRix.Resources;

namespace SafetyInspection.Helpers
{
    /// <summary>
    /// Single shared instance; the private constructor blocks any others.
    /// </summary>
    public class LocalizationResourceManager : INotifyPropertyChanged
    {
        #region Constants

        private const string LanguageKey = "LanguageKey";

        #endregion

        #region Constructors

        private LocalizationResourceManager()
        {
            // Restores the saved language. On first launch it falls back to the current culture's
            // two-letter code.
            SetCulture(new CultureInfo(Preferences.Get(LanguageKey, CurrentCulture.TwoLetterISOLanguageName)));
        }

        #endregion

        #region Public Static Properties

        /// <summary>
        /// Lookups follow AppResources.Culture, so they switch as soon as SetCulture runs.
        /// </summary>
        public string this[string text]
            => AppResources.ResourceManager.GetString(text, AppResources.Culture);

        public static LocalizationResourceManager Instance { get; } =
            new LocalizationResourceManager();

        #endregion

        #region Public Instance Methods

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Both cultures are set before Invalidate, so handlers read text in the new language. Only
        /// the two-letter code is saved, so a region such as "en-GB" is restored as "en".
        /// </summary>
        public void SetCulture(CultureInfo language)
        {
            // Use this property to set the thread’s current UI culture
            // which is used for looking up culture-specific resources at run time
            Thread.CurrentThread.CurrentUICulture = language;

            // Use this property to set the language for the dictionaries
            AppResources.Culture = language;

            // Save the selected culture for the next time the user launches the app.
            Preferences.Set(LanguageKey, language.TwoLetterISOLanguageName);

            // Indicate that the Text property of every
            // Translate Extension object has changed
            Invalidate();
        }

        /// <summary>
        /// Gets the value.
        /// </summary>
        /// <param name="text">The text.</param>
        /// <param name="ResourceId">The resource identifier "SafetyInspections.Resources.AppResources"</param>
        /// <returns>System.String.</returns>
        public string GetValue(string text, string ResourceId)
        {
            // A new ResourceManager is built on every call, from the assembly that contains
            // TranslateExtension.
            ResourceManager temp = new ResourceManager(ResourceId, typeof(TranslateExtension).GetTypeInfo().Assembly);
            return temp.GetString(text, CurrentCulture);
        }
        public CultureInfo CurrentCulture
        {
            get
            {
                return AppResources.Culture != null ? AppResources.Culture : Thread.CurrentThread.CurrentUICulture;

            }
        }

        /// <summary>
        /// Raises the <see cref="E:PropertyChanged" /> event.
        /// </summary>
        public void Invalidate()
        {
            // A null name tells bindings that every property changed, including indexer lookups.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(null));
        }
        #endregion
    }
}
