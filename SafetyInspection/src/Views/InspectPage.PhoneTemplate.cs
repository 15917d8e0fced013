#pragma warning disable CS0105 // The using directive for 'Microsoft.Maui.Controls' appeared previously in this namespace
using global::System;
using global::System.Collections.Generic;
using global::Microsoft.Maui.Controls;
using global::Microsoft.Maui.Controls.Xaml;
using global::Microsoft.Maui.Graphics;
#pragma warning restore CS0105 // The using directive for 'Microsoft.Maui.Controls' appeared previously in this namespace
#pragma warning disable 1591

namespace SafetyInspection.Views {
	public partial class InspectPage : global::Microsoft.Maui.Controls.ContentPage, global::ObdaRix.Services.IHasListView {

		private object LoadDataTemplate() {
			var cell = new global::Quararel.Maui.Controls.AlternateRowColorViewCell();
			cell.StyleId = "OpenCell";
			cell.EvenColor = global::Microsoft.Maui.Graphics.Colors.White;
			cell.UnevenColor = global::Microsoft.Maui.Graphics.Colors.White;

			var grid = new global::Microsoft.Maui.Controls.Grid();
			grid.SetBinding(global::Microsoft.Maui.Controls.VisualElement.BackgroundColorProperty, "BackgroundColor");
			grid.VerticalOptions = global::Microsoft.Maui.Controls.LayoutOptions.CenterAndExpand;
			grid.Padding = new global::Microsoft.Maui.Thickness(5d);
			grid.ColumnDefinitions.Add(new global::Microsoft.Maui.Controls.ColumnDefinition { Width = new global::Microsoft.Maui.GridLength(53d, global::Microsoft.Maui.GridUnitType.Star) });
			grid.ColumnDefinitions.Add(new global::Microsoft.Maui.Controls.ColumnDefinition { Width = new global::Microsoft.Maui.GridLength(33d, global::Microsoft.Maui.GridUnitType.Star) });
			grid.RowDefinitions.Add(new global::Microsoft.Maui.Controls.RowDefinition { Height = global::Microsoft.Maui.GridLength.Auto });

			var nameLabel = new global::Microsoft.Maui.Controls.Label();
			global::Microsoft.Maui.Controls.Grid.SetRow(nameLabel, 0);
			global::Microsoft.Maui.Controls.Grid.SetColumn(nameLabel, 0);
			nameLabel.SetBinding(global::Microsoft.Maui.Controls.Label.TextProperty, "n");
			if (!Resources.TryGetValue("ListViewRowLabelStyle", out var labelStyle))
				global::Microsoft.Maui.Controls.Application.Current?.Resources.TryGetValue("ListViewRowLabelStyle", out labelStyle);
			nameLabel.Style = labelStyle as global::Microsoft.Maui.Controls.Style;
			nameLabel.FontSize = 12d;
			grid.Children.Add(nameLabel);

			var statusImage = new global::Microsoft.Maui.Controls.Image();
			global::Microsoft.Maui.Controls.Grid.SetRow(statusImage, 0);
			global::Microsoft.Maui.Controls.Grid.SetColumn(statusImage, 1);
			statusImage.SetBinding(global::Microsoft.Maui.Controls.Image.SourceProperty, "CatSatusImg");
			statusImage.HorizontalOptions = global::Microsoft.Maui.Controls.LayoutOptions.EndAndExpand;
			grid.Children.Add(statusImage);

			cell.View = grid;
			return cell;
		}

	}
}
#pragma warning restore 1591
