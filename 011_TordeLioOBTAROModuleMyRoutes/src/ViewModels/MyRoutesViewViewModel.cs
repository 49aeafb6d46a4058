/*
 * Drives the route-selection screen: it loads the signed-in user's routes, teams and notifications
 * into the shared IFDGData store and tracks which routes are selected. Two BackgroundWorkers run
 * the long jobs. Restore pulls route, stop, object, reading and image data into the local
 * database. Sync counts pending data on the worker, then prompts and uploads on the UI dispatcher.
 * Changes to the selection, start day and day count recompute whether the workspace may open and
 * broadcast that through Messenger tokens, and navigation callbacks reload everything when a new
 * sign-in registers a different IFDGData instance.
 */
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Regions;
using Unity;
using TordeLio.OBTARO.BL.AppLevelData;
using TordeLio.OBTARO.BL.Impls;
using TordeLio.OBTARO.BL.Interfaces;
using TordeLio.OBTARO.BL.StopTotals;
using TordeLio.OBTARO.BL.Utils;
using TordeLio.OBTARO.Common.Requests;
using TordeLio.OBTARO.Common.Responses;
using TordeLio.OBTARO.Common.Utils;
using TordeLio.OBTARO.DataEntities;
using TordeLio.OBTARO.Infrastructure;
using TordeLio.OBTARO.Model.ModelExt;
using TordeLio.OBTARO.RestAPI;
using TordeLio.OBTARO.RestAPI.CommonUtils;
using TordeLio.OBTARO.RestAPI.Interfaces;
using TordeLio.OBTAROModule.MyRoutes.Properties;
using TordeLio.OBTAROModule.MyRoutes.Views;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Configuration;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Route = TordeLio.OBTARO.DataEntities.Route;
using StopObjectEvent = TordeLio.OBTARO.DataEntities.StopObjectEvent;
using StopObject = TordeLio.OBTARO.DataEntities.StopObject;

namespace TordeLio.OBTAROModule.MyRoutes.ViewModels
{
    /// <summary>
    /// Prism calls the INavigationAware members, and KeepAlive returning false lets the region drop
    /// the view. The INotifyCollectionChanged event is raised only through OnCollectionChanged.
    /// </summary>
    public class MyRoutesViewViewModel : ViewModelBase, IMyRoutesViewViewModel, INotifyCollectionChanged, INavigationAware, IRegionMemberLifetime
    {
        #region Properties

        #region Protected Properties

        /// <summary>
        /// Resolved from the container as RouteBL, the same concrete type as _routeBL.
        /// </summary>
        private IRouteManagementBL _routeManagementBL { get; set; }

        /// <summary>
        /// Route persistence used here for partial updates, full saves after each route's sync,
        /// metadata and readings deletion, pruning and sub-reading counts.
        /// </summary>
        private IRouteManagementBL _routeBL { get; set; }

        private IStopManagementBL _stopBL { get; set; }

        private IStopObjectManagementBL _stopObjectBL { get; set; }

        /// <summary>
        /// Server client for the route list, route details, and saving routes and stops; restore
        /// sets its user name before asking for route details.
        /// </summary>
        private IServerInteractionAPI _serverAPI { get; set; }

        /// <summary>
        /// Local store of error readings; restore replaces them for the restored routes, and sync
        /// does the same when the exception framework is on.
        /// </summary>
        private IErrorReadingsBL _errorRdngsBL { get; set; }

        private IErrorReadingsHelper _errorReadingsAPI { get; set; }

        #endregion Protected Properties

        #region Public Properties

        /// <summary>
        /// Gets a LoginInfo
        /// </summary>
        public LoginInfo LoginSession => (LoginInfo)Application.Current.Properties["loginInfo"];

        /// <summary>
        /// Read from Application.Current.Properties on each access, like LoginSession, so values a
        /// later sign-in stores there are seen without recreating the view model. Restore takes its
        /// edit-restriction settings from here.
        /// </summary>
        public CommonUserCheckInfo GlobalConfig => (CommonUserCheckInfo)Application.Current.Properties["globalConfig"];

        private bool showEndOfRouteReport;

        /// <summary>
        /// Set from AutoUpdateEnabled; bool.TryParse leaves it false for a missing or unparsable
        /// setting.
        /// </summary>
        private bool autoUpdateEnabled;

        private bool isBusy;

        /// <summary>
        /// When true, restore hides the ticket-type button attributes through _attributeInfoBL near
        /// its end.
        /// </summary>
        private bool isWhitingCustomChangesEnabled;

        /// <summary>
        /// When true, a successful restore marks the wells whose latest reading reports downtime.
        /// </summary>
        private bool isHighlightDownWells;

        private long _defaultTeamId;

        /// <summary>
        /// Team whose data restore requests. Restore computes it at its start, and
        /// ReadEntitesFromDB takes it from the most recently restored route. ReadEntitesFromDB
        /// writes the backing field directly, so that path raises no change notification.
        /// </summary>
        public long DefaultTeamId
        {
            get => _defaultTeamId;
            set
            {
                _defaultTeamId = value;
                OnPropertyChanged("DefaultTeamId");
            }
        }

        #endregion Public Properties

        #endregion Properties

        #region Constructor

        /// <summary>
        /// Main Constructor
        /// </summary>
        /// <param name="progressbarService"></param>
        /// <param name="container"></param>
        public MyRoutesViewViewModel(
            IProgressBarService progressbarService,
            IUnityContainer container,
            IFDGData _obtaroData)
        {
            // Sets the UI culture from the cultureInfo application property, so resource strings
            // read on this thread follow it. Both worker handlers repeat this because they run on
            // other threads.
            System.Threading.Thread.CurrentThread.CurrentUICulture = new CultureInfo(Application.Current.Properties["cultureInfo"].ToString());

            // Business objects are resolved from the container as concrete classes, and a few
            // helpers are created with new. Sync hands all the reading objects to UploadData, and
            // restore uses them directly.
            _routeManagementBL = container.Resolve<RouteBL>();

            _routeBL = container.Resolve<RouteBL>();
            _stopBL = container.Resolve<StopBL>();
            _stopObjectBL = container.Resolve<StopObjectBL>();

            _wellBL = container.Resolve<WellObjectBL>();
            _wellReadingBL = container.Resolve<WellReadingObjectBL>();
            _wellTestBL = container.Resolve<WellTestObjectBL>();
            _downtimeBL = container.Resolve<DownTimeEventBL>();

            _tankBL = container.Resolve<TankObjectBL>();
            _tankSPOTBL = container.Resolve<SinglePhaseOilTankObjectBL>();
            _tankSPWTBL = container.Resolve<SinglePhaseWaterTankObjectBL>();
            _tankDPWTBL = container.Resolve<DualPhaseOilWaterTankReadingBL>();
            _tankRunTicketBL = container.Resolve<RunTicketObjectBL>();
            _tankStrappingBL = container.Resolve<TankStrappingObjectBL>();

            _equipmentBL = container.Resolve<EquipmentObjectBL>();
            _equipmentReadingBL = container.Resolve<EquipmentReadingObjectBL>();

            _errorRdngsBL = container.Resolve<ErrorReadingsBL>();
            _meterBL = container.Resolve<MeterObjectBL>();
            _meterDMGRBL = container.Resolve<DigitalMeterGasReadingReadingObjectBL>();
            _meterLACTBL = container.Resolve<LACTReadingObjectBL>();
            _meteromBL = container.Resolve<OdoMeterReadingObjectBL>();

            _custBL = container.Resolve<CustomObjectBL>();
            _custIntegerBL = container.Resolve<CustomIntegerObjectBL>();
            _custDecimalBL = container.Resolve<CustomDecimalObjectBL>();
            _custDateBL = container.Resolve<CustomDateObjectBL>();
            _custBitBL = container.Resolve<CustomBitObjectBL>();
            _custStringBL = container.Resolve<CustomStringObjectBL>();
            _custTextBL = container.Resolve<CustomTextObjectBL>();
            _custTextBL = container.Resolve<CustomTextObjectBL>();
            _meterDMOWBL = container.Resolve<DigitalMeterOilWaterReadingObjectBL>();
            _errorReadingsAPI = new ErrorReadingsHelper();
            _meterLactTicketBL = container.Resolve<LACTTicketReadingObjectBL>();

            _ticketImagePointerBL = container.Resolve<TicketImagePointerBL>();
            _objectImagePointerBL = container.Resolve<ObjectImagePointerBL>();

            _attributeInfoBL = new AttributeInfoBL();
            _serverAPI = new ServerInteractionAPI();
            _stpTotalHelper = new StopTotalValueHelper();
            _stopTotalBL = new StopTotalValueBL();
            _teamsBL = new TeamsManagementBL();
            _stopObjectEventBL = new StopObjectEventBL();
            // The shared store first comes from the constructor argument. OnNavigatedTo swaps it
            // when the container returns a different instance. Its ReadingsStartDate is seeded
            // with _rdngsStartDate, which starts at the current time.
            obtaroData = _obtaroData;
            _container = container;
            obtaroData.ReadingsStartDate = RdngsStartDate;

            // Request for the route list: every status, the current session, and today's date
            // formatted yyyy/MM/dd with the invariant culture so the slashes stay literal.
            // LoadRoutes fills in the user id later.
            routeReqContext = new RequestContext()
            {
                stat = "All",
                sssid = LoginSession.SessionID,
                ForDate = System.DateTime.Now.ToString("yyyy/MM/dd", System.Globalization.CultureInfo.InvariantCulture)
            };

            // The view passes its selected items as an ObservableCollection<object>, and
            // PopulateSelectedRoutes casts each item to Route.
            SelectionChangedCommand = new DelegateCommand<object>(PopulateSelectedRoutes);

            RestoreBackgroundWorker.DoWork += new DoWorkEventHandler(RestoreBackgroundWorker_DoWork);
            RestoreBackgroundWorker.RunWorkerCompleted += RestoreBackgroundWorker_RunWorkerCompleted;
            SyncBackgroundWorker.DoWork += new DoWorkEventHandler(SyncBackgroundWorker_DoWork);
            SyncBackgroundWorker.RunWorkerCompleted += SyncBackgroundWorker_RunWorkerCompleted;

            _progressbarService = progressbarService;

            // Initialize needs obtaroData, _teamsBL and routeReqContext, all set above, because it
            // reads local routes and teams and LoadRoutes sends the route request.
            Initialize();
            IsSyncEnabled = true;
            // The EnableSyncRestore message turns both enabled flags on for true and off for
            // false.
            Messenger.Default.Register<bool>(this, x =>
            {
                if (x)
                {
                    IsSyncEnabled = true;
                    IsRestoreEnabled = true;
                }
                else
                {
                    IsSyncEnabled = false;
                    IsRestoreEnabled = false;
                }
            }, "EnableSyncRestore");
            IsRestoreEnabled = true;

            // On ForceSyncData, every route with a LastRestoreDate is marked selected and becomes
            // the selection, then sync runs with source AutoUpdate. When AutoUpdateEnabled is
            // true, a successful sync then ends with an UpdateBuild message from
            // Dispatcher_Completed.
            Messenger.Default.Register<string>(this, a =>
            {
                var selectedRoutes = new List<Route>();
                foreach (var p in Routes)
                {
                    if (p.LastRestoreDate.HasValue)
                    {
                        if (p.LastRestoreDate.HasValue)
                        {
                            p.IsSelected = 1;
                            selectedRoutes.Add(p);
                        }
                    }
                }

                Routes = new ObservableCollection<Route>(Routes.ToList());
                SelectedRoutes = new ObservableCollection<Route>(selectedRoutes);
                ExecuteSync("AutoUpdate");
            }, "ForceSyncData");

            // PushUpdateDynamicRoute re-creates both collections from the same items and raises
            // Stops so bindings refresh. Assigning SelectedRoutes also reruns its workspace
            // checks.
            Messenger.Default.Register<string>(this, a =>
            {
                Routes = new ObservableCollection<Route>(Routes.ToList());
                SelectedRoutes = new ObservableCollection<Route>(SelectedRoutes.ToList());

                OnPropertyChanged("Stops");
            }, "PushUpdateDynamicRoute");

            // DynamicRouteHappened reloads the entities from the database and rebuilds Routes.
            Messenger.Default.Register<string>(this, a =>
            {
                DynamicRoutingChanged();
            }, "DynamicRouteHappened");

            // CustomStopSequenceChanged carries a route id. The route is flagged and written back
            // at once, so the next sync uploads that route's user stop sequence.
            Messenger.Default.Register<long>(this,
                a =>
                {
                    var currentRoute =
                        obtaroData.LocalRoutes.FirstOrDefault(x => x.RouteID == a);
                    currentRoute.IsStopSequenceChanged = 1;
                    _routeBL.UpdatePartial(new List<Route>() {currentRoute});
                }, "CustomStopSequenceChanged");

            // With AutoUpdateEnabled, a version record already in the database announces a
            // downloaded build; otherwise an update check is triggered.
            bool.TryParse(ConfigurationManager.AppSettings["AutoUpdateEnabled"], out autoUpdateEnabled);
            if (autoUpdateEnabled)
            {
                var versionResult = new VersionInfoBL().GetEntityFromDB();
                if (versionResult != null && versionResult.Success && versionResult.Result != null)
                {
                    Messenger.Default.Send<bool>(true, "BuildDownloaded");
                }
                else
                {
                    Messenger.Default.Send<string>("AutoUpdateTrigger", "AutoUpdateTrigger");
                }
            }

            // These three settings are parsed last; bool.TryParse leaves each one false when it is
            // missing or invalid.
            bool.TryParse(ConfigurationManager.AppSettings["ShowRouteReviewReport"], out showEndOfRouteReport);
            bool.TryParse(ConfigurationManager.AppSettings["IsWhitingCustomChangesEnabled"], out isWhitingCustomChangesEnabled);
            bool.TryParse(ConfigurationManager.AppSettings["HighlightDownWells"], out isHighlightDownWells);
        }

