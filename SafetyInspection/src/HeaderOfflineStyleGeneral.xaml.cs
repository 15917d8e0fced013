/*
 * A XAML resource dictionary, loaded from its markup when constructed and exposed through one
 * shared static instance.
 */
using CommunityToolkit.Maui.Alerts;
using SafetyInspection.Helpers;

namespace SafetyInspection;

public partial class HeaderOfflineStyleGeneral : ResourceDictionary
{
    public HeaderOfflineStyleGeneral()
    {
        InitializeComponent();

    }

    /// <summary>
    /// Created once on first use of the class, so every caller gets the same loaded dictionary.
    /// </summary>
    public static HeaderOfflineStyleGeneral SharedInstance { get; } = new();
}
