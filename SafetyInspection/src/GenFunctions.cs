/*
 * Looks up a Style by key in a given dictionary or in the running application's resources,
 * throwing when the key is missing or maps to a non-Style value.
 */
using Microsoft.Maui.Controls;
using System;

namespace SafetyInspection
{
	internal class GenFunctions
	{
		public static Style GetStyleFromLocalResource(ResourceDictionary localresource, string ResourceNameKey)
		{
			if (localresource.TryGetValue(ResourceNameKey, out object value) && value is Style result)
			{
				return result;
			}
			throw new Exception("Style '" + ResourceNameKey + "' not found in local ResourceDictionary");
		}

		public static Style GetStyleFromApplicationResource(string ResourceNameKey)
		{
			// Application.Current must already be set, or this dereference fails before the
			// lookup.
			if (Application.Current.Resources.TryGetValue(ResourceNameKey, out object value) && value is Style result)
			{
				return result;
			}
			throw new Exception("Style '" + ResourceNameKey + "' not found in Application ResourceDictionary");
		}

	}
}
