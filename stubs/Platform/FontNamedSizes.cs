// Stands in for the phone's platform (what Android does for the app): the sizes of MAUI's named font sizes
// (FontSize="Small" in XAML, Device.GetNamedSize in code), which only a platform registers.
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Internals;

namespace SafetyInspection.Platform
{
#pragma warning disable CS0612, CS0618 // named sizes are obsolete in MAUI, and the app still uses them
    class FontNamedSizes : IFontNamedSizeService
    {
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => size switch
        {
            NamedSize.Micro => useOldSizes ? 9 : 10,
            NamedSize.Small => useOldSizes ? 12 : 14,
            NamedSize.Medium => useOldSizes ? 14 : 17,
            NamedSize.Large => useOldSizes ? 18 : 22,
            NamedSize.Body or NamedSize.Subtitle => 16,
            NamedSize.Caption => 12,
            NamedSize.Title => 24,
            NamedSize.Header => 96,
            _ => 14,
        };
    }
#pragma warning restore CS0612, CS0618
}
