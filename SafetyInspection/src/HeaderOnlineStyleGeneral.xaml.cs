/*
 * Holds XAML-defined resources in a dictionary that is compiled at build time and also exposed
 * through one static shared instance.
 */
using SafetyInspection.Helpers;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;

namespace SafetyInspection
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HeaderOnlineStyleGeneral : ResourceDictionary
    {

        public static HeaderOnlineStyleGeneral SharedInstance { get; } = new HeaderOnlineStyleGeneral();
      public HeaderOnlineStyleGeneral()
        {
            // Fills this dictionary with the entries declared in its compiled XAML markup.
            InitializeComponent();
        }
    }

}
