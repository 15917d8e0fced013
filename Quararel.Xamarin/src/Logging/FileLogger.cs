/*
 * Keeps an append-only error log in a file named Errors.log under the Personal special folder;
 * LogException adds entries, GetErrorLogs reads the whole file and ClearErrorLogs deletes it. Read
 * and delete failures are themselves written back through LogException.
 */
using System;
using System.IO;
using Xamarin.Essentials;

namespace Quararel.Xamarin.Logging
{
    public class FileLogger
    {
        public static void LogException(Exception exception)
        {
            // Any failure while writing is swallowed so that logging never throws into the caller.
            try
            {
                var filePath = GetLogFilePath();

                // Each entry stamps local time and the exception's full ToString text, which
                // includes type, message and stack trace.
                var message = $"Time: {DateTime.Now}\r\n" + $"Error: {exception}\r\n";

                File.AppendAllText(filePath, message);
            }
            catch
            {
            }
        }

        public static string GetErrorLogs()
        {
            var logFile = GetLogFilePath();

            if (!File.Exists(logFile))
            {
                return null;
            }

            try
            {
                return File.ReadAllText(logFile);
            }
            catch (Exception e)
            {
                LogException(e);
                return null;
            }
        }

        public static void ClearErrorLogs()
        {
            var logFile = GetLogFilePath();

            if (!File.Exists(logFile))
            {
                return;
            }

            try
            {
                File.Delete(logFile);
            }
            catch (Exception e)
            {
                LogException(e);
            }
        }

        private static string GetLogFilePath()
        {
            var logFile = "Errors.log";

            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), logFile);
        }
    }
}