        /// <summary>
        /// Builds the commands and loads the data. Restore and sync can execute only with at least
        /// one selected route and an active network, which is why the SelectedRoutes setter raises
        /// CanExecuteChanged.
        /// </summary>
        private void Initialize()
        {
            CancelCommand = new DelegateCommand(ExecuteCancel);
            RestoreCommand = new DelegateCommand(ExecuteRestore, () => SelectedRoutes.Count > 0 && CheckInternetAccess.IsAvailableNetworkActive());
            SyncCommand = new DelegateCommand(() => { ExecuteSync("Sync"); }, () => SelectedRoutes.Count > 0 && CheckInternetAccess.IsAvailableNetworkActive());
            // The commands must exist before this assignment because the setter calls
            // RaiseCanExecuteChanged on them. An empty selection skips the team check, and
            // LoadRoutes needs a non-null selection to enumerate.
            SelectedRoutes = new ObservableCollection<Route>();
            Routes = obtaroData.LocalRoutes;
            obtaroData.CurrentView = "Routes";
            // Teams come from the local store synchronously through Result; ReadEntitesFromDB
            // later picks SelectedTeam from this list.
            Teams = _teamsBL.GetMany().Result.ToObservableCollection();
            LoadRoutes();
        }

        public DelegateCommand<object> SelectionChangedCommand { get; set; }

        public DelegateCommand CancelCommand { get; set; }

        public DelegateCommand RestoreCommand { get; set; }

        public DelegateCommand SyncCommand { get; set; }

        public ICommand DoWorkCommand { get; private set; }

        /// <summary>
        /// Runs RestoreBackgroundWorker_DoWork; RestoreDispatcher_Completed starts it only when it
        /// is not already running.
        /// </summary>
        private BackgroundWorker RestoreBackgroundWorker = new BackgroundWorker();

        /// <summary>
        /// Runs the counting phase of sync; ExecuteSync ignores new requests while it is busy.
        /// </summary>
        private BackgroundWorker SyncBackgroundWorker = new BackgroundWorker();

        private IProgressBarService _progressbarService;

        private ObservableCollection<Route> routes;

        private ObservableCollection<Teams> teams;

        private IStopTotalHelper _stpTotalHelper;

        private IStopTotalValueBL _stopTotalBL;

        private IWell_WellBL _wellBL;

        private IWell_WellReadingBL _wellReadingBL;

        private IWell_WellTestReadingBL _wellTestBL;

        private IWell_DownTimeEventBL _downtimeBL;

        private ITankBL _tankBL;

        private ITank_SinglePhaseOilTankReadingBL _tankSPOTBL;

        private ITank_SinglePhaseWaterTankReadingBL _tankSPWTBL;

        private ITank_DualPhaseOilWaterTankReadingBL _tankDPWTBL;

        private ITank_RunTicketBL _tankRunTicketBL;

        private ITankStrappingManagementBL _tankStrappingBL;

        private IEquipmentBL _equipmentBL;

        private IEquipmentReadingBL _equipmentReadingBL;

        private IMeter_MeterReadingBL _meterBL;
        private IMeter_DigitalMeterGasReadingBL _meterDMGRBL;
        private IMeter_LactMeterReadingBL _meterLACTBL;
        private IMeter_OdoMeterReadingBL _meteromBL;

        private ICustomReadingsManagementBL _custBL;
        private ICustomIntegerReadingsManagementBL _custIntegerBL;
        private ICustomDecimalReadingsManagementBL _custDecimalBL;
        private ICustomDateTimeReadingsManagementBL _custDateBL;
        private ICustomBitReadingsManagementBL _custBitBL;
        private ICustomStringReadingsManagementBL _custStringBL;
        private ICustomTextReadingsManagementBL _custTextBL;
        private IMeter_DigitalMeterOilWaterReadingBL _meterDMOWBL;
        private IMeter_LactTicketReadingBL _meterLactTicketBL;

        private ITicketImagePointerBL _ticketImagePointerBL;
        private IObjectImagePointerBL _objectImagePointerBL;

        private Tordelio.OBTARO.BL.Interfaces.IAttributeInfoBL _attributeInfoBL;

        private TeamsManagementBL _teamsBL;

        private StopObjectEventBL _stopObjectEventBL;

        /// <summary>
        /// Number of days of readings that restore fetches and stop totals cover. A blank
        /// TotalNoOfDaysToDisplay gives 30, and restore writes the count in use back to that
        /// setting.
        /// </summary>
        private int numOfReadingDays =
            (string.IsNullOrWhiteSpace(ConfigurationManager.AppSettings["TotalNoOfDaysToDisplay"]))
                ? 30
                : Convert.ToInt32(ConfigurationManager.AppSettings["TotalNoOfDaysToDisplay"]);

        /// <summary>
        /// Lets OnNavigatedTo open the action items only on the first navigation.
        /// </summary>
        private bool firstTime = true;

        private RequestContext routeReqContext;

        private readonly IUnityContainer _container;

        /// <summary>
        /// Shared application data. It is public, and OnNavigatedTo replaces it after a sign-in as
        /// another user.
        /// </summary>
        public IFDGData obtaroData;

        private int progressValue = 1;
        /// <summary>
        /// These setters return early on an equal value, so bindings are not notified when nothing
        /// changed.
        /// </summary>
        public int ProgressValue
        {
            get => progressValue;
            set
            {
                if (progressValue == value)
                {
                    return;
                }
                progressValue = value;
                OnPropertyChanged("ProgressValue");
            }
        }

        private string progressContent = Resources.Loading_Txt;
        public string ProgressContent
        {
            get => progressContent;
            set
            {
                if (progressContent == value)
                {
                    return;
                }
                progressContent = value;
                OnPropertyChanged("ProgressContent");
            }
        }

        private string loadingContent = Resources.Loading_Txt;
        public string LoadingContent
        {
            get => loadingContent;
            set
            {
                if (loadingContent == value)
                {
                    return;
                }
                loadingContent = value;
                OnPropertyChanged("LoadingContent");
            }
        }

        /// <summary>
        /// Each CustomMessageBoxView.Show in this class is preceded by IsBusy true and ShowLoader
        /// false, and both are reversed after the dialog returns.
        /// </summary>
        public bool IsBusy
        {
            get => isBusy;
            set
            {
                if (isBusy != value)
                {
                    isBusy = value;
                    OnPropertyChanged("IsBusy");
                }
            }
        }

        private bool _showLoader = true;

        /// <summary>
        /// Assigns and notifies only when the new value differs from the stored one, because
        /// !_showLoader == value holds just in that case.
        /// </summary>
        public bool ShowLoader
        {
            get => _showLoader;
            set
            {
                if (!_showLoader == value)
                {
                    _showLoader = value;
                    OnPropertyChanged("ShowLoader");
                }
            }
        }

        /// <summary>
        /// Changing the day count re-checks every selected route. A route matches only when its
        /// LatestReadingDisplayDate day equals RdngsStartDate's day and its ReadingDisplayCount
        /// equals the new count. Example: a route restored with 30 days, with the count then set to
        /// 14, is listed as needing restore, and when custom start dates are allowed the workspace
        /// is blocked.
        /// </summary>
        public int NumOfReadingDays
        {
            get => numOfReadingDays;
            set
            {
                numOfReadingDays = value;

                Messenger.Default.Send<string>(Resources.MRM_DateSelectionErrorMsg, "WorkspaceNavigationErrorMessage");

                var fSelectedRoutes = SelectedRoutes;
                var x = new List<string>();
                if (fSelectedRoutes != null)
                {
                    // GetValueOrDefault(-100) makes a null IsActive count as inactive. When no
                    // active route has a display date, the workspace stays closed.
                    if (fSelectedRoutes.Any(a => a.IsActive.GetValueOrDefault(-100).Equals(1) && a.LatestReadingDisplayDate.HasValue))
                    {
                        foreach (var y in fSelectedRoutes.Where(a => a.LatestReadingDisplayDate.HasValue))
                        {
                            if (DateTime.Compare(y.LatestReadingDisplayDate.Value.Date, RdngsStartDate.Date)
                                == 0 && y.ReadingDisplayCount == NumOfReadingDays)
                            {
                            }
                            else
                            {
                                x.Add(y.RouteName);
                            }
                        }
                        // Mismatched routes block the workspace only when custom start dates are
                        // allowed; otherwise it opens even if some routes differ.
                        if (_isCustomStartDateEnabled && (x != null && x.Count > 0))
                        {
                            var a = string.Join(", ", x.ToArray());
                            Messenger.Default.Send<string>(Resources.MRM_RouteRestoredAfterDateSelectionErrMsg + a, "WorkspaceNavigationErrorMessage");
                            Messenger.Default.Send<bool>(false, "IsWorkspaceClickable");
                        }
                        else
                        {
                            Messenger.Default.Send<bool>(true, "IsWorkspaceClickable");
                        }
                    }
                    else
                    {
                        Messenger.Default.Send<bool>(false, "IsWorkspaceClickable");
                    }
                }
                else
                {
                    Messenger.Default.Send<bool>(false, "IsWorkspaceClickable");
                }

                // _prevReadingDays holds the count the last restore used, so the notice appears
                // only when the count moves away from it, not on every assignment.
                if (_isCustomStartDateEnabled && _prevReadingDays != NumOfReadingDays)
                {
                    ConfigurationManager.AppSettings["NoOfEditableReadingDays"] = numOfReadingDays.ToString();
                    IsBusy = true;
                    ShowLoader = false;
                    CustomMessageBoxView.Show(
                        Resources.MRM_DateSelectionChangedErrMsg,
                        "Notification",
                        MessageBoxButton.OK,
                        Resources.OKBtn,
                        -1,
                        Resources.Cancel_Btn);
                    ShowLoader = true;
                    IsBusy = false;
                }
                OnPropertyChanged("NumOfReadingDays");
            }
        }

        /// <summary>
        /// Most places assign a new collection instead of editing this one, so each assignment
        /// raises Routes and views rebind.
        /// </summary>
        public ObservableCollection<Route> Routes
        {
            get => routes;
            set
            {
                routes = value;
                OnPropertyChanged("Routes");
            }
        }

        public ObservableCollection<Teams> Teams
        {
            get => teams;
            set
            {
                teams = value;
                OnPropertyChanged("Teams");
            }
        }

        private Teams _selectedTeam;

        /// <summary>
        /// Every team change reruns CheckTeamViewSelectionChange, which compares the team with
        /// DefaultTeamId and with the selected routes' teams.
        /// </summary>
        public Teams SelectedTeam
        {
            get => _selectedTeam;
            set
            {
                _selectedTeam = value;
                CheckTeamViewSelectionChange();
                OnPropertyChanged("SelectedTeam");
            }
        }

        /// <summary>
        /// Public field read by restore to choose between the chosen team and the default of -1.
        /// </summary>
        public bool IsTeamViewEnabledFromRole;

        private bool _isSyncEnabled;

        private bool _isRestoreEnabled;

        private string _syncStatus;

        private string _restoreStatus;

        /// <summary>
        /// Written by EnableSyncRestore messages and by the SelectedRoutes setter, which turns it
        /// off for an empty selection.
        /// </summary>
        public bool IsSyncEnabled
        {
            get => _isSyncEnabled;
            set
            {
                _isSyncEnabled = value;
                OnPropertyChanged("IsSyncEnabled");
            }
        }

        public bool IsRestoreEnabled
        {
            get => _isRestoreEnabled;
            set
            {
                _isRestoreEnabled = value;
                OnPropertyChanged("IsRestoreEnabled");
            }
        }

        /// <summary>
        /// To hold the value of no. of days for which readings are restored (edittable)
        /// </summary>
        private int _prevReadingDays;

        /// <summary>
        /// Read once from AllowCustomStartDate; Convert.ToBoolean returns false for a missing
        /// setting.
        /// </summary>
        private readonly bool _isCustomStartDateEnabled =
            Convert.ToBoolean(ConfigurationManager.AppSettings["AllowCustomStartDate"]);

        private DateTime _rdngsStartDate = DateTime.Now;

