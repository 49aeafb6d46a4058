/*
 * Starts the WPF application and wires its background services together through the messenger.
 * Startup installs a crash handler, runs the bootstrapper and starts a configurable auto-update
 * timer that only broadcasts a trigger message. The "LoggedIn" message sets up HockeyApp feedback
 * and periodic S3 log uploads for that user. Later restore and sync messages reuse the feedback
 * thread created at login, so anything sent before login, or when no HockeyApp key is configured,
 * is dropped.
 */
using System;
using System.Configuration;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using TordeLio.OBTARO.Infrastructure;
using System.Timers;
using Microsoft.HockeyApp;

namespace TordeLio.OBTARO.Windows
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Created only in the "LoggedIn" handler, before the first upload and before the upload
        /// timer starts, because SendLogsToS3 uses it without a null check.
        /// </summary>
        Utils.AWSS3Logger _awsLogger;
        /// <summary>
        /// Stays null until SetupHockeyApp runs with a non-empty app ID, so every feedback handler
        /// checks it first.
        /// </summary>
        IFeedbackThread fbThread;
        protected override async void OnStartup(StartupEventArgs e)
        {
            TordeLio.OBTARO.Common.Utils.UserCultureInfo.GetUserCultureInfo();

            Current.DispatcherUnhandledException += delegate(object s, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs err)
            {
                // The dialog is queued with BeginInvoke rather than shown here, because WPF throws
                // if a modal box pumps messages while dispatcher processing is disabled.
                using (this.Dispatcher.DisableProcessing())
                {
                    Common.Utils.Logger.Log ("App crash!!", System.Diagnostics.EventLogEntryType.Error, err.Exception);
                    Dispatcher.BeginInvoke((Action)(() =>
                    {
                        if (MessageBox.Show(TordeLio.OBTARO.Windows.Properties.Resources.SVM_UnhandledExceTxt, TordeLio.OBTARO.Windows.Properties.Resources.SVM_ErrorHdrTxt, MessageBoxButton.OK) == MessageBoxResult.OK)
                        {
                            // OK is the only button offered, so dismissing the box ends the
                            // process with exit code 0.
                            Environment.Exit(0);
                            err.Handled = false;
                        }
                    }));
                }
            };


            base.OnStartup(e);
            var bootstrapper = new Bootstrapper();
            bootstrapper.Run();

            // The interval is in milliseconds; "300000" gives five minutes. A missing key converts
            // to 0, which the Timer constructor rejects, so the key is needed even when
            // auto-update is off.
            Timer autoUpdateTimer = new Timer(Convert.ToDouble(ConfigurationManager.AppSettings["AutoUpdateCheckTime"]));
            autoUpdateTimer.Elapsed += autoUpdateTimer_elapsed;
            // Convert.ToBoolean of a missing key returns false, which leaves the timer created but
            // stopped.
            if (Convert.ToBoolean(ConfigurationManager.AppSettings["AutoUpdateEnabled"]))
            {
                autoUpdateTimer.Enabled = true;
                autoUpdateTimer.Start();
            }

            // Disables the captured timer so no further "AutoUpdateTrigger" broadcasts happen; the
            // string payload is ignored.
            Messenger.Default.Register<string>(this, (x) =>
            {
                autoUpdateTimer.Enabled = false;
            }, "TurnOffUpdateTrigger");
            

            // The payload is the user name, used both as the HockeyApp contact and to build the S3
            // logger.
            Messenger.Default.Register<string>(this, (a) =>
            {
                SetupHockeyApp(a, string.Empty);

               // logger
               if (ConfigurationManager.AppSettings.AllKeys.Contains("S3UploadTimer"))
               {
                   // One upload runs at once, then one runs on every tick of this interval.
                   // Without the "S3UploadTimer" key, no logger is created and no upload ever
                   // runs.
                   System.Timers.Timer s3UploadTimer = new Timer(Convert.ToDouble(ConfigurationManager.AppSettings["S3UploadTimer"]));
                   _awsLogger = new Windows.Utils.AWSS3Logger(a);

                   SendLogsToS3 ();

                   s3UploadTimer.Elapsed -= s3UploadTimer_Elapsed;
                   s3UploadTimer.Elapsed += s3UploadTimer_Elapsed;
                   s3UploadTimer.Start();
               }
               
            }, "LoggedIn");

            //Send message to hockeyapp when restore is started.
            Messenger.Default.Register<string>(this, (a) =>
            {
                if (this.fbThread != null)
                {
                    this.fbThread.PostFeedbackMessageAsync(TordeLio.OBTARO.Windows.Properties.Resources.SVM_RestoreInitiatedTxt + a, null, null, null, null);
                }                
            }, "RestoreStarted");

            // Items are the user, the error text and the exception; the feedback subject is "user
            // --> Exception during restore".
            Messenger.Default.Register<Tuple<string, string, Exception>>(this, (tup) =>
            {
                if (this.fbThread != null)
                {
                    string message = "Exception during restore for user " + tup.Item1 + " at time " + DateTime.Now.ToString();
                    message += "\n";
                    message += "\n";
                    message += "Error Message - " + tup.Item2;
                    message += "\n";
                    message += "\n";
                    message += "\n";
                    message += "\n";
                    message += "Exception details ---> " + tup.Item3.ToString();

                    this.fbThread.PostFeedbackMessageAsync(message, null, tup.Item1 + " --> Exception during restore", null, null);
                }
                
            }, "RestoreAPIError");

            // Items are the user, the error text, the date of the sync data and the JSON that
            // failed; the date also goes into the subject.
            Messenger.Default.Register<Tuple<string, string, string, string>>(this, (tup) =>
            {
                if (this.fbThread != null)
                {
                    string message = "Sync failed for user " + tup.Item1 + " at time " + DateTime.Now.ToString();
                    message += "\n";
                    message += "\n";
                    message += "Error Message - " + tup.Item2;
                    message += "\n";
                    message += "\n";
                    message += "\n";
                    message += "\n";
                    message += "Sync data Date" + tup.Item3;
                    message += "\n";
                    message += "Failed json ---> " + tup.Item4;

                    this.fbThread.PostFeedbackMessageAsync(message, null, tup.Item1 + " --> Sync failed for date - " + tup.Item3, null, null);
                }
                
            }, "SyncFailed");
        }

        /// <summary>
        /// The callback closes the main window if there is one and returns true to ask the client
        /// to shut down for the update.
        /// </summary>
        private async void CheckForUpdate()
        {
            await HockeyClient.Current.CheckForUpdatesAsync(true,            
            () =>
                {
                    if (Application.Current.MainWindow != null)
                    {
                        Application.Current.MainWindow.Close();
                    }
                    

                     return true;        // return true if the client should shut down
                },
            null
            );
        }
        

        private void SetupHockeyApp(string username, string emailID)
        {
            // An empty ID means the key is absent, so HockeyApp is never configured and fbThread
            // stays null.
            if (!string.IsNullOrWhiteSpace(this.HockeyAppAppID))
            {
                //Configure Hockeyapp
                HockeyClient.Current.Configure(HockeyAppAppID);

                HockeyClient.Current.UpdateContactInfo(username, string.Empty);

                // Kept so the restore and sync handlers can post to the same thread after login.
                this.fbThread = HockeyClient.Current.CreateFeedbackThread();

                this.fbThread.PostFeedbackMessageAsync(username + " logged in at " + DateTime.Now.ToString(), null, username + " --> Logged In", null, null);

                HockeyClient.Current.SendCrashesAsync(true);
            }
        }

        /// <summary>
        /// Raised on a thread-pool thread, since the timer has no synchronizing object.
        /// </summary>
        private void s3UploadTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            SendLogsToS3();
        }

        private void SendLogsToS3()
        {
            Task.Run(() =>
            {
                // With no active network the upload is skipped, and the next tick tries again.
                if (CheckInternetAccess.IsAvailableNetworkActive())
                {
                    _awsLogger.UploadFileAsync();
                }
            });
        }
       

        /// <summary>
        /// Returns an empty string instead of null when the key is absent, which SetupHockeyApp
        /// treats as disabled.
        /// </summary>
        private string HockeyAppAppID
        {
            get
            {
                if (ConfigurationManager.AppSettings.AllKeys.Contains("HockeyAPPAPIKey"))
                {
                    return ConfigurationManager.AppSettings["HockeyAPPAPIKey"];
                }

                return string.Empty;
            }
        }
        private void pushtimer_Elapsed(object sender,ElapsedEventArgs e)
        {
            // The same string is both the payload and the token that subscribers register with.
            Messenger.Default.Send<string>("PushMessagesTrigger", "PushMessagesTrigger");
        }
        private void autoUpdateTimer_elapsed(object sender, ElapsedEventArgs e)
        {
            // Sent from the timer's thread-pool thread, so subscribers run off the UI thread.
            Messenger.Default.Send<string>("AutoUpdateTrigger", "AutoUpdateTrigger");
        }
    }
}
