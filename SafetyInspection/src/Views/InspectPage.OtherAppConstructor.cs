using ObdaRix.Views;
using Microsoft.Maui;
using CommunityToolkit.Maui.Views;
using SafetyInspection;
using Microsoft.Maui.Controls;
using ObdaRix.Repository;
using ObdaRix.Services;
using System.Timers;
using Syncfusion.Maui.Core.Internals;
using Timer = System.Timers.Timer;

#if WINDOWS || ANDROID || IOS

using SkiaSharp;
#endif

namespace SafetyInspection.Views;

/// <summary>
/// Page for performing safety inspections.
/// Allows users to answer compliance questions for a store and save the inspection.
/// </summary>
public partial class InspectPage : ContentPage, IHasListView
{
	/// <summary>
	/// Initializes a new instance of the <see cref="InspectPage"/> class.
	/// Sets up the UI components and hides the vertical scroll bar.
	/// </summary>
	public InspectPage()
	{
		InitializeComponent(); // Initializes the XAML components
		inspectListView.VerticalScrollBarVisibility = ScrollBarVisibility.Never; // Disables vertical scrollbar
	}
}
