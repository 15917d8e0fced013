/*
 * Shared string constants: a preference key name and a default language code.
 */
namespace Quararel.Maui
{
    public class Constants
    {
        #region Constants

        public const string languageKeyName = "UserPreferedLanguage";
        public const string defaultLanguage = "en";

        #endregion Constants
    }
}
