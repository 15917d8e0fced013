// Stands in for the Android platform's named font sizes (MAUI's IFontNamedSizeService, which Device.GetNamedSize and
// XAML values such as FontSize="Large" ask for): the sizes an Android phone gives, in device-independent units.
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Internals;

namespace SafetyInspection.Platform
{
    class FontNamedSizes : IFontNamedSizeService
    {
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => size switch
        {
            NamedSize.Micro => 10,
            NamedSize.Small => 14,
            NamedSize.Medium => 17,
            NamedSize.Large => 22,
            NamedSize.Body => 16,
            NamedSize.Caption => 12,
            NamedSize.Header => 96,
            NamedSize.Subtitle => 16,
            NamedSize.Title => 24,
            _ => 14,
        };
    }
}
