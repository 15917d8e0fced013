/*
 * Builds a five-tab bottom page whose tabs are created once and kept in fields. It resolves its
 * services from the Splat locator and reads shared state from IVariables. When Auth is 0, the
 * selection is held on the fifth tab and any other choice is sent back there. When Auth is 1, user
 * details are registered with crash reporting. Each accepted tab change refreshes the header title
 * view.
 */
using System.Runtime.CompilerServices;
using SafetyInspection.Services;
using ObdaRix.Resources;
using Splat;

namespace SafetyInspection.Views;

public partial class BottomTabsPage : TabbedPage
{
    private readonly IVariables _Variables;
    private readonly Quararel.Maui.Logging.ISentryLogger _CrashReporting;
    private readonly IRestService _RestService;

    /// <summary>
    /// These are kept as fields so that the tab-switch methods and OnCurrentPageChanged can assign
    /// and compare the exact page instances.
    /// </summary>
    readonly Page tab1Page;
    readonly Page tab2Page;
    readonly Page tab3Page;
    readonly Page tab4Page;
    readonly Page tab5Page;

    public BottomTabsPage()
    {
        _Variables = Locator.Current.GetService<IVariables>();
        _CrashReporting = Locator.Current.GetService<Quararel.Maui.Logging.ISentryLogger>();
        _RestService = Locator.Current.GetService<IRestService>();

        InitializeComponent();

        tab1Page = new HomePage()
        {
            Title = AppResources.BottomMenuHome,
            IconImageSource = "home_inactive.png"
        };

        tab2Page = new InspectPage()
        {
            Title = AppResources.BottomMenuInspect,
            IconImageSource = "inspect_inactive.png"
        };

        tab3Page = new PhotoPage()
        {
            Title = AppResources.BottomMenuPhoto,
            IconImageSource = "photo_inactive.png"
        };

        tab4Page = new ReportPage()
        {
            Title = AppResources.BottomMenuSubmit,
            IconImageSource = "reports_inactive.png"
        };

        tab5Page = new LoginPage()
        {
            Title = AppResources.BottomMenuConfig,
            IconImageSource = "config_inactive.png"
        };

        // The order in which the pages are added is the left-to-right order of the tabs.
        Children.Add(tab1Page);
        Children.Add(tab2Page);
        Children.Add(tab3Page);
        Children.Add(tab4Page);
        Children.Add(tab5Page);

        if (_Variables.Auth == 0)
        {
            CurrentPage = tab5Page;
        }

        if (_Variables.Auth == 1)
        {
            // This runs only when Auth is exactly 1, so any other value skips both branches.
            _CrashReporting.AddUserInfo(_Variables.Userid, _Variables.UsersEmail, _Variables.UsersName);
        }

        UpdateHeader();

        // The constructor waits for the check, which runs off the UI thread so that it can finish.
        if (_Variables.SelectedApp == (int)ObdaRix.Models.Apps.ObdaRix && _Variables.Auth == 0 && Task.Run(_RestService.IsNewInspectionsAccountCreationFlow).Result)
        {
            // The returned task is not awaited, so the constructor does not wait for the landing
            // page push to finish.
            GoToLandingPage();
        }
    }

    protected async Task GoToLandingPage()
    {
        await Application.Current.MainPage.Navigation.PushAsync(new LandingPage());
    }
    /// <summary>
    /// If Auth is 0 and the user picks, say, tab 2, SwitchToTab5 sets CurrentPage, which runs this
    /// method again. On that second pass CurrentPage is tab5Page, so only that pass reaches the
    /// base call and the header update.
    /// </summary>
    protected override void OnCurrentPageChanged()
    {
        if (_Variables.Auth == 0 && CurrentPage != tab5Page)
        {
            SwitchToTab5();
        }
        else
        {
            base.OnCurrentPageChanged();

            UpdateHeader();

            if (CurrentPage == tab2Page)
            {
                // Opening the second tab clears any category chosen earlier.
                _Variables.SelectedCatId = "";
            }
        }
    }

    /// <summary>
    /// Setting CurrentPage goes through OnCurrentPageChanged, so while Auth is 0 every one of these
    /// ends on the fifth tab.
    /// </summary>
    public void SwitchToTab1()
    {
        CurrentPage = tab1Page;
    }

    public void SwitchToTab2()
    {
        CurrentPage = tab2Page;
    }

    public void SwitchToTab3()
    {
        CurrentPage = tab3Page;
    }

    public void SwitchToTab4()
    {
        CurrentPage = tab4Page;
    }

    public void SwitchToTab5()
    {
        CurrentPage = tab5Page;
    }

    /// <summary>
    /// Because this is async void, callers cannot await it and carry on before the title view is
    /// set.
    /// </summary>
    public async void UpdateHeader()
    {
        Shell.SetTitleView(this, await _Variables.GetHeaderAsync());
    }
}
