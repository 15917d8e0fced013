/*
 * Compiled XAML resource dictionary whose constructor loads its markup-defined entries through
 * InitializeComponent, exposed through one shared static instance.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;

namespace SafetyInspection
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DevicesStyleSmall : ResourceDictionary
    {
        /// <summary>
        /// Built once when the type is first used; each further constructor call loads the markup
        /// again.
        /// </summary>
        public static DevicesStyleSmall SharedInstance { get; } = new DevicesStyleSmall();

        public DevicesStyleSmall()
        {
            InitializeComponent();
        }
    }
}
