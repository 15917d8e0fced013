// Stand-in for CommunityToolkit.Maui's Color channel helpers (the ColorAnimationExtensions_* files call them).
using Microsoft.Maui.Graphics;

namespace CommunityToolkit.Maui.Core.Extensions
{
    public static class ColorConversionExtensions
    {
        public static Color WithRed(this Color color, double red) => Color.FromRgba(red, color.Green, color.Blue, color.Alpha);

        public static Color WithGreen(this Color color, double green) => Color.FromRgba(color.Red, green, color.Blue, color.Alpha);

        public static Color WithBlue(this Color color, double blue) => Color.FromRgba(color.Red, color.Green, blue, color.Alpha);
    }
}
