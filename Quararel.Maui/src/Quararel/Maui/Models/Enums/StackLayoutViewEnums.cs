namespace Quararel.Maui.Models.Enums;

public enum HeaderDisplayOption
{
    /// <summary>
    /// Automatically show header on Android only.
    /// </summary>
    Auto,

    /// <summary>
    /// Always show header.
    /// </summary>
    Yes,

    /// <summary>
    /// Never show header.
    /// </summary>
    No
}

/// <summary>
/// There is no Relative member, so relative sizing comes only from Auto reading the value format.
/// </summary>
public enum MeasurementType
{
    /// <summary>
    /// Automatically detect by the Value format. Default is Relative.
    /// </summary>
    Auto,

    /// <summary>
    /// Always set a fixed absolute height.
    /// </summary>
    Absolute
}