        /// <summary>
        /// Start day of the reading window. A future day is refused: after the notice the value is
        /// reset to today's date, and the checks below use the corrected value.
        /// </summary>
        public DateTime RdngsStartDate
        {
            get => _rdngsStartDate;
            set
            {
                _rdngsStartDate = value;
                if (DateTime.Compare(DateTime.Now.Date, _rdngsStartDate.Date) < 0)
                {
                    IsBusy = true;
                    ShowLoader = false;
                    CustomMessageBoxView.Show(
                        Resources.MRM_RestoreErrForFutureDateTxt,
                        "Notification",
                        MessageBoxButton.OK,
                        Resources.OKBtn,
                        -1,
                        Resources.Cancel_Btn);
                    _rdngsStartDate = DateTime.Now.Date;
                    ShowLoader = true;
                    IsBusy = false;
                }

                // The same matching as in NumOfReadingDays follows. A selected route matches only
                // when its display day equals this start day and its day count equals
                // NumOfReadingDays.
                Messenger.Default.Send(Resources.MRM_DateSelectionChangedErrMsg, "WorkspaceNavigationErrorMessage");

                var fSelectedRoutes = SelectedRoutes;
                var x = new List<string>();
                if (fSelectedRoutes != null)
                {
                    if (fSelectedRoutes.Any(a => a.IsActive.GetValueOrDefault(-100).Equals(1) && a.LatestReadingDisplayDate.HasValue))
                    {
                        foreach (var y in fSelectedRoutes.Where(a => a.LatestReadingDisplayDate.HasValue))
                        {
                            if (DateTime.Compare(y.LatestReadingDisplayDate.Value.Date, RdngsStartDate.Date)
                                == 0 && y.ReadingDisplayCount == NumOfReadingDays)
                            {
                            }
                            else
                            {
                                x.Add(y.RouteName);
                            }
                        }

                        if(_isCustomStartDateEnabled && (x != null && x.Count > 0))
                        {
                            var a = string.Join(", ", x.ToArray());
                            Messenger.Default.Send(Resources.MRM_RouteRestoredAfterDateSelectionErrMsg + a, "WorkspaceNavigationErrorMessage");
                            Messenger.Default.Send(false, "IsWorkspaceClickable");
                        }
                        else
                        {
                            Messenger.Default.Send(true, "IsWorkspaceClickable");
                        }
                    }
                    else
                    {
                        Messenger.Default.Send(false, "IsWorkspaceClickable");
                    }
                }
                else
                {
                    Messenger.Default.Send(false, "IsWorkspaceClickable");
                }

                // obtaroData.ReadingsStartDate is the start day the last restore used, so this
                // notice fires only when the chosen day differs from the one loaded.
                if (_isCustomStartDateEnabled && DateTime.Compare(obtaroData.ReadingsStartDate.Date, _rdngsStartDate.Date) != 0)
                {
                    IsBusy = true;
                    ShowLoader = false;
                    CustomMessageBoxView.Show(
                        Resources.MRM_DateSelectionChangedErrMsg,
                        "Notification",
                        MessageBoxButton.OK,
                        Resources.OKBtn,
                        -1,
                        Resources.Cancel_Btn);
                    ShowLoader = true;
                    IsBusy = false;
                }

                OnPropertyChanged("RdngsStartDate");
            }
        }

        private ObservableCollection<Route> selectedRoutes;

        /// <summary>
        /// Each assignment recomputes whether the workspace may open and sends the result once at
        /// the end. An empty selection disables sync and leaves the workspace closed, and restore
        /// is re-enabled every time.
        /// </summary>
        public ObservableCollection<Route> SelectedRoutes
        {
            get => selectedRoutes;
            set
            {
                selectedRoutes = value;
                IsSyncEnabled = true;
                IsRestoreEnabled = true;
                SyncCommand.RaiseCanExecuteChanged();
                RestoreCommand.RaiseCanExecuteChanged();
                var routeNames = new List<string>();
                Messenger.Default.Send<string>(Resources.MRM_WorkspaceNavigationErrMsg, "WorkspaceNavigationErrorMessage");
                var isWorkspaceClickable = false;
                var hasRoutesWithoutStops = false;
                if (selectedRoutes.Count == 0)
                {
                    IsSyncEnabled = false;
                }
                else
                {
                    if (selectedRoutes.Any(a => a.IsActive.GetValueOrDefault(-100).Equals(1) && a.LatestReadingDisplayDate.HasValue))
                    {
                        if (_isCustomStartDateEnabled)
                        {
                            // The first route's display day becomes the reference. If any restored
                            // route has a different display day, the start day moves to the
                            // reference, which reruns the RdngsStartDate setter and its messages.
                            var startDate = selectedRoutes.First().LatestReadingDisplayDate.HasValue
                                ? selectedRoutes.First().LatestReadingDisplayDate.Value.Date
                                : DateTime.Now;
                            if (selectedRoutes.Any(x => x.LastRestoreDate.HasValue && !x.LatestReadingDisplayDate.Value.Date.Equals(startDate)))
                            {
                                RdngsStartDate = startDate;
                            }

                            // A route is listed when its day or count differs from the current
                            // window. A matching route is also listed when it has no stops in
                            // LocalStops. Example: a route restored for day D with 30 days,
                            // against a window of D and 30 and with no local stops, is listed and
                            // sets hasRoutesWithoutStops.
                            foreach (var route in selectedRoutes.Where(a => a.LatestReadingDisplayDate.HasValue))
                            {
                                if (DateTime.Compare(route.LatestReadingDisplayDate.Value.Date, RdngsStartDate.Date) == 0
                                    && route.ReadingDisplayCount == NumOfReadingDays)
                                {
                                    if (obtaroData.LocalStops.Where(x => x.RouteID.Value.Equals(route.RouteID.Value)).Count() == 0)
                                    {
                                        routeNames.Add(route.RouteName);
                                        hasRoutesWithoutStops = true;
                                    }
                                }
                                else
                                {
                                    routeNames.Add(route.RouteName);
                                }
                            }

                            // When no selected route was restored, or each was restored on its
                            // display day and that day is not today, the window start is reset to
                            // now. Routes restored yesterday for yesterday therefore point the
                            // next restore at today.
                            if (selectedRoutes.All(x => !x.LastRestoreDate.HasValue ||
                                (x.LastRestoreDate.Value.Date.Equals(x.LatestReadingDisplayDate.Value.Date) &&
                                 x.LastRestoreDate.Value.Date != DateTime.Now.Date)))
                            {
                                RdngsStartDate = DateTime.Now;
                            }

                            if (routeNames != null && routeNames.Count > 0)
                            {
                                var names = string.Join(", ", routeNames.ToArray());
                                // Routes without stops produce the general navigation message.
                                // Route names are listed after the date-selection text only for
                                // date or count mismatches.
                                if (hasRoutesWithoutStops)
                                {
                                    Messenger.Default.Send<string>(Resources.MRM_WorkspaceNavigationErrMsg, "WorkspaceNavigationErrorMessage");
                                }
                                else
                                {
                                    Messenger.Default.Send<string>(Resources.MRM_DateSelectionErrorMsg + " " + names, "WorkspaceNavigationErrorMessage");
                                }
                                isWorkspaceClickable = false;
                            }
                            else
                            {
                                isWorkspaceClickable = true;
                            }
                        }
                        else
                        {
                            isWorkspaceClickable = true;
                        }
                    }
                    else
                    {
                        isWorkspaceClickable = false;
                    }

                    // The team mismatch is checked only for a non-empty selection.
                    CheckTeamViewSelectionChange();
                }

                Messenger.Default.Send<bool>(isWorkspaceClickable, "IsWorkspaceClickable");
                OnPropertyChanged("SelectedRoutes");
            }
        }

        /// <summary>
        /// Drops seconds and smaller units but keeps Kind; 10:42:37.5 becomes 10:42:00.
        /// </summary>
        public static DateTime RoundToMinute(DateTime time)
        {
            return new DateTime(time.Year, time.Month, time.Day, time.Hour, time.Minute, 0, time.Kind);
        }

        #endregion Public Properties

        #region Sync

        /// <summary>
        /// Sync feature
        /// </summary>
        private SyncServerAPI syncDataToServer = new SyncServerAPI();

        /// <summary>
        /// Answer from the restore confirmation dialog, read by RestoreDispatcher_Completed after
        /// the dispatched dialog finishes.
        /// </summary>
        private bool proceedWithRestore;

        /// <summary>
        /// Counting phase on the worker thread. For each selected route it totals unsynced records,
        /// unsynced images and routes with a changed stop sequence. It also gathers records not
        /// ready for sync and, with dynamic routing on, the events to push. The upload is queued to
        /// the UI dispatcher, so this handler returns before any upload happens, and
        /// RunWorkerCompleted sees only exceptions thrown while counting.
        /// </summary>
        private void SyncBackgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            System.Threading.Thread.CurrentThread.CurrentUICulture = new CultureInfo(Application.Current.Properties["cultureInfo"].ToString());
            Logger.Log("Sync started ..", EventLogEntryType.Information);
            IsBusy = true;
            ProgressContent = Resources.MRM_SyncInProgressTxt;
            LoadingContent = Resources.MRM_SyncInProgressTxt;
            IReadingTypeManagementBL _readingsTypeBL = new ReadingTypeBL();
            long? collatedUnsyncedCount = 0;
            long totalUnSyncedImageCount = 0L;
            long routesWithSeqChange = 0L;
            var totalerrList = new List<UnsyncedRecordDetails>();
            var syncableDREvents = new List<StopObjectEvent>();
            // Counts cover every selected route, including routes never restored; only the upload
            // step filters by LastRestoreDate.
            foreach (var currRoute in SelectedRoutes)
            {
                // A null IsStopSequenceChanged counts as 0, so with flag values of 0 or 1 this
                // counts the flagged routes.
                routesWithSeqChange += (currRoute.IsStopSequenceChanged ?? 0);
                var ctx = new RequestContext();
                ctx.Mode = "Count";
                ctx.RouteID = currRoute.RouteID;
                // Both count queries return object results that are converted to long, using the
                // same route context in Count mode.
                collatedUnsyncedCount += Convert.ToInt64(((OBTAROApiResult<object>)_readingsTypeBL.GetUnSyncedRecordCount(ctx)).Result);
                ctx.Mode = "Count";
                ctx.RouteID = currRoute.RouteID;
                var unSyncedImageCount = Convert.ToInt64(((OBTAROApiResult<object>)_readingsTypeBL.GetUnSyncedImageCount(ctx)).Result);
                totalUnSyncedImageCount += unSyncedImageCount;

                var badRecList = new List<UnsyncedReadingDetails>();
                ctx = new RequestContext();
                ctx.Mode = "NoSync";
                ctx.RouteID = currRoute.RouteID;
                // Records reported as not ready are flattened into one list, with route, stop,
                // object and date, for the sync prompt.
                badRecList = _readingsTypeBL.GetNotReadyForSyncCount(ctx).Result;

                if (badRecList.Count > 0)
                {
                    foreach (var badlistrec in badRecList)
                    {
                        foreach (var record in badlistrec.BadRecords)
                        {
                            totalerrList.Add(new UnsyncedRecordDetails()
                            {
                                Details = record.Details,
                                ReadingDate = record.ReadingDate,
                                RouteName = record.RouteName,
                                StopName = record.StopName,
                                StopObjectID = record.StopObjectID,
                                ObjectType = record.ObjectType,
                                StopObjectName = record.StopObjectName
                            });
                        }
                    }
                }

                // add the dynamic routes sync objects query - and a bool flag
                try
                {
                    // A failure reading dynamic-routing events is logged, and the counts gathered
                    // for the route still stand, so the prompt is still reached.
                    if (Convert.ToBoolean(ConfigurationManager.AppSettings["DynamicRouteEnabled"]))
                    {
                        ctx = new RequestContext();
                        ctx.Mode = "Sync";
                        ctx.RouteID = currRoute.RouteID;
                        ctx.RequestLevel = "All";
                        var drevtlist = _stopObjectEventBL.GetMany(ctx).Result;
                        // The events of each route are appended to the list.
                        syncableDREvents.AddRange(drevtlist);
                    }
                }
                catch (Exception e1)
                {
                    Logger.Log("Exception in DR event count check => " + e1.ToString(), EventLogEntryType.Information);
                }

                // The record and event numbers logged here are running totals over the routes so
                // far; the image and invalid counts are for this route only.
                Logger.Log($"Unsynced Records - {collatedUnsyncedCount}, Unsynced Images - {unSyncedImageCount}, Invalid Records - {badRecList.Count}, DR Events Count - {syncableDREvents.Count()}", EventLogEntryType.Information);
            }

            // Summary passed to the sync prompt. RecordsToBeSynced is nullable, but it starts at 0
            // and only non-null counts are added.
            var syncVM = new
            {
                RecordsToBeSynced = collatedUnsyncedCount,
                InvalidRecords = totalerrList,
                InvalidRecordsCount = totalerrList.Count,
                ImagesToBeSynced = totalUnSyncedImageCount,
                RoutesWithSeqChange = routesWithSeqChange,
                DREventsCount = syncableDREvents.Count
            };

