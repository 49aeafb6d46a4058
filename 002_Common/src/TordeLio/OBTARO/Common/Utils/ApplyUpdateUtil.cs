/*
 * Helps the Windows app update itself. It finds the working directory through cmd, copies install
 * folders, reads the configured version, unpacks MSI packages and backs up the SQLite database.
 * CreateBatFile does the core work: it writes OBTAROUpdate.bat, a VBS launcher and an HTA progress
 * page into the download directory, and returns the batch path. That script kills the app, copies
 * in the new files, rolls back on failure and relaunches. Each method catches its own exceptions
 * and logs them through Logger at Information level. Failure is reported by a false or empty
 * result, or for ExtractMsiPackage not at all.
 */
using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;

namespace TordeLio.OBTARO.Common.Utils
{
    public static class ApplyUpdateUtil
    {
        /// <summary>
        /// Image name used both to kill the running app's processes and to relaunch it from the
        /// install directory.
        /// </summary>
        private const string OBTAROExecutable = "TordeLio.OBTARO.Windows.exe";
        /// <summary>
        /// Database subfolder name, resolved under both the source and the destination install
        /// folders.
        /// </summary>
        private const string FDGDBLoc = "Database";
        private const string FDGDBFileName = "OBTARO_Windows.sqlite";

        /// <summary>
        /// Runs "cmd /C cd", which prints the process's current working directory, so the result is
        /// not necessarily the executable's folder. It strips every CRLF, e.g. "C:\App\r\n" becomes
        /// "C:\App". On failure it returns an empty string, which Path.Combine then turns into a
        /// relative path.
        /// </summary>
        public static string GetPathForExe()
        {
            try
            {
                Process p;
                p = new Process();
                ProcessStartInfo startInfo = new ProcessStartInfo();
                startInfo.UseShellExecute = false;
                startInfo.RedirectStandardOutput = true;
                startInfo.FileName = "CMD.exe";
                startInfo.Arguments = "/C cd";
                startInfo.WindowStyle = ProcessWindowStyle.Minimized;
                startInfo.CreateNoWindow = true;
                startInfo.UseShellExecute = false;
                p.StartInfo = startInfo;
                p.Start();
                // Output is read to the end before waiting for exit, so a full redirected pipe
                // cannot stall the child process.
                string output = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                return output.Replace("\r\n", "");
            }
            catch (Exception ex)
            {
                Logger.Log(ex.ToString(), EventLogEntryType.Information);
            }

            return "";
        }

