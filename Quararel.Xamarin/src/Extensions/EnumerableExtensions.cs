using System.Collections;

namespace Quararel.Xamarin.Extensions
{
    public static class EnumerableExtensions
    {
        /// <summary>
        /// Null for any sequence that is not an ICollection; nothing is enumerated.
        /// </summary>
        public static int? TryCount(this IEnumerable items)
        {
            return (items as ICollection)?.Count;
        }

        public static object FirstOrDefault(this IEnumerable items)
        {
            // Sequences that are not collections, such as lazy queries, are enumerated to find
            // their first item.
            if (items == null)
            {
                return null;
            }

            foreach (var item in items)
            {
                return item;
            }

            return null;
        }
    }
}
