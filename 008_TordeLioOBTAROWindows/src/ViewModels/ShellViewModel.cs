/*
 * Ties the main window's toolbar, navigation, notification panel and auto-update to the rest of
 * the app, mostly by reacting to string-keyed Messenger tokens such as LoggedIn,
 * DynamicRouteTrigger, AutoUpdateTrigger and UpdateBuild that other view models send. The
 * constructor wires every command, Prism event subscription and Messenger handler, so nothing here
 * runs until a token or a bound command fires. Per-user data shared with other views lives in
 * obtaroDataGlobal, which is resolved from the Unity container on first use, on sign-in and at the
 * start of each dynamic-route or version check. Updating is a chain: the version check queues the
 * download worker, which saves a version record and announces BuildDownloaded. UpdateToNewVersion
 * then either refuses while local data is unsynced or starts the update worker, which archives the
 * database, backs up the binaries and launches external scripts.
 */
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.Prism.Regions;
using Microsoft.AspNet.SignalR.Client;
using TordeLio.OBTARO.BL.AppLevelData;
using TordeLio.OBTARO.BL.Impls;
using TordeLio.OBTARO.BL.Interfaces;
using TordeLio.OBTARO.Common.Utils;
using TordeLio.OBTARO.Common.Requests;
using TordeLio.OBTARO.Common.Responses;
using TordeLio.OBTARO.DataEntities;
using TordeLio.OBTARO.Infrastructure;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Configuration;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Windows;
using Client = Microsoft.AspNet.SignalR.Client;
using Newtonsoft.Json.Linq;

using Telerik.Windows.Data;
using Version = TordeLio.OBTARO.DataEntities.Version;
using TordeLio.OBTARO.Windows.Properties;
using System.Data;
using TordeLio.OBTARO.RestAPI;
using TordeLio.OBTARO.RestAPI.Interfaces;
using ModelExt = TordeLio.OBTARO.Model.ModelExt;
using TordeLio.OBTARO.DAL.Interfaces;
using TordeLio.OBTARO.DAL.Impls;
using Unity;

namespace TordeLio.OBTARO.Windows.ViewModels
{
    /// <summary>
    /// Every bindable property here reports its changes through ViewModelBase.OnPropertyChanged,
    /// passing its own name as a string, so a renamed property must have that string renamed with
    /// it.
    /// </summary>
    public class ShellViewModel : ViewModelBase, IShellViewModel
    {
        private readonly IRegionManager _regionManager;
        private readonly IEventAggregator _eventAggregator;

        private bool isToolbarVisible;

        private bool reloadNotifications;

        private bool hasUnsyncedData;
        private string copyrightText;
        private string viewName;
        private object searchedItem;
        /// <summary>
        /// Shared per-user data; it stays null until a member that needs it resolves it from
        /// containerUnity, and the LoggedIn handler, ExecuteDynamicRouteLogic and
        /// ExecuteAutoUpdateLogicUserDriven replace it with a fresh resolve.
        /// </summary>
        public IFDGData obtaroDataGlobal;
        private readonly IDynamicRouteHelper dynamicRouteHelper; 
        private readonly IPushMessagesHelper pushMessagesHelper; 
        /// <summary>
        /// Used only to resolve IFDGData; the business-layer objects below are created directly in
        /// the constructor.
        /// </summary>
        private readonly IUnityContainer containerUnity;
        private readonly IPushMessagesDAL pushDAL;
        private readonly string installedVersion = ApplyUpdateUtil.GetCurrentAppVersion();
        private readonly AppVersionCheck appVersionCheck = new AppVersionCheck();

        private readonly IVersionManagementBL versionDetailsBL;
        private IRouteManagementBL _routeBL { get; set; }
        private IStopManagementBL _stopBL { get; set; }
        private IStopObjectManagementBL _stopObjectBL { get; set; }
        private IStopObjectEventManagementBL _stopObjectEventBL { get; set; }
        private PushMessagesBL pushBL { get; set; }

        /// <summary>
        /// Runs obtaroPatchFilesDownloader_downloadFiles off the UI thread;
        /// ExecuteAutoUpdateLogicUserDriven checks IsBusy before starting it, so a check that
        /// arrives mid-download does not start a second one.
        /// </summary>
        public BackgroundWorker obtaroPatchFilesDownloader;
        /// <summary>
        /// Runs the apply step once UpdateToNewVersion has found no unsynced data.
        /// </summary>
        public BackgroundWorker obtaroUpdateBackgroundWorker;

        /// <summary>
        /// Ends with a separator, so appending a version string, as downloadDir + installedVersion
        /// does, yields a subfolder rather than a longer folder name.
        /// </summary>
        private string downloadDir;

        /// <summary>
        /// Set by the version check on the caller's thread and read later by both workers, so the
        /// check must run before either worker starts.
        /// </summary>
        private string publishedVersion;
        private string filesUrl = string.Empty;
        /// <summary>
        /// Derived from the last segment of filesUrl during the download and reused by the update
        /// worker, which falls back to a fixed name when it is still blank.
        /// </summary>
        private string fileName;

        private UserInfoBL userInfoBL;
        /// <summary>
        /// Filled by Boolean.TryParse, so a missing or non-boolean setting leaves it false.
        /// </summary>
        private bool IsZipFileDownloadEnabled;

        /// <summary>
        /// Written by RaiseCanExecuteChangedForExceptions and read by ClearFiltersCommand's
        /// CanExecute.
        /// </summary>
        private bool _hasFilters;
        private string _filtersContent;
        /// <summary>
        /// Narrows ErrorsList to these route IDs; null or empty means no narrowing.
        /// </summary>
        public List<long> SelectedRouteIDs;

        /// <summary>
        /// Convert.ToBoolean gives false for a missing setting but throws for text other than true
        /// or false, and as a field initializer that exception would surface from the constructor.
        /// </summary>
        bool dynamicRouteEnabled = Convert.ToBoolean(ConfigurationManager.AppSettings["DynamicRouteEnabled"]);

