using System;
using System.IO;
using Foundation.Core.BusinessLayer.Configuration;
using Foundation.Core.BusinessLayer.Logger;

namespace Foundation.Droid.ApplicationLayer.Logger
{
    public class FileLog : IFileLog
    {
        /// <summary>
        /// Initialize file logger
        /// </summary>
        /// <param name="isAlphaBuild">whether is alpha build or not</param>
        /// <param name="logFilePath">log file path</param>
        public void InitializeFileLogger(bool isAlphaBuild, string logFilePath = null)
        {
            //set the alpha build data
            AppData.IsAlphaBuild = isAlphaBuild;

            // When no path is given, the log lives in the app's personal folder as
            // "<ApplicationName>_LogFile.log", so each app keeps its own file.
            if (logFilePath == null)
            {
                AppData.LogFilePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), AppData.ApplicationName + "_LogFile.log");
            }
            else
            {
                AppData.LogFilePath = logFilePath;
            }

            // Non-alpha builds delete any log left from an earlier alpha install, so developer
            // logs never stay on a release device.
            if (AppData.IsAlphaBuild)
            {
                //create the file only for alpha builds
                CreateFile();
            }
            else
            {
                //if the file exists then delete it
                DeleteFile();
            }
        }

        /// <summary>
        /// Log
        /// </summary>
        /// <param name="logTag">tag for logs</param>
        /// <param name="logMessage">log message</param>
        public void Log(string logTag, string logMessage)
        {
            // Outside alpha builds logging is a no-op; failures to write are swallowed, so Log
            // never throws.
            if (AppData.IsAlphaBuild)
            {
                // DateTime.Now is formatted with the current culture, so line timestamps follow
                // the device locale.
                string logText = DateTime.Now + " : " + AppData.ApplicationName + " : " + logTag + " : " + logMessage;
                AppendTextToFile(logText);
            }
        }

        /// <summary>
        /// Get log from file
        /// </summary>
        /// <returns>logs as string</returns>
        public string GetFileLogs()
        {
            string logDataString = string.Empty;

            if (AppData.IsAlphaBuild)
            {
                // A read failure returns a hint text instead of throwing; a missing file returns
                // an empty string.
                try
                {
                    if (FileExists())
                    {
                        logDataString = File.ReadAllText(AppData.LogFilePath);
                    }
                }
                catch (Exception)
                {
                    logDataString = "Check file path.";
                }
            }
            else
            {
                // Callers get this text rather than an empty string, so a non-empty result does
                // not mean logs were found.
                logDataString = "Logs could not be retrieved from the File. \nCheck the following and try again : \n- Developer logs are generated only for alpha build." +
                    "- Check if file is deleted manually from the file system.";
            }

            return logDataString;
        }

        /// <summary>
        /// Clear file logs
        /// </summary>
        /// <returns>a boolean indicating whether logs have been cleared or not</returns>
        public bool ClearFileLogs()
        {
            // Truncates rather than deletes, so the file stays in place for later appends; runs
            // for any build type.
            bool isDeleted = true;

            try
            {
                File.WriteAllText(AppData.LogFilePath, string.Empty);
            }
            catch (Exception)
            {
                isDeleted = false;
            }

            return isDeleted;
        }

        /// <summary>
        /// A file exists or not
        /// </summary>
        /// <returns>a boolean determining whether file exists or not</returns>
        private bool FileExists()
        {
            return File.Exists(AppData.LogFilePath);
        }

        /// <summary>
        /// Create a file
        /// </summary>
        /// <returns>a boolean determining the success or faliure of the file creation</returns>
        private bool CreateFile()
        {
            bool isFileCreated = true;

            try
            {
                if (FileExists() == false)
                {
                    // Close releases the handle from File.Create at once, otherwise later appends
                    // could fail on a locked file.
                    File.Create(AppData.LogFilePath).Close();
                }
            }
            catch (Exception)
            {
                isFileCreated = false;
            }

            return isFileCreated;
        }

        /// <summary>
        /// Append the text
        /// </summary>
        /// <param name="logText">text to log</param>
        /// <returns>whether appending of text is successfull or not</returns>
        private bool AppendTextToFile(string logText)
        {
            bool isTextAppended = true;

            try
            {
                // AppendAllText creates the file when it is missing, so logging works even if
                // CreateFile failed earlier.
                File.AppendAllText(AppData.LogFilePath, logText + "\n");
            }
            catch (Exception)
            {
                isTextAppended = false;
            }

            return isTextAppended;
        }

        /// <summary>
        /// Delete a file
        /// </summary>
        /// <returns>A boolean determining success or failure of the file deletion</returns>
        private bool DeleteFile()
        {
            bool isFileDeleted = true;

            try
            {
                if (FileExists())
                {
                    File.Delete(AppData.LogFilePath);
                }
            }
            catch (Exception)
            {
                isFileDeleted = false;
            }

            return isFileDeleted;
        }
    }
}
