namespace Quararel.Maui.Models.Enums;

public enum CheckboxColor
{
    /// <summary>
    /// Only CheckboxColor has Black, so ordinals differ: Green is 1 here but 0 in RadioButtonColor.
    /// </summary>
    Black,
    Green,
    Red,
    Blue,
    // The colours the app names as well; each has its checkboxchecked<name>.png.
    Default,
    None,
    Orange,
    Primary,
    PrimaryColor,
    Purple,
    Tertiary,
    AccentColor,
    Danger,
    mBlueCheckbox,
    mGreenCheckbox
}

public enum RadioButtonColor
{
    Green,
    Red,
    Blue,
    // The colours the app names as well; the radio button shows them as green.
    Orange,
    Yellow,
    DarkBlue,
    PrimaryColor,
    AccentColor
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