        /// <summary>
        /// Messenger handlers are matched by token, so a sender has to use exactly the token
        /// strings registered here for its message to arrive.
        /// </summary>
        public ShellViewModel(IUnityContainer container, IRegionManager regionManager, IEventAggregator evAggr)
        {
            _regionManager = regionManager;
            _eventAggregator = evAggr;
            containerUnity = container;
            obtaroPatchFilesDownloader = new BackgroundWorker();
            obtaroPatchFilesDownloader.DoWork += obtaroPatchFilesDownloader_downloadFiles;
            obtaroPatchFilesDownloader.RunWorkerCompleted +=
                obtaroPatchFilesDownloader_downloadComplete;
            // Resource text looked up on this thread from now on follows the user's culture rather
            // than the system one.
            Thread.CurrentThread.CurrentUICulture = new CultureInfo(UserCultureInfo.GetUserCultureInfo());
            // Builds the download folder under the executable's folder, for example <exe
            // folder>\AutoUpdate\.
            this.downloadDir = Path.Combine(ApplyUpdateUtil.GetPathForExe(), "AutoUpdate\\");
            obtaroUpdateBackgroundWorker = new BackgroundWorker();
            obtaroUpdateBackgroundWorker.DoWork += new DoWorkEventHandler(obtaroUpdateBackgroundWorker_DoWork);
            obtaroUpdateBackgroundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(obtaroUpdateBackgroundWorker_RunWorkerCompleted);
            ErrorItemsCommand = new DelegateCommand(() => DisplayErrorItems());
            PreviousErrorCommand = new DelegateCommand(() => GoToPrevError());
            NextErrorCommand = new DelegateCommand(() => GoToNextError());
            // CanExecute also rewrites FiltersContent as a side effect, so each re-query refreshes
            // the filter label together with the button's enabled state.
            ClearFiltersCommand = new DelegateCommand(() => ClearAllFilters(),
                () =>
                {

                    if (_hasFilters)
                    {
                        FiltersContent = Resources.SVM_DispFilterExcTxt;

                        return true;
                    }
                    else
                    {
                        FiltersContent = Resources.SVM_FilterConTxt;
                        return false;

                    }
                });
            // Read before the commands that depend on it can run, since both workers use this
            // flag.
            Boolean.TryParse(ConfigurationManager.AppSettings["IsZipFileDownloadEnabled"], out IsZipFileDownloadEnabled);
            // Item1 is a region name and Item2 the view to show; see Navigate.
            NavigateCommand = new DelegateCommand<Tuple<string, object>>(Navigate);
            CloseCommand = new DelegateCommand(() => { Application.Current.Shutdown(); });
            NewBuildCommand = new DelegateCommand(() =>
            {
                Messenger.Default.Send<String>("ForceSyncData", "ForceSyncData");
            });
            LogoutCommand = new DelegateCommand(() => { Messenger.Default.Send<String>("Logout", "Logout"); });
            PrevObjCommand = new DelegateCommand(() =>
           {
               // Object and stop navigation is forwarded only while the header reads Workspace in
               // any case; ViewName follows the HeaderNameEvent subscription below.
               if (ViewName.Equals("Workspace", StringComparison.CurrentCultureIgnoreCase)) Messenger.Default.Send<string>("PrevObjNavigate", "PrevObjNavigate");
           });
            NextObjCommand = new DelegateCommand(() =>
            {
                if (ViewName.Equals("Workspace", StringComparison.CurrentCultureIgnoreCase)) Messenger.Default.Send<string>("NextObjNavigate", "NextObjNavigate");
            });
            PrevStopCommand = new DelegateCommand(() =>
            {
                if (ViewName.Equals("Workspace", StringComparison.CurrentCultureIgnoreCase)) Messenger.Default.Send<string>("PrevStopNavigate", "PrevStopNavigate");
            });
            NextStopCommand = new DelegateCommand(() =>
            {
                if (ViewName.Equals("Workspace", StringComparison.CurrentCultureIgnoreCase)) Messenger.Default.Send<string>("NextStopNavigate", "NextStopNavigate");
            });
            ActionItemsCommand = new DelegateCommand(() => DisplayActionItems());
            ActionItemChangedCommand = new DelegateCommand<UserNotification>((un) => ChangeModifiedDate(un));
            SavePushMessagesCommand = new DelegateCommand(() => SavePushNotifications());
            // HeaderNameEvent publications set ViewName, which gates every Workspace-only command;
            // the NavigateToWorkspace handler publishes Workspace itself for that reason.
            _eventAggregator.GetEvent<HeaderNameEvent>().Subscribe(a => this.ViewName = a);
            _eventAggregator.GetEvent<UserNameEvent>().Subscribe(a => this.UserName = a);
            // Joins the global composite navigate command, so navigation requested through it
            // anywhere in the app reaches Navigate here.
            ApplicationCommands.NavigateCommand.RegisterCommand(NavigateCommand);
            dynamicRouteHelper = new DynamicRouteHelper();
            pushMessagesHelper = new PushMessagesHelper();
            pushDAL = new PushMessagesDAL();
            userInfoBL = new UserInfoBL();
            versionDetailsBL = new VersionInfoBL();
            _routeBL = new RouteBL();
            _stopBL = new StopBL();
            _stopObjectBL = new StopObjectBL();
            _stopObjectEventBL = new StopObjectEventBL();
            pushBL = new PushMessagesBL();
            CopyrightText = Resources.SVM_VersionTxt + "(" + ConfigurationManager.AppSettings["AppVersion"] + ")";
            // Item1 is a comma-separated list of route IDs and Item2 a team ID, as
            // ExecuteDynamicRouteLogic passes them into the server request.
            Messenger.Default.Register<Tuple<String, Int64>>(this, (a) => ExecuteDynamicRouteLogic(a), "DynamicRouteTrigger");
            Messenger.Default.Register<String>(this, (a) => ExecuteAutoUpdateLogicUserDriven(), "AutoUpdateTrigger");
            Messenger.Default.Register<string>(this, (a) => UpdateToNewVersion(), "UpdateBuild");
            // Each sign-in registers the data of its user; the shell takes that one.
            Messenger.Default.Register<string>(this, (a) => { obtaroDataGlobal = containerUnity.Resolve<IFDGData>(); SetupSignalRPush(); }, "LoggedIn");
            Messenger.Default.Register<string>(this, (a) =>
            {
                // Lets other views set the two shell flags as a pair: busy turns the loader flag
                // off, and idle, below, turns it back on.
                IsBusy = true;
                ShowLoader = false;
            }, "MakeShellBusy");
            Messenger.Default.Register<string>(this, (a) =>
            {
                IsBusy = false;
                ShowLoader = true;
            }, "MakeShellIdle");
            Messenger.Default.Register<string>(this, (a) => ReloadNotifications = true, "ReloadNotifications");
            // Each BuildDownloaded message, including those this class sends itself, is mirrored
            // into IsBuildDownloaded.
            Messenger.Default.Register<bool>(this, (a) => IsBuildDownloaded = a, "BuildDownloaded");
            // Logging out forgets the signed-in user's stored sign-in and session, then shows the login view.
            Messenger.Default.Register<string>(this, (a) =>
            {
                new LoginAuth().Logout((LoginInfo)Application.Current.Properties["loginInfo"]);
                Navigate(new Tuple<string, object>(RegionNames.ContentRegion, new Uri("LoginView", UriKind.Relative)));
            }, "Logout");
            Messenger.Default.Register<string>(this, (a) =>
            {
                // Publishing the header after navigating makes ViewName read Workspace, which
                // enables the Workspace-only commands.
                Navigate(new Tuple<string, object>(RegionNames.ContentRegion, new Uri("WorkspaceView", UriKind.Relative)));
                _eventAggregator.GetEvent<HeaderNameEvent>().Publish("Workspace");
            }, "NavigateToWorkspace");
        }

