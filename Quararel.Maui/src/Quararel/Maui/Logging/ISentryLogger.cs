namespace Quararel.Maui.Logging;

public interface ISentryLogger
{
    void AddUserInfo(string id, string email, string username);
    /// <summary>
    /// Clears what AddUserInfo set so later events carry no user details.
    /// </summary>
    void RemoveUserInfo();
    void LogInfo(string message);
    void LogWarning(string message);
    void LogError(Exception ex);
    void LogError(string message);
}
