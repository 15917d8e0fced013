/*
 * Names the triggers of a back navigation; Other, being first, is the default value.
 */
namespace SafetyInspection.ViewModels
{
    public enum BackNavigationSource
    {
        Other,
        ShellNavigation,
        AndroidHardwareButton,
        iOSBackSwipe
    }
}
