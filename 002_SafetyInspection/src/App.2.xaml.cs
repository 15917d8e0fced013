using Microsoft.Extensions.Logging;
using SafetyInspection.Data;
using SafetyInspection.Utility;

namespace SafetyInspection;

public partial class App : Application
{
    public App()
    {
        InitializeComponent();

        // Runs after InitializeComponent, so App.xaml resources exist before the shell's pages
        // resolve them.
        MainPage = new AppShell();
        SafetyInspection.AppLogger.Log("App started — MainPage created", SafetyInspection.AppLogger.LogLevel.Information);

    }
}
