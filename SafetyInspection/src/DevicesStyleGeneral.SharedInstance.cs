/*
 * Provides one shared DevicesStyleGeneral resource dictionary for reuse across callers.
 */
using Microsoft.Maui.Controls;

namespace SafetyInspection
{
    public partial class DevicesStyleGeneral : ResourceDictionary
    {
        /// <summary>
        /// Get-only, so every read returns the same dictionary object.
        /// </summary>
        public static DevicesStyleGeneral SharedInstance { get; } = new DevicesStyleGeneral();
    }
}