            ProgressContent = "";
            LoadingContent = Resources.MRM_SyncInProgressTxt;

            // BeginInvoke at Background priority runs the prompt and the uploads on the UI thread
            // after pending higher-priority work. Completed belongs to this queued action, not to
            // the worker.
            var synDispatcher = Application.Current.Dispatcher.BeginInvoke(
                 DispatcherPriority.Background,
                 new Action(() =>
                 {
                     _syncStatus = string.Empty;
                     // The second argument is true when nothing is pending; for example 0 records,
                     // 0 images, 0 events and 0 changed sequences sum to 0. A true return from the
                     // prompt starts the upload.
                     if (SyncDetails.
                         PromptSync(syncVM, (syncVM.RecordsToBeSynced + syncVM.ImagesToBeSynced + syncVM.DREventsCount + routesWithSeqChange) == 0))
                     {
                         _syncStatus = Resources.MRM_SyncInProgressTxt;
                         ProgressContent = Resources.MRM_SyncInProgressTxt;
                         // Only routes that have a LastRestoreDate are uploaded.
                         foreach (var currRoute in SelectedRoutes.Where(x => x.LastRestoreDate.HasValue))
                         {
                             var ctx = new RequestContext();
                             ctx.Mode = "Sync";
                             ctx.RouteID = currRoute.RouteID;
                             // UploadData receives every reading business object, so it can gather
                             // and mark records of all reading kinds for this route.
                             var uD = new UploadData(new UploadRequest()
                             {
                                 ctx = ctx,
                                 wellBL = _wellBL,
                                 wellReadingBL = _wellReadingBL,
                                 wellTestBL = _wellTestBL,
                                 downtimeBL = _downtimeBL,
                                 tankBL = _tankBL,
                                 tankSPOTBL = _tankSPOTBL,
                                 tankSPWTBL = _tankSPWTBL,
                                 tankDPWTBL = _tankDPWTBL,
                                 tankRunTicketBL = _tankRunTicketBL,
                                 tankStrappingBL = _tankStrappingBL,
                                 equipmentBL = _equipmentBL,
                                 equipmentReadingBL = _equipmentReadingBL,
                                 meterBL = _meterBL,
                                 meterDMGRBL = _meterDMGRBL,
                                 meterLACTBL = _meterLACTBL,
                                 meteromBL = _meteromBL,
                                 custBL = _custBL,
                                 custIntegerBL = _custIntegerBL,
                                 custDecimalBL = _custDecimalBL,
                                 custDateBL = _custDateBL,
                                 custBitBL = _custBitBL,
                                 custStringBL = _custStringBL,
                                 custTextBL = _custTextBL,
                                 meterDMOWBL = _meterDMOWBL,
                                 meterLactTicketBL = _meterLactTicketBL
                             });

                             var readingsCollData = uD.GetReadingsCollectionData(currRoute);
                             // remSyncCount starts at the number of dates whose payload is longer
                             // than 10 characters and drops by one for each accepted upload. Any
                             // later event, sequence or image failure forces it to -1, and only 0
                             // counts as success. Example: 3 such dates with 2 accepted leave 1,
                             // so the route fails.
                             var remSyncCount = readingsCollData.Count(x => x.PerDayUploadResponse.SyncData.Length > 10);

                             var sbResponseString = new StringBuilder();
                             var sessExpFlag = false;
                             foreach (var perDateData in readingsCollData)
                             {
                                 // Dates whose SyncData is 10 characters or shorter are skipped
                                 // and are not counted in remSyncCount.
                                 if (perDateData.PerDayUploadResponse.SyncData.Length > 10)
                                 {
                                     Logger.Log(
                                         $"{perDateData.ReadingDate.ToString()} {Resources.MRM_SyncingRecordsTxt}",
                                         EventLogEntryType.Information);

                                     // en-US formatting is used for the start and end dates sent
                                     // to the server, whatever the UI culture is.
                                     CultureInfo culture = new CultureInfo("en-US");

                                     ProgressContent = Resources.MRM_SyncingRecordsTxt + perDateData.ReadingDate.ToString();

                                     SyncDataRequest reqContext = new SyncDataRequest()
                                     {
                                         sssid = LoginSession.SessionID,
                                         UserName = LoginSession.Username,
                                         RouteID = currRoute.RouteID.Value,
                                         UserID = -1,
                                         SyncData = perDateData.PerDayUploadResponse.SyncData,
                                         StartDate = perDateData.ReadingDate.ToString(culture),
                                         EndDate = perDateData.ReadingDate.ToString(culture)
                                     };

                                     // Item1 is success and Item2 is the server message. Only
                                     // after the server accepts a day are its records marked
                                     // through SyncObjects.
                                     var uploadStat = syncDataToServer.SyncData(reqContext);
                                     if (uploadStat.Item1)
                                     {
                                         remSyncCount -= 1;
                                         uD.SyncObjects(perDateData.PerDayUploadResponse);
                                     }
                                     else
                                     {
                                         // A message that mentions session ends this route's date
                                         // loop at once. Other failures add one line per date to
                                         // the status text.
                                         if (!string.IsNullOrWhiteSpace(uploadStat.Item2) &&
                                             uploadStat.Item2.ToLower().Contains("session"))
                                         {
                                             sessExpFlag = true;
                                             break;
                                         }
                                         else
                                         {
                                             sbResponseString.Append(Resources.MRM_SyncFailedTxt + perDateData.ReadingDate.ToString() + Environment.NewLine);
                                         }
                                     }
                                 }
                             }


                             // push dynamic routes events.
                             if (Convert.ToBoolean(ConfigurationManager.AppSettings["DynamicRouteEnabled"])
                             && syncableDREvents.Count > 0)
                             {
                                 // syncableDREvents holds the events of all selected routes and is
                                 // pushed with the first route processed. On success it is
                                 // emptied, so later routes skip this block. A session failure
                                 // breaks out of the whole route loop after stamping and saving
                                 // this route.
                                 List<DynamicRoutingStatus> drSyncableEvents = new List<DynamicRoutingStatus>();
                                 foreach (StopObjectEvent soe in syncableDREvents)
                                 {
                                     drSyncableEvents.Add(new DynamicRoutingStatus()
                                     {
                                         ID = soe.EventID,
                                         Status = soe.Status
                                     });
                                 }

                                 var drSyncStat = syncDataToServer.SyncDynamicRoutingEventsStatus(drSyncableEvents);
                                 if (!drSyncStat.Item1)
                                 {
                                     remSyncCount = -1;
                                     if (!string.IsNullOrWhiteSpace(drSyncStat.Item2) &&
                                         drSyncStat.Item2.ToLower().Contains("session"))
                                     {
                                         sessExpFlag = true;
                                         _syncStatus = Resources.MRM_SessionExpiredErrMsg;
                                         currRoute.LastSyncDate = DateTime.Now;
                                         _routeBL.Create(currRoute);
                                         break;
                                     }
                                     else
                                     {
                                         sbResponseString.Append(Resources.MRM_DynRtEventsFailedTxt + currRoute.RouteName + Environment.NewLine);
                                     }
                                 }
                                 else
                                 {
                                     // Accepted events get IsActive null, and their cached copies
                                     // in LocalStopObjectEvents get IsCompleted 2; then the events
                                     // are written back. Each pushed event must be present in that
                                     // cache, since First throws otherwise.
                                     foreach (var evt in syncableDREvents)
                                     {
                                         evt.IsActive = null;
                                         obtaroData.LocalStopObjectEvents.Where(x => x.Value.EventID.Value.Equals(evt.EventID.Value)).First().Value.IsCompleted = 2;
                                     }

                                     _stopObjectEventBL.Update(syncableDREvents);
                                     syncableDREvents = new List<StopObjectEvent>();
                                 }
                             }

                             // we push custom changes only once.
                             if (currRoute.IsStopSequenceChanged != null &&
                                 currRoute.IsStopSequenceChanged == 1)
                             {
                                 // Sends the user sequence of every local stop on this route, so
                                 // UserSequence and StopID must have values. On success the route
                                 // flag is cleared and then saved by the Create call at the end of
                                 // the loop.
                                 List<CustomStopSequence> csqnList = new List<CustomStopSequence>();
                                 foreach (var stop in obtaroData.LocalStops.Where(x => x.RouteID.Value.Equals(currRoute.RouteID.Value)))
                                 {
                                     var csq = new CustomStopSequence();
                                     csq.cseqn = stop.UserSequence.Value;
                                     csq.id = stop.StopID.Value;
                                     csqnList.Add(csq);
                                 }

                                 var sqnSyncStat = syncDataToServer.SyncCustomStopSequence(csqnList);

                                 if (!sqnSyncStat.Item1)
                                 {
                                     remSyncCount = -1;
                                     if (!string.IsNullOrWhiteSpace(sqnSyncStat.Item2) &&
                                         sqnSyncStat.Item2.ToLower().Contains("session"))
                                     {
                                         sessExpFlag = true;
                                         _syncStatus = Resources.MRM_SessionExpiredErrMsg;
                                         currRoute.LastSyncDate = DateTime.Now;
                                         _routeBL.Create(currRoute);
                                         break;
                                     }
                                     else
                                     {
                                         sbResponseString.Append(Resources.MRM_UserStopSequenceFailedTxt + currRoute.RouteID.Value + Environment.NewLine);
                                     }
                                 }
                                 else
                                 {
                                     currRoute.IsStopSequenceChanged = 0;
                                 }
                             }

                             // upload images, only once, after all routes are synced.
                             if (currRoute.Equals(SelectedRoutes.Last(x => x.LastRestoreDate.HasValue)) && totalUnSyncedImageCount > 0)
                             {
                                 // Images are uploaded once, when the loop reaches the last
                                 // selected route that has a LastRestoreDate, and only if images
                                 // are pending. The context carries the IDs of all selected
                                 // routes, so one pass covers every route.
                                 Logger.Log("Starting image data sync ...", EventLogEntryType.Information);
                                 ProgressContent = Resources.MRM_SyncingImageDataTxt;

                                 ctx = new RequestContext();
                                 ctx.Mode = "Sync";
                                 ctx.RouteIDs = SelectedRoutes.Select(x => x.RouteID.Value).ToArray();

                                 // Upload the tickets
                                 ProgressContent = Resources.MRM_SyncingTicketimageTxt;

                                 // Ticket images are uploaded one by one. A session message stops
                                 // the loop, and other failures list the ticket. Whenever the
                                 // fetch succeeded, the pointer list is saved back afterwards.
                                 var ticketImgResponse = _ticketImagePointerBL.GetMany(ctx);
                                 if (ticketImgResponse != null && ticketImgResponse.Success)
                                 {
                                     var ticketPtrList = ticketImgResponse.Result;
                                     var tikImgApi = new TicketImageHelperAPI();
                                     foreach (var ticket in ticketPtrList)
                                     {
                                         var uploadTicketResponse = tikImgApi.UploadImage(ticket);
                                         if (!uploadTicketResponse.Item1)
                                         {
                                             remSyncCount = -1;
                                             if (!string.IsNullOrWhiteSpace(uploadTicketResponse.Item2) && uploadTicketResponse.Item2.ToLower().Contains("session"))
                                             {
                                                 sessExpFlag = true;
                                                 break;
                                             }
                                             else
                                             {
                                                 sbResponseString.Append(Resources.MRM_ImageSyncfailedForTicketsTxt + ticket.TicketID.ToString() + Environment.NewLine);
                                             }
                                         }
                                     }

                                     _ticketImagePointerBL.CreateMany(ticketPtrList, false, true);
                                 }

                                 // Upload the stop objects
                                 ProgressContent = Resources.MRM_SyncingObjImageData;
                                 // Object images follow the same pattern as tickets, with
                                 // StopObjectID in the failure lines.
                                 var objPtrResponse = _objectImagePointerBL.GetMany(ctx);
                                 if (objPtrResponse != null && objPtrResponse.Success)
                                 {
                                     var objPtrList = objPtrResponse.Result;
                                     var objImgApi = new ObjectImageHelperAPI();
                                     foreach (var objPtr in objPtrList)
                                     {
                                         var objImagePtr = objImgApi.UploadImage(objPtr);
                                         if (!objImagePtr.Item1)
                                         {
                                             remSyncCount = -1;
                                             if (!string.IsNullOrWhiteSpace(objImagePtr.Item2) && objImagePtr.Item2.ToLower().Contains("session"))
                                             {
                                                 sessExpFlag = true;
                                                 break;
                                             }
                                             else
                                             {
                                                 sbResponseString.Append(Resources.MRM_imageSyncfailedForObjTxt + objPtr.StopObjectID.ToString() + Environment.NewLine);
                                             }
                                         }
                                     }

                                     _objectImagePointerBL.CreateMany(objPtrList, false, true);
                                 }
                             }

                             // On full success, the object-reading cache is reset and the visited
                             // readings of objects on this route's stops are removed.
                             if (remSyncCount == 0)
                             {
                                 var stopids = obtaroData.LocalStops.Where(a => a.RouteID ==
                                     currRoute.RouteID).Select(a => a.StopID);
                                 obtaroData.ClearObjReadings();
                                 foreach (var stpObj in obtaroData.LocalStopObjects.Where(a => stopids.Contains(a.StopID)).Select(a => a.StopObjectID))
                                     obtaroData.VisitedObjectReadings.RemoveAll(a => a.Key.Equals(stpObj.Value));
                                 _syncStatus = Resources.MRM_SyncSuccessfulTxt;
                                 isBusy = false;
                                 ShowLoader = false;
                                 LoadingContent = Resources.Loading_Txt;
                                 Logger.Log("Sync complete ..", EventLogEntryType.Information);
                             }
                             else
                             {
                                 // Session expiry takes priority over the collected failure lines.
                                 // With several routes, the dialog shows the status of the last
                                 // route processed.
                                 if (sessExpFlag)
                                 {
                                     _syncStatus = Resources.MRM_SessionExpiredErrMsg;
                                 }
                                 else
                                 {
                                     Logger.Log($"Sync failed for dates: {sbResponseString.ToString()}", EventLogEntryType.Information);
                                     _syncStatus = sbResponseString.ToString();
                                 }
                             }

                             // The sync time is stamped and the route saved whether or not the
                             // upload succeeded.
                             currRoute.LastSyncDate = DateTime.Now;
                             _routeBL.Create(currRoute);
                         }

                         // With the exception framework on, the local error records of the
                         // selected routes are replaced with those in obtaroData.ErrorRecords on a
                         // pool thread, without waiting.
                         if (obtaroData.IsExceptionFrameworkEnabled)
                         {
                             Task.Run(() =>
                             {
                                 _errorRdngsBL.DeleteAll(SelectedRoutes.Select(x => x.RouteID.Value.ToString()).Aggregate((x, y) => x + "," + y));
                                 _errorRdngsBL.CreateMany(obtaroData.ErrorRecords.Where(x => SelectedRoutes.Any(y => y.RouteID.Value == x.RouteID.Value)), false);
                             });
                         }
                     }
                     else
                     {
                         // A declined prompt reports cancellation only when records were pending;
                         // otherwise the status stays empty and no dialog appears.
                         if (syncVM.RecordsToBeSynced.Value > 0)
                             _syncStatus = Resources.MRM_SyncCalcelledByUserTxt;
                     }
                 }));
            synDispatcher.Completed += Dispatcher_Completed;
        }

