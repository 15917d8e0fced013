using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Graphics;
using SafetyInspection.ViewModels;

namespace SafetyInspection.Templates
{
    public class SubCategoryStatusTemplateSelector : DataTemplateSelector
    {
        const int _SmallWidthResolution = 480;
        const int _SmallHeightResolution = 768;
        const int _SmallAndroidWidthResolution = 540;
        public DataTemplate PhoneTemplate { get; set; }
        public DataTemplate TabletTemplate { get; set; }

        /// <summary>
        /// The item and container are ignored; the choice depends only on the main display width.
        /// </summary>
        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            if (IsASmallDevice())
            {
                return PhoneTemplate;
            }
            else
            {
                return TabletTemplate;
            }
        }

        /// <summary>
        /// Converts the pixel width to device-independent units and compares it with a per-platform
        /// limit. Example: 1080 px at density 2.625 gives 411, so a
        /// non-iOS device counts as small.
        /// </summary>
        public static bool IsASmallDevice()
        {
            DisplayInfo mainDisplayInfo = DeviceDisplay.MainDisplayInfo;
            int width = (int)mainDisplayInfo.Width;
            int height = (int)mainDisplayInfo.Height;

            var density = mainDisplayInfo.Density;

            // Density keeps its fractional part when dividing; only the result is truncated.
            width = (int)(width / density);
            height = (int)(height / density);

            if (DeviceInfo.Platform == DevicePlatform.iOS)
            {
                return width <= _SmallWidthResolution;
            }
            else
            {
                return width <= _SmallAndroidWidthResolution;
            }

        }
    }
}