        /// <summary>
        /// Copies only the top-level files of fromLoc into toLoc, whatever their type, overwriting
        /// existing ones and creating toLoc if needed. With replaceDatabase it does the same for
        /// the Database subfolder. The first failure ends the copy, which can leave toLoc partly
        /// updated, and returns false.
        /// </summary>
        public static Boolean CopyDllFiles(string fromLoc, string toLoc, bool replaceDatabase = true)
        {
            // Listed outside the try, so a missing or unreadable fromLoc throws to the caller
            // instead of returning false.
            var files = Directory.GetFiles(fromLoc);
            try
            {
                if (!Directory.Exists(toLoc))
                {
                    Directory.CreateDirectory(toLoc);
                }

                foreach (var file in files)
                {
                    var name = Path.GetFileName(file);
                    var destFile = Path.Combine(toLoc, name);
                    File.Copy(file, destFile, true);
                }
                if (replaceDatabase)
                {
                    var destDBDir = Path.Combine(toLoc, FDGDBLoc);
                    var currDBDir = Path.Combine(fromLoc, FDGDBLoc);
                    if (!Directory.Exists(destDBDir))
                    {
                        Directory.CreateDirectory(destDBDir);
                    }
                    // A source without a Database folder throws here, so the method returns false
                    // after the program files were already copied.
                    var DBfiles = Directory.GetFiles(currDBDir);
                    foreach (var file in DBfiles)
                    {
                        var name = Path.GetFileName(file);
                        var destFile = Path.Combine(destDBDir, name);
                        File.Copy(file, destFile, true);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Log(ex.ToString(), EventLogEntryType.Information);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Reads AppVersion from appSettings. A missing key yields null, not String.Empty, because
        /// only an exception reaches the empty-string fallback.
        /// </summary>
        public static String GetCurrentAppVersion()
        {
            try
            {
                return ConfigurationManager.AppSettings["AppVersion"];
            }
            catch (Exception ex)
            {
                Logger.Log(ex.ToString(), EventLogEntryType.Information);
            }

            return String.Empty;
        }
        /// <summary>
        /// Runs an administrative install (msiexec /a) that unpacks msiPath into extractPath. It
        /// shows basic progress with no cancel button plus a completion dialog (/qb!+), and logs
        /// msiexec's standard output. The exit code is not examined.
        /// </summary>
        public static void ExtractMsiPackage(string msiPath, string extractPath)
        {
            try
            {
                if (!Directory.Exists(extractPath))
                {
                    Directory.CreateDirectory(extractPath);
                }
                Process p;
                p = new Process();
                ProcessStartInfo startInfo = new ProcessStartInfo();
                startInfo.UseShellExecute = false;
                startInfo.RedirectStandardOutput = true;
                startInfo.FileName = "msiexec.exe";
                startInfo.Arguments = "/a \"" + msiPath + "\" /qb!+ TARGETDIR=\"" + extractPath + "\"";
                startInfo.WindowStyle = ProcessWindowStyle.Minimized;
                startInfo.CreateNoWindow = true;
                startInfo.UseShellExecute = false;
                p.StartInfo = startInfo;
                p.Start();
                string output = p.StandardOutput.ReadToEnd();
                Logger.Log(output, EventLogEntryType.Information);
                p.WaitForExit();
                output.Replace("\r\n", "");
            }
            catch (Exception ex)
            {
                Logger.Log(ex.ToString(), EventLogEntryType.Information);
            }
        }

        /// <summary>
        /// Copies the database beside itself as "OBTARO_Windows.sqlite_&lt;buildVersion&gt;", e.g.
        /// "OBTARO_Windows.sqlite_2.3" for buildVersion "2.3". An archive for the same version is
        /// overwritten. A missing database still counts as success.
        /// </summary>
        public static Boolean ArchiveDB(string installDir, string buildVersion)
        {
            var currDBDir = Path.Combine(installDir, FDGDBLoc);

            try
            {
                string locSourceFile = Path.Combine(currDBDir, FDGDBFileName);

                // To copy a file to another location and  
                // overwrite the destination file if it already exists.

                if (File.Exists(locSourceFile))
                    File.Copy(Path.Combine(currDBDir, FDGDBFileName), Path.Combine(currDBDir, FDGDBFileName + "_" + buildVersion), true);
            }
            catch (Exception ex)
            {
                Logger.Log(ex.ToString(), EventLogEntryType.Information);
                return false;
            }
            return true;
        }
        /// <summary>
        /// This function creates a batch file that updates the new version of the OBTARO windows application.
        /// It also creates a VBS and HTA files to show a popup if required while it updates.
        /// </summary>
        /// <param name="newVersionDir"></param>
        /// <param name="installDir"></param>
        /// <param name="installedVersionDir"></param>
        /// <param name="downloadedFileName"></param>
        /// <param name="isZipFileDownloaded"></param>
        /// <param name="downloadDir"></param>
        /// <returns>Distination of the bat file if one was created, otherwise empty string in case of any errors.</returns>
        public static string CreateBatFile(string newVersionDir, string installDir, string installedVersionDir, string downloadedFileName, bool isZipFileDownloaded, string downloadDir)
        {
            // All paths and commands are built first; the zip branch below also does real work,
            // extracting files before the batch is complete.
            try
            {
                Logger.Log("Trying to update files to " + installDir, EventLogEntryType.Information);
                var appDownloadLoc = downloadDir;
                // Construct the Windows command prompt paths
                var batFileDest = Path.Combine(appDownloadLoc, "OBTAROUpdate.bat");
                var vbsFileDest = Path.Combine(appDownloadLoc, "OBTAROUpdate.vbs");
                var htaFileDest = Path.Combine(appDownloadLoc, "OBTAROUpdate.hta");
                // The VBS runs its first command-line argument through WScript.Shell with window
                // style 0 and without waiting. The quadruple quotes wrap that argument in quotes
                // so a path with spaces survives.
                var vbScript = "CreateObject(\"Wscript.Shell\").Run \"\"\"\" & WScript.Arguments(0) & \"\"\"\", 0, False"; //To hide the CMD prompt window

                // Force-kills the app's process tree (/T), filtered to the current user's
                // instances, so other users' copies on the same machine keep running.
                var closeApp = "taskkill /f /T /fi \"imagename eq " + OBTAROExecutable + "\" /fi \"username eq %username%\"";
                // Pauses ten seconds, with the countdown text sent to nul, giving killed processes
                // time to release their files.
                var waiting = "timeout 10 > nul";
                // Zip case: copies the top-level files of the extracted OBTARO folder into
                // installDir, then, only if that succeeded (&&), the database. E.g. newVersionDir
                // C:\dl\new copies from C:\dl\new\OBTARO and
                // C:\dl\new\OBTARO\Database\OBTARO_Windows.sqlite.
                var overWrite = "copy /y \"" + newVersionDir + "\\OBTARO\" \"" + installDir + "\"" + " && copy /y \"" + Path.Combine(newVersionDir + "\\OBTARO", FDGDBLoc, FDGDBFileName) + "\" \"" + Path.Combine(installDir, FDGDBLoc, FDGDBFileName) + "\"";
                // MSI case: the program files come from newVersionDir itself, while the database
                // still comes from its OBTARO\Database subfolder.
                var overWriteMsi = "copy /y \"" + newVersionDir + "\" \"" + installDir + "\"" + " && copy /y \"" + Path.Combine(newVersionDir + "\\OBTARO\\", FDGDBLoc, FDGDBFileName) + "\" \"" + Path.Combine(installDir, FDGDBLoc, FDGDBFileName) + "\"";
                // Tests the exit code of the copy line written just before it. On success it only
                // echoes the download path; otherwise it copies installedVersionDir's files and
                // then its database back over installDir.
                var rollBack = "if %errorlevel%==0 (echo \"" + appDownloadLoc + "\") else (copy \"" + installedVersionDir + "\" \"" + installDir + "\"" + " && copy /y \"" + Path.Combine(installedVersionDir, FDGDBLoc, FDGDBFileName) + "\" \"" + Path.Combine(installDir, FDGDBLoc, FDGDBFileName) + "\")";

                // Closes the progress window by killing every mshta.exe of the current user, not
                // only the one showing this page.
                var closeHTA = "taskkill /F /IM mshta.exe /fi \"username eq %username%\"";
                var appExe = "\"" + Path.Combine(installDir, OBTAROExecutable) + "\"";

                // Removes the whole download directory quietly and recursively, including this
                // batch file and the VBS and HTA written beside it.
                var delDLFile = " rd /q /s \"" + appDownloadLoc + "\"";

                // Construct the hta file contents


                var htaFileContents = String.Format(@"<HTML>
                                        <HEAD>
                                        <HTA:APPLICATION
                                             APPLICATIONNAME=""OBTAROUpdate""
                                             CAPTION=""yes""
                                             Icon=""{0}\OBTAROIcon.ico""
	                                         BORDER=""thin""
	                                         SCROLL=""No""
                                             SHOWINTASKBAR=""yes""
	                                         SYSMENU=""no""
                                             SINGLEINSTANCE=""yes""
                                             VERSION=""0.1""/>

                                        <TITLE>OBTARO Update</TITLE>

                                        <style type=""text/css"">
                                            body {{
                                                font-family:Verdana;
                                                font-size: 12px;
		                                        font-weight:800;
                                                color: #E9E9E9;
                                                background: #000000;
                                                text-align: left;
                                                }}
                                        </style> 

                                        <SCRIPT language=""JavaScript"">
                                        window.resizeTo(300,160);	
                                        </SCRIPT>
                                        </HEAD>
                                        <BODY>
                                           OBTARO Update is in progress. Please Wait...
                                        <br /><br />
                                        The app will start automatically once the update process is complete.
                                        </BODY>
                                        </HTML>", installDir);


                // Construct the batch file contents
                using (StreamWriter w = new StreamWriter(batFileDest))
                {
                    w.WriteLine("@echo off");
                    w.WriteLine("call :sub" + ""); //We should launch this script in a sub routine to show the execution status.
                    // Ends the script once the subroutine returns; without it, execution would
                    // fall through into :sub and run the update a second time.
                    w.WriteLine("exit /b");
                    w.WriteLine(":sub");
                    //First the batch file writes when did the bat file get executed.
                    w.WriteLine("for /F \"tokens=2\" %%i in ('date /t') do set mydate=%%i");
                    w.WriteLine("set mytime=%time%");
                    w.WriteLine("echo Update process started on - %mydate%:%mytime%");

                    //Now it should close the OBTARO windows process

                    w.WriteLine(closeApp);
                    w.WriteLine("echo Waiting for application to exit");
                    //Wait for 10 seconds for the OBTARO windows process to gracefully exit
                    w.WriteLine(waiting);

                    //Next it should un-zip the contents to the install directory  - This will be done only if a fresh install is done. Will skip the zip file creation for incremental updates
                    if (isZipFileDownloaded)
                    {
                        // A previous extraction is deleted first because
                        // ZipFile.ExtractToDirectory throws if a file it would write already
                        // exists. Unlike the MSI branch, the zip is unpacked now, while the script
                        // is still being written.
                        if (Directory.Exists(newVersionDir))
                        {
                            Directory.Delete(newVersionDir, true);
                        }
                        //un-zip the zip file to extract the locations
                        ZipFile.ExtractToDirectory(Path.Combine(appDownloadLoc, downloadedFileName), newVersionDir);
                        w.WriteLine(overWrite);
                    }
                    else
                    {
                        //If it is an MSI file we try to extract to a the destination folder(A new folder will be created for this)
                        var msiExtract = "msiexec /a \"" + Path.Combine(appDownloadLoc, downloadedFileName) + "\" /qb!- TARGETDIR=\"" + newVersionDir + "\"";
                        // MSI extraction is left to the batch run and uses /qb!-, which omits the
                        // completion dialog that ExtractMsiPackage shows.
                        w.WriteLine(msiExtract);
                        w.WriteLine(overWriteMsi);
                    }
                    // Must follow the copy line directly so %errorlevel% reflects that copy and
                    // not a later command.
                    w.WriteLine(rollBack);

                    //Once done we should relaunch the OBTARO windows executable
                    w.WriteLine("start \"\" " + appExe);
                    // Waits after the relaunch (the empty "" title keeps start from reading the
                    // quoted exe path as a window title). Only then is the progress window closed
                    // and the download folder deleted.
                    w.WriteLine(waiting);
                    w.WriteLine(closeHTA);
                    w.WriteLine(delDLFile);
                    w.Close();
                }

                // The VBS and HTA are written only after the batch completes, so a failure while
                // building the batch leaves neither behind.
                using (StreamWriter w = new StreamWriter(vbsFileDest)) { w.WriteLine(vbScript); w.Close(); }

                using (StreamWriter w = new StreamWriter(htaFileDest)) { w.WriteLine(htaFileContents); w.Close(); }
                // Nothing here runs the script; starting it is left to the caller.
                return batFileDest;
            }
            catch (Exception ex)
            {
                // Any failure, including a zip that cannot be extracted, returns an empty string,
                // and a partly written batch file may remain.
                Logger.Log(ex.ToString(), EventLogEntryType.Information);
                return String.Empty;
            }
        }
    }
}
