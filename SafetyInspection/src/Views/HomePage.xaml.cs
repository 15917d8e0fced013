/*
 * Builds in code the data-bound row template for a list of jobs, and finds the label style that
 * template uses. CreateReportCell puts an outer grid inside an alternating-color cell: the job
 * details take 9 of 10 width parts and a status icon takes the last part. Each label and the image
 * bind by property name to the row item. GetRowLabelStyle runs once for every cell built and
 * checks the page's resources before the application's.
 */
using CommunityToolkit.Maui.Views;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Handlers;
using Newtonsoft.Json;
using SafetyInspection.Helpers;
using SafetyInspection.Services;
using Quararel.Maui.Behaviors;
using Quararel.Maui.Controls;
using Quararel.Maui.Services;

namespace SafetyInspection.Views;

public partial class HomePage : ContentPage
{
    /// <summary>
    /// GetRowLabelStyle looks this key up. If neither resource dictionary has it, every label gets
    /// a null Style.
    /// </summary>
    private const string RowLabelStyleKey = "ListViewRowLabelStyle";

    /// <summary>
    /// Builds the list row that shows one job with its due date, company, site plan warning and status.
    /// </summary>
    private ViewCell CreateReportCell()
    {
        // The rows alternate between white and light gray. rowGrid copies the color the cell ends
        // up with.
        var openCell = new AlternateRowColorViewCell
        {
            StyleId = "OpenCell",
            EvenColor = Colors.White,
            UnevenColor = Colors.LightGray
        };

        var rowGrid = new Grid
        {
            VerticalOptions = LayoutOptions.CenterAndExpand,
            Padding = new Thickness(5),
            ColumnDefinitions =
            {
                new ColumnDefinition { Width = new GridLength(9, GridUnitType.Star) },
                new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }
            },
            RowDefinitions =
            {
                new RowDefinition { Height = GridLength.Auto }
            }
        };
        // The source is the cell itself, not the row item, so the grid's background follows the
        // alternating color set on the cell.
        rowGrid.SetBinding(VisualElement.BackgroundColorProperty, new Binding("BackgroundColor", source: openCell));

        // The fixed widths (70, 10 and 180, total 260) keep the due date, dash and job name in the
        // same columns on every row.
        var detailsGrid = new Grid
        {
            RowDefinitions =
            {
                new RowDefinition { Height = GridLength.Auto },
                new RowDefinition { Height = GridLength.Auto },
                new RowDefinition { Height = GridLength.Auto }
            },
            ColumnDefinitions =
            {
                new ColumnDefinition { Width = new GridLength(70) },
                new ColumnDefinition { Width = new GridLength(10) },
                new ColumnDefinition { Width = new GridLength(180) }
            }
        };

        var rowLabelStyle = GetRowLabelStyle();

        var dueDateLabel = new Label
        {
            Style = rowLabelStyle,
            FontSize = 12,
            LineBreakMode = LineBreakMode.NoWrap
        };
        dueDateLabel.SetBinding(Label.TextProperty, "DueDate");
        // The row item supplies both the text and the color of the due date.
        dueDateLabel.SetBinding(Label.TextColorProperty, "DueDateColor");
        detailsGrid.Add(dueDateLabel, 0, 0);

        var separatorLabel = new Label
        {
            Text = "-",
            Style = rowLabelStyle,
            FontSize = 12,
            LineBreakMode = LineBreakMode.NoWrap
        };
        detailsGrid.Add(separatorLabel, 1, 0);

        var jobNameLabel = new Label
        {
            Style = rowLabelStyle,
            FontSize = 12,
            LineBreakMode = LineBreakMode.NoWrap
        };
        jobNameLabel.SetBinding(Label.TextProperty, "jobname");
        detailsGrid.Add(jobNameLabel, 2, 0);

        var companyLabel = new Label
        {
            Style = rowLabelStyle,
            FontSize = 12
        };
        companyLabel.SetBinding(Label.TextProperty, "comp");
        detailsGrid.Add(companyLabel, 0, 1);
        // The company name spans all three columns, so it can use the full 260 width.
        Grid.SetColumnSpan(companyLabel, 3);

        var sitePlanMessageLabel = new Label
        {
            Style = rowLabelStyle,
            FontSize = 12,
            TextColor = Colors.Red
        };
        sitePlanMessageLabel.SetBinding(Label.TextProperty, "planNameValMsg");
        // The message is shown only while the item's IsSitePlan is true.
        sitePlanMessageLabel.SetBinding(VisualElement.IsVisibleProperty, "IsSitePlan");
        // This puts the label in row 2, the third auto-sized row of detailsGrid.
        detailsGrid.Add(sitePlanMessageLabel, 0, 2);
        Grid.SetColumnSpan(sitePlanMessageLabel, 3);

        rowGrid.Add(detailsGrid, 0, 0);

        var statusImage = new Image
        {
            WidthRequest = 24,
            HeightRequest = 24
        };
        statusImage.SetBinding(Image.SourceProperty, "StatusImage");
        // The 24 by 24 status icon sits in the narrow 1-part column to the right of the details.
        rowGrid.Add(statusImage, 1, 0);

        openCell.View = rowGrid;
        return openCell;
    }

    private Style GetRowLabelStyle()
    {
        // If the entry under this key is not a Style, the "as" cast returns null and the
        // application lookup is never tried.
        if (Resources.TryGetValue(RowLabelStyleKey, out var style))
            return style as Style;

        // Application.Current can be null, so it is checked before its resources are read.
        if (Application.Current != null && Application.Current.Resources.TryGetValue(RowLabelStyleKey, out style))
            return style as Style;

        return null;
    }
}
