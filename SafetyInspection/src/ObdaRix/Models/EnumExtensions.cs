using System.ComponentModel;
using System.Reflection;

namespace ObdaRix.Models
{
    public static class EnumExtensions
    {
        public static int GetInt(this Enum value) => Convert.ToInt32(value);

        /// <summary>Display name (Description) to language code, for every AppsLanguages member.</summary>
        public static Dictionary<string, string> GetLanguageList()
        {
            return Enum.GetValues<AppsLanguages>().ToDictionary(
                l => typeof(AppsLanguages).GetField(l.ToString()).GetCustomAttribute<DescriptionAttribute>()?.Description ?? l.ToString(),
                l => l.ToString());
        }

        /// <summary>The number of a language code ("en" 0, "es" 1); unknown codes give English.</summary>
        public static int GetLangInt(this string language)
            => Enum.TryParse(language, true, out AppsLanguages lang) ? lang.GetInt() : AppsLanguages.en.GetInt();
    }
}
