using Microsoft.Extensions.Logging;

namespace SafetyInspection;

public partial class App : Application
{
    /// <summary>Called by the constructor once MainPage is the shell.</summary>
    partial void OnMainPageCreated()
    {
        SafetyInspection.AppLogger.Log("App started — MainPage created", SafetyInspection.AppLogger.LogLevel.Information);

    }
}
