/*
 * Forwards user identity, messages and exceptions to Sentry through the static SentrySdk, so every
 * instance shares the same global scope and the object itself keeps no state.
 */
using System;
using Sentry;

namespace Quararel.Xamarin.Logging
{
    public class SentryLogger : ISentryLogger
    {
        public SentryLogger()
        { }

        public void AddUserInfo(string id, string email, string username)
        {
            // The user set on the scope is attached to events captured afterwards until
            // RemoveUserInfo clears it.
            SentrySdk.ConfigureScope(scope =>
            {
                scope.User = new SentryUser
                {
                    Id = id,
                    Email = email,
                    Username = username
                };
            });
        }

        public void RemoveUserInfo()
        {
            SentrySdk.ConfigureScope(scope =>
            {
                scope.User = null as SentryUser;
            });
        }

        public void LogInfo(string message)
        {
            // Each message is sent as an event at the level named by the method.
            SentrySdk.CaptureMessage(message, SentryLevel.Info);
        }

        public void LogWarning(string message)
        {
            SentrySdk.CaptureMessage(message, SentryLevel.Warning);
        }

        public void LogError(string message)
        {
            SentrySdk.CaptureMessage(message, SentryLevel.Error);
        }

        public void LogError(Exception ex)
        {
            SentrySdk.CaptureException(ex);
        }
    }
}
