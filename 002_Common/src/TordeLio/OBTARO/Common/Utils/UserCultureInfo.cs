/*
 * Stores the user's chosen UI culture name as plain text in
 * logs\UserCultureInfo\UserCultureInfo.txt. The file lives under the process working directory,
 * and the chosen culture is applied to the current thread. GetUserCultureInfo reads the file,
 * falls back to en-US when it is missing, empty or unreadable, applies the value and returns it.
 * WriteUserCultureInfo replaces the file's content without applying it.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Diagnostics;
using System.Globalization;

namespace TordeLio.OBTARO.Common.Utils
{
    public static class UserCultureInfo
    {
        public static string GetUserCultureInfo()
        {
            var cultureInfo = "en-US"; //EN-US is default culture info;
            try
            {
                string reportFolder = Path.Combine(ApplyUpdateUtil.GetPathForExe(), "logs");
                var directory = Path.Combine(reportFolder, "UserCultureInfo");
                if (!Directory.Exists(directory))
                    Directory.CreateDirectory(directory);

                var _userCultureInfoFileName = Path.Combine(directory, "UserCultureInfo.txt");

                var directoryInfo = new DirectoryInfo(directory);
                var infoFiles = directoryInfo.GetFiles("UserCultureInfo.txt", SearchOption.TopDirectoryOnly);
                if (infoFiles != null && infoFiles.Count() > 0)
                {
                    using (var sr = new StreamReader(_userCultureInfoFileName))
                    {
                        if (sr != null)
                        {
                            var fileData = sr.ReadToEnd();

                            if (!string.IsNullOrEmpty(fileData))
                            {
                                // The text is taken verbatim with no trimming, so only a file
                                // containing exactly ru-RU selects Russian.
                                cultureInfo = fileData.ToString();
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            SetUserCultureinfo(cultureInfo);
            return cultureInfo;
        }
        
        public static void WriteUserCultureInfo(string cultureInfo)
        {
            try
            {
                string reportFolder = Path.Combine(ApplyUpdateUtil.GetPathForExe(), "logs");
                var directory = Path.Combine(reportFolder, "UserCultureInfo");
                if (!Directory.Exists(directory))
                    Directory.CreateDirectory(directory);

                var _userCultureInfoFileName = Path.Combine(directory, "UserCultureInfo.txt");
                // Overwrites rather than appends, so the file holds only the latest culture name.
                using (StreamWriter sw = new StreamWriter(_userCultureInfoFileName, false))
                {
                    sw.Write(cultureInfo);
                }
            }
            catch (Exception ex)
            {
                Logger.Log("Error in User Culture Info - " + ex.ToString(), EventLogEntryType.Information);               
            }            
        }

        /// <summary>
        /// Only an exact, case-sensitive ru-RU selects Russian; anything else, including ru-ru,
        /// sets en-US. Only CurrentUICulture, which drives resource lookup, is changed, and only on
        /// the calling thread, so formatting culture stays as it was.
        /// </summary>
        public static void SetUserCultureinfo(string cultureInfo)
        {
            if (cultureInfo.Equals("ru-RU"))
            {
                Thread.CurrentThread.CurrentUICulture = new CultureInfo("ru-RU");
            }
            else
            {
                Thread.CurrentThread.CurrentUICulture = new CultureInfo("en-US");
            }
        }
    }
}
