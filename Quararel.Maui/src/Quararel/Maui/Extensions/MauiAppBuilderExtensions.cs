namespace Quararel.Maui.Extensions
{
    public static class MauiAppBuilderExtensions
    {
        /// <summary>
        /// Registers the library's fonts under the aliases the controls and apps name: Primary for
        /// text and OI for icons.
        /// </summary>
        public static MauiAppBuilder UseQuararelFonts(this MauiAppBuilder builder)
        {
            return builder.ConfigureFonts(fonts =>
            {
                fonts.AddEmbeddedResourceFont(typeof(MauiAppBuilderExtensions).Assembly, "DejaVuSans.ttf", "Primary");
                fonts.AddEmbeddedResourceFont(typeof(MauiAppBuilderExtensions).Assembly, "DejaVuSans.ttf", "OI");
            });
        }
    }
}
