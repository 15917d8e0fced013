/*
 * Serves as the app's navigation shell: it registers page routes, resolves services from the Splat
 * locator, applies a saved language, and builds the flyout menu. Menu data goes from the REST
 * service into the local database in GetMenuHttp, and ReLoadMenuFromDB turns the stored rows back
 * into flyout items. OnNavigating blocks tab switches while Userid is "0" and maps tab routes to
 * SwitchtoTab. It also runs the exit command on "//exit" and uses _StartUpAuthChecked to cancel
 * repeat "//loading" navigations. When an exit command is passed in, the flyout gets an exit
 * section at index 0 and IsCombinedApp is true.
 */
#region

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Storage;
using SafetyInspection.Helpers;
using SafetyInspection.Models;
using SafetyInspection.Services;
using SafetyInspection.Services.Dialogs;
using SafetyInspection.Views;
using ObdaRix.Resources;
using Quararel.Maui.Helpers;
using Quararel.Maui.Models;
using Quararel.Maui.Pages;
using Splat;
using Syncfusion.Maui.Picker.Internals;
using Application = Microsoft.Maui.Controls.Application;
using Grid = Microsoft.Maui.Controls.Grid;
using MenuItem = Microsoft.Maui.Controls.MenuItem;
using ShellItem = Microsoft.Maui.Controls.ShellItem;
using ShellNavigatingEventArgs = Microsoft.Maui.Controls.ShellNavigatingEventArgs;
using ShellSection = Microsoft.Maui.Controls.ShellSection;
using View = Microsoft.Maui.Controls.View;

#endregion

namespace SafetyInspection;

public partial class AppShell : Shell
{
    #region Declarations

    /// <summary>
    /// Resolved from Locator.Current in the constructor, which dereferences _Variables at once, so
    /// IVariables must be registered before the shell is created.
    /// </summary>
    private readonly IVariables _Variables;
    private readonly IRestService _RestService;
    private readonly IDialogService _DialogService;
    /// <summary>
    /// Used as a flag: set to 1 on the first navigation to "//loading", after which later
    /// "//loading" navigations are cancelled. Nothing here resets it.
    /// </summary>
    private int _StartUpAuthChecked;
    /// <summary>
    /// Null when the parameterless constructor is used; when set, it adds the exit flyout section
    /// and is executed on navigation to "//exit".
    /// </summary>
    private readonly ICommand _ExitCommand;

    #endregion

    /// <summary>
    /// True only when a non-null exit command was passed to the constructor.
    /// </summary>
    public bool IsCombinedApp => _ExitCommand != null;

    public AppShell(ICommand exitCommand)
    {
        // Must run first because SetupExitShellItem and GetDefaultMenu touch XAML-named members
        // such as MainShell and TabHome.
        InitializeComponent();
        _ExitCommand = exitCommand;
        
        // Relative routes for pushed pages; those registered with nameof use the class name as the
        // route string.
        Routing.RegisterRoute("InspectSubCat", typeof(InspectSubCatPage));
        Routing.RegisterRoute("/report", typeof(ReportPage));
        Routing.RegisterRoute("InspectSubCatDetail", typeof(InspectSubCatDetailPage));
        Routing.RegisterRoute("ViewOshaStandard", typeof(ViewOSHAStandard));
        Routing.RegisterRoute(nameof(ViewRecommendation), typeof(ViewRecommendation));
        Routing.RegisterRoute("InspectObservation", typeof(InspectObservationPage));
        Routing.RegisterRoute("PhotoDetail", typeof(PhotoDetailPage));

        Routing.RegisterRoute("InspectSubCatPhotoDetail", typeof(InspectSubCatPhotoDetailPage));
        Routing.RegisterRoute(nameof(SearchPage), typeof(SearchPage));
        Routing.RegisterRoute(nameof(LoginAssistance), typeof(LoginAssistance));
        Routing.RegisterRoute(nameof(RegistrationPage), typeof(RegistrationPage));

        Routing.RegisterRoute("///home", typeof(HomePage));
        Routing.RegisterRoute("///newLogin", typeof(NewLoginPage));
        Routing.RegisterRoute("//report", typeof(ReportPage));

        _Variables = Locator.Current.GetService<IVariables>();
        _RestService = Locator.Current.GetService<IRestService>();
        _DialogService = Locator.Current.GetService<IDialogService>();
        // Resets the shared download counter each time a shell is built.
        _Variables.Downloading = 0;
        LoadMultilingual();
        // GetDefaultMenu is async void, so the constructor returns before menu loading finishes
        // and any exception it throws is not seen by the caller.
        GetDefaultMenu();
    }

