namespace Quararel.Maui.Logging;

public interface ISegmentLogger
{
    void IdentifyInstall(bool flush);
    /// <summary>
    /// Only name may be null, and orgId with email identify the user.
    /// </summary>
    void IdentifyUser(string orgId, string email, string? name, bool flush);
    void LogAction(string page, string action, string message, bool flush);
    void Flush();
}
