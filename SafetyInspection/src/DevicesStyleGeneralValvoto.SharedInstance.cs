/*
 * Provides one shared static instance of this resource dictionary.
 */
namespace SafetyInspection;

public partial class DevicesStyleGeneralValvoto : ResourceDictionary
{
    /// <summary>
    /// Created once at type initialization; getter-only, so never reassigned.
    /// </summary>
    public static DevicesStyleGeneralValvoto SharedInstance { get; } = new DevicesStyleGeneralValvoto();
}