    /// <summary>
    /// Chains with a null exit command, so no exit item is added and IsCombinedApp is false.
    /// </summary>
    public AppShell()
        : this(null)
    {
    }

    // PLEASE DO NOT MOVE!
    // If this is moved into the shell.xaml that will cause the appshell.xaml to complain that the return
    // type isnt of the shell type. 
    public static AppShell CurrentInstance => Current as AppShell;

    /// <summary>
    /// Opens a fixed policy document in the device's external handler instead of navigating inside
    /// the shell.
    /// </summary>
    private async void MenuItem_Clicked(object sender, EventArgs e)
    {
        await Launcher.OpenAsync(new Uri("http://www.inspectionapp.example/privacy/PrivacyPolicy2018.pdf"));
    }

    public async Task GetMenuHttp()
    {
        // TryToGetMenu returns an empty list on failure; in that case any stored menu is still
        // dropped and nothing is saved, so ReLoadMenuFromDB finds zero rows and leaves the current
        // flyout items as they are.
        var _menuObj = await TryToGetMenu();

        // The stored menu is dropped only when rows exist, followed by a blocking 250 ms wait on
        // the calling thread before the new rows are saved.
        if ((await App.Database.GetMenuAsync()).Count > 0)
        {
            await App.Database.DropMenuAsync();
            Task.Delay(250).Wait();
        }

        var menuItems = _menuObj;
        foreach (var menu in menuItems)
        {
            var id = await App.Database.SaveMenuAsync(menu);
        }

        await ReLoadMenuFromDB();
        // The purchase check runs only on iOS, with Userid not "0", with either no account or a
        // free one, and with ApplePay equal to "1"; every other case goes to the home route.
        if (DeviceInfo.Platform == DevicePlatform.iOS && _Variables.Userid != "0" &&
            (_Variables.AccountID == 0 || _Variables.IsFree) && _Variables.ApplePay == "1")
        {
            await CheckForInAppPurchase();
        }
        else
        {
            await GoToAsync("///home");
            ((Application.Current.MainPage as AppShell).CurrentPage as BottomTabsPage)?.SwitchToTab1();
            // In single-app mode with the new account-creation flow, home is navigated to a second
            // time after the tab switch.
            if (_Variables.SelectedApp == (int)ObdaRix.Models.Apps.Single && await _RestService.IsNewInspectionsAccountCreationFlow())
            {
                await GoToAsync("///home");
            }
        }
    }

    private async void GetDefaultMenu()
    {
        // Runs before the menu load so the exit section is already at index 0; SetupExitShellItem
        // is called again at the end of ReLoadMenuFromDB, and its title check keeps a single copy.
        SetupExitShellItem();

        // When IsValvoToEHS is set, the menu is always fetched from the server; otherwise the
        // stored menu is loaded, but only when Auth is 1.
        if (_Variables.IsValvoToEHS)
        {
            await GetMenuHttp();
        }
        else
        {
            if (_Variables.Auth == 1) await ReLoadMenuFromDB();
        }

        // English tab titles come from the XAML; other languages overwrite them with AppResources
        // strings.
        if (!_Variables.IsEnglish())
        {
            TabHome.Title = AppResources.BottomMenuHome;
            tabInsepct.Title = AppResources.BottomMenuInspect;
            TabPhoto.Title = AppResources.BottomMenuPhoto;
            TabSubmit.Title = AppResources.BottomMenuSubmit;
            TabConfig.Title = AppResources.BottomMenuConfig;
        }
    }
    