        /// <summary>
        /// Handles UpdateBuild: the build is applied only when the archive exists, the download
        /// flag is set and nothing local awaits sync; otherwise the user is told why.
        /// </summary>
        private void UpdateToNewVersion()
        {
            // A file that exists while IsBuildDownloaded is false, as during or after a failed
            // download, still takes the failure branch.
            if (File.Exists(ApplyUpdateUtil.GetPathForExe() + "/AutoUpdate/OBTARO.zip") && IsBuildDownloaded)
            {
                Tuple<Int64, Int64, List<string>> unsyncedRecordsCount = GetUnsyncedRecordCount();
                // Item1 is unsynced records plus images and Item2 the count of readings not ready
                // to sync; for example (0,0) applies the update, (4,0) gives the records-to-sync
                // text, (0,2) the ineligible text and (4,2) the combined text.
                if (unsyncedRecordsCount.Item1 == 0 && unsyncedRecordsCount.Item2 == 0)
                {
                    // Dispatcher.Invoke runs the warning on the UI thread and returns only once
                    // that delegate has finished, so the worker starts after the dialog call
                    // returns.
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        IsBusy = true;
                        ShowLoader = false;
                        CustomMessageBoxView.Show(Resources.SVM_AutoupdateBeginWarTxt, Resources.Alert_Btn, MessageBoxButton.OK, Resources.SH_OKBtn, -1, Resources.Cancel_Btn);
                        ShowLoader = true;
                        IsBusy = false;
                    }));
                    obtaroUpdateBackgroundWorker.RunWorkerAsync();
                }
                else
                {
                    String updMsg = String.Empty;

                    if (unsyncedRecordsCount.Item1 == 0 && unsyncedRecordsCount.Item2 != 0)
                        updMsg = Resources.SVM_IneligibleRecWarTxt;
                    else if (unsyncedRecordsCount.Item1 != 0 && unsyncedRecordsCount.Item2 == 0) updMsg = Resources.SVM_RecToSyncTxt;
                    else if (unsyncedRecordsCount.Item1 != 0 && unsyncedRecordsCount.Item2 != 0)
                        updMsg = Resources.SVM_SyncAndUnsyncRecTxt;

                    // Adds a heading, then the dialog below lists the route names from Item3, one
                    // per line.
                    updMsg = updMsg + "\n\n" + Resources.SVM_RoutesListedTxt + "\n";
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        IsBusy = true;
                        ShowLoader = false;
                        CustomMessageBoxView.Show(updMsg + string.Join("\n", unsyncedRecordsCount.Item3),
                        Resources.Alert_Btn, MessageBoxButton.OK, Resources.SH_OKBtn, -1, Resources.Cancel_Btn);
                        ShowLoader = true;
                        IsBusy = false;
                    }));

                }
            }
            else
            {
                // Failure path: broadcasts false, tells the user, forgets the stored version
                // record and reruns the version check so the build can be fetched again.
                Messenger.Default.Send<Boolean>(false, "BuildDownloaded");
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    IsBusy = true;
                    ShowLoader = false;
                    CustomMessageBoxView.Show(Resources.SVM_FailToDownloadTxt, Resources.Alert_Btn, MessageBoxButton.OK, Resources.SH_OKBtn, -1, Resources.Cancel_Btn);
                    ShowLoader = true;
                    IsBusy = false;
                }));
                IsBuildDownloaded = false;
                // The stored record matching the server version is what makes the version check
                // stop early; deleting it lets the check queue a fresh download.
                versionDetailsBL.Delete(null);
                ExecuteAutoUpdateLogicUserDriven();
            }
        }

        /// <summary>
        /// Called by views whose filters change; stores the flag and re-queries CanExecute, which
        /// in turn updates FiltersContent.
        /// </summary>
        public void RaiseCanExecuteChangedForExceptions(Boolean hasfilters)
        {
            _hasFilters = hasfilters;
            ClearFiltersCommand.RaiseCanExecuteChanged();
        }

        public String FiltersContent
        {
            get { return _filtersContent; }
            set { _filtersContent = value; OnPropertyChanged("FiltersContent"); }
        }

        /// <summary>
        /// Order matters: listeners clear their filters first, then the shared string is emptied
        /// and that empty value is saved for the user.
        /// </summary>
        private void ClearAllFilters()
        {

            Messenger.Default.Send<String>("ClearFilters", "ClearFilters");
            obtaroDataGlobal.FilterSettings = string.Empty;
            SaveFilterSettings();
        }

        /// <summary>
        /// Saves the current FilterSettings under the signed-in user's name; obtaroDataGlobal has
        /// to be resolved before this runs.
        /// </summary>
        public void SaveFilterSettings()
        {
            try
            {
                userInfoBL.UpdateFilterSettingsForUser(obtaroDataGlobal.ObjReadings.UserName,
                    obtaroDataGlobal.FilterSettings);
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Opens the push connection only when sign-in has stored a LoginInfo in the application
        /// properties; its SessionID identifies this client to the hub.
        /// </summary>
        void SetupSignalRPush()
        {
            if (Application.Current.Properties["loginInfo"] != null)
            {
                LoginInfo loginInfo = (LoginInfo)Application.Current.Properties["loginInfo"];

                ConnectToHub(loginInfo.SessionID);
            }
        }
        /// <summary>
        /// Moves CurrentError forward through FilteredErrorRecords and broadcasts it as
        /// NavigateToError, but only while the Workspace view is showing.
        /// </summary>
        private void GoToNextError()
        {
            try
            {
                if (obtaroDataGlobal == null)
                {
                    obtaroDataGlobal = containerUnity.Resolve<IFDGData>();
                }


                if (obtaroDataGlobal != null && ViewName.Equals("Workspace", StringComparison.CurrentCultureIgnoreCase))
                {
                    // With nothing selected the first error is taken, which is null when the
                    // filtered list is empty.
                    if (obtaroDataGlobal.CurrentError == null) obtaroDataGlobal.CurrentError = obtaroDataGlobal.FilteredErrorRecords.FirstOrDefault();
                    else
                    {
                        var currentIndex = obtaroDataGlobal.FilteredErrorRecords.IndexOf(obtaroDataGlobal.CurrentError);
                        // ElementAtOrDefault yields null past the end: with three errors and the
                        // current one at index 2, index 3 gives null, and the next press starts
                        // again at index 0; a current item reported at index -1 moves to index 0.
                        var nextError = obtaroDataGlobal.FilteredErrorRecords.ElementAtOrDefault(currentIndex + 1);
                        obtaroDataGlobal.CurrentError = nextError;
                    }
                    // The null reached at either end of the list is broadcast as well.
                    Messenger.Default.Send(obtaroDataGlobal.CurrentError, "NavigateToError");
                }
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Mirror of GoToNextError that steps backwards through the same filtered list.
        /// </summary>
        private void GoToPrevError()
        {
            try
            {
                if (obtaroDataGlobal == null)
                {
                    obtaroDataGlobal = containerUnity.Resolve<IFDGData>();
                }

                if (obtaroDataGlobal != null && ViewName.Equals("Workspace", StringComparison.CurrentCultureIgnoreCase))
                {
                    if (obtaroDataGlobal.CurrentError == null) obtaroDataGlobal.CurrentError = obtaroDataGlobal.FilteredErrorRecords.FirstOrDefault();
                    else
                    {
                        var currentIndex = obtaroDataGlobal.FilteredErrorRecords.IndexOf(obtaroDataGlobal.CurrentError);
                        // From index 0 the lookup of index -1 yields null, so the following press
                        // restarts at the first error, not the last.
                        var prevError = obtaroDataGlobal.FilteredErrorRecords.ElementAtOrDefault(currentIndex - 1);
                        obtaroDataGlobal.CurrentError = prevError;
                    }
                    Messenger.Default.Send(obtaroDataGlobal.CurrentError, "NavigateToError");
                }
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Lets other code force the lazy resolve before reading shared data through this view
        /// model.
        /// </summary>
        public void DeriveOBTARODataInstance()
        {
            if (obtaroDataGlobal == null)
            {
                obtaroDataGlobal = containerUnity.Resolve<IFDGData>();
            }
        }

        /// <summary>
        /// A new view is built on every read, so grouping or sorting applied to an earlier instance
        /// is not carried over.
        /// </summary>
        public QueryableCollectionView ErrorCollectionView
        {
            get
            {
                return new QueryableCollectionView(ErrorsList);
            }
        }

        public IEnumerable<ErrorReading> ErrorsList
        {
            get
            {
                if (obtaroDataGlobal == null)
                {
                    obtaroDataGlobal = containerUnity.Resolve<IFDGData>();
                }

                // For example, SelectedRouteIDs of 5 and 7 keeps only errors on those two routes;
                // null or empty returns ErrorRecords as is, which can itself be null.
                if (SelectedRouteIDs != null && SelectedRouteIDs.Count > 0)
                {
                    if (obtaroDataGlobal.ErrorRecords != null)
                    {
                        // Where is deferred, so the result reflects the contents of ErrorRecords
                        // and SelectedRouteIDs at the time it is enumerated.
                        return obtaroDataGlobal.ErrorRecords.Where(x => SelectedRouteIDs.Contains(x.RouteID.Value));
                    }
                    else
                        return new ObservableCollection<ErrorReading>();
                }
                else
                    return obtaroDataGlobal.ErrorRecords;
            }
            set
            {
                if (obtaroDataGlobal == null)
                {
                    obtaroDataGlobal = containerUnity.Resolve<IFDGData>();
                }

                // Copies the value into a new ObservableCollection that replaces the shared list
                // seen by every holder of IFDGData; a null value makes the constructor throw
                // ArgumentNullException.
                obtaroDataGlobal.ErrorRecords = new ObservableCollection<ErrorReading>(value);
                OnPropertyChanged("ErrorsList");
            }
        }

        private void DisplayErrorItems()
        {
            if (obtaroDataGlobal == null)
            {
                obtaroDataGlobal = containerUnity.Resolve<IFDGData>();
            }

            // Sends the IDs of restored routes whose IsSelected holds any value, true or false, to
            // the error items listener.
            if (obtaroDataGlobal != null && ViewName.Equals("Workspace", StringComparison.CurrentCultureIgnoreCase)) Messenger.Default.Send<List<Int64>>(obtaroDataGlobal.LocalRoutes.Where(a => a.IsSelected.HasValue && a.LastRestoreDate.HasValue).Select(x => x.RouteID.Value).ToList(), "ErrorItemsClicked");
        }

        private void ChangeModifiedDate(UserNotification un)
        {
        }

        /// <summary>
        /// Delete runs before CreateMany so the store ends up holding the current active list; then
        /// the action items panel is told to close.
        /// </summary>
        private void SavePushNotifications()
        {
            pushDAL.Delete();
            pushDAL.CreateMany(ActiveActionItems);
            Messenger.Default.Send<String>("CloseActions", "CloseActionItems");
        }

        public Boolean HasUnsyncedData
        {
            get
            {
                return hasUnsyncedData;
            }
            set
            {
                hasUnsyncedData = value;
                OnPropertyChanged("HasUnsyncedData");
            }
        }

        /// <summary>
        /// Reading this list also recomputes ActiveActionItemsCount, so a binding that reads it
        /// refreshes the badge count.
        /// </summary>
        public ObservableCollection<UserNotification> ActiveActionItems
        {
            get
            {
                if (obtaroDataGlobal == null)
                {
                    obtaroDataGlobal = containerUnity.Resolve<IFDGData>();
                }
                ActiveActionItemsCount = obtaroDataGlobal.ActiveActionItems.Count.ToString();
                return obtaroDataGlobal.ActiveActionItems;
            }
        }

        private string _activeActionItemsCount;

        /// <summary>
        /// A null or blank count, as before the list is first read, shows as "0".
        /// </summary>
        public string ActiveActionItemsCount
        {
            get
            {
                if (String.IsNullOrWhiteSpace(_activeActionItemsCount))
                    return "0";
                else
                    return _activeActionItemsCount;
            }
            set { _activeActionItemsCount = value; OnPropertyChanged("ActiveActionItemsCount"); }
        }

        public ObservableCollection<UserNotification> DismissedActionItems
        {
            get
            {
                if (obtaroDataGlobal == null)
                {
                    obtaroDataGlobal = containerUnity.Resolve<IFDGData>();
                }

                return obtaroDataGlobal.DismissedActionItems;
            }
        }

        /// <summary>
        /// Builds a SignalR hub connection for the session, reconnects it when a live connection
        /// drops, and routes admin messages into the action items.
        /// </summary>
        private void ConnectToHub(String sessionID)
        {
            // The two settings are joined as is, so one of them has to supply the separating
            // slash.
            String url = ConfigurationManager.AppSettings["RestAPIBaseURL"] +
                         ConfigurationManager.AppSettings["VirtualRestPath"];

            Dictionary<String, String> querystring = new Dictionary<String, String>();

            // The session ID travels in the query string under the key sssid.
            querystring.Add("sssid", sessionID);

            Client.HubConnection connection = new Client.HubConnection(url, querystring);

            Client.IHubProxy _hub = connection.CreateHubProxy("NotificationHub");

            // Start returns a task that is not waited on here; the handlers below are attached to
            // the proxy afterwards.
            connection.Start();

            connection.StateChanged += (change) =>
            {
                // A start that fails goes from Connecting to Disconnected as well; only a connection that was up opens again.
                if (change.NewState == Client.ConnectionState.Disconnected && change.OldState != Client.ConnectionState.Connecting)
                    ConnectToHub(sessionID);
            };

            //Register to receive notifications from server
            _hub.On("ReceiveMessage", (message) =>
            {
                // The payload is a JSON object; receipt is acknowledged to the hub with its
                // AlertHistoryID before it is turned into a notification.
                JObject ntResp = (JObject)message;

                _hub.Invoke("AcknowledgeNotification", ntResp["AlertHistoryID"]);

                // Any date for which GetValue yields DateTime.MinValue falls back to the current
                // local time; other dates are converted to local time, so a payload without rcon
                // gets ReceivedOn set to now.
                UserNotification un = new UserNotification()
                {
                    MessageID = JsonStaticHelpers.GetValue<Int64>(ntResp, "AlertHistoryID"),
                    AlertTypeName = JsonStaticHelpers.GetValue<String>(ntResp, "AlertTypeName"),
                    RouteID = JsonStaticHelpers.GetValue<Int64>(ntResp, "rutid"),
                    StopID = JsonStaticHelpers.GetValue<Int64>(ntResp, "stpid"),
                    StopObjectID = JsonStaticHelpers.GetValue<Int64>(ntResp, "objid"),
                    StopObjectTypeID = JsonStaticHelpers.GetValue<Int64>(ntResp, "obtid"),
                    PriorityID = JsonStaticHelpers.GetValue<Int64>(ntResp, "priid"),
                    IsSeen = JsonStaticHelpers.GetValue<Int64>(ntResp, "IsDismissed"),
                    IsDismissed = JsonStaticHelpers.GetValue<Int64>(ntResp, "IsDismissed"),
                    Message = JsonStaticHelpers.GetValue<String>(ntResp, "Text"),
                    ReturnMessage = JsonStaticHelpers.GetValue<String>(ntResp, "Response"),
                    XID = JsonStaticHelpers.GetValue<Int64>(ntResp, "xid"),
                    ToUser = JsonStaticHelpers.GetValue<Int64>(ntResp, "uid"),
                    FromUser = JsonStaticHelpers.GetValue<Int64>(ntResp, "crby"),
                    ReceivedOn = (JsonStaticHelpers.GetValue<DateTime>(ntResp, "rcon").Equals(DateTime.MinValue) == false) ? JsonStaticHelpers.GetValue<DateTime>(ntResp, "rcon").ToLocalTime() : DateTime.Now,
                    CreatedOn = (JsonStaticHelpers.GetValue<DateTime>(ntResp, "cron").Equals(DateTime.MinValue) == false) ? JsonStaticHelpers.GetValue<DateTime>(ntResp, "cron").ToLocalTime() : DateTime.Now,
                    ModifiedOn = (JsonStaticHelpers.GetValue<DateTime>(ntResp, "mdon").Equals(DateTime.MinValue) == false) ? JsonStaticHelpers.GetValue<DateTime>(ntResp, "mdon").ToLocalTime() : DateTime.Now
                };

                String msgText = un.Message;

                // BeginInvoke queues the UI work without blocking the hub's thread; after the
                // dialog the item goes in at index 0, newest first, the count is refreshed and the
                // item is saved.
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    IsBusy = true;
                    ShowLoader = false;
                    CustomMessageBoxView.Show(msgText, Resources.SVM_MsgFromAdminTxt, MessageBoxButton.OKCancel, Resources.SH_OKBtn, -1, Resources.Cancel_Btn);
                    IsBusy = false;
                    ShowLoader = true;
                    obtaroDataGlobal.ActiveActionItems.Insert(0, un);
                    ActiveActionItemsCount = obtaroDataGlobal.ActiveActionItems.Count.ToString();
                    pushBL.Create(un);
                }));
            });

            //Register to receive Dynamic route notifications from server
            if (dynamicRouteEnabled)
            {
                // Event notifications show their raw text; this handler exists only when the
                // setting was on at the time of connecting.
                _hub.On("ReceiveEvents", (message) =>
                {
                    Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        IsBusy = true;
                        ShowLoader = false;
                        CustomMessageBoxView.Show(message.ToString(), Resources.SVM_MsgFromAdminTxt, MessageBoxButton.OKCancel, customBtnText: Resources.SH_OKBtn, cancelBtnText: Resources.Cancel_Btn);
                        IsBusy = false;
                        ShowLoader = true;
                    }));
                });
            }
        }

        private void DisplayActionItems()
        {
            if (!String.IsNullOrWhiteSpace(ViewName))
                Messenger.Default.Send<String>("ActionItemsClicked", "ActionItemsClicked");
        }

        private void UpdateDynamicRoutes(IEnumerable<Int64> changedRouteIDs, IEnumerable<StopObjectEvent> newEvents)
        {
            List<String> changedRouteNames = null;

            if (!Monitor.TryEnter(_dynamiclocker))
                return;

            try
            {
                changedRouteNames = new List<String>();

                List<Int64> addedRtIDs = new List<Int64>();

                foreach (Int64 rtID in changedRouteIDs)
                {
                    if (rtID != -1 && addedRtIDs.IndexOf(rtID) < 0)
                    {
                        IEnumerable<StopObjectEvent> eventsForRT = newEvents.Where(x => x.RouteID.Value.Equals(rtID));
                        addedRtIDs.Add(rtID);
                        Route rt = obtaroDataGlobal.LocalRoutes.FirstOrDefault(x => x.RouteID.Value.Equals(rtID));
                        changedRouteNames.Add(rt.RouteName);
                        rt.EventsCount = eventsForRT.Count();
                        _routeBL.Update(rt);
                        IEnumerable<Stop> stpsForRT = obtaroDataGlobal.LocalStops.Where(x => x.RouteID.Value.Equals(rtID));
                        foreach (Stop stp in stpsForRT)
                        {
                            stp.EventsCount = newEvents.Where(x => x.StopID.Value.Equals(stp.StopID.Value)).Count();
                        }
                        _stopBL.Update(stpsForRT);
                    }
                }
                if (addedRtIDs.Count > 0)
                {
                    Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        IsBusy = true;
                        ShowLoader = false;
                        CustomMessageBoxView.Show(Resources.SVM_EventsUpdatesForRtTxt + String.Join(",", changedRouteNames.ToArray()), Resources.Alert_Btn, MessageBoxButton.OKCancel,
                                        Resources.SH_OKBtn, -1, Resources.Cancel_Btn);
                        IsBusy = false;
                        ShowLoader = true;
                    }));
                    Messenger.Default.Send<String>("UpdateDynamicRoute", "UpdateDynamicRoute");
                    Messenger.Default.Send<String>("PushUpdateDynamicRoute", "PushUpdateDynamicRoute");
                }
            }
            catch (Exception ex)
            {
                Logger.Log("Exception in updating dynamic routing events -->", EventLogEntryType.Information, ex);
            }
            finally
            {
                Monitor.Exit(_dynamiclocker);
            }
        }

        Object _pushlocker = new Object();

        Object _dynamiclocker = new Object();

        /// <summary>
        /// Handles DynamicRouteTrigger: fetches route details from the server and rewrites the
        /// local stops, objects and events of each route whose server time is not older than the
        /// last one applied.
        /// </summary>
        private void ExecuteDynamicRouteLogic(Tuple<String, Int64> requestDetails)
        {
            // TryEnter does not wait, so a trigger from another thread while a run holds the lock
            // is dropped rather than queued.
            if (!Monitor.TryEnter(_dynamiclocker))
                return;
            try
            {
                Boolean isOnline = CheckInternetAccess.IsAvailableNetworkActive();

                // Re-resolves the shared data on each run instead of reusing the stored instance.
                obtaroDataGlobal = containerUnity.Resolve<IFDGData>();

                if (isOnline && obtaroDataGlobal != null && obtaroDataGlobal.LocalRoutes != null && obtaroDataGlobal.LocalRoutes.Count > 0)
                {
                    //Load dynamic routes
                    List<Int64> changedRouteIDs = new List<Int64>();

                    List<ModelExt.Route> changedRoutes = new List<ModelExt.Route>();

                    // Finds the user's ID by matching UsersList values against UserName, ignoring
                    // case.
                    Int32 UserID = obtaroDataGlobal.ObjReadings.UsersList.FirstOrDefault(a => a.Value.ToString().Equals(obtaroDataGlobal.ObjReadings.UserName, StringComparison.CurrentCultureIgnoreCase)).Key;
                    // Asks for today's details for the routes in Item1 and the team in Item2.
                    var request = new DynamicRouteRequest() { UserID = UserID, DynamicRouteForDate = DateTime.Now, RouteIDsCSV = requestDetails.Item1, teamId = requestDetails.Item2 };
                    var dynamicRouteDetails = dynamicRouteHelper.GetDynamicRouteDetails(request);
                    if (dynamicRouteDetails.Success)
                    {
                        foreach (ModelExt.Route dynRt in dynamicRouteDetails.Result.Routes)
                        {
                            //If last updated date is LATER than the latest updated datetime of the route stored locally
                            if (!obtaroDataGlobal.RouteLastUpdatedDict.ContainsKey(dynRt.RouteID.Value))
                            {
                                // First time a route is seen this session its baseline is seeded:
                                // the local LastModifiedOn if the route was restored and has one,
                                // otherwise DateTime.MinValue so any server version applies.
                                Nullable<DateTime> lastRestoreDt = obtaroDataGlobal.LocalRoutes.FirstOrDefault(a => a.RouteID.Value.Equals(dynRt.RouteID.Value)).LastRestoreDate;
                                Nullable<DateTime> lastModifiedOn = obtaroDataGlobal.LocalRoutes.FirstOrDefault(a => a.RouteID.Value.Equals(dynRt.RouteID.Value)).LastModifiedOn;

                                if (lastRestoreDt.HasValue && lastModifiedOn.HasValue)
                                    obtaroDataGlobal.RouteLastUpdatedDict[dynRt.RouteID.Value] = lastModifiedOn.Value;
                                else
                                    obtaroDataGlobal.RouteLastUpdatedDict[dynRt.RouteID.Value] = DateTime.MinValue;
                            }
                            // A comparison of zero or more means equal times are applied again:
                            // with a baseline of 10:00 a server time of 10:00 is applied and 09:59
                            // is skipped.
                            if (DateTime.Compare(dynRt.LastModifiedOn.Value, obtaroDataGlobal.RouteLastUpdatedDict[dynRt.RouteID.Value]) >= 0)
                            {
                                // The route's existing events are deleted first so that creating
                                // the new ones below does not leave duplicates.
                                _stopObjectEventBL.DeleteAll(new RequestContext() { RouteID = dynRt.RouteID });

                                dynamicRouteHelper.UpdateStops(dynRt.StopsList, _stopBL);

                                List<ModelExt.StopObject> stopObjectsForRoute = new List<ModelExt.StopObject>();
                                List<ModelExt.StopObjectEvent> eventsForRoute = new List<ModelExt.StopObjectEvent>();

                                // Flattens stops into their objects and objects into their events
                                // so each kind can be saved in one call.
                                foreach (ModelExt.Stop stopObj in dynRt.StopsList)
                                {
                                    stopObjectsForRoute.AddRange(stopObj.StopObjectList);

                                    foreach (ModelExt.StopObject sObj in stopObj.StopObjectList)
                                    {
                                        eventsForRoute.AddRange(sObj.EventList);
                                    }
                                }
                                dynamicRouteHelper.UpdateStopObjects(stopObjectsForRoute, _stopObjectBL);

                                dynamicRouteHelper.CreateStopObjectEvents(eventsForRoute, _stopObjectEventBL);

                                // Advances the baseline to the server's time, so the next trigger
                                // applies this route again only if the server reports the same
                                // time or a later one.
                                obtaroDataGlobal.RouteLastUpdatedDict[dynRt.RouteID.Value] = dynRt.LastModifiedOn.Value;
                                changedRouteIDs.Add(dynRt.RouteID.Value);
                                // Restore time and team are stamped on the route before all
                                // changed routes are saved together.
                                dynRt.LastRestoreDateTime = DateTime.Now;
                                dynRt.TeamID = requestDetails.Item2;
                                changedRoutes.Add(dynRt);
                            }
                        }
                        // Called even when no route changed, in which case the list is empty.
                        dynamicRouteHelper.UpdateRoutes(changedRoutes, _routeBL);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Log("Exception in executing dynamic routing -->", EventLogEntryType.Information, ex);
            }
            finally
            {
                // The lock is released first and DynamicRouteHappened is sent even after an
                // exception; a run dropped at TryEnter returns before the try, so it sends
                // nothing.
                Monitor.Exit(_dynamiclocker);
                Messenger.Default.Send("DynamicRouteHappened", "DynamicRouteHappened");
            }
        }

        /// <summary>
        /// Decides whether a newer build should be downloaded, or, offline, whether a stored one
        /// counts as downloaded.
        /// </summary>
        private void ExecuteAutoUpdateLogicUserDriven()
        {
            try
            {
                Boolean isOnline = CheckInternetAccess.IsAvailableNetworkActive();
                obtaroDataGlobal = containerUnity.Resolve<IFDGData>();
                OBTAROApiResult<Version> verDetailResult = versionDetailsBL.GetEntityFromDB();

                // Offline, a stored version record alone is treated as a downloaded build; with no
                // record nothing is announced.
                if (!isOnline)
                {
                    if (verDetailResult.Success)
                    {
                        Messenger.Default.Send<Boolean>(true, "BuildDownloaded");
                    }
                }
                else
                {
                    Version verDetailDB = new Version();

                    if (obtaroDataGlobal != null)
                    {
                        // Parsing throws for a malformed version string, which the catch below
                        // logs.
                        System.Version clientVersion = new System.Version(installedVersion);

                        // Expects the keys version and url; a missing key throws and is logged by
                        // the catch.
                        IDictionary<string, object> latestVersionResult = appVersionCheck.GetLatestVersionDetails();

                        publishedVersion = (String)latestVersionResult["version"];
                        filesUrl = (String)latestVersionResult["url"];

                        if (String.IsNullOrWhiteSpace(publishedVersion) || String.IsNullOrWhiteSpace(filesUrl))
                        {
                            Logger.Log("Version Number or FilesURL is wrongly configured in the server", EventLogEntryType.Information);
                            return;
                        }

                        System.Version serverVersion = new System.Version(publishedVersion);
                        Int32 versionCompared = serverVersion.CompareTo(clientVersion);
                        if (verDetailResult.Success && serverVersion.CompareTo(new System.Version(verDetailResult.Result.BuildVersion)) == 0)
                        {
                            return;
                        }
                        else
                        {
                            // The new record starts at zero warnings with the notify time set to
                            // now; the worker saves it only after its file has downloaded.
                            if (versionCompared > 0) { verDetailDB = new Version() { BuildVersion = publishedVersion, DownloadURL = filesUrl, UpdateNotifyTime = DateTime.Now, WarningCount = 0 }; }
                            else
                            {
                                Logger.Log("App version not updated in the database. - dbVersion = " + serverVersion + ", userVersion = " + clientVersion, EventLogEntryType.Information);
                                return;
                            }
                        }
                        // A check arriving while a download runs does not start the worker again.
                        if (!obtaroPatchFilesDownloader.IsBusy)
                            obtaroPatchFilesDownloader.RunWorkerAsync(verDetailDB);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Log(ex.ToString(), EventLogEntryType.Information);
            }
        }

        public Boolean IsToolbarVisible
        {
            get
            {
                return isToolbarVisible;
            }
            set
            {
                isToolbarVisible = value;
                OnPropertyChanged("IsToolbarVisible");
            }
        }

        public Boolean ReloadNotifications
        {
            get
            {
                return reloadNotifications;
            }
            set
            {
                reloadNotifications = value;
                OnPropertyChanged("ReloadNotifications");

            }
        }

        private string userName;

        public string UserName
        {
            get
            {
                return this.userName;
            }
            set
            {
                this.userName = value;
                OnPropertyChanged("UserName");
            }
        }

        Boolean isBuildDownloaded;

        /// <summary>
        /// Gates UpdateToNewVersion: cleared when a download starts or fails and set once the
        /// version record is saved.
        /// </summary>
        public Boolean IsBuildDownloaded
        {
            get
            {
                return isBuildDownloaded;
            }
            set
            {
                isBuildDownloaded = value;
                OnPropertyChanged("IsBuildDownloaded");
            }
        }

        public String CopyrightText
        {
            get
            {
                return copyrightText;
            }
            set
            {
                copyrightText = value;
                OnPropertyChanged("CopyrightText");
            }
        }

        public String ViewName
        {
            get { return viewName; }
            set
            {
                viewName = value;
                OnPropertyChanged("ViewName");
            }
        }

        public Object SearchedItem
        {
            get { return searchedItem; }
        }

        public DelegateCommand<Tuple<String, Object>> NavigateCommand { get; private set; }
        public DelegateCommand CloseCommand { get; set; }
        public DelegateCommand NewBuildCommand { get; set; }
        public DelegateCommand LogoutCommand { get; set; }

        Boolean _actionItemsScreenVisible;
        public Boolean ActionItemsScreenVisible
        {
            get { return _actionItemsScreenVisible; }
            set { _actionItemsScreenVisible = value; OnPropertyChanged("ActionItemsScreenVisible"); }
        }

        public DelegateCommand ActionItemsCommand { get; set; }

        public DelegateCommand ErrorItemsCommand { get; set; }
        public DelegateCommand PreviousErrorCommand { get; set; }
        public DelegateCommand NextErrorCommand { get; set; }

        public DelegateCommand<UserNotification> ActionItemChangedCommand { get; set; }
        public DelegateCommand SavePushMessagesCommand { get; set; }
        public DelegateCommand ClearFiltersCommand { get; set; }

        public DelegateCommand PrevObjCommand { get; set; }
        public DelegateCommand NextObjCommand { get; set; }
        public DelegateCommand PrevStopCommand { get; set; }
        public DelegateCommand NextStopCommand { get; set; }

        Boolean _isBusy = false;
        /// <summary>
        /// IsBusy and ShowLoader notify only on a real change, so setting the same value twice
        /// raises nothing.
        /// </summary>
        public bool IsBusy
        {
            get { return _isBusy; }
            set { if (_isBusy != value) { _isBusy = value; OnPropertyChanged("IsBusy"); } }
        }
        Boolean _showLoader = true;
        public bool ShowLoader
        {
            get { return _showLoader; }
            set { if (_showLoader != value) { _showLoader = value; OnPropertyChanged("ShowLoader"); } }
        }
        /// <summary>
        /// Any target whose text contains "login" in any case hides the toolbar; every other target
        /// shows it.
        /// </summary>
        public void Navigate(Tuple<string, object> navigatePath)
        {
            if (navigatePath.Item2.ToString().ToUpper().Contains("LOGIN"))
            {
                IsToolbarVisible = false;
            }
            else
            {
                if (!IsToolbarVisible)
                    IsToolbarVisible = true;
            }


            // The region manager receives the target as a string, so a relative Uri such as
            // WorkspaceView is passed by its text.
            if (navigatePath.Item2 != null)
                _regionManager.RequestNavigate(navigatePath.Item1, navigatePath.Item2.ToString(),
                                                 NavigationComplete);
        }

        private void NavigationComplete(NavigationResult result)
        {
        }

        /// <summary>
        /// Totals unsynced work across restored routes and returns (records plus images, bad
        /// records, names of routes with any of them).
        /// </summary>
        private Tuple<Int64, Int64, List<string>> GetUnsyncedRecordCount()
        {
            IReadingTypeManagementBL _readingTypeBL = new ReadingTypeBL();
            Int64 unsyncedRecordsCount = 0;
            Int64 unsyncedImageCount = 0;
            List<UnsyncedRecordDetails> readings = new List<UnsyncedRecordDetails>();
            List<String> unsyncedRoutesList = new List<String>();
            //Get Unsynced Records Count
            foreach (Route rt in obtaroDataGlobal.LocalRoutes)
            {
                // Routes never restored are skipped entirely.
                if (rt.LastRestoreDate.HasValue)
                {
                    var readingRequestcontext = new RequestContext() { Mode = "Count", RouteID = rt.RouteID };
                    Object obj = _readingTypeBL.GetUnSyncedRecordCount(readingRequestcontext).Result;

                    // For example, route A with 3 unsynced records and 1 image and route B with
                    // none give Item1 = 4.
                    unsyncedRecordsCount = unsyncedRecordsCount + Convert.ToInt64(obj);

                    readingRequestcontext = new RequestContext() { Mode = "Count", RouteID = rt.RouteID };
                    Int64 routeImageCount = Convert.ToInt64(_readingTypeBL.GetUnSyncedImageCount(readingRequestcontext).Result);
                    unsyncedImageCount = unsyncedImageCount + routeImageCount;

                    readingRequestcontext = new RequestContext() { Mode = "NoSync", RouteID = rt.RouteID };
                    List<UnsyncedReadingDetails> readingsNoSync = _readingTypeBL.GetNotReadyForSyncCount(readingRequestcontext).Result;

                    if (readingsNoSync.Count > 0)
                    {
                        foreach (var rd in readingsNoSync)
                        {
                            foreach (var br in rd.BadRecords)
                            {
                                readings.Add(new UnsyncedRecordDetails()
                                {
                                    Details = rd.ReadingType,
                                    ReadingDate = br.ReadingDate,
                                    RouteName = br.RouteName,
                                    StopName = br.StopName,
                                    StopObjectName = br.StopObjectName
                                });
                            }
                        }
                    }
                    // A route is listed if any of its three counts is above zero.
                    if (Convert.ToInt64(obj) > 0 || routeImageCount > 0 || readingsNoSync.Count > 0)
                    {
                        unsyncedRoutesList.Add(rt.RouteName.ToString());
                    }
                    // The first two logged numbers are running totals over the routes so far; the
                    // invalid count is this route's alone.
                    Logger.Log(String.Format("Unsynced Records - {0}, Unsynced Images - {1}, Invalid Records - {2}, routeName - {3}", unsyncedRecordsCount, unsyncedImageCount, readingsNoSync.Count, rt.RouteName), EventLogEntryType.Information);
                }
            }
            // Item2 counts each bad record after flattening, so one reading type holding two bad
            // records adds 2.
            return new Tuple<Int64, Int64, List<string>>((unsyncedRecordsCount + unsyncedImageCount), readings.Count, unsyncedRoutesList);
        }

        #region BUILD DOWNLOAD TASK METHODS
        /// <summary>
        /// Runs on the worker thread, with the version record built by the check as its argument.
        /// </summary>
        private void obtaroPatchFilesDownloader_downloadFiles(object sender, DoWorkEventArgs e)
        {
            Logger.Log("Downloading new build files.", EventLogEntryType.Information);
            // Cleared first so UpdateToNewVersion cannot apply a file that is still being written.
            IsBuildDownloaded = false;
            WebClient wc = new WebClient();
            try
            {
                if (!Directory.Exists(downloadDir)) Directory.CreateDirectory(downloadDir);

                // Takes the text after the last slash, so a URL ending in builds/OBTARO.zip gives
                // OBTARO.zip; with no slash LastIndexOf returns -1 and the whole URL is kept.
                fileName = filesUrl.Substring(filesUrl.LastIndexOf("/") + 1);
                // Both branches fetch the same file to the same path; the zip setting only adds
                // logging here and matters later in the update worker.
                if (IsZipFileDownloadEnabled)
                {
                    string FilePath = Path.Combine(downloadDir, fileName);
                    Logger.Log(FilePath, EventLogEntryType.Information);
                    Logger.Log(filesUrl, EventLogEntryType.Information);
                    // A browser-style User-Agent header is sent with the request.
                    wc.Headers.Add(@"User-Agent: Mozilla/5.0 (Windows NT 6.1; Win64; x64) AppleWebKit/537.36 (KHTML, like Gecko) Chrome/46.0.2490.33 Safari/537.36");
                    wc.DownloadFile(filesUrl, FilePath);
                }
                else
                {
                    wc.Headers.Add(@"User-Agent: Mozilla/5.0 (Windows NT 6.1; Win64; x64) AppleWebKit/537.36 (KHTML, like Gecko) Chrome/46.0.2490.33 Safari/537.36");
                    wc.DownloadFile(filesUrl, Path.Combine(downloadDir, fileName));
                }

                var verDetailDB = (Version)e.Argument;
                // The stored record is replaced only after the download succeeds, so a saved
                // record refers to a file on disk.
                versionDetailsBL.Delete(null);
                versionDetailsBL.Create(verDetailDB);
                Messenger.Default.Send<Boolean>(true, "BuildDownloaded");
                IsBuildDownloaded = true;
            }
            catch (Exception ex)
            {
                Logger.Log("Build download failed", EventLogEntryType.Information);
                Logger.Log(ex.ToString(), EventLogEntryType.Information);
                // The error dialog has to run on the UI thread, hence Invoke from the worker.
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    IsBusy = true;
                    ShowLoader = false;
                    CustomMessageBoxView.Show(Resources.SVM_FailToDownloadTxt, Resources.Alert_Btn, MessageBoxButton.OKCancel, Resources.SH_OKBtn, -1, Resources.Cancel_Btn);
                    ShowLoader = true;
                    IsBusy = false;
                }));
                IsBuildDownloaded = false;
            }
        }

        private void obtaroPatchFilesDownloader_downloadComplete(object sender, RunWorkerCompletedEventArgs e)
        {

        }

        /// <summary>
        /// Applies the update: archives the database, backs up the current binaries, writes a batch
        /// script and starts the hosts that run it.
        /// </summary>
        private void obtaroUpdateBackgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            string currentDir = ApplyUpdateUtil.GetPathForExe();

            // The database is archived before any files are touched.
            ApplyUpdateUtil.ArchiveDB(currentDir, installedVersion);

            if (ApplyUpdateUtil.CopyDllFiles(currentDir, downloadDir + installedVersion, true))
            {
                if (String.IsNullOrWhiteSpace(fileName)) fileName = "OBTARO.Zip";
                // Passes the new-build folder, install folder, backup folder, archive name, zip
                // flag and download root to the script builder.
                String batPath = ApplyUpdateUtil.CreateBatFile(downloadDir + publishedVersion, currentDir, downloadDir + installedVersion, fileName, IsZipFileDownloadEnabled, downloadDir);

                // An empty path means no script was produced, which leads to the reset branch
                // below.
                if (batPath != "")
                {
                    String vbsPath = batPath.Substring(0, batPath.Length - 3) + "vbs";
                    String hTAPath = batPath.Substring(0, batPath.Length - 3) + "hta";

                    Process mshtaProcess = new Process();
                    ProcessStartInfo mshtaInfo = new ProcessStartInfo();
                    mshtaInfo.UseShellExecute = false;
                    mshtaInfo.RedirectStandardOutput = true;
                    mshtaInfo.CreateNoWindow = true;
                    mshtaInfo.FileName = @"mshta.exe";
                    // mshta shows the HTA file, whose path is quoted so spaces survive.
                    mshtaInfo.Arguments = "\"" + hTAPath + "\" ";
                    mshtaProcess.StartInfo = mshtaInfo;
                    mshtaProcess.Start();

                    Process script = new Process();
                    ProcessStartInfo scriptInfo = new ProcessStartInfo();
                    scriptInfo.UseShellExecute = false;
                    scriptInfo.RedirectStandardOutput = true;
                    scriptInfo.FileName = @"wscript.exe";
                    // wscript runs the VBScript with the batch path as its argument, both quoted
                    // for paths with spaces.
                    scriptInfo.Arguments = "\"" + vbsPath + "\"" + " \"" + batPath + "\"";
                    scriptInfo.WindowStyle = ProcessWindowStyle.Normal;
                    scriptInfo.CreateNoWindow = true;
                    scriptInfo.UseShellExecute = false;
                    script.StartInfo = scriptInfo;
                    script.Start();
                }
                else
                {
                    // In zip mode the unpacked new-build folder is removed; then flags and the
                    // stored record are reset and the version check runs again.
                    if (IsZipFileDownloadEnabled && Directory.Exists(downloadDir + publishedVersion)) Directory.Delete(downloadDir + publishedVersion, true);
                    Messenger.Default.Send<Boolean>(false, "BuildDownloaded");
                    Application.Current.Dispatcher.Invoke(new Action(() => { IsBusy = true; ShowLoader = false; CustomMessageBoxView.Show(Resources.SVM_AutoupgradeFilesMissTxt, Resources.Alert_Btn, MessageBoxButton.OKCancel, Resources.SH_OKBtn, -1, Resources.Cancel_Btn); ShowLoader = true; IsBusy = false; }));
                    IsBuildDownloaded = false;
                    versionDetailsBL.Delete(null);
                    ExecuteAutoUpdateLogicUserDriven();
                }
            }
        }
        private void obtaroUpdateBackgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {

        }
        #endregion
    }
}
