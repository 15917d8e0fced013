/*
 * Keeps a plain-text error log named Errors.log in the user's documents folder. LogException
 * appends timestamped entries, GetErrorLogs reads the whole file back, and ClearErrorLogs deletes
 * it. All three use the path from GetLogFilePath, and failures while reading or deleting are sent
 * back through LogException.
 */
using System;
using System.IO;
using Newtonsoft.Json.Linq;
using Microsoft.Maui;


namespace Quararel.Maui.Logging
{
    public class FileLogger
    {

        public static void LogException(Exception exception)
        {
            // Every exception in this body is swallowed by the empty catch, so logging never
            // throws; GetErrorLogs and ClearErrorLogs rely on this when they log their own errors.
            try
            {
                var path = GetLogFilePath();

                string logString = $"Time: {DateTime.Now}\r\nError: {exception}\r\n";

                File.AppendAllText(path, logString);
            }
            catch { }
        }

        public static string GetErrorLogs()
        {
            var path = GetLogFilePath();

            // A missing file gives null, the same result as a failed read.
            if (!File.Exists(path))
                return null;
            try
            {
                return File.ReadAllText(path);
            }
            catch (Exception ex)
            {
                LogException(ex);
            }
            return null;
        }

        public static void ClearErrorLogs()
        {
            var path = GetLogFilePath();

            if (!File.Exists(path))
                return;

            try
            {
                File.Delete(path);
            }
            catch (Exception ex)
            {
                LogException(ex);
            }
        }

        private static string GetLogFilePath()
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "Errors.log");
        }




    }
}
