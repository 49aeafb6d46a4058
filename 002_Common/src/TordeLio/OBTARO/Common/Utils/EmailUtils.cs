/*
 * Opens a new Outlook message through COM with a fixed subject and body, high importance and the
 * given files attached, and shows it modally. GetComponentPath looks up Outlook's install path in
 * the App Paths registry key, trying the current user and then the local machine. GetMajorVersion
 * reads that file's major version. CurrentDomain_AssemblyResolve loads an assembly from that path
 * when it is invoked as a resolve handler.
 */
using System;
using System.IO;
using System.Diagnostics;
using Microsoft.Win32;
using System.Reflection;
using System.Runtime.InteropServices;
using Microsoft.Office.Interop.Outlook;


namespace TordeLio.OBTARO.Common.Utils
{
    public class EmailUtils
    {
        public EmailUtils()
        {
            var updateDomain = AppDomain.CurrentDomain;
        }

        private static Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
        {
            string path = GetComponentPath();
            int majorVer = GetMajorVersion(path);
            return Assembly.LoadFrom(path);
        }

        public void CreateMailItem(string[] attachments)
        {
            Microsoft.Office.Interop.Outlook.Application oApp;

            // Outlook is created from the COM class with the given CLSID, and the result is cast
            // to the Outlook Application interface.
            oApp = (Application)Activator.CreateInstance(Marshal.GetTypeFromCLSID(new Guid("0006F03A-0000-0000-C000-000000000046")));
            var msg = oApp.CreateItem(OlItemType.olMailItem);

            // take the object returned by CreateItem and cast it to a MailItem, 
            // which lets you manipulate more properties.
            MailItem mailItem = (MailItem)msg;

            mailItem.Subject = "OBTARO Windows App logs and database";
            mailItem.Body = "Attached logs and database.";
            // Null or empty entries are skipped; attachments itself must not be null, since
            // foreach over null throws.
            foreach (string attachment in attachments)
            {
                if (!string.IsNullOrEmpty(attachment))
                {
                    mailItem.Attachments.Add(attachment, Type.Missing, Type.Missing, Type.Missing);
                }
            }
            mailItem.Importance = OlImportance.olImportanceHigh; //High importance
            // Display(true) opens the message modally, so this call blocks until the user closes
            // the window.
            mailItem.Display(true);
        }

        /// <summary>
        /// The App Paths key's default value holds the executable's full path. HKCU is tried first,
        /// and HKLM only when that left the path empty. A key without a default value throws in
        /// ToString, which is logged and leaves the path empty.
        /// </summary>
        private static string GetComponentPath()
        {
            string path = string.Empty;
            string fileName = "outlook.exe";
            RegistryKey rKeyL = Registry.CurrentUser;

            try
            {
                rKeyL = rKeyL.OpenSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\App Paths\\" + fileName, false);

                if (rKeyL != null)
                {
                    path = rKeyL.GetValue(string.Empty).ToString();
                }
            }
            catch (System.Exception ex)
            {
                Logger.Log(ex.ToString(), EventLogEntryType.Information);
            }

            rKeyL = Registry.LocalMachine;
            if (string.IsNullOrEmpty(path))
            {
                try
                {
                    rKeyL = rKeyL.OpenSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\App Paths\\" + fileName, false);

                    if (rKeyL != null)
                    {
                        path = rKeyL.GetValue(string.Empty).ToString();
                    }
                }
                catch (System.Exception ex)
                {
                    Logger.Log(ex.ToString(), EventLogEntryType.Information);
                }
            }

            if (rKeyL != null)
            {
                rKeyL.Close();
            }

            return path;
        }

        /// <summary>
        /// Returns the file's major version, e.g. 16 for 16.0.x, or 0 when the file does not exist
        /// or its version cannot be read.
        /// </summary>
        private static int GetMajorVersion(string _path)
        {
            int majorNumber = 0;
            if (File.Exists(_path))
            {
                try
                {
                    majorNumber = FileVersionInfo.GetVersionInfo(_path).FileMajorPart;
                }
                catch (System.Exception ex)
                {
                    Logger.Log(ex.ToString(), EventLogEntryType.Information);
                }
            }
            return majorNumber;
        }
    }
}
