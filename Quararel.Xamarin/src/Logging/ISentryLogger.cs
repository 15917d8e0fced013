/*
 * Logging contract for attaching or clearing user details and recording info, warnings, and errors
 * from messages or exceptions.
 */
using System;

namespace Quararel.Xamarin.Logging
{
    public interface ISentryLogger
    {
        void AddUserInfo(string id, string email, string username);
        void RemoveUserInfo();
        void LogInfo(string message);
        void LogWarning(string message);
        void LogError(Exception ex);
        void LogError(string message);
    }
}
