namespace SafetyInspection.Views;

public partial class ViewOSHAStandard : ContentPage
{
    /// <summary>Set by InspectSubCatDetailViewModel before it navigates here.</summary>
    public static string Header { get; set; }
    public static string OSHAURL { get; set; }
    public static string Standard { get; set; }

    public ViewOSHAStandard()
    {
        InitializeComponent();
        HeaderLbl.Text = Header;
        StandardLbl.Text = Standard;
        if (!string.IsNullOrWhiteSpace(OSHAURL))
            OshaWebView.Source = OSHAURL;
    }
}
