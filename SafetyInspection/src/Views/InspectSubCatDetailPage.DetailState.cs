/*
 * Gives the page's private nested DetailState class an empty parameterless constructor.
 */
using Microsoft.Maui.Controls;

namespace SafetyInspection.Views;

public partial class InspectSubCatDetailPage : ContentPage
{
    private sealed partial class DetailState
    {
        public DetailState()
        {
        }
    }
}
