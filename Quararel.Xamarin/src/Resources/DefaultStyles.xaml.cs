/*
 * Resource dictionary of shared styles, filled from its XAML, which is compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Quararel.Xamarin.Resources
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DefaultStyles : ResourceDictionary
    {
        public DefaultStyles()
        {
            // Loads the compiled XAML's resources into this dictionary; skipping this call leaves
            // it empty.
            InitializeComponent();
        }
    }
}