    private void SetupExitShellItem()
    {
        if (_ExitCommand == null) return;

        // Route "exit" makes this section's absolute location "//exit", which OnNavigating matches
        // to run the exit command.
        var exitShellItem = new ShellSection
        {
            Title = _Variables.IsValvoToEHS
                ? "Back to EHS Main Menu"
                : AppResources.MenuBackSafetyMain,
            Icon = "btnsubg.png",
            Route = "exit",
            Style = GenFunctions.GetStyleFromLocalResource(Resources, "BaseStyle"),
            IsEnabled = true
        };
        exitShellItem.Items.Add(new ShellContent
        {
            Title = _Variables.IsValvoToEHS
                ? "Back to EHS Main Menu"
                : AppResources.MenuBackSafetyMain,
            Content = new HomePage(),
        });

        // Duplicates are detected by title only, so any existing item with the same title stops
        // the insert.
        var exists = false;
        foreach (ShellItem item in MainShell.Items)
        {
            if (item.Title == exitShellItem.Title) exists = true;
        }

        if (!exists)
        {
            var index = 0;
            MainShell.Items.Insert(index, exitShellItem);
        }
    }

    /// <summary>
    /// Builds flyout items from stored rows: o equal to 7 gives a document search item and o equal
    /// to 8 gives a history item, while other values add nothing. Any exception is swallowed, which
    /// leaves the flyout unchanged.
    /// </summary>
    public async Task ReLoadMenuFromDB()
    {
        try
        {
            var menuObj = await App.Database.GetMenuAsync();
            if (menuObj.Count > 0)
            {
                var linkItem = new ShellContent();
                // Declared outside the loop, so values carry over between rows; with rows ordered
                // 8 then 7, the 7 item's CommandParameter receives the 8 row's a value, while with
                // the order 7 then 8 it is "".
                var menuItem = "";
                var menuSource = "";
                var menuUrl = "";

                foreach (var menu in menuObj)
                {
                    switch (menu.o)
                    {
                        case 7:
                            menuItem = _Variables.IsValvoToEHS
                                ? "Document Central"
                                : AppResources.MenuSafetyDoc;
                            menuSource = "inspect_inactive.png";
                            break;
                        case 8:
                            menuItem = AppResources.MenuInspectionHistory;
                            menuSource = "inspect_inactive.png";
                            menuUrl = menu.a;
                            break;
                    }

                    if (menu.o == 7)
                    {
                        var action = new MenuItem
                        {
                            Text = menuItem,

                            IconImageSource = menuSource,
                            IsDestructive = true,
                            CommandParameter = menuUrl
                        };
                        action.Clicked += async (s, e) =>
                        {
                            // Headers are built at click time, so AccountID is read when the item
                            // is tapped, not when the menu was built.
                            var headers = new Dictionary<string, string>
                            {
                                { "accountId", _Variables.AccountID.ToString() },
                                { "productId", "1" },
                                {
                                    "syskey", "SYSKEY_PLACEHOLDER"
                                }
                            };

                            var Message = "";
                            var ShowMessage = false;
                            // With no account or a free account, the page still opens but shows
                            // the validation message.
                            if (_Variables.AccountID == 0 || _Variables.IsFree)
                            {
                                Message = AppResources.SafetyDocsValidateMsg;
                                ShowMessage = true;
                            }

                            var safetyDocItemProvider = new WebServiceSafetyDocItemProvider(
                                _Variables.GetServerDomain() + "/SafetyDocs.asmx/GetActiveSafetyDocs"
                                , headers);
                            var placeholder =  _Variables.IsValvoToEHS 
                                ? "Search Document Central"
                                : AppResources.PlaceMenuSearchSafetyDocs;
                            var searchPage = new SafetyDocsPage
                            {
                                ShowMessage = ShowMessage,
                                Message = Message,
                                SafetyDocProvider = safetyDocItemProvider,
                                // Intentionally using different resource than normal so that this 
                                // doesn't have the touch event on it.
                                ShellTitleView = Application.Current.Resources["HeaderTitleGridForSubPages"] as Grid,
                                PlaceholderText = placeholder
                            };
                            await Application.Current.MainPage.Navigation.PushAsync(searchPage);

                            // Performs the flyout side-off animation
                            Current.FlyoutIsPresented = false;
                        };

                        var exists = false;
                        foreach (ShellItem item in MainShell.Items)
                        {
                            if (item.Title == action.Text) exists = true;
                        }

                        if (!exists)
                        {
                            // Inserts after the count of titled items; for example, with three
                            // titled items the new entry goes to position 3. MAUI converts the
                            // MenuItem into a shell item for the insert.
                            var index = MainShell.Items.Where(x => !string.IsNullOrEmpty(x.Title)).Count();
                            MainShell.Items.Insert(index, action);
                        }
                    }

                    if (menu.o == 8)
                    {
                        // Only a value containing an http or https scheme replaces
                        // UsersHistoryUrl; otherwise the earlier value is kept.
                        if (menu.a.Contains("http://") || menu.a.Contains("https://"))
                            _Variables.UsersHistoryUrl = menuUrl;

                        var action = new MenuItem
                        {
                            Text = menuItem,
                            IconImageSource = menuSource,
                            IsDestructive = true
                        };
                        action.Clicked += async (s, e) =>
                        {
                            // Accounts with no ID or a free plan get an alert instead of the
                            // external history page.
                            if (_Variables.AccountID == 0 || _Variables.IsFree)
                                await _DialogService.DisplayAlert(AppResources.InspectionAlertTitle,
                                    AppResources.AccountFreeValidateMsg,
                                    AppResources.BtnOkay);
                            else
                                await Launcher.OpenAsync(new Uri(_Variables.UsersHistoryUrl));
                            // Performs the flyout side-off animation
                            Current.FlyoutIsPresented = false;
                        };

                        var exists = false;
                        foreach (ShellItem item in MainShell.Items)
                        {
                            // Unlike the o equal to 7 branch, this loop stops at the first title
                            // match.
                            if (item.Title == action.Text)
                            {
                                exists = true;
                                break;
                            }
                        }

                        if (!exists)
                        {
                            var index = MainShell.Items.Where(x => !string.IsNullOrEmpty(x.Title)).Count();
                            MainShell.Items.Insert(index, action);
                        }
                    }
                }

                SetupExitShellItem();
            }
        }
        catch (Exception)
        {
        }
    }

