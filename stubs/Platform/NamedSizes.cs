// Stands in for the Android platform's named font sizes (Device.GetNamedSize asks the platform for them through
// DependencyService): the sizes of a phone's text styles, in device-independent units.
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Internals;

namespace SafetyInspection.Platform
{
    sealed class NamedSizes : IFontNamedSizeService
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
