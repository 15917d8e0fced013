using Microsoft.Maui;
using Sentry;
using System;

namespace Quararel.Maui.Logging
{
    public class SentryLogger : ISentryLogger
    {
        /// <summary>
        /// There is no setup here. Every call goes through the static SentrySdk, which must already
        /// be initialized for anything to be sent.
        /// </summary>
        public SentryLogger()
        {
           
        }

        /// <summary>
        /// Save information about the user to be shown in Senty entries
        /// </summary>
        /// <param name="id">Unique user identifier</param>
        /// <param name="email">Email of the user (tipycally the user name)</param>
        /// <param name="username">User Descriptive Name</param>
        public void AddUserInfo(string id, string email, string username)
        {
            // The user is set on the current scope and attached to every later event until
            // RemoveUserInfo clears it.
            SentrySdk.ConfigureScope(scope =>
            {
                scope.User = new SentryUser
                {
                    Id = id,
                    Email = email,
                    Username = username,
                };
            });
        }

        /// <summary>
        /// Remove user information 
        /// </summary>
        public void RemoveUserInfo()
        {
            SentrySdk.ConfigureScope(scope =>
            {
                // Events captured after this call carry no user.
                scope.User = null;
            });
        }


        /// <summary>
        /// Log to SENTRY sevrices an information entry
        /// </summary>
        /// <param name="message">Message to be logged</param>
        public void LogInfo(string message)
        {
            SentrySdk.CaptureMessage(message, SentryLevel.Info);
        }

        /// <summary>
        /// Log to SENTRY sevrices an warning entry
        /// </summary>
        /// <param name="message">Message to be logged</param>
        public void LogWarning(string message)
        {
            SentrySdk.CaptureMessage(message, SentryLevel.Warning);
        }

        /// <summary>
        /// Log to SENTRY sevrices an error entry
        /// </summary>
        /// <param name="message">Message to be logged</param>
        public void LogError(string message)
        {
            // This overload sends text only. Use the Exception overload to keep the exception type
            // and stack trace.
            SentrySdk.CaptureMessage(message, SentryLevel.Error);
        }

        /// <summary>
        /// Log to SENTRY sevrices an error entry
        /// </summary>
        /// <param name="ex">Exception to be logged</param>
        public void LogError(Exception ex)
        {
            SentrySdk.CaptureException(ex);
        }
    }


}
