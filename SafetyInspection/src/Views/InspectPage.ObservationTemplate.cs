/*
 * Builds the data template for observation rows: a white row grid with the observation text in a
 * wide left column and a round, black-bordered status dot in a narrow right column, whose fill
 * comes from the bound item's "StatusColor".
 */
using Microsoft.Maui;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Controls.StyleSheets;
using Microsoft.Maui.Graphics;
using Quararel.Maui.Controls;
using ObdaRix.Services;

namespace SafetyInspection.Views;

public partial class InspectPage : ContentPage, IHasListView
{
	private DataTemplate CreateObservationRowTemplate()
	{
		// The factory lambda runs once for each cell the list creates, so every row gets its own
		// controls, and its bindings resolve against that row's item.
		return new DataTemplate(() =>
		{
			var rowGrid = new Grid
			{
				Style = FindResource("ListViewHeaderGridStyle") as Style,
				BackgroundColor = Colors.White,
				RowSpacing = 0
			};
			// This is the only star column, so it takes whatever width the fixed 40-unit status
			// column leaves.
			rowGrid.ColumnDefinitions.Add(new ColumnDefinition(new GridLength(80, GridUnitType.Star)));
			rowGrid.ColumnDefinitions.Add(new ColumnDefinition(new GridLength(40)));
			rowGrid.RowDefinitions.Add(new RowDefinition(new GridLength(45)));

			var observationLabel = new Label
			{
				Style = FindResource("ListViewRowLabelStyle") as Style,
				FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
				Margin = new Thickness(5, 5, 5, 5)
			};
			observationLabel.SetBinding(Label.TextProperty, "obsd");
			Grid.SetRow(observationLabel, 0);
			Grid.SetColumn(observationLabel, 0);
			rowGrid.Children.Add(observationLabel);

			var statusGrid = new Grid
			{
				Padding = new Thickness(0, 2, 0, 2)
			};
			Grid.SetRow(statusGrid, 0);
			Grid.SetColumn(statusGrid, 1);
			// A 35-unit row plus 2 units of padding above and below uses 39 of the 45-unit row
			// height.
			statusGrid.RowDefinitions.Add(new RowDefinition(new GridLength(35)));
			statusGrid.ColumnDefinitions.Add(new ColumnDefinition(new GridLength(35)));

			var statusFrame = new Frame
			{
				HasShadow = false,
				BorderColor = Colors.Black,
				WidthRequest = 25,
				HeightRequest = 25,
				CornerRadius = 11f,
				Margin = new Thickness(1, 2, 4, 2)
			};
			Grid.SetRow(statusFrame, 0);
			Grid.SetColumn(statusFrame, 0);
			statusFrame.SetBinding(VisualElement.BackgroundColorProperty, "StatusColor");
			statusGrid.Children.Add(statusFrame);

			rowGrid.Children.Add(statusGrid);

			// Both colors are white, so rows show no visible alternation.
			return new AlternateRowColorViewCell
			{
				EvenColor = Colors.White,
				UnevenColor = Colors.White,
				View = rowGrid
			};
		});
	}
}
