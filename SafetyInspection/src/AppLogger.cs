using System.Diagnostics;

namespace SafetyInspection;

/// <summary>
/// The app's log line writer: a time-stamped line with its level to the debug output.
/// </summary>
public static class AppLogger
{
    public enum LogLevel { Debug, Information, Warning, Error }

    public static void Log(string message, LogLevel level = LogLevel.Information)
        => Debug.WriteLine($"{DateTime.Now:yyyy-MM-dd HH:mm:ss} [{level}] {message}");
}
