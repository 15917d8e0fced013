/*
 * A MAUI resource dictionary, compiled ahead of time by the attribute, that fills itself with its
 * entries when constructed.
 */
namespace SafetyInspection {
    /// <summary>
    /// DevicesStyleGeneral
    /// </summary>
    [global::Microsoft.Maui.Controls.Xaml.XamlCompilationAttribute(global::Microsoft.Maui.Controls.Xaml.XamlCompilationOptions.Compile)]
    public partial class DevicesStyleGeneral : global::Microsoft.Maui.Controls.ResourceDictionary {
        
        public DevicesStyleGeneral() {
            // Loads the dictionary's entries; skipping this call leaves the instance empty.
            this.InitializeComponent();
        }
    }
}
