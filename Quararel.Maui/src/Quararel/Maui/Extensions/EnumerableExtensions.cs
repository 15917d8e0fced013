using System.Collections;

namespace Quararel.Maui.Extensions
{
	public static class EnumerableExtensions
	{
		/// <summary>
		/// Try count method.
		/// </summary>
		/// <param name="items">Items.</param>
		/// <returns>The count.</returns>
		public static int? TryCount(this IEnumerable items)
		{
			// Only an ICollection reports a count. Any other sequence gives null, so nothing is
			// enumerated just to count it.
			if (items is ICollection collection)
				return collection.Count;
			return null;
		}

		/// <summary>
		/// First or default method.
		/// </summary>
		/// <param name="items">Items.</param>
		/// <returns>The or default.</returns>
		public static object FirstOrDefault(this IEnumerable items)
		{
			if (items == null || items.TryCount() == 0)
				return null;
			foreach (var item in items)
				return item;
			return null;
		}
	}
}
