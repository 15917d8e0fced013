// Stands in for the named font sizes a phone's platform gives MAUI (Device.GetNamedSize, FontSize="Small" in XAML):
// sizes of the Material type scale, as on an Android phone.
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Internals;

namespace SafetyInspection.Platform
{
#pragma warning disable CS0612, CS0618
    sealed class FontNamedSizes : IFontNamedSizeService
    {
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => size switch
        {
            NamedSize.Micro => 10,
            NamedSize.Small or NamedSize.Default => 14,
            NamedSize.Medium => 17,
            NamedSize.Large => 22,
            NamedSize.Body or NamedSize.Subtitle => 16,
            NamedSize.Header => 96,
            NamedSize.Title => 24,
            NamedSize.Caption => 12,
            _ => 14,
        };
    }
#pragma warning restore CS0612, CS0618
}
