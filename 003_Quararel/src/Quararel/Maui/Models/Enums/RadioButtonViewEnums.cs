namespace Quararel.Maui.Models.Enums;

public enum CheckboxColor
{
    /// <summary>
    /// Only CheckboxColor has Black, so ordinals differ: Green is 1 here but 0 in RadioButtonColor.
    /// </summary>
    Black,
    Green,
    Red,
    Blue
}

public enum RadioButtonColor
{
    Green,
    Red,
    Blue
}

public enum RadioButtonListLayoutMode
{
    /// <summary>
    /// Automatically choose orientation by platform:
    /// - All platforms except Windows: Vertical only (LTR)
    /// - Windows: Vertical or Horizontal (LTR or RTL), based upon FlowDirection
    /// </summary>
    Auto,

    /// <summary>
    /// Manually choose orientation via the Orientation property. Applies to all platforms.
    /// </summary>
    Manual
}
