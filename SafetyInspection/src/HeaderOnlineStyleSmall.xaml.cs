/*
 * A resource dictionary whose entries come from its compiled XAML, with one static instance that
 * callers can share.
 */
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Graphics;
using SafetyInspection.Helpers;
using Syncfusion.Maui.Picker;

namespace SafetyInspection
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HeaderOnlineStyleSmall : ResourceDictionary
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="HeaderOnlineStyleSmall"/> class.
        /// </summary>
        public HeaderOnlineStyleSmall()
        {
            // Loads the entries declared in the companion XAML into this dictionary.
            InitializeComponent();
        }

        /// <summary>
        /// Built once at type initialization, so every reader gets the same dictionary without
        /// loading the XAML again.
        /// </summary>
        public static HeaderOnlineStyleSmall SharedInstance { get; } = new HeaderOnlineStyleSmall();
    }
}