    public async Task CheckForInAppPurchase()
    {
    }

    private async Task processUsersApplePayEventHttp(string mode, string applePay, string eventResponse, string receipts)
    {
        var webResponse = await TryToProcessUsersApplePayEvent(mode, applePay, eventResponse, receipts);
        // A null result means TryToProcessUsersApplePayEvent has already shown an error, so no
        // mode change or navigation happens.
        if (webResponse == null) return; // Web service call failed, error handled in TryToProcessUsersApplePayEvent

        // Only a one-character reply is stored as AppMode; "F" and "B" also show a message, and
        // any other single character is stored silently. Longer replies leave AppMode unchanged,
        // but every non-null reply still ends on the config tab.
        if (webResponse.Length == 1)
        {
            _Variables.AppMode = webResponse;
            if (webResponse == "F")
                await _DialogService.DisplayAlert(AppResources.NotificationAlertTitle,
                    AppResources.UsersApplePayFullMsg,
                    AppResources.BtnOkay);
            else if (webResponse == "B")
                await _DialogService.DisplayAlert(AppResources.NotificationAlertTitle,
                    AppResources.UsersApplePayFreeMsg,
                    AppResources.BtnOkay);
        }

        (Application.Current.MainPage as AppShell).GoToConfigTab();
    }

    protected override void OnNavigating(ShellNavigatingEventArgs args)
    {
        base.OnNavigating(args);
        // Trimmed and lower-cased for the route checks below; the exit check uses the raw string
        // with a case-insensitive compare.
        var locationName = args.Target.Location.OriginalString.Trim().ToLower();
        // Only tab-bar section changes are gated; while Userid is "0" they are cancelled outright.
        if (args.Source == ShellNavigationSource.ShellSectionChanged)
        {
            if (_Variables.Userid == "0")
            {
                args.Cancel();
                return;
            }

            // Matching is by substring, so for example "//home/inspect/…" selects tab 1.
            // SwitchtoTab then calls GoToAsync, which passes through this method again.
            if (locationName.Contains(@"//home/home"))
                SwitchtoTab(0);
            if (locationName.Contains(@"//home/inspect"))
                SwitchtoTab(1);
            if (locationName.Contains(@"//home/photo"))
                SwitchtoTab(2);
            if (locationName.Contains(@"//home/report"))
                SwitchtoTab(3);
            if (locationName.Contains(@"//home/login"))
                SwitchtoTab(4);
        }

        // Matches only the exact location "//exit" and only when an exit command exists; that case
        // skips the loading check below.
        if (_ExitCommand != null &&
            string.Compare(args.Target.Location.OriginalString, "//exit", StringComparison.InvariantCultureIgnoreCase) ==
            0)
        {
            _ExitCommand.Execute(null);
        }
        else
        {
            // Depending on how we come into the app, the routing is already set to the login page. 
            // this could result in a double login page call, but worse then the endless loop we were getting
            // if we attempted to enforce the startup state. 
            if (_StartUpAuthChecked == 1 && locationName == "//loading")
            {
                args.Cancel();
            }
            else
            {
                // Example: the first "//loading" sets the flag and continues, while a second one
                // reaches the branch above and is cancelled.
                if (locationName == "//loading") _StartUpAuthChecked = 1;
            }
        }
    }