        /// <summary>
        /// Runs on the UI thread after the dispatched sync action. Progress goes to 100 and shows
        /// _syncStatus, and a non-empty status is shown in a dialog. A successful sync that started
        /// from AutoUpdate, with AutoUpdateEnabled true, resets the source and asks for the build
        /// update.
        /// </summary>
        private void Dispatcher_Completed(object sender, EventArgs e)
        {
            ProgressValue = 100;
            ProgressContent = _syncStatus;
            IsBusy = false;

            if (!string.IsNullOrWhiteSpace(_syncStatus))
            {
                IsBusy = true;
                ShowLoader = false;
                CustomMessageBoxView.Show(
                    _syncStatus,
                    "Notification",
                    MessageBoxButton.OKCancel,
                    Resources.OKBtn,
                    -1,
                    Resources.Cancel_Btn);
                ShowLoader = true;
                IsBusy = false;
            }

            if (!string.IsNullOrWhiteSpace(_syncStatus) && _syncStatus.Equals(Resources.MRM_SyncSuccessfulTxt,
                    StringComparison.CurrentCultureIgnoreCase)
                                                       && Convert.ToBoolean(ConfigurationManager.AppSettings["AutoUpdateEnabled"])
                && _syncSource.ToLower().Equals("autoupdate")
                )
            {
                _syncSource = "Sync";
                Messenger.Default.Send<string>("UpdateBuild", "UpdateBuild");
            }
        }
        /// <summary>
        /// Origin of the current sync, set by ExecuteSync. Dispatcher_Completed compares it
        /// case-insensitively with autoupdate and then sets it back to Sync.
        /// </summary>
        private string _syncSource = "Sync";

