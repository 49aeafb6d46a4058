/*
 * Uploads the app's log files to an S3 bucket chosen by the configured environment, using Cognito
 * credentials. An archive subfolder keeps a copy of each file as uploaded; a log whose write time
 * matches its archive copy is not sent again and is deleted once that copy dates from before
 * today. Each upload goes through a staging copy, and the archive is refreshed after it.
 */
using Amazon;
using Amazon.CognitoIdentity;
using Amazon.S3;
using Amazon.S3.Transfer;
using TordeLio.OBTARO.Common.Utils;
using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace TordeLio.OBTARO.Windows.Utils
{
    public  class AWSS3Logger
    {
        /// <summary>
        /// Stays null and bucketName stays empty when the environment matches none of the known
        /// names.
        /// </summary>
        IAmazonS3 s3Client;
        readonly string environment = string.Empty;
        string bucketName = string.Empty;
        /// <summary>
        /// The logs folder beside the executable; log files are read from here.
        /// </summary>
        readonly string logFolderPath = string.Empty;
        /// <summary>
        /// Holds the last uploaded copy of each log, used to spot unchanged files.
        /// </summary>
        readonly string archivePath = string.Empty;
        readonly string userName = string.Empty;
        public AWSS3Logger(string usrName)
        {
            environment = ConfigurationManager.AppSettings["Environment"];
            string appDirectory = ApplyUpdateUtil.GetPathForExe();
            logFolderPath = Path.Combine(appDirectory, "logs");
            archivePath = Path.Combine(logFolderPath, "archive");
            userName = usrName;
            InstantiateAS3Client();

        }
        private void InstantiateAS3Client()
        {
            // Matched with Contains, in order dev or qa, then stage, then prod, so "prod_east"
            // picks the production bucket.
            if (environment.ToLower().Contains("dev") || environment.ToLower().Contains("qa"))
            {
                var cred = new CognitoAWSCredentials("us-west-2:YOUR-DEV-IDENTITY-POOL-ID",RegionEndpoint.USWest2);
                bucketName = "example-mobileapps-logs-dev";
                s3Client = new AmazonS3Client(cred, RegionEndpoint.USWest2);
            }
            else if (environment.ToLower().Contains("stage"))
            {
                var cred = new CognitoAWSCredentials("us-west-2:YOUR-STAGE-IDENTITY-POOL-ID", RegionEndpoint.USWest2);
                bucketName = "example-mobileapps-logs-stage";
                s3Client = new AmazonS3Client(cred, RegionEndpoint.USWest2);
            }
            else if (environment.ToLower().Contains("prod"))
            {
                var cred = new CognitoAWSCredentials("us-west-2:YOUR-PROD-IDENTITY-POOL-ID", RegionEndpoint.USWest2);
                bucketName = "example-mobileapps-logs-production";
                s3Client = new AmazonS3Client(cred, RegionEndpoint.USWest2);
            }
        }

        protected bool IsFileinUse(FileInfo file)
        {
            FileStream stream = null;
            try
            {
                stream = file.Open(FileMode.Open, FileAccess.ReadWrite, FileShare.None);
            }
            catch (IOException)
            {
                //the file is unavailable because it is:
                //still being written to
                //or being processed by another thread
                //or does not exist (has already been processed)
                return true;
            }
            finally
            {
                if (stream != null)
                    stream.Close();
            }
            return false;
        }

        /// <summary>
        /// Runs each upload in turn with TransferUtility.Upload and returns only after the loop
        /// ends.
        /// </summary>
        public void UploadFileAsync()
        {
            try
            {

                TransferUtility utility = new TransferUtility(s3Client);
                // Removes any staging copy left by an interrupted earlier run so the later
                // File.Copy, which does not overwrite, can succeed.
                File.Delete(Path.Combine(logFolderPath, "fileToUpload.txt"));
                var directory = new DirectoryInfo(logFolderPath);
                // Only names starting with "log", in any case, are taken, which leaves out the
                // staging file.
                var filesInOrder = directory.GetFiles().Where(x => x.Name.ToLower().StartsWith("log"));
                if (!Directory.Exists(archivePath))
                {
                    Directory.CreateDirectory(archivePath);
                }
                foreach (FileInfo taken in filesInOrder)
                {
                    FileInfo taken2 = new DirectoryInfo(archivePath).GetFiles(taken.Name).FirstOrDefault();
                    // The skip checks run only when an archive copy exists and the live file can
                    // be opened exclusively; a locked file is always uploaded.
                    if (taken2 != null && !IsFileinUse(taken))
                    {
                        if (taken2.LastWriteTime.Equals(taken.LastWriteTime))
                        {
                            // If the archive copy was written today or later, the file is only
                            // skipped; if earlier, e.g. yesterday, the live log is deleted and the
                            // archive copy is kept.
                            if (taken2.LastWriteTime.Date.CompareTo(DateTime.Now.Date) >= 0)
                            {
                                continue;
                            }
                            else
                            {
                                File.Delete(taken.FullName);
                                continue;
                            }
                        }
                    }

                    // Uploading a copy keeps the transfer off the live log file.
                    File.Copy(taken.FullName, Path.Combine(logFolderPath, "fileToUpload.txt"));
                    // The key uses the environment text before its first underscore, so
                    // "Prod_East" and user "user1" give "logs/prod/windows/user1/log1.txt".
                    utility.Upload(Path.Combine(logFolderPath, "fileToUpload.txt"), bucketName, "logs/"+ environment.Split('_')[0].ToLower() +"/windows/"+userName+"/" + taken.Name);
                    File.Delete(Path.Combine(logFolderPath, "fileToUpload.txt"));
                    // Overwriting the archive copy gives the next run the new write time to
                    // compare against.
                    File.Copy(taken.FullName, System.IO.Path.Combine(archivePath, taken.Name), true);
                }
            }
            catch (Exception ex)
            {
                // One failure ends the whole loop, so the remaining files wait for the next call.
                Logger.Log("Log upload to s3 failed", EventLogEntryType.Error, ex);
                return;
            }

        }
    }
}