    private async Task<string> TryToProcessUsersApplePayEvent(string mode, string applePay, string eventResponse, string receipts)
    {
        try
        {
            // All event fields travel as request headers to the login service's
            // ProcessUsersApplePayEvent endpoint.
            var headers = new Dictionary<string, string>
            {
                ["syskey"] = "SYSKEY_PLACEHOLDER",
                ["uuid"] = _Variables.UUID,
                ["userid"] = _Variables.Userid,
                ["mode"] = mode,
                ["applePay"] = applePay,
                ["eventResponse"] = eventResponse,
                ["receipts"] = receipts
            };

            var webResponse = await _RestService.PostWebServiceAsync(
                _Variables.GetServerDomain() + "/loginserv.asmx/ProcessUsersApplePayEvent", headers);
            // Removes line breaks so that a reply such as "F\r\n" becomes "F" and passes the
            // length-1 check in the caller.
            webResponse = webResponse.Replace("\r\n", "");

            return webResponse;
        }
        catch
        {
            await _DialogService.DisplayAlert(AppResources.ErrorAlertTitle,
                AppResources.UsersApplePayErrorMsg,
                AppResources.BtnOkay);
            return null;
        }
    }

    private async Task<List<menu>> TryToGetMenu()
    {
        try
        {
            return await _RestService.GetMenuAsync();
        }
        catch
        {
            // Any failure yields an empty list, which the caller treats as an empty menu.
            return new List<menu>();
        }
    }

    private void LoadMultilingual()
    {
        if (Preferences.Get("UserPreferedLanguage", null) != null)
        {
            // The saved value must be a culture name that CultureInfo.GetCultureInfo accepts;
            // otherwise it throws CultureNotFoundException during construction.
            var selectedLanguage = Preferences.Get("UserPreferedLanguage", null);
            SafetyInspection.Helpers.LocalizationResourceManager.Instance.SetCulture(CultureInfo.GetCultureInfo(selectedLanguage));
        }
    }

    /// <summary>
    /// These async void helpers do not wait: each starts an absolute tab navigation and returns at
    /// once. The config tab is reached through the "//login" route.
    /// </summary>
    public async void GoToInspectTab()
    {
        await GoToAsync("//inspect");
    }

    public async void GoToHomeTab()
    {
        await GoToAsync("//home");
    }

    public async void GoToPhotoTab()
    {
        await GoToAsync("//photo");
    }

    public async void GoToReportTab()
    {
        await GoToAsync("//report");
    }

    public async void GoToConfigTab()
    {
        await GoToAsync("//login");
    }

    /// <summary>
    /// Indices 0 to 4 map to Home, Inspect, Photo, Submit and Config; any other value does nothing.
    /// CurrentItem is set before the route navigation for each tab.
    /// </summary>
    public void SwitchtoTab(int tabIndex)
    {
        // Adding main thread around this as it was not consistently moving the base tab
        // if the default tab was not set. 
        MainThread.BeginInvokeOnMainThread(() =>
        {
            switch (tabIndex)
            {
                case 0:
                    Shell.Current.CurrentItem = TabHome;
                    GoToHomeTab();
                    break;
                case 1:
                    Shell.Current.CurrentItem = tabInsepct;
                    GoToInspectTab();
                    break;
                case 2:
                    Shell.Current.CurrentItem = TabPhoto;
                    GoToPhotoTab();
                    break;
                case 3:
                    Shell.Current.CurrentItem = TabSubmit;
                    GoToReportTab();
                    break;
                case 4:
                    Shell.Current.CurrentItem = TabConfig;
                    GoToConfigTab();
                    break;
            }
        });
    }
}
