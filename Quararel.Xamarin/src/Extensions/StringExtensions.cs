/*
 * String helpers that strip markup, build acronyms from capital letters and check the shape of an
 * email address with regular expressions.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web;

namespace Quararel.Xamarin.Extensions
{
    public static class StringExtensions
    {
        public static string RemoveXmlElements(this string xmlString)
        {
            // Strips every tag with a non-greedy match, then decodes entities, so "<a>1 &amp;
            // 2</a>" becomes "1 & 2".
            return HttpUtility.HtmlDecode(Regex.Replace(xmlString, "<.*?>", string.Empty));
        }

        public static string CreateAcronym(this string name)
        {
            if (string.IsNullOrWhiteSpace(name))
            {
                return string.Empty;
            }

            // The pattern can match zero characters, so every position yields a match that is
            // either one capital or empty; "Eastern Standard Time" gives E, S and T among empty
            // matches, joined to "EST".
            var words = new Regex("[A-Z]?").Matches(name).Cast<Match>().Select(m => m.Value).ToArray();
            // Text with no capitals leaves only empty matches.
            if (!words.Any(x => !string.IsNullOrWhiteSpace(x)))
            {
                return string.Empty;
            }

            return string.Join("", words);
        }

        public static bool IsEmailAddress(this string email)
        {
            if (string.IsNullOrWhiteSpace(email))
            {
                return false;
            }

            var regex = new Regex(@"^[a-zA-Z0-9._%+?#|-]+@[a-zA-Z0-9.-]+\.[a-zA-Z]{2,}$");
            return regex.IsMatch(email);
        }
    }
}
