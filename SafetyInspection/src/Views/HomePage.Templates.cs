/*
 * Builds the home page's job-list rows in code. The constructor takes the status template selector
 * from the page resources and gives it DataTemplates that call factory methods for phone and
 * tablet rows. The tablet factory makes an alternating-colour cell holding a four-column grid: due
 * date, job name, company and status icon, plus a red site-plan message that shows only for
 * site-plan jobs. Styles come from a lookup that checks the page's resources before the
 * application's.
 */
using SafetyInspection.Views;
using SafetyInspection.ViewModels;
using SafetyInspection.Services;
using Microsoft.Maui.Graphics;
using SafetyInspection.Helpers;
using static Microsoft.Maui.ApplicationModel.Permissions;
using Microsoft.Maui.Layouts;
using Quararel.Maui.Controls;

namespace SafetyInspection.Views;

public partial class HomePage : ContentPage
{
    public HomePage()
    {
        InitializeComponent();
        // The selector's XAML templates have a Grid root, which a ListView can't show; its rows are these cells.
        var selector = (SafetyInspection.Templates.JobStatusDataTemplateSelector)Resources["JobStatusTemplateSelector"];
        // A DataTemplate runs its factory each time it creates content, so rows never share
        // control instances.
        selector.PhoneTemplate = new DataTemplate(CreateReportCell);
        selector.TabletTemplate = new DataTemplate(LoadOpenCellTemplate);
    }

    // Row template for the list of open jobs.
    private object LoadOpenCellTemplate()
    {
        // The grid below binds its background to this cell's BackgroundColor, so the visible row
        // colour follows whatever colour the cell sets.
        var openCell = new AlternateRowColorViewCell
        {
            StyleId = "OpenCell",
            EvenColor = Colors.White,
            UnevenColor = Colors.LightGray
        };

        var rowGrid = new Grid
        {
            VerticalOptions = LayoutOptions.CenterAndExpand,
            Padding = new Thickness(5)
        };
        // The source is the cell itself rather than the row's binding context, which holds the job
        // data.
        rowGrid.SetBinding(VisualElement.BackgroundColorProperty, new Binding("BackgroundColor", source: openCell));
        // The star weights add up to 100, so the columns get 20%, 40%, 30% and 10% of the width; a
        // 400-unit row gives 80, 160, 120 and 40.
        rowGrid.ColumnDefinitions.Add(new ColumnDefinition(new GridLength(20, GridUnitType.Star)));
        rowGrid.ColumnDefinitions.Add(new ColumnDefinition(new GridLength(40, GridUnitType.Star)));
        rowGrid.ColumnDefinitions.Add(new ColumnDefinition(new GridLength(30, GridUnitType.Star)));
        rowGrid.ColumnDefinitions.Add(new ColumnDefinition(new GridLength(10, GridUnitType.Star)));
        rowGrid.RowDefinitions.Add(new RowDefinition(GridLength.Auto));
        rowGrid.RowDefinitions.Add(new RowDefinition(GridLength.Auto));

        var dueDateLabel = new Label();
        Grid.SetColumn(dueDateLabel, 0);
        dueDateLabel.SetBinding(Label.TextProperty, "DueDate");
        dueDateLabel.SetBinding(Label.TextColorProperty, "DueDateColor");
        // With `as`, a missing key or a non-Style value leaves the Style null instead of throwing.
        dueDateLabel.Style = LookupResource("ListViewRowLabelStyle") as Style;
        // A font size set locally after the Style overrides any size the style sets.
        dueDateLabel.FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label));
        dueDateLabel.LineBreakMode = LineBreakMode.NoWrap;
        rowGrid.Children.Add(dueDateLabel);

        var jobNameLabel = new Label();
        Grid.SetColumn(jobNameLabel, 1);
        jobNameLabel.SetBinding(Label.TextProperty, "jobname");
        jobNameLabel.Style = LookupResource("ListViewRowLabelStyle") as Style;
        jobNameLabel.FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label));
        jobNameLabel.LineBreakMode = LineBreakMode.WordWrap;
        rowGrid.Children.Add(jobNameLabel);

        var companyLabel = new Label();
        Grid.SetColumn(companyLabel, 2);
        companyLabel.SetBinding(Label.TextProperty, "comp");
        companyLabel.Style = LookupResource("ListViewRowLabelStyle") as Style;
        companyLabel.FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label));
        companyLabel.LineBreakMode = LineBreakMode.WordWrap;
        rowGrid.Children.Add(companyLabel);

        var statusImage = new Image
        {
            Margin = new Thickness(20, 0, 20, 0)
        };
        Grid.SetColumn(statusImage, 3);
        statusImage.SetBinding(Image.SourceProperty, "StatusImage");
        rowGrid.Children.Add(statusImage);

        var planNameLabel = new Label();
        Grid.SetRow(planNameLabel, 2);
        // Spanning columns 0 to 2 keeps the message out of the status-icon column.
        Grid.SetColumnSpan(planNameLabel, 3);
        planNameLabel.SetBinding(Label.TextProperty, "planNameValMsg");
        planNameLabel.Style = LookupResource("ListViewRowLabelStyle") as Style;
        planNameLabel.FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label));
        // Like the font size, this local red overrides any text colour from the style.
        planNameLabel.TextColor = Colors.Red;
        planNameLabel.SetBinding(VisualElement.IsVisibleProperty, "IsSitePlan");
        rowGrid.Children.Add(planNameLabel);

        openCell.View = rowGrid;
        return openCell;
    }

    private object LookupResource(string key)
    {
        // The page is checked first, so a page entry hides an application entry with the same key.
        if (Resources != null && Resources.TryGetValue(key, out var value))
            return value;
        if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out value))
            return value;
        // When neither dictionary has the key, callers get null.
        return null;
    }
}