        /// <summary>
        /// Reports only exceptions thrown in the counting phase; upload failures reported by the
        /// server go into _syncStatus instead.
        /// </summary>
        private void SyncBackgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                Logger.Log("Sync failed => " + e.Error.ToString(), EventLogEntryType.Information);
                ProgressContent = e.Error.Message;
                IsBusy = true;
                ShowLoader = false;
                CustomMessageBoxView.Show(
                    e.Error.Message,
                    "Notification",
                    MessageBoxButton.OK,
                    Resources.OKBtn,
                    -1,
                    Resources.Cancel_Btn);
                ShowLoader = true;
                IsBusy = false;
            }
        }

        #endregion Sync

        #region Restore

        /// <summary>
        /// Restore feature
        /// </summary>
        private void RestoreBackgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Runs after restore DoWork finishes or throws. On failure, the inner exception's
            // message if there is one, otherwise the outer message, becomes the status, and
            // IsRestoreInProgress is cleared. On success, _restoreStatus already holds the success
            // text set at the end of DoWork.
            IsBusy = false;
            ProgressValue = 100;
            if (e.Error != null)
            {
                ProgressContent = "Restore Failed";
                Messenger.Default.Send(false, "IsRestoreInProgress");
                var error = e.Error.InnerException != null ? e.Error.InnerException.Message : e.Error.Message;
                _restoreStatus = error;
            }
            else
            {
                // On success, progress shows the completion text. The status dialog is shown
                // afterwards in either case.
                ProgressContent = Resources.MRM_RestoreCompletedTxt;
                Messenger.Default.Send(true, "Restore_Succeeded");
                Messenger.Default.Send("ReloadNotifications", "ReloadNotifications");

                // The comma-joined selected route IDs, together with the team, trigger a
                // dynamic-route refresh. Aggregate without a seed needs at least one selected
                // route, and RestoreCommand's CanExecute requires one.
                var selectedRouteIDs = SelectedRoutes.Select(x => x.RouteID.Value.ToString()).ToList();

                var repoUpdReqCtx = selectedRouteIDs.Aggregate((f, n) => f + "," + n);

                Messenger.Default.Send(new Tuple<string, long>(repoUpdReqCtx, DefaultTeamId), "DynamicRouteTrigger");

                //// Highlight the wells that went down.

                if (isHighlightDownWells)
                {
                    // Runs synchronously here, after the restored readings are in the local store.
                    Logger.Log("Setting colorcode for well down objects", EventLogEntryType.Information);
                    UpdateWellObjectsWithDownFlag(selectedRouteIDs);
                }
            }

            // The workspace opens only when some selected route is active and restored and at
            // least one local stop belongs to a selected route.
            if (SelectedRoutes.Count > 0 && SelectedRoutes.Any(a => a.IsActive.GetValueOrDefault(-100).Equals(1) && a.LastRestoreDate.HasValue)
                && obtaroData.LocalStops.Where(
                    x => SelectedRoutes.Select(y => y.RouteID.Value).Contains(x.RouteID.Value))
                    .Count() > 0)
            {
                Messenger.Default.Send(true, "IsWorkspaceClickable");
            }
            else
            {
                Messenger.Default.Send(false, "IsWorkspaceClickable");
            }
            // The status dialog is shown for both outcomes.
            IsBusy = true;
            ShowLoader = false;
            CustomMessageBoxView.Show(
                _restoreStatus,
                "Notification",
                MessageBoxButton.OK,
                Resources.OKBtn,
                -1,
                Resources.Cancel_Btn);
            ShowLoader = true;
            IsBusy = false;
        }

        /// <summary>
        /// Restore on the worker thread. When the role allows team view, the team is the chosen
        /// team, then the login team, then -1; otherwise it is -1. Every failed server step throws,
        /// and RunWorkerCompleted reports the message. Progress passes through 0, 5, 25, 30, 32,
        /// 40, 75 and 90.
        /// </summary>
        private void RestoreBackgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            //// Setting the default teamId for the user
            DefaultTeamId = IsTeamViewEnabledFromRole
                ? (SelectedTeam != null && SelectedTeam.TeamID != null)
                    ? (long)SelectedTeam.TeamID
                    : (LoginSession.TeamID != null)
                        ? long.Parse(LoginSession.TeamID.ToString())
                        : -1
                : -1;

            System.Threading.Thread.CurrentThread.CurrentUICulture = new CultureInfo(Application.Current.Properties["cultureInfo"].ToString());
            // This flag is sent as true here and as false at the very end. After a thrown
            // exception, the completed handler sends it as false.
            Messenger.Default.Send(true, "IsRestoreInProgress");
            ProgressValue = 0;

            // Steps run in dependency order: team and window first, then master data and a reload
            // of local entities, route details, error readings and pruning. Next come routes and
            // stops for all routes, then objects, readings and images per route, with stop totals
            // last. The set holds a copy of the selection for the start message, the route IDs and
            // pruning.
            var allRoutes = new HashSet<Route>(SelectedRoutes);
            Logger.Log("Restore started ..", EventLogEntryType.Information);
            Messenger.Default.Send(allRoutes.Select(x => x.RouteName).Aggregate((a, b) => a + ", " + b), "RestoreStarted");
            IsBusy = true;

            // When every selected route was last restored on its display day and that day is not
            // today, the window is moved to start now. Example: routes restored yesterday for
            // yesterday make today's restore target today.
            if (SelectedRoutes.All(x => x.LastRestoreDate.HasValue &&
                x.LastRestoreDate.Value.Date.Equals(x.LatestReadingDisplayDate.Value.Date) &&
                x.LastRestoreDate.Value.Date != DateTime.Now.Date))
            {
                RdngsStartDate = DateTime.Now;
            }

            //// Store the readings date in AppLevelData
            obtaroData.ReadingsStartDate = RdngsStartDate;
            obtaroData.LastKnownReading = new Dictionary<Tuple<long, long, long>, IEnumerable<Tuple<DateTime, long>>>();

            // Records this restore's day count; the NumOfReadingDays setter compares against it to
            // warn about later changes.
            _prevReadingDays = NumOfReadingDays;
            LoadingContent = Resources.MRM_RestoringTxt;
            ProgressContent = Resources.MRM_StartingRestoreTxt;
            // Routes with IDs of 0 or less are left out of the list sent to the server.
            // Convert.ToInt32 turns a null RouteID into 0, so such routes are left out as well.
            var selectedRouteIds = allRoutes.Where(p => Convert.ToInt32(p.RouteID) > 0).Select(p => (int)(p.RouteID)).ToList();

            MasterData md = new MasterData(LoginSession.SessionID, LoginSession.Username, DefaultTeamId,
                GlobalConfig.IsEditRestrictionEnabled, GlobalConfig.EditDateRange);

            ProgressContent = Resources.MRM_RestoringMasterDataTxt;
            ProgressValue = 5;
            // Master data is restored for the comma-joined positive route IDs. A failure is logged
            // and thrown, ending restore before any route data is touched.
            var masterRestoreResp = md.RestoreMasterData(SelectedRoutes.Where(x => x.RouteID > 0).Select(y => y.RouteID.Value.ToString()).Aggregate((x, y) => x + "," + y));
            if (!masterRestoreResp.Success)
            {
                Logger.Log(masterRestoreResp.Message, EventLogEntryType.Information);
                throw new Exception(masterRestoreResp.Message);
            }

            ProgressValue = 25;
            // The user id is looked up by name, ignoring case, in the list LoadRoutes filled. An
            // unknown name yields the default pair and id 0.
            int userId = (int)obtaroData.ObjReadings.UsersList.FirstOrDefault(a => a.Value.ToString().Equals(LoginSession.Username, StringComparison.CurrentCultureIgnoreCase)).Key;

            // Local entities are reloaded after the master data, so the later steps see the new
            // lookups.
            obtaroData.FillLocalEntites(); // read entities from DB
            obtaroData.LoggedInUser = userId;

            ProgressContent = Resources.MRM_RestoreMasterDataCompletedTxt;

            //// call api to obtain details
            ProgressContent = Resources.MRM_RestoreRouteObjectDetailsTxt;
            _serverAPI.SetUserName(LoginSession.Username);
            // Route details include stops and objects. A failure throws before the local stores
            // are pruned or overwritten.
            OBTAROApiResult<RouteDetails> getRoutesResult = _serverAPI.GetRouteDetails(selectedRouteIds, DefaultTeamId);
            ProgressValue = 30;

            if (!getRoutesResult.Success)
            {
                throw new Exception(getRoutesResult.Message);
            }

            if (obtaroData.IsExceptionFrameworkEnabled)
            {
                var getErrorRecordsContext = new RequestContext();
                // Error readings cover NoOfDaysForErrorReadings days back from now, or 7 when the
                // setting is blank. They are saved only when deleting the old ones succeeds.
                int noOfDays = string.IsNullOrWhiteSpace(ConfigurationManager.AppSettings["NoOfDaysForErrorReadings"]) ? 7 : Convert.ToInt32(ConfigurationManager.AppSettings["NoOfDaysForErrorReadings"]);
                getErrorRecordsContext.RouteIDsString = selectedRouteIds.Select(x => x.ToString()).Aggregate((x, y) => x + "," + y);
                getErrorRecordsContext.FromDate = DateTime.Now;
                getErrorRecordsContext.NumDays = noOfDays;
                getErrorRecordsContext.Mode = LoginSession.Username;
                ProgressContent = "Getting error readings";
                var errorReadingChk = _errorReadingsAPI.GetErrorRecords(getErrorRecordsContext, DefaultTeamId);

                if (errorReadingChk.Success)
                {
                    ProgressContent = "Saving error readings";
                    if (_errorRdngsBL.DeleteAll(selectedRouteIds.Select(x => x.ToString()).Aggregate((x, y) => x + "," + y)).Success)
                    {
                        _errorRdngsBL.CreateMany(errorReadingChk.Result, false);
                        ProgressValue = 32;
                    }
                }
            }

            // this will delete all the db records for the routes that were restored earlier, and are not in the selected route list.
            var pruneSqlite = 0;
            if (obtaroData.PruneSQLiteForOlderRoutes)
            {
                // MaxDBFileSize gives the size limit in MB; an unparsable value or 0 falls back to
                // 10.
                if (!int.TryParse(ConfigurationManager.AppSettings["MaxDBFileSize"], out pruneSqlite) || pruneSqlite ==
                    0)
                {
                    pruneSqlite = 10;
                }

                if (SQLiteDBUtils.GetDBSizeInMB() > pruneSqlite)
                {
                    // Only routes restored earlier that are not part of this restore are pruned,
                    // and only when the database exceeds the limit. Pruned routes get
                    // CompletionStatus 1.
                    var prunableRoutes = Routes.Where(x =>
                        !allRoutes.Any(y => y.RouteID == x.RouteID) && x.LastRestoreDate.HasValue &&
                        x.LastRestoreDate.HasValue).ToList();
                    var routeIdsToBePruned = prunableRoutes.Select(x => x.RouteID.Value).ToList();
                    if (_routeBL.PruneSQLiteForOlderRoutes(routeIdsToBePruned).Success)
                    {
                        prunableRoutes.ForEach(x => x.CompletionStatus = 1);
                        _routeBL.UpdatePartial(prunableRoutes);
                    }
                }
            }

            // now pull new data from server
            ProgressContent = Resources.MRM_RestoringCertainRoutesTxt;

            var stopObjs = new StopObjects();
            List<TordeLio.OBTARO.Model.ModelExt.StopObject> stopObjList = null;
            var loadStatus = string.Empty;
            // meterCount is the number of routes the server returned; the progress steps below
            // divide by it.
            var meterCount = getRoutesResult.Result.Routes.Count;
            // save the no of days in config
            ConfigurationManager.AppSettings["TotalNoOfDaysToDisplay"] = NumOfReadingDays.ToString();

            // When the server returned a different number of routes than were selected, the local
            // metadata of selected routes it did not return is deleted.
            if (meterCount != SelectedRoutes.Count)
            {
                var restorableRoutes = new HashSet<long>(getRoutesResult.Result.Routes.Where(x => x.RouteID.HasValue).Select(x => Convert.ToInt64(x.RouteID)).ToList());
                var localRoutes = SelectedRoutes.Where(x => x.RouteID.HasValue && !restorableRoutes.Contains(x.RouteID.Value)).ToList();
                if (localRoutes.Count() > 0)
                {
                    foreach (var localRoute in localRoutes)
                    {
                        _routeBL.DeleteRouteMeta(localRoute.RouteID.Value);
                    }
                }
            }

            // First pass: each returned route is stamped with reader, day count, display day and
            // team, and its old metadata is deleted. Then the route is saved, and its stops are
            // saved only if the route save succeeded.
            foreach (var route in getRoutesResult.Result.Routes)
            {
                route.LastReaderID = obtaroData.LoggedInUser;
                route.ReadingDisplayCount = NumOfReadingDays;
                // The display day becomes today when the route's last restore fell on its display
                // day and that day is not today; otherwise it is the chosen start day.
                route.LatestReadingDisplayDate = (route.LastRestoreDateTime.HasValue && route.LastRestoreDateTime.Value.Date.Equals(route.LatestReadingDisplayDate.Value.Date) && route.LastRestoreDateTime.Value.Date != System.DateTime.Now.Date) ? System.DateTime.Now.Date : obtaroData.ReadingsStartDate;
                route.TeamID = DefaultTeamId;
                ProgressContent = Resources.MRM_RouteDataDeletedTxt + route.RouteName;
                _routeBL.DeleteRouteMeta((long)route.RouteID);

                // Integer truncation makes this step depend on the route count: one route adds 5,
                // two add 2, and six or more add 0.
                ProgressValue += (int)(5 * 1.0 / meterCount);
                ProgressContent = Resources.MRM_RouteDataDeletedTxt + route.RouteName;
                Logger.Log(string.Format("{1} {0} ..", route.RouteName, Resources.MRM_LocalRouteDataDeletedTxt), EventLogEntryType.Information);
                loadStatus = string.Format("{0} {1}", Resources.MRM_RestoringRouteTxt, route.RouteName);

                //// now update route and rdng data
                OBTAROApiResult<TordeLio.OBTARO.DataEntities.Route> saveRouteResult = _serverAPI.SaveRoute(route, _routeBL);

                List<TordeLio.OBTARO.Model.ModelExt.Stop> ss = new List<TordeLio.OBTARO.Model.ModelExt.Stop>();
                if (saveRouteResult.Success)
                {
                    foreach (TordeLio.OBTARO.Model.ModelExt.Stop s in route.StopsList)
                    {
                        ss.Add(s);
                    }

                    ProgressContent = Resources.MRM_SavingStopInfoTxt + route.RouteName;
                    _serverAPI.SaveStops(ss, _stopBL);
                    ProgressValue += (int)(2 * 1.0 / meterCount);
                    ProgressContent = Resources.MRM_DoneSavingStopInfoTxt + route.RouteName;
                }
            }

            // Second pass, run after every route and stop is saved. For each route, objects are
            // gathered in StopObjectType order and saved and the old readings are deleted. Then
            // readings, missing readings, image pointers and tank strappings are fetched for the
            // window.
            foreach (var route in getRoutesResult.Result.Routes)
            {
                stopObjList = new List<TordeLio.OBTARO.Model.ModelExt.StopObject>();
                foreach (var stop in route.StopsList)
                {
                    string stopMsg = $"{Resources.MRM_StopInfoTxt} {stop.StopName}";
                    foreach (
                        var stopObject in stop.StopObjectList.OrderBy(x => x.StopObjectType))
                    {
                        string stopObjMsg = $"{Resources.MRM_StopObjTxt} {stopObject.StopObjectName}";
                        ProgressContent = loadStatus + stopMsg + stopObjMsg;
                        stopObjList.Add(stopObject);
                    }
                }

                if (stopObjList.Count > 0)
                {
                    ProgressContent = Resources.MRM_SavingobjInfoTxt;
                    stopObjs.SaveStopObjects(stopObjList, _stopObjectBL, (long)route.RouteID);
                    ProgressContent = Resources.MRM_DonesavingObjInfoTxt;
                }

                // Progress is raised to at least 40 here, however far the first pass moved it.
                ProgressValue = Math.Max(progressValue, 40);
                _routeBL.DeleteReadingsForRoute((long)route.RouteID);

                if (route != null)
                {
                    // The window is the NumOfReadingDays days before now when custom start dates
                    // are allowed and the route was last restored on its display day before today.
                    // Otherwise it ends at obtaroData.ReadingsStartDate. Example: 30 days and
                    // start day D give D-30 through D.
                    var selDateRange = (_isCustomStartDateEnabled && route.LastRestoreDateTime.HasValue && route.LastRestoreDateTime.Value.Date.Equals(route.LatestReadingDisplayDate.Value.Date) && route.LastRestoreDateTime.Value.Date != System.DateTime.Now.Date) ? (
                        new
                        {
                            rdngStartDate = System.DateTime.Now.AddDays(-1 * numOfReadingDays),
                            rdngEndDate = System.DateTime.Now
                        }) : new
                        {
                            rdngStartDate = obtaroData.ReadingsStartDate.AddDays(-1 * numOfReadingDays),
                            rdngEndDate = obtaroData.ReadingsStartDate
                        };

                    ProgressContent = Resources.MRM_FetchingReadingsDataTxt + route.RouteName;
                    Logger.Log("Restore start date - " + selDateRange.rdngStartDate, EventLogEntryType.Information);
                    Logger.Log("Restore end date - " + selDateRange.rdngEndDate, EventLogEntryType.Information);

                    // Readings are fetched for the route, window, user and team, and they are
                    // written only when the fetch succeeds.
                    OBTAROApiResult<TordeLio.OBTARO.RestAPI.RestModels.ReadingType> allReadings = new ReadingsData((long)route.RouteID, selDateRange.rdngStartDate,
                        selDateRange.rdngEndDate, LoginSession.Username, DefaultTeamId).GetAllReadingTypes();
                    if (allReadings != null && allReadings.Success)
                    {
                        ReadingsData rD = new ReadingsData((long)route.RouteID);
                        Logger.Log(string.Format("Writing readings data for {0} ..", route.RouteName), EventLogEntryType.Information);
                        // Each half adds 35 divided by the route count and by 2, truncated: one
                        // route adds 17 before writing and 17 after, two routes add 8 each time.
                        ProgressValue += (int)(35 * 1.0 / meterCount / 2);
                        ProgressContent = Resources.MRM_SavingRdngsForRouteTxt + route.RouteName;
                        rD.ParallelRWReadingsToDB(allReadings, route.StopsList);
                        ProgressValue += (int)(35 * 1.0 / meterCount / 2);
                        ProgressContent = Resources.MRM_CreatingBlankRdngTxt + route.RouteName;

                        // Gaps are filled from the readings just fetched and the shared data, then
                        // written as separate records.
                        ReadingInfo missingReadings = RouteUtils.FillLastKnownReadingsData(allReadings.Result, route, obtaroData);
                        rD.ParallelRWMissingReadingsToDB(missingReadings);

                        // save img pointer list
                        TicketImageHelperAPI ticketImgHelper = new TicketImageHelperAPI();
                        var tik_ip = ticketImgHelper.GetImageList(route.RouteID.Value, selDateRange.rdngStartDate,
                            selDateRange.rdngEndDate, LoginSession.Username);
                        // Ticket pointers are saved only when readings were fetched; the object
                        // pointers below are saved even if the reading fetch failed.
                        if (tik_ip != null && tik_ip.Result != null)
                        {
                            _ticketImagePointerBL.CreateMany(tik_ip.Result, true, false);
                        }

                        // Sub-reading counts are recomputed after writing, the same call that
                        // OnNavigatedFrom makes.
                        _routeBL.SetCountsForSubReadings(route.RouteID.Value);
                    }

                    ObjectImageHelperAPI objImgHelper = new ObjectImageHelperAPI();
                    var obj_ip = objImgHelper.GetImageList((long)route.RouteID, selDateRange.rdngStartDate, selDateRange.rdngEndDate, LoginSession.Username);
                    if (obj_ip != null && obj_ip.Result != null)
                    {
                        _objectImagePointerBL.CreateMany(obj_ip.Result, true, false);
                    }

                    ProgressContent = Resources.MRM_DoneSavingRoutetxt + route.RouteName;
                    var _strappingBL = new TankStrappingObjectBL();
                    var _tankObj = new TankObjects();
                    // Strappings are fetched for every route, whether or not readings were
                    // fetched.
                    var strappings = _tankObj.GetTankStrappingDetails((long)route.RouteID, 0, DefaultTeamId);
                    if (strappings.ResultCount > 0)
                    {
                        // Strappings are de-duplicated by the pair of StrappingID and
                        // TankStrappingID before saving.
                        _strappingBL.CreateMany(strappings.Result.Distinct(a => new { a.StrappingID, a.TankStrappingID }), true);
                    }
                }
            }

            //// Compute stop total values

            Logger.Log("Computing stoptotalvalues during restore", EventLogEntryType.Information);
            ProgressValue = 75;
            ProgressContent = Resources.MRM_ComputingStoptotalValuesTxt;
            var _BL = new StopTotalValueBL();

            BaseStopTotalParams stpTotalParams = null;

            // Enhanced totals cover NumOfReadingDays days ending on the start day, inclusive: 30
            // days from day D give D-29 through D. The other path passes D-30 through D.
            if (obtaroData.EnhancedStopTotals)
            {
                NewStopTotalComputation _stopTotalComp = new NewStopTotalComputation();

                stpTotalParams = new NewStopTotalParams()
                {
                    StartDate = RdngsStartDate.AddDays(-1 * NumOfReadingDays + 1).Date,
                    EndDate = RdngsStartDate.Date,
                };

                var requestContext = new RequestContext()
                {
                    Mode = "StopTotalBulk",
                    FromDate = stpTotalParams.StartDate,
                    ToDate = stpTotalParams.EndDate,
                };

                Logger.Log("New stoptotal computation ..", EventLogEntryType.Information);

                // The stop IDs for each positive route ID restored are taken from LocalStops.
                var stpsByRoutes = new Dictionary<long, List<long>>();
                foreach (var rt in selectedRouteIds)
                {
                    stpsByRoutes.Add(rt, obtaroData.LocalStops.Where(x => x.RouteID.Value.Equals(rt)).Select(x => x.StopID.Value).ToList());
                }

                requestContext.stpsByRoutes = stpsByRoutes;

                // One bulk call computes the totals for all routes in the window and returns them
                // keyed by day.
                var stopTotalValuesResult = ((NewStopTotalComputation)_stopTotalComp).ComputeStopTotalsBulk(requestContext);

                DateTime sdate = stpTotalParams.StartDate;

                // Results are saved day by day, and days without an entry are skipped.
                while (sdate.Date <= stpTotalParams.EndDate.Date)
                {
                    if (stopTotalValuesResult.ContainsKey(sdate.Date))
                    {
                        _stopTotalBL.CreateMany(stopTotalValuesResult[sdate.Date], true);
                    }

                    sdate = sdate.AddDays(1);
                }
            }
            else
            {
                // The other path computes the totals in one call and saves them only when the call
                // succeeds with a result.
                var stopTotalValuesResult = _BL.ComputeStopTotals(RdngsStartDate.AddDays(-1 * NumOfReadingDays).Date, RdngsStartDate.Date, null, null, null, false, null, -1);
                if (stopTotalValuesResult.Success && stopTotalValuesResult.Result != null)
                {
                    _stopTotalBL.CreateMany(stopTotalValuesResult.Result, false);
                }
            }

            ProgressValue = 90;
            ProgressContent = Resources.MRM_RdngObjsAfterRestoreTxt;

            if (isWhitingCustomChangesEnabled)
            {
                _attributeInfoBL.SetTktTypeButtonAttributesHidden();
            }

            // Caches filled before the restore are emptied here, after all writes are done.
            obtaroData.ClearObjReadings();
            obtaroData.VisitedObjectReadings = new List<KeyValuePair<long, string>>();
            obtaroData.VisitedWells = new List<TordeLio.OBTARO.DataEntities.Well>();
            _restoreStatus = Resources.MRM_RestoreSuccessfulTxt;

            Logger.Log("Restore complete ..", EventLogEntryType.Information);
            Messenger.Default.Send(false, "IsRestoreInProgress");
            SyncCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Marks the well objects of the given routes as down when their latest reading reports downtime.
        /// Step 1 - get only well objects of the routes
        /// Step 2 - get the downtime attributes of each well object
        /// Step 3 - check the latest standard or custom reading for downtime
        /// Step 4 - update the db for the stopobjects affected by the above steps
        /// </summary>
        /// <param name="selectedRouteIDs"></param>
        private void UpdateWellObjectsWithDownFlag(List<string> selectedRouteIDs)
        {
            // Step1
            try
            {
                // Any exception is logged and swallowed, so a failure here does not fail the
                // restore that called it.
                if (obtaroData.LocalStopObjects.Count() > 0)
                {
                    var downWellsList = new Dictionary<long, DateTime>();

                    // Stops are matched on the string form of their route ID, because the selected
                    // IDs arrive as strings.
                    var stopList = obtaroData.LocalStops.Where(x => selectedRouteIDs.IndexOf(x.RouteID.Value.ToString()) >= 0).Select(y => y.StopID.Value).ToList();
                    // Objects on those stops with StopObjectTypeID 1 are the candidates.
                    var stopObjCollByType = obtaroData.LocalStopObjects.Where(x => x.StopObjectTypeID.Value.Equals(1) && stopList.IndexOf(x.StopID.Value) >= 0).ToList(); // Step2

                    if (stopObjCollByType.Count() > 0)
                    {
                        // fetch all w.readings once instead of repeatedly fetching the records for each of the objects
                        var wellReadings = _wellReadingBL.GetAll().Result;
                        // All well readings and custom readings are loaded once and filtered per
                        // object below.
                        var customReadings = _custBL.GetAllWellReadings();
                        // Maps each candidate to pairs of downtime attribute ID and reading type;
                        // objects without such attributes are left out.
                        var wellObjDTattrIds = GetWellObjWithDTAttrs(stopObjCollByType);

                        if (wellObjDTattrIds.Count() > 0)
                        {
                            foreach (var stpObj in wellObjDTattrIds)
                            {
                                var stopObjectId = stpObj.Key;
                                var dtAttreadings = stpObj.Value;

                                for (int i = 0; i < dtAttreadings.Count(); i++)
                                {
                                    var rdngType = dtAttreadings[i].Item2;
                                    var attrID = dtAttreadings[i].Item1;

                                    // For standard readings, the newest reading of the well with
                                    // no ShouldSync value is checked. A DownTime above 0 records
                                    // the well with that reading's day.
                                    if (rdngType.IsCustom.Value.Equals(0) && wellReadings.Count() > 0)
                                    {
                                        TordeLio.OBTARO.DataEntities.WellReading potentialDownRdng = new TordeLio.OBTARO.DataEntities.WellReading();
                                        var rdngs = wellReadings.Where(x => x.WellID.Value.Equals(stopObjectId) && (!x.ShouldSync.HasValue)).ToList(); // and shouldsync case

                                        if (rdngs.Count() > 0)
                                        {
                                            potentialDownRdng = rdngs.OrderByDescending(y => y.ReadingDate.Value).First();
                                        }

                                        if (potentialDownRdng.DownTime != null)
                                        {
                                            if (potentialDownRdng.DownTime.Value > 0)
                                            {
                                                if (!downWellsList.ContainsKey(stopObjectId))
                                                {
                                                    downWellsList.Add(stopObjectId, potentialDownRdng.ReadingDate.Value.Date);
                                                }
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // For custom readings, the newest reading of this entity
                                        // for the object with no ShouldSync value is found. Its
                                        // decimal value for the downtime attribute, when above 0,
                                        // marks the well.
                                        if (customReadings.ResultCount > 0)
                                        {
                                            var rdngs = customReadings.Result.Where(x => x.ReadingEntityID.Equals(rdngType.EntityID.Value));
                                            if (rdngs != null && rdngs.Count() > 0)
                                            {
                                                var potentialDownRdng = rdngs.Where(y => y.StopObjectID.Equals(stopObjectId) && (!y.ShouldSync.HasValue)).OrderByDescending(x => x.ReadingDate).FirstOrDefault();
                                                if (potentialDownRdng != null)
                                                {
                                                    // If the well is already recorded with a day no
                                                    // later than this reading, the lookup is skipped.
                                                    // The first recorded day is kept in any case,
                                                    // because the add is guarded.
                                                    if (downWellsList.ContainsKey(stopObjectId) && downWellsList[stopObjectId].Date <=
                                                        potentialDownRdng.ReadingDate.Date)
                                                    {
                                                        continue;
                                                    }

                                                    var cr_ctx = new RequestContext();
                                                    cr_ctx.Mode = "StopTotal";
                                                    cr_ctx.StopReadingIDs = new HashSet<long>() {
                                                        potentialDownRdng.ReadingID.Value
                                                    };
                                                    var result = _custDecimalBL.GetMany(cr_ctx);
                                                    if (result.ResultCount > 0)
                                                    {
                                                        var resultrecord = result.Result.Where(x => x.AttributeID.Value.Equals(attrID));
                                                        if (resultrecord != null && resultrecord.Count() > 0)
                                                        {
                                                            if (resultrecord.First().Value.HasValue)
                                                            {
                                                                if (resultrecord.First().Value.Value > 0)
                                                                {
                                                                    if (!downWellsList.ContainsKey(stopObjectId))
                                                                    {
                                                                        downWellsList.Add(stopObjectId, potentialDownRdng.ReadingDate.Date);
                                                                    }
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }

                        // Each recorded well gets IsObjectDown 1, and all of them are written in
                        // one update.
                        if (downWellsList.Count() > 0)
                        {
                            List<StopObject> well2beUpdated = new List<StopObject>();
                            foreach (var wObj in downWellsList)
                            {
                                StopObject pt = stopObjCollByType.Where(x => x.StopObjectID.Value.Equals(wObj.Key)).First();
                                pt.IsObjectDown = 1;
                                well2beUpdated.Add(pt);
                            }

                            _stopObjectBL.Update(well2beUpdated);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Log("Error in highlight Well down object " + ex.Message, EventLogEntryType.Information);
            }
        }

        /// <summary>
        /// For each well object, finds its reading types and the selected attributes named
        /// downtime, compared in lower case, whose EntityViewID belongs to those types. Each match
        /// becomes a pair of attribute ID and the matching reading type. Objects with no match are
        /// not added, so the result holds only wells that can report downtime.
        /// </summary>
        private Dictionary<long, List<Tuple<long, TordeLio.OBTARO.DataEntities.ReadingType>>> GetWellObjWithDTAttrs(List<TordeLio.OBTARO.DataEntities.StopObject> wellObjects)
        {
            var wellObjMapsWithDTAttr = new Dictionary<long, List<Tuple<long, TordeLio.OBTARO.DataEntities.ReadingType>>>();

            var allAttrs = obtaroData.AllAttrs;
            foreach (var stpobj in wellObjects)
            {
                var attribuInfoList = new List<TordeLio.OBTARO.DataEntities.AttributeInfo>();
                var stpobjReadingTypes = StopObjectUtils.GetAllReadingTypesForObject(stpobj.StopObjectID.Value, stpobj.StopObjectType, stpobj.StopObjectTypeID.Value, stpobj.ObjectSubTypeID.Value, obtaroData).ToList();
                var readingTypeIdList = stpobjReadingTypes.Select(x => x.EntityViewID.Value).ToList();
                if (readingTypeIdList.Count() > 0)
                {
                    attribuInfoList = allAttrs.Where(x => x.AttributeName.ToLower().Equals("downtime")
                        && x.IsSelected.Value.Equals(1) && (readingTypeIdList.Contains(x.EntityViewID.Value))).ToList();
                }

                if (attribuInfoList.Count() > 0)
                {
                    foreach (var dtAttr in attribuInfoList)
                    {
                        List<Tuple<long, TordeLio.OBTARO.DataEntities.ReadingType>> customattrList;
                        if (wellObjMapsWithDTAttr.ContainsKey(stpobj.StopObjectID.Value))
                        {
                            customattrList = wellObjMapsWithDTAttr[stpobj.StopObjectID.Value];
                            customattrList.Add(Tuple.Create(dtAttr.AttributeID.Value, stpobjReadingTypes.Where(x => x.EntityViewID.Value.Equals(dtAttr.EntityViewID.Value)).First()));
                        }
                        else
                        {
                            customattrList = new List<Tuple<long, TordeLio.OBTARO.DataEntities.ReadingType>>();
                            customattrList.Add(Tuple.Create(dtAttr.AttributeID.Value, stpobjReadingTypes.Where(x => x.EntityViewID.Value.Equals(dtAttr.EntityViewID.Value)).First()));
                            wellObjMapsWithDTAttr.Add(stpobj.StopObjectID.Value, customattrList);
                        }
                    }
                }
            }

            return wellObjMapsWithDTAttr;
        }

        /// <summary>
        /// Runs after the confirmation action completes. A No answer does nothing, and a Yes while
        /// restore is already running sets the cancelled status instead of starting again.
        /// </summary>
        private void RestoreDispatcher_Completed(object sender, EventArgs e)
        {
            if (proceedWithRestore)
            {
                if (!RestoreBackgroundWorker.IsBusy)
                {
                    RestoreBackgroundWorker.RunWorkerAsync();
                }
                else
                {
                    _restoreStatus = Resources.MRM_RestoreCalcelledTxt;
                    Logger.Log("Restore cancelled after prompting warning ..", EventLogEntryType.Information);
                }
            }
        }

        /// <summary>
        /// Loads the user list and the current user's filter settings, requests the route list,
        /// pulls notifications when online, and splits the local notifications into active and
        /// dismissed. It then reloads entities from the database. It runs at start-up and again
        /// after a sign-in as another user.
        /// </summary>
        private void LoadRoutes()
        {
            obtaroData.ClearObjReadings();

            OBTAROApiResult<IEnumerable<UserInfo>> userInfoResult = new UserInfoBL().GetMany();

            //// Fill userslist
            List<KeyValuePair<int, string>> usrs = new List<KeyValuePair<int, string>>();
            if (userInfoResult.Success)
            {
                foreach (var p in userInfoResult.Result)
                {
                    if (p.UserName.Equals(LoginSession.Username, StringComparison.CurrentCulture))
                    {
                        obtaroData.FilterSettings = p.FilterSettings;
                    }

                    usrs.Add(new KeyValuePair<int, string>((int)p.UserID, p.UserName));
                }
            }

            obtaroData.ObjReadings.UsersList = usrs;
            obtaroData.ObjReadings.UserName = LoginSession.Username;

            // An unlisted user name yields 0 from the default pair.
            var userId = obtaroData.ObjReadings.UsersList.FirstOrDefault(a => a.Value.ToString().Equals(LoginSession.Username, StringComparison.CurrentCultureIgnoreCase)).Key;

            routeReqContext.UserID = userId;
            // The Workspace stamps what the user enters with this id, also on routes restored at an earlier sign-in.
            obtaroData.LoggedInUser = userId;

            // streams and routes available to user
            _serverAPI.GetAllRoutes(routeReqContext, LoginSession.TeamID != null ? long.Parse(LoginSession.TeamID.ToString()) : -1);

            // Notifications from the server are stored locally first, so the local read below
            // returns them when offline as well.
            var _notifSyncBL = new PushMessagesBL();
            if (CheckInternetAccess.IsAvailableNetworkActive())
            {
                var notifResult = new PushMessagesHelper().GetNotificationsForRoutes(userId);
                if (notifResult.Success && notifResult.Result.Count() > 0)
                {
                    _notifSyncBL.CreateMany(notifResult.Result);
                }
            }
            else
            {
                Logger.Log("App running in offline mode..", EventLogEntryType.Information);
            }

            // Active items are those not dismissed, newest first, then higher priority first for
            // equal times; a null IsDismissed counts as active. Dismissed items are sorted newest
            // first.
            var localNotifResult = _notifSyncBL.GetMany(userId);
            if (localNotifResult.Success)
            {
                obtaroData.ActiveActionItems = new ObservableCollection<TordeLio.OBTARO.DataEntities.UserNotification>(
                    localNotifResult.Result.Where(a => a.IsDismissed.GetValueOrDefault(-1) != 1).OrderByDescending(a => a.CreatedOn).ThenByDescending(a => a.PriorityID));

                obtaroData.DismissedActionItems = new ObservableCollection<TordeLio.OBTARO.DataEntities.UserNotification>(
                   localNotifResult.Result.Where(a => a.IsDismissed.GetValueOrDefault(-1) == 1).OrderByDescending(a => a.CreatedOn));
            }

            Logger.Log("Reading entities from DB after login", EventLogEntryType.Information);
            ReadEntitesFromDB();
        }

        private void DynamicRoutingChanged()
        {
            Logger.Log("Reading entities from DB after dynamic routing happened", EventLogEntryType.Information);
            ReadEntitesFromDB();
        }

        /// <summary>
        /// Reloads the entities, publishes obtaroData globally, sets IsSelected to match the
        /// current selection, rebuilds the sorted Routes and picks the team.
        /// </summary>
        private void ReadEntitesFromDB()
        {
            obtaroData.FillLocalEntites(); // read entities from DB
            OBTARODataWrapper.obtaroDataGlobalObj = obtaroData;

            foreach (var route in obtaroData.LocalRoutes)
            {
                if (SelectedRoutes.Any(x => x.RouteID.Value.Equals(route.RouteID.Value)))
                {
                    route.IsSelected = 1;
                }
                else
                {
                    route.IsSelected = 0;
                }
            }

            Routes = new ObservableCollection<Route>();
            // Order is primary, secondary, alternate, then any other category, sorted by name
            // within each group; the weights 1000 to 4000 only set that order. RouteCategory must
            // not be null.
            Routes = obtaroData.LocalRoutes.OrderBy(x => x.RouteCategory.Equals("primary") ? 1000 :
            (x.RouteCategory.Equals("secondary") ? 2000 :
            (x.RouteCategory.Equals("alternate") ? 3000 : 4000))).ThenBy(y => y.RouteName).ToObservableCollection();
            OnPropertyChanged("SelectedRoutes");
            var restoredRoutesList = Routes.Where(y => (y.LastRestoreDate.HasValue)).ToList();
            // The team is that of the most recently restored route, otherwise the login team,
            // otherwise -1.
            _defaultTeamId = restoredRoutesList.Count() > 0 ? long.Parse(restoredRoutesList.OrderByDescending(x => x.LastRestoreDate.Value).First().TeamID.Value.ToString()) : string.IsNullOrEmpty(LoginSession.TeamID) ? -1 : long.Parse(LoginSession.TeamID);
            // Setting the team runs CheckTeamViewSelectionChange; with no matching team,
            // SelectedTeam becomes null.
            SelectedTeam = Teams.FirstOrDefault(x => x.TeamID.Value.Equals(DefaultTeamId));
        }

        #endregion Restore

        #region Commands

        private void ExecuteCancel()
        {
        }

        /// <summary>
        /// The dialog runs on the UI dispatcher and stores its answer in proceedWithRestore, and
        /// RestoreDispatcher_Completed decides whether to start the worker. The flag is cleared
        /// first so a stale Yes cannot start a restore.
        /// </summary>
        private void ExecuteRestore()
        {
            ProgressValue = 0;
            proceedWithRestore = false;
            var restoreConfDispatcher = Application.Current.Dispatcher.BeginInvoke(
            DispatcherPriority.Background,
            new Action(() =>
            {
                IsBusy = true;
                ShowLoader = false;
                proceedWithRestore = CustomMessageBoxView.Show(Resources.MRM_RestoringRouteWarningTxt, Resources.Alert_Btn, MessageBoxButton.YesNo, Resources.Yes_Btn, -1, Resources.No_Btn);
                ShowLoader = true;
                IsBusy = false;
            }));
            restoreConfDispatcher.Completed += new EventHandler(RestoreDispatcher_Completed);
        }

        /// <summary>
        /// The source is recorded before starting. A request while a sync is running is ignored,
        /// but it still overwrites the source.
        /// </summary>
        private void ExecuteSync(string source)
        {
            _syncSource = source;
            ProgressValue = 0;

            if (!SyncBackgroundWorker.IsBusy)
            {
                SyncBackgroundWorker.RunWorkerAsync();
            }
        }

        #endregion Commands

        #region Routes logic

        /// <summary>
        /// Sends true on IsTeamviewSelectionChanged in three cases: no team is chosen while a
        /// selected route belongs to a team other than DefaultTeamId; the chosen team differs from
        /// DefaultTeamId; or the chosen team differs from some selected route's team.
        /// </summary>
        private void CheckTeamViewSelectionChange()
        {
            bool flag = false;
            if ((SelectedTeam == null || !SelectedTeam.TeamID.HasValue) && (selectedRoutes.Count() > 0 && selectedRoutes.Any(x => x.TeamID.HasValue && !x.TeamID.ToString().Equals(DefaultTeamId.ToString()))))
            {
                flag = true;
            }
            else if (SelectedTeam != null && SelectedTeam.TeamID.HasValue && !DefaultTeamId.Equals(SelectedTeam.TeamID.Value))
            {
                flag = true;
            }
            else if (SelectedTeam != null && SelectedTeam.TeamID.HasValue && selectedRoutes.Count() > 0
                && selectedRoutes.Any(x => x.TeamID.HasValue && !x.TeamID.Value.Equals(SelectedTeam.TeamID.Value)))
            {
                flag = true;
            }

            Messenger.Default.Send(flag, "IsTeamviewSelectionChanged");
        }

        /// <summary>
        /// Applies the view's selection and sets each route's IsSelected flag to match. When
        /// LoadOnlyRestoredDays is on, it then aligns the start day with the routes' display days.
        /// </summary>
        private void PopulateSelectedRoutes(object items)
        {
            IEnumerable<Route> selRoutes = (items as ObservableCollection<object>).Cast<Route>();
            SelectedRoutes = new ObservableCollection<Route>(selRoutes);
            var minDate = DateTime.MinValue;
            var maxDate = DateTime.MaxValue;
            // The flag follows the selection: the Workspace, mass carry-forward and bulk add list the routes marked 1.
            foreach (var route in Routes)
                route.IsSelected = SelectedRoutes.Any(a => a.RouteID.Value.Equals(route.RouteID.Value)) ? 1 : 0;
            // minDate ends with the latest display day among the selected routes and maxDate with
            // the earliest; for example, days D and D+2 give minDate D+2 and maxDate D. Both keep
            // their starting values unless LoadOnlyRestoredDays is true, and in that case the
            // block below is skipped.
            foreach (var selRoute in SelectedRoutes)
            {
                var x = Routes.First(a => a.RouteID.Value.Equals(selRoute.RouteID.Value));
                if (x.LatestReadingDisplayDate.HasValue)
                {
                    if (Convert.ToBoolean(ConfigurationManager.AppSettings["LoadOnlyRestoredDays"]))
                    {
                        if (DateTime.Compare(x.LatestReadingDisplayDate.Value, minDate) > 0)
                            minDate = x.LatestReadingDisplayDate.Value;
                        if (DateTime.Compare(x.LatestReadingDisplayDate.Value, maxDate) < 0)
                            maxDate = x.LatestReadingDisplayDate.Value;
                    }
                }
            }

            if (SelectedRoutes.Count > 0 && (DateTime.Compare(minDate, DateTime.MinValue) != 0) && (DateTime.Compare(maxDate, DateTime.MaxValue) != 0))
            {
                // if the user can change the start date, the date should change to the restored date
                if (DateTime.Compare(minDate.Date, RdngsStartDate.Date)
                > 0 && _isCustomStartDateEnabled)
                {
                    // With custom start dates, a start day earlier than the latest display day is
                    // moved up to that day.
                    RdngsStartDate = minDate;
                }
                else
                {
                    if (!_isCustomStartDateEnabled)
                    {
                        // Without custom start dates, several routes on different display days
                        // produce a warning and block the workspace; otherwise the start day
                        // becomes now.
                        if (SelectedRoutes.Count > 1 &&
                            (Convert.ToBoolean(ConfigurationManager.AppSettings["LoadOnlyRestoredDays"]) &&
                             (DateTime.Compare(minDate.Date, maxDate.Date) != 0)))
                        {
                            IsBusy = true;
                            ShowLoader = false;
                            CustomMessageBoxView.Show(
                                Resources.MRM_DifferentRestoreDateWarningMsg,
                                "Notification",
                                MessageBoxButton.OK,
                                Resources.OKBtn,
                                -1,
                                Resources.Cancel_Btn);
                            ShowLoader = true;
                            IsBusy = false;
                            Messenger.Default.Send(false, "IsWorkspaceClickable");
                            return;
                        }
                        else
                        {
                            RdngsStartDate = DateTime.Now;
                        }
                    }
                }
            }
        }

        #endregion Routes logic

        public event NotifyCollectionChangedEventHandler CollectionChanged;

        /// <summary>
        /// Raises an Add event with the whole collection as the single changed item.
        /// </summary>
        public void OnCollectionChanged(ObservableCollection<Route> oc)
        {
            if (CollectionChanged != null)
            {
                CollectionChanged(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, oc));
            }
        }

        #region Interface realization

        /// <summary>
        /// Always true, so Prism reuses this instance for navigation to the view.
        /// </summary>
        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            return true;
        }

        /// <summary>
        /// The sub-reading counts of the selected routes are recomputed on a pool thread, without
        /// waiting.
        /// </summary>
        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
            Task.Run(() =>
            {
                foreach (var stp in SelectedRoutes)
                {
                    _routeBL.SetCountsForSubReadings(stp.RouteID.Value);
                }
            });
        }

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            // Each sign-in registers the data of its user. After a logout and a sign-in as another
            // user, the routes are loaded again with that user's data and session.
            IFDGData signedIn = _container.Resolve<IFDGData>();
            // A different instance from the container means a new sign-in. The new store is taken
            // over and gets the current start day, the session id is refreshed, the selection is
            // emptied and the routes are reloaded.
            if (!ReferenceEquals(signedIn, obtaroData))
            {
                obtaroData = signedIn;
                obtaroData.ReadingsStartDate = RdngsStartDate;
                routeReqContext.sssid = LoginSession.SessionID;
                SelectedRoutes = new ObservableCollection<Route>();
                LoadRoutes();
            }

            // Network state may have changed while the view was away, so both commands re-check
            // CanExecute.
            RestoreCommand.RaiseCanExecuteChanged();
            SyncCommand.RaiseCanExecuteChanged();

            if (firstTime)
            {
                // On the first navigation, the action items are opened whenever ActiveActionItems
                // is not null.
                if (obtaroData.ActiveActionItems != null && obtaroData.ActiveActionItems.Count >= 0)
                {
                    Messenger.Default.Send("ActionItemsClicked", "ActionItemsClicked");
                }

                firstTime = false;
            }
            obtaroData.CurrentView = "Routes"; // this "workflow" is launched on "MyRoutes View"
            OnPropertyChanged("SelectedRoutes");
        }

        /// <summary>
        /// False lets Prism remove the view from its region once it is navigated away from.
        /// </summary>
        public bool KeepAlive => false;

        #endregion Interface realization
    }
}
