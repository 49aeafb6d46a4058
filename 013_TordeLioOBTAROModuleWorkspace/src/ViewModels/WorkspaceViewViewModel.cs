using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Configuration;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using Microsoft.Practices.Prism.Commands;
using TordeLio.OBTARO.BL.AppLevelData;
using TordeLio.OBTARO.BL.Impls;
using TordeLio.OBTARO.Common.Requests;
using TordeLio.OBTARO.Common.Utils;
using TordeLio.OBTARO.DataEntities;
using TordeLio.OBTARO.Infrastructure;
using TordeLio.OBTARO.Model.ModelExt;
using TordeLio.OBTARO.RestAPI.CommonUtils;
using ReadingType = TordeLio.OBTARO.DataEntities.ReadingType;
using Route = TordeLio.OBTARO.DataEntities.Route;
using Stop = TordeLio.OBTARO.DataEntities.Stop;
using StopObject = TordeLio.OBTARO.DataEntities.StopObject;

namespace TordeLio.OBTAROModule.Workspace.ViewModels
{
    /// <summary>
    /// The rest of the workspace view model: the route / stop / stop object / reading type
    /// selection, the readings of the selected object (loaded through StopObjectUtils and the
    /// reading BLs, shown through FillObjRdngsFromDBSet), saving them, the carry-forward and
    /// bulk-add-event selections, stop totals, the busy state and the settings flags.
    /// </summary>
    public partial class WorkspaceViewViewModel
    {
        #region Fields

        /// <summary>All readings loaded for the selected stop object; ObjReadings shows a window of them.</summary>
        private ReadingInfo _readingLevelInfo = new ReadingInfo();
        internal ReadingInfo LoadedReadings => _readingLevelInfo;
        private readonly string _userCultureInfo;
        private bool _ShouldRunFromValidationRule;
        /// <summary>True while the grid shows freshly loaded readings; soft custom-formula failures are not marked then.</summary>
        public bool _gridLoadedFirstTime;
        private readonly BackgroundWorker MassCarryForwardBGWorker = new BackgroundWorker();
        private readonly Dictionary<long, IEnumerable<MetaData>> _picklistOptions = new Dictionary<long, IEnumerable<MetaData>>();

        public IFDGData obtaroData;

        #endregion

        public WorkspaceViewViewModel(IFDGData _obtaroData)
        {
            _userCultureInfo = Application.Current.Properties["cultureInfo"].ToString();
            System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo(_userCultureInfo);
            obtaroData = _obtaroData;
            MetadataList = new MetaDataBL().GetAllMetadataList().Result;
            CoreReadingsWithCustomAttributes = (ConfigurationManager.AppSettings["CoreReadingsWithCustomAttributes"] ?? string.Empty)
                .Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(x => x.Trim()).ToList();

            MassCarryForwardBGWorker.DoWork += MassCarryForwardBGWorker_DoWork;
            MassCarryForwardBGWorker.RunWorkerCompleted += (s, e) =>
            {
                IsMassCFInProgress = false;
                ShowLoaderScreen = false;
                IsBusy = false;
                CarryForwardRoutes.Clear();
                CarryForwardStops.Clear();
                CarryForwardStopObjects.Clear();
                OnCarryForwardChanged();
            };
            OpenCarryForwardCommand = new DelegateCommand(() => IsCarryForwardViewOpen = true);
            RunCarryForwardCommand = new DelegateCommand(RunMassCarryForward);
            ApplyBulkAddEventCommand = new DelegateCommand(ApplyBulkAddEvents);
            SaveCommand = new DelegateCommand(() => SaveStopObjectReadings(ObjReadings, false));
            AddReadingCommand = new DelegateCommand(AddReading);

            // The shell asks for the open readings to be saved when the user leaves the workspace.
            Messenger.Default.Register<string>(this, x => SaveStopObjectReadings(ObjReadings, false), "ForceSaveData");
            // A double-clicked row of the end-of-route report: (id, name, "Stop" or "StopObject").
            Messenger.Default.Register<Tuple<int, string, string>>(this, SearchFromRouteReview, "SearchFromRouteReview");
            // The shell's previous / next buttons and the error and alert lists move the selection.
            Messenger.Default.Register<string>(this, x => Step(DisplayedStopObjects, SelectedStopObject, -1, so => SelectedStopObject = so), "PrevObjNavigate");
            Messenger.Default.Register<string>(this, x => Step(DisplayedStopObjects, SelectedStopObject, 1, so => SelectedStopObject = so), "NextObjNavigate");
            Messenger.Default.Register<string>(this, x => Step(Criteria, SelectedCriteria, -1, c => SelectedCriteria = c), "PrevStopNavigate");
            Messenger.Default.Register<string>(this, x => Step(Criteria, SelectedCriteria, 1, c => SelectedCriteria = c), "NextStopNavigate");
            Messenger.Default.Register<ErrorReading>(this, NavigateTo, "NavigateToError");
            Messenger.Default.Register<UserNotification>(this, alert => Select(alert.RouteID, alert.StopID, alert.StopObjectID, alert.StopObjectTypeID), "NavigateToAlert");
            // The toolbar's toggle may have been pressed before this view model was created.
            _isCompactViewEnabled = Application.Current.Properties["compactView"] as bool? ?? false;
            Messenger.Default.Register<bool>(this, x => IsCompactViewEnabled = x, "UpdateView");
            Messenger.Default.Register<Stop>(this, stop =>
            {
                SelectedRoute = Routes.FirstOrDefault(x => x.RouteID.Equals(stop.RouteID));
                SelectedCriteria = Criteria.FirstOrDefault(x => x.ID.Equals(stop.StopID));
            }, "NavigateToDynRtStop");
        }

        private static void Step<T>(IList<T> items, T current, int step, Action<T> select) where T : class
        {
            var index = items.IndexOf(current) + step;
            if (index >= 0 && index < items.Count)
                select(items[index]);
        }

        /// <summary>Selects the route, the stop and the stop object (none when it is not on the stop) with the given ids.</summary>
        private void Select(long? routeID, long? stopID, long? stopObjectID, long? stopObjectTypeID)
        {
            SelectedRoute = Routes.FirstOrDefault(x => x.RouteID.Equals(routeID));
            SelectedCriteria = Criteria.FirstOrDefault(x => x.ID.Equals(stopID));
            SelectedStopObject = DisplayedStopObjects.FirstOrDefault(x => x.StopObjectID.Equals(stopObjectID) && x.StopObjectTypeID.Equals(stopObjectTypeID));
        }

        /// <summary>Shows the object and reading type of an error reading; eItem lets the sub-reading popup pick the reading.</summary>
        private void NavigateTo(ErrorReading error)
        {
            eItem = error;
            Select(error.RouteID, error.StopID, error.StopObjectID, error.ObjectTypeID);
            var readingType = ReadingTypes.FirstOrDefault(x => x.EntityViewID.Equals(error.ReadingViewID));
            if (readingType != null)
                SelectedReadingType = readingType;
        }

        /// <summary>Shows the stop (id is its StopID) or the well (id is its StopObjectID) of an end-of-route report row.</summary>
        private void SearchFromRouteReview(Tuple<int, string, string> row)
        {
            var so = row.Item3 == "StopObject" ? obtaroData.LocalStopObjects.FirstOrDefault(x => x.StopObjectID == row.Item1 && x.StopObjectTypeID == (long)TordeLio.OBTARO.Common.Utils.Enumerations.ObjectType.Well) : null;
            var stop = obtaroData.LocalStops.FirstOrDefault(x => x.StopID == (so != null ? so.StopID : row.Item1));
            if (stop != null)
                Select(stop.RouteID, stop.StopID, so?.StopObjectID, so?.StopObjectTypeID);
        }

        #region Settings and session

        static bool Setting(string key)
        {
            bool value;
            bool.TryParse(ConfigurationManager.AppSettings[key], out value);
            return value;
        }

        public bool EnableRunTicketsAsButtonAttr => Setting("EnableRunTicketsAsButtonAttr");
        public bool IsWhitingCustomChangesEnabled => Setting("IsWhitingCustomChangesEnabled");
        public bool IsValidInvalidAttrsEnabled => Setting("IsValidInvalidAttrsEnabled");
        public bool IsCustomValidationHardStop => Setting("IsCustomValidationHardStop");
        public bool TieEventToIntraDay => Setting("TieEventToIntraDay");
        private bool _isCompactViewEnabled;

        /// <summary>The toolbar's compact-view toggle (shown when the IsCompactViewEnabled setting is on).</summary>
        public bool IsCompactViewEnabled { get => _isCompactViewEnabled; set { _isCompactViewEnabled = value; OnPropertyChanged("IsCompactViewEnabled"); RefreshGrids(); } }
        public bool IsInfequentReadingEnabled => Setting("IsInfequentReadingEnabled");
        public bool IsInfequentReadingBulkEditEnabled => Setting("IsInfequentReadingBulkEditEnabled");

        /// <summary>Entity names of core readings that hold their custom attributes as properties.</summary>
        public List<string> CoreReadingsWithCustomAttributes { get; private set; }

        public CommonUserCheckInfo GlobalConfig => (CommonUserCheckInfo)Application.Current.Properties["globalConfig"];

        public long UserAuthLevelID => ((LoginInfo)Application.Current.Properties["loginInfo"]).AuthorityLevelID ?? 0;

        public long LoggedInUserID => obtaroData.LoggedInUser;

        public DateTime RdngsStartDate => obtaroData.ReadingsStartDate;

        public IEnumerable<MetaDataList> MetadataList { get; private set; }

        #endregion

        #region Busy and progress

        private bool _isBusy, _showLoader = true, _showLoaderScreen, _isMassCFInProgress;
        private string _loadingContent, _progressContent;
        private int _progressValue;

        public bool IsBusy { get => _isBusy; set { _isBusy = value; OnPropertyChanged("IsBusy"); } }
        /// <summary>False while a message box is up over the busy screen.</summary>
        public bool ShowLoader { get => _showLoader; set { _showLoader = value; OnPropertyChanged("ShowLoader"); } }
        public bool ShowLoaderScreen { get => _showLoaderScreen; set { _showLoaderScreen = value; OnPropertyChanged("ShowLoaderScreen"); } }
        public bool IsMassCFInProgress { get => _isMassCFInProgress; set { _isMassCFInProgress = value; OnPropertyChanged("IsMassCFInProgress"); } }
        public string LoadingContent { get => _loadingContent; set { _loadingContent = value; OnPropertyChanged("LoadingContent"); } }
        public string ProgressContent { get => _progressContent; set { _progressContent = value; OnPropertyChanged("ProgressContent"); } }
        public int ProgressValue { get => _progressValue; set { _progressValue = value; OnPropertyChanged("ProgressValue"); } }

        #endregion

        #region Route, stop and stop object selection

        private Route _selectedRoute;
        private Stop _selectedStop;
        private StopObject _selectedStopObject;
        private Criteria _selectedCriteria;
        private string _selectedStopSequence = "Default";
        private string _selectedOTFilter;
        private int _selectLevel;

        /// <summary>The routes picked on the routes screen and restored.</summary>
        public IEnumerable<Route> Routes => obtaroData.LocalRoutes.Where(x => x.IsSelected.HasValue && x.IsSelected.Value.Equals(1) && x.LastRestoreDate.HasValue).ToList();

        public ObservableCollection<Stop> Stops => obtaroData.LocalStops;

        /// <summary>0: routes, 1: the stops of SelectedRoute, 2: the objects of SelectedStop.</summary>
        public int SelectLevel { get => _selectLevel; set { _selectLevel = value; OnPropertyChanged("SelectLevel"); } }

        /// <summary>The stops of the selected route, in the order SelectedStopSequence names.</summary>
        public ObservableCollection<Criteria> Criteria { get; } = new ObservableCollection<Criteria>();

        public Route SelectedRoute
        {
            get => _selectedRoute;
            set
            {
                // The shown object's readings are saved (and their stop's totals recomputed) while its stop and route are still selected.
                SelectedStopObject = null;
                _selectedRoute = value;
                OnPropertyChanged("SelectedRoute");
                SelectLevel = value == null ? 0 : 1;
                FillCriteria();
                SelectedStop = null;
            }
        }

        /// <summary>"Default", "UserSequence" or "DynamicRouting".</summary>
        public string SelectedStopSequence
        {
            get => _selectedStopSequence;
            set { _selectedStopSequence = value; OnPropertyChanged("SelectedStopSequence"); FillCriteria(); }
        }

        private void FillCriteria()
        {
            Criteria.Clear();
            if (SelectedRoute == null) return;
            var stops = Stops.Where(x => x.RouteID.Value.Equals(SelectedRoute.RouteID.Value)).Select(x => new Criteria
            {
                ID = x.StopID,
                Name = x.StopName,
                DefaultSequence = (SelectedStopSequence == "DynamicRouting" ? x.DynRouteSequence : x.RouteSequence) ?? 0,
                UserSequence = x.UserSequence ?? x.RouteSequence ?? 0
            });
            foreach (var c in SelectedStopSequence == "UserSequence" ? stops.OrderBy(x => x.UserSequence) : stops.OrderBy(x => x.DefaultSequence))
                Criteria.Add(c);
        }

        public Criteria SelectedCriteria
        {
            get => _selectedCriteria;
            set
            {
                _selectedCriteria = value;
                OnPropertyChanged("SelectedCriteria");
                SelectedStop = value == null ? null : Stops.FirstOrDefault(x => x.StopID.Equals(value.ID) && x.RouteID.Equals(SelectedRoute.RouteID));
            }
        }

        public Stop SelectedStop
        {
            get => _selectedStop;
            set
            {
                SelectedStopObject = null;
                _selectedStop = value;
                OnPropertyChanged("SelectedStop");
                SelectLevel = value == null ? (SelectedRoute == null ? 0 : 1) : 2;
                StopObjects = value == null ? new List<StopObject>() : obtaroData.LocalStopObjects.Where(x => x.StopID.Equals(value.StopID)).ToList();
                var eqpTypeIDs = StopObjects.Where(x => x.ProductTypeID.HasValue).Select(x => x.ProductTypeID.Value).Distinct().ToList();
                EquipmentTypesList = (PickListData.EquipmentTypes ?? Enumerable.Empty<MetaData>()).Where(x => eqpTypeIDs.Contains(x.MetaDataID ?? -1))
                    .Select(x => new EquipmentTypeMetadata { MetaDataId = x.MetaDataID, MetaDataName = x.MetaDataName, IsSelected = true }).ToList();
                SelectedOTFilter = null;
                DisplayStopObjects();
                LoadStopTotals();
            }
        }

        /// <summary>All objects of the selected stop.</summary>
        public List<StopObject> StopObjects { get; private set; } = new List<StopObject>();

        /// <summary>The objects of the selected stop that pass the object type filter.</summary>
        public ObservableCollection<StopObject> DisplayedStopObjects { get; } = new ObservableCollection<StopObject>();

        /// <summary>Equipment types of the stop's objects; for the equipment filter only the ticked ones show.</summary>
        public List<EquipmentTypeMetadata> EquipmentTypesList { get; set; } = new List<EquipmentTypeMetadata>();

        /// <summary>StopObjectTypeID (as text) of the objects to show; empty shows all.</summary>
        public string SelectedOTFilter { get => _selectedOTFilter; set { _selectedOTFilter = value; OnPropertyChanged("SelectedOTFilter"); } }

        public void DisplayStopObjects()
        {
            DisplayedStopObjects.Clear();
            var equipmentTypeID = ((int)TordeLio.OBTARO.Common.Utils.Enumerations.ObjectType.Equipment).ToString();
            var ticked = EquipmentTypesList.Where(x => x.IsSelected).Select(x => x.MetaDataId).ToList();
            foreach (var so in StopObjects.Where(x => string.IsNullOrEmpty(SelectedOTFilter) || x.StopObjectTypeID.ToString() == SelectedOTFilter)
                                          .Where(x => SelectedOTFilter != equipmentTypeID || ticked.Contains(x.ProductTypeID))
                                          .OrderBy(x => x.UserSequence))
                DisplayedStopObjects.Add(so);
        }

        public StopObject SelectedStopObject
        {
            get => _selectedStopObject;
            set
            {
                if (_selectedStopObject != null && value != _selectedStopObject)
                    SaveStopObjectReadings(ObjReadings, false);
                _selectedStopObject = value;
                OnPropertyChanged("SelectedStopObject");
                OnSelectedCriteriaChanged();
            }
        }

        /// <summary>The route the given stop object belongs to (through its stop).</summary>
        private Route GetRouteForObject(StopObject stopObj)
        {
            var stop = obtaroData.LocalStops.First(x => x.StopID.Equals(stopObj.StopID));
            return obtaroData.LocalRoutes.First(x => x.RouteID.Equals(stop.RouteID));
        }

        #endregion

        #region Reading types and readings

        private ObservableCollection<ReadingType> _readingTypes = new ObservableCollection<ReadingType>();
        private ReadingType _selectedReadingType;
        private bool _isTicketPopupOpen;
        private string _selectedTicketImagePath;

        /// <summary>The reading types of the selected stop object.</summary>
        public ObservableCollection<ReadingType> ReadingTypes { get => _readingTypes; private set { _readingTypes = value; OnPropertyChanged("ReadingTypes"); } }

        /// <summary>The reading types the button attributes of the selected reading type open (tickets, events).</summary>
        public IEnumerable<ReadingType> ChildReadingTypes
        {
            get
            {
                List<AttributeInfo> attrs;
                if (SelectedReadingType == null || !ReadingTypeToAttrs.TryGetValue(new Tuple<long, long>(SelectedReadingType.EntityID.Value, SelectedReadingType.EntityViewID.Value), out attrs))
                    return new List<ReadingType>();
                return attrs.Where(x => (x.AttributeTypeName ?? string.Empty).ToLower().Equals("button")).SelectMany(GetChildReadingTypes).Distinct().ToList();
            }
        }

        /// <summary>
        /// The reading types a button attribute opens: those flagged IsChildViaButton whose
        /// EntityDisplayName is the Code of an option of the attribute's picklist.
        /// </summary>
        public List<ReadingType> GetChildReadingTypes(AttributeInfo buttonAttr)
        {
            if (!buttonAttr.PicklistOptionSetID.HasValue) return new List<ReadingType>();
            IEnumerable<MetaData> options;
            if (!_picklistOptions.TryGetValue(buttonAttr.PicklistOptionSetID.Value, out options))
                _picklistOptions[buttonAttr.PicklistOptionSetID.Value] = options = PickListData.GetGenericMeta(buttonAttr.PicklistOptionSetID.Value) ?? Enumerable.Empty<MetaData>();
            var codes = options.Select(x => x.Code).ToList();
            return obtaroData.ReadingTypes.Where(x => x.IsChildViaButton == 1 && codes.Contains(x.EntityDisplayName)).OrderBy(x => x.SequenceNumber).ToList();
        }

        /// <summary>The run ticket reading type of tanks, which the ticket popup of a tank reading shows.</summary>
        public ReadingType TankRunTicketReadingType => obtaroData.ReadingTypes.FirstOrDefault(a => a.EntityRealName.Equals("TankRunTicket", StringComparison.CurrentCultureIgnoreCase) && a.ObjectTypeName.Equals("Tank", StringComparison.CurrentCultureIgnoreCase));

        public ReadingType SelectedTankRunTicketReadingType { get; set; }

        private Dictionary<Tuple<long, long>, List<AttributeInfo>> _readingTypeToAttrs = new Dictionary<Tuple<long, long>, List<AttributeInfo>>();
        private Dictionary<Tuple<long, long>, List<PickList>> _readingTypeToPicklists = new Dictionary<Tuple<long, long>, List<PickList>>();

        /// <summary>Selected attributes by (reading type EntityID, EntityViewID).</summary>
        public Dictionary<Tuple<long, long>, List<AttributeInfo>> ReadingTypeToAttrs { get => _readingTypeToAttrs; private set { _readingTypeToAttrs = value; OnPropertyChanged("ReadingTypeToAttrs"); } }

        /// <summary>Picklist options of the picklist attributes, by (reading type EntityID, EntityViewID).</summary>
        public Dictionary<Tuple<long, long>, List<PickList>> ReadingTypeToPicklists { get => _readingTypeToPicklists; private set { _readingTypeToPicklists = value; OnPropertyChanged("ReadingTypeToPicklists"); } }

        /// <summary>The shown readings of the selected object (the session's ReadingInfo).</summary>
        public ReadingInfo ObjReadings => obtaroData.ObjReadings;

        /// <summary>The selected object's readings older than the shown window.</summary>
        public ReadingInfo ObjReadingsOutsideRestoreWindow { get; set; } = new ReadingInfo();

        /// <summary>Reading dates shown, newest first.</summary>
        public List<DateTime> WorkspaceRdngDateList { get; set; } = new List<DateTime>();

        /// <summary>Dates of the as-required readings shown.</summary>
        public List<DateTime> AsReqdGridDates { get; private set; } = new List<DateTime>();

        /// <summary>Dates of the stop totals shown (filled by StopTotalConverter).</summary>
        public List<DateTime> StoptotalDateList { get; set; } = new List<DateTime>();

        public bool IsInfrequentRdngAdded { get; set; }

        /// <summary>2 while copied ticket gauges are pushed into the parent readings, else 0.</summary>
        public int IsTicketsUpdateRunning { get; set; }

        /// <summary>The workspace item (an error reading) to bring into view.</summary>
        public ErrorReading eItem { get; set; }

        public bool IsTicketPopupOpen { get => _isTicketPopupOpen; set { _isTicketPopupOpen = value; OnPropertyChanged("IsTicketPopupOpen"); } }

        public string SelectedTicketImagePath { get => _selectedTicketImagePath; set { _selectedTicketImagePath = value; OnPropertyChanged("SelectedTicketImagePath"); } }

        /// <summary>The readings of the selected reading type, newest first, one grid row each.</summary>
        public IEnumerable CurrentReadings => SelectedReadingType == null ? null
            : ReadingList(ObjReadings, SelectedReadingType).Cast<object>().OrderByDescending(x => (DateTime?)ObjReflectionHelper.GetValueForProperty(x, "ReadingDate")).ToList();

        /// <summary>The list of a ReadingInfo that holds readings of the given type.</summary>
        private static IList ReadingList(ReadingInfo ri, ReadingType rt)
        {
            if (rt.IsCustom == 1) return ri.CustomReadings.CustomReadings;
            switch (rt.EntityRealName.ToLower())
            {
                case "wellreading": return ri.WellLists.Wells;
                case "singlephaseoiltankreading": return ri.TankLists.SinglePhaseOilTankReadings;
                case "singlephasewatertankreading": return ri.TankLists.SinglePhaseWaterTankReadings;
                case "dualphaseoilwatertankreading": return ri.TankLists.DualPhaseOilWaterTankReadings;
                case "lactmeterreading": return ri.MeterLists.LACTMeters;
                case "digitalmetergasreading": return ri.MeterLists.DigitalMeterGasReadings;
                case "digitalmeteroilwaterreading": return ri.MeterLists.DigitalMeterOilWaterReadings;
                case "odometermeterreading": return ri.MeterLists.OdoMeterReadings;
                default: return ri.EquipmentLists.EquipmentReadings;
            }
        }

        public ReadingType SelectedReadingType
        {
            get => _selectedReadingType;
            set
            {
                // ObjReadings holds only the shown type's readings: they are saved before another type is shown, as at a change of object.
                if (_selectedReadingType != null && value != _selectedReadingType)
                    SaveStopObjectReadings(ObjReadings, false);
                _selectedReadingType = value;
                OnPropertyChanged("SelectedReadingType");
                OnPropertyChanged("ChildReadingTypes");
                LoadReadingsOfSelectedType();
            }
        }

        /// <summary>
        /// Loads the selected stop object: its reading types, attribute and picklist maps, all its
        /// readings and ticket counts, then shows the first reading type.
        /// </summary>
        public void OnSelectedCriteriaChanged()
        {
            // The shown readings were saved (or dropped) before the object's readings load again.
            _selectedReadingType = null;
            var so = SelectedStopObject;
            if (so == null)
            {
                ReadingTypes = new ObservableCollection<ReadingType>();
                SelectedReadingType = null;
                return;
            }
            try
            {
                IsBusy = true;
                ReadingTypes = StopObjectUtils.GetAllReadingTypesForObject(so.StopObjectID.Value, so.StopObjectType, so.StopObjectTypeID.Value, so.ObjectSubTypeID.Value, obtaroData);
                ReadingTypeToAttrs = obtaroData.AllAttrs.Where(x => x.IsSelected == 1 && x.ReadingTypeID.HasValue && x.EntityViewID.HasValue)
                    .GroupBy(x => new Tuple<long, long>(x.ReadingTypeID.Value, x.EntityViewID.Value))
                    .ToDictionary(g => g.Key, g => g.OrderBy(x => x.Sequence).ToList());
                // Child reading types (events, downtime, tickets) need their picklists too, so every
                // reading type gets an entry; the options of each list are fetched once.
                ReadingTypeToPicklists = ReadingTypeToAttrs.Keys.ToDictionary(k => k, k => GetPicklists(k));
                _readingLevelInfo = StopObjectUtils.GetAllReadingsForObjects(new List<StopObject> { so }, ReadingTypes.ToList());
                if (so.StopObjectTypeID == (long)TordeLio.OBTARO.Common.Utils.Enumerations.ObjectType.Tank)
                {
                    // Those leave tickets out: a tank's run tickets are loaded by their own BL, with the
                    // strapping table its ticket popup checks gauges against.
                    var tickets = new RunTicketObjectBL().GetMany(new RequestContext { StopObjectIDs = new List<long?> { so.StopObjectID } });
                    if (tickets.Success && tickets.Result != null)
                        _readingLevelInfo.TankLists.TankRunTickets = new ObservableCollection<TankRunTicket>(tickets.Result);
                    var strappings = new TankStrappingObjectBL().GetManyByStrappingID(new RequestContext { TankStrappingID = so.TankStrappingID ?? -1, RouteID = GetRouteForObject(so).RouteID });
                    _readingLevelInfo.TankLists.TankStrappings = strappings.Success && strappings.Result != null ? strappings.Result.ToObservableCollection() : new ObservableCollection<TankStrapping>();
                }
                SelectedReadingType = ReadingTypes.Where(x => !x.EntityRealName.ToLower().Contains("ticket") && !(x.IsChildViaButton == 1))
                    .OrderBy(x => x.SequenceNumber).FirstOrDefault();
            }
            catch (Exception ex)
            {
                Logger.Log("Exception loading the readings of the selected stop object", EventLogEntryType.Error, ex);
            }
            finally
            {
                IsBusy = false;
            }
        }

        private List<PickList> GetPicklists(Tuple<long, long> readingTypeKey)
        {
            var picklists = new List<PickList>();
            List<AttributeInfo> attrs;
            if (!ReadingTypeToAttrs.TryGetValue(readingTypeKey, out attrs)) return picklists;
            foreach (var listID in attrs.Where(x => x.PicklistOptionSetID.HasValue).Select(x => x.PicklistOptionSetID.Value).Distinct())
            {
                IEnumerable<MetaData> options;
                if (!_picklistOptions.TryGetValue(listID, out options))
                    _picklistOptions[listID] = options = PickListData.GetGenericMeta(listID) ?? Enumerable.Empty<MetaData>();
                var list = MetadataList.FirstOrDefault(x => x.MetaDataID == listID);
                picklists.AddRange(options.Select(o => new PickList { MetaDataID = listID, MetaDataName = list?.MetaDataName, DisplayName = list?.DisplayName, PickLists = o }));
            }
            return picklists;
        }

        private void LoadReadingsOfSelectedType()
        {
            if (SelectedReadingType == null || SelectedStopObject == null)
            {
                ObjReadings.ClearReadings();
                RefreshGrids(true);
                return;
            }
            var noOfReadingDays = int.Parse(ConfigurationManager.AppSettings["NoOfEditableReadingDays"]);
            var infrequent = PickListData.ReadingRecurrence.FirstOrDefault(x => x.Code.ToLower().Contains("as required - infrequent"));
            var isInfrequent = IsInfequentReadingEnabled && infrequent != null && SelectedReadingType.MinReadingRecurrence == infrequent.MetaDataID;
            FillObjRdngsFromDBSet(RdngsStartDate, RdngsStartDate.AddDays(-noOfReadingDays + 1), isInfrequent, SelectedReadingType.IsCustom == 1);
            if (SelectedStopObject.StopObjectTypeID == (long)TordeLio.OBTARO.Common.Utils.Enumerations.ObjectType.Tank)
            {
                // The ticket popup of a tank reading shows the tank's run tickets (kept with the
                // object's loaded readings, so added tickets stay) and checks gauges against its strappings.
                ObjReadings.TankLists.TankRunTickets = _readingLevelInfo.TankLists.TankRunTickets;
                ObjReadings.TankLists.TankStrappings = _readingLevelInfo.TankLists.TankStrappings;
            }

            var asRequired = PickListData.ReadingRecurrence.FirstOrDefault(x => x.Code.ToLower().Replace(" ", "").Equals("asrequired"));
            AsReqdGridDates = asRequired != null && SelectedReadingType.MinReadingRecurrence == asRequired.MetaDataID ? WorkspaceRdngDateList.Distinct().ToList() : new List<DateTime>();

            var counts = GetEventCounts();
            ObjReadings.WellLists.WellSubCounts = counts;
            ObjReadings.TankLists.TankSubCounts = counts;
            ObjReadings.MeterLists.MeterSubCounts = counts;
            ObjReadings.EquipmentLists.EquipmentSubCounts = counts;
            ObjReadings.CustomReadings.AuxRdngsCounts = counts;
            RefreshGrids(true);
        }

        /// <summary>Ticket and event counts (per day and button attribute) of the selected stop object.</summary>
        private List<CallLog> GetEventCounts()
        {
            var result = new TicketsCountBL().GetMany(new RequestContext { StopObjectID = SelectedStopObject.StopObjectID, StopObjectTypeID = SelectedStopObject.StopObjectTypeID });
            return result.Success && result.Result != null ? result.Result.ToList() : new List<CallLog>();
        }

        /// <summary>Makes the grids bind again to the readings; isFirstLoad marks freshly loaded readings.</summary>
        public void RefreshGrids(bool isFirstLoad = false)
        {
            _gridLoadedFirstTime = isFirstLoad;
            OnPropertyChanged("ObjReadings");
            OnPropertyChanged("CurrentReadings");
        }

        /// <summary>Drops the shown readings so the next load starts from the database.</summary>
        private void ClearObjReadings()
        {
            ObjReadings.ClearReadings();
            _readingLevelInfo = new ReadingInfo();
        }

        /// <summary>Colours values entered by hand, when the stored reading has no colour for them.</summary>
        private void FillColorCodes(Dictionary<string, byte> colorCodeDict, long? dataInputMethodID, List<string> attrNames)
        {
            var manual = obtaroData.DataInpMethods.FirstOrDefault(x => x.MetaDataName.Equals("manual", StringComparison.OrdinalIgnoreCase));
            if (colorCodeDict == null || manual == null || dataInputMethodID != manual.MetaDataID) return;
            var names = attrNames ?? obtaroData.AllAttrs.Where(x => x.EntityViewID == SelectedReadingType.EntityViewID && x.IsSelected == 1).Select(x => x.AttributeName).ToList();
            foreach (var name in names.Where(n => !colorCodeDict.ContainsKey(n)))
                colorCodeDict[name] = (byte)ColorCodes.ManuallyChanged;
        }

        /// <summary>
        /// A new, unsaved reading of the given type for the stop object, dated readingDate; for
        /// event readings (isEvent) at midnight of that day.
        /// </summary>
        private object GetNewReadingObject(DateTime readingDate, ReadingType rdngType, StopObject stopObject, long stopID, long routeID, bool isEvent = false)
        {
            var time = isEvent ? "00:00:00" : DateTime.Now.ToString("HH:mm:ss");
            var date = readingDate.Date.Add(TimeSpan.Parse(time));
            object rdng;
            if (rdngType.IsCustom == 1)
                rdng = new CustomReading { ReadingID = new Random(Guid.NewGuid().GetHashCode()).Next(), ObjectTypeID = stopObject.StopObjectTypeID.Value, StopID = stopID, StopObjectID = stopObject.StopObjectID.Value, ReadingEntityID = rdngType.EntityID.Value };
            else
            {
                var type = ReadingList(_readingLevelInfo, rdngType).GetType().GetGenericArguments()[0];
                rdng = Activator.CreateInstance(type);
                var idProperty = new[] { "WellID", "TankID", "MeterID", "DigitalMeterID", "EquipmentID" }.First(x => type.GetProperty(x) != null);
                ObjReflectionHelper.SetValueFromObject(rdng, idProperty, stopObject.StopObjectID.Value);
            }
            ObjReflectionHelper.SetValueFromObject(rdng, "UUID", Guid.NewGuid().ToString());
            ObjReflectionHelper.SetValueFromObject(rdng, "ReadingDate", date);
            ObjReflectionHelper.SetValueFromObject(rdng, "ReadingTime", time);
            ObjReflectionHelper.SetValueFromObject(rdng, "ReadingNumber", 1L);
            ObjReflectionHelper.SetValueFromObject(rdng, "CreatedOn", DateTime.Now);
            ObjReflectionHelper.SetValueFromObject(rdng, "ModifiedOn", DateTime.Now);
            ObjReflectionHelper.SetValueFromObject(rdng, "CreatedBy", obtaroData.LoggedInUser);
            ObjReflectionHelper.SetValueFromObject(rdng, "ModifiedBy", obtaroData.LoggedInUser);
            ObjReflectionHelper.SetValueFromObject(rdng, "ShouldSync", -1L);
            ObjReflectionHelper.SetValueFromObject(rdng, "IsCompleted", 0L);
            ObjReflectionHelper.SetValueFromObject(rdng, "DataInputMethodID", obtaroData.DataInpMethods.First(a => a.MetaDataName.Equals("manual", StringComparison.CurrentCultureIgnoreCase)).MetaDataID);
            ObjReflectionHelper.SetValueFromObject(rdng, "CalculationTypeID", obtaroData.CalculationTypes.First(a => a.MetaDataName.Equals("system", StringComparison.CurrentCultureIgnoreCase)).MetaDataID);
            ObjReflectionHelper.SetValueFromObject(rdng, "AuthorityLevelID", UserAuthLevelID);
            return rdng;
        }

        /// <summary>Stores the readings held in rdngs through the reading BLs (local database; the sync uploads them).</summary>
        private void SaveStopObjectReadings(ReadingInfo rdngs, bool isMassCF)
        {
            try
            {
                SavePerObject(rdngs.WellLists.Wells, x => x.WellID, l => new WellReadingObjectBL().CreateMany(l));
                SavePerObject(rdngs.TankLists.SinglePhaseOilTankReadings, x => x.TankID, l => new SinglePhaseOilTankObjectBL().CreateMany(l));
                SavePerObject(rdngs.TankLists.SinglePhaseWaterTankReadings, x => x.TankID, l => new SinglePhaseWaterTankObjectBL().CreateMany(l));
                SavePerObject(rdngs.TankLists.DualPhaseOilWaterTankReadings, x => x.TankID, l => new DualPhaseOilWaterTankReadingBL().CreateMany(l));
                SavePerObject(rdngs.MeterLists.LACTMeters, x => x.MeterID, l => new LACTReadingObjectBL().CreateMany(l));
                SavePerObject(rdngs.MeterLists.DigitalMeterGasReadings, x => x.DigitalMeterID, l => new DigitalMeterGasReadingReadingObjectBL().CreateMany(l));
                SavePerObject(rdngs.MeterLists.DigitalMeterOilWaterReadings, x => x.DigitalMeterID, l => new DigitalMeterOilWaterReadingObjectBL().CreateMany(l));
                SavePerObject(rdngs.MeterLists.OdoMeterReadings, x => x.MeterID, l => new OdoMeterReadingObjectBL().CreateMany(l));
                SavePerObject(rdngs.EquipmentLists.EquipmentReadings, x => x.EquipmentID, l => new EquipmentReadingObjectBL().CreateMany(l));
                SaveCustomReadings(rdngs.CustomReadings);
                if (!isMassCF && SelectedRoute != null)
                    new RouteBL().SetCountsForSubReadings(SelectedRoute.RouteID.Value);
                if (!isMassCF && SelectedStop != null && ObjReadings.StopTotals != null)
                {
                    // The saved readings change the stop's totals of the shown days.
                    obtaroData.FIBL.CalculateStopTotals_Optimized(SelectedStop.StopID.Value, RdngsStartDate, int.Parse(ConfigurationManager.AppSettings["NoOfEditableReadingDays"]),
                        ObjReadings, obtaroData.ReadingTypes.ToList(), SelectedStop.RouteID ?? -1);
                    new StopTotalValueBL().CreateMany(ObjReadings.StopTotals, false);
                    LoadStopTotals();
                }
            }
            catch (Exception ex)
            {
                Logger.Log("Exception saving the stop object readings", EventLogEntryType.Error, ex);
            }
        }

        /// <summary>
        /// Hands the readings to CreateMany one object at a time (a mass carry-forward holds many):
        /// the DALs look for the stored rows of the first reading's object only.
        /// </summary>
        private static void SavePerObject<T>(IEnumerable<T> rdngs, Func<T, object> objectKey, Action<List<T>> createMany)
        {
            foreach (var rdngsOfObject in rdngs.GroupBy(objectKey))
                createMany(rdngsOfObject.ToList());
        }

        /// <summary>Stores custom readings and the typed values held with them (also custom attribute values of core readings).</summary>
        private static void SaveCustomReadings(CustomReadingInfo values)
        {
            SavePerObject(values.CustomReadings, x => new { x.StopObjectID, x.ReadingEntityID }, l => new CustomObjectBL().CreateMany(l));
            if (values.StringReadings.Count > 0) new CustomStringObjectBL().CreateMany(values.StringReadings.ToList());
            if (values.IntegerReadings.Count > 0) new CustomIntegerObjectBL().CreateMany(values.IntegerReadings.ToList());
            if (values.TextReadings.Count > 0) new CustomTextObjectBL().CreateMany(values.TextReadings.ToList());
            if (values.DateReadings.Count > 0) new CustomDateObjectBL().CreateMany(values.DateReadings.ToList());
            if (values.DecimalReadings.Count > 0) new CustomDecimalObjectBL().CreateMany(values.DecimalReadings.ToList());
            if (values.BitReadings.Count > 0) new CustomBitObjectBL().CreateMany(values.BitReadings.ToList());
        }

        public DelegateCommand SaveCommand { get; private set; }
        public DelegateCommand AddReadingCommand { get; private set; }

        /// <summary>Adds a new reading of the selected type, dated the readings start date, to the selected object.</summary>
        private void AddReading()
        {
            if (SelectedReadingType == null || SelectedStopObject == null) return;
            var rdng = GetNewReadingObject(RdngsStartDate, SelectedReadingType, SelectedStopObject, SelectedStopObject.StopID.Value, GetRouteForObject(SelectedStopObject).RouteID.Value);
            RouteUtils.FillDefaultValues(_readingLevelInfo, SelectedReadingType, obtaroData, rdng);
            ReadingList(_readingLevelInfo, SelectedReadingType).Add(rdng);
            LoadReadingsOfSelectedType();
        }

        #endregion

        #region Stop totals

        internal void LoadStopTotals()
        {
            if (SelectedStop != null)
            {
                var result = new StopTotalValueBL().GetStopTotals(new RequestContext { StopID = SelectedStop.StopID });
                ObjReadings.StopTotals = result.Success && result.Result != null ? result.Result.ToList() : new List<StopTotalValue>();
            }
            // With no stop the totals show no rows (StopTotalConverter).
            OnPropertyChanged("ObjReadings");
        }

        #endregion

        #region Carry forward

        private bool _isCarryForwardViewOpen;

        public ObservableCollection<Route> CarryForwardRoutes { get; set; } = new ObservableCollection<Route>();
        public HashSet<Stop> CarryForwardStops { get; set; } = new HashSet<Stop>();
        public HashSet<StopObject> CarryForwardStopObjects { get; set; } = new HashSet<StopObject>();

        /// <summary>The panel's ticks follow the three sets: raised after a tick queues or drops items and after a run clears them.</summary>
        public void OnCarryForwardChanged()
        {
            OnPropertyChanged("CarryForwardRoutes");
            OnPropertyChanged("CarryForwardStops");
            OnPropertyChanged("CarryForwardStopObjects");
        }
        /// <summary>The object and reading type the mass carry forward is working on.</summary>
        public StopObject CurrentCFStopObject { get; set; }
        public ReadingType CurrentCFReadingType { get; set; }

        public bool IsCarryForwardViewOpen { get => _isCarryForwardViewOpen; set { _isCarryForwardViewOpen = value; OnPropertyChanged("IsCarryForwardViewOpen"); } }
        public DelegateCommand OpenCarryForwardCommand { get; private set; }
        public DelegateCommand RunCarryForwardCommand { get; private set; }

        /// <summary>Run from the carry-forward view's Apply: carries the readings of the ticked objects forward in the background.</summary>
        private void RunMassCarryForward()
        {
            IsCarryForwardViewOpen = false;
            if (CarryForwardStopObjects.Count == 0 || MassCarryForwardBGWorker.IsBusy) return;
            SaveStopObjectReadings(ObjReadings, false);
            IsBusy = true;
            MassCarryForwardBGWorker.RunWorkerAsync();
        }

        #endregion

        #region Bulk add events

        private bool _isBulkAddEventViewOpen;

        /// <summary>The event readings (of one custom reading type) to add to the ticked objects.</summary>
        public CustomEventReading CustomEventReading { get; set; } = new CustomEventReading();
        public ObservableCollection<Route> BulkAddEventRoutes { get; set; } = new ObservableCollection<Route>();
        public HashSet<Stop> BulkAddEventStops { get; set; } = new HashSet<Stop>();
        public HashSet<StopObject> BulkAddEventStopObjects { get; set; } = new HashSet<StopObject>();
        /// <summary>The routes, stops and objects that can take the events.</summary>
        public BulkAddEventFilteredRecords BulkAddEventFilteredRecords { get; set; } = new BulkAddEventFilteredRecords();

        public bool IsBulkAddEventViewOpen { get => _isBulkAddEventViewOpen; set { _isBulkAddEventViewOpen = value; OnPropertyChanged("IsBulkAddEventViewOpen"); } }
        public DelegateCommand ApplyBulkAddEventCommand { get; private set; }

        public void OpenBulkAddEventView()
        {
            var objects = StopObjectUtils.GetAllObjectsForReadingType(CustomEventReading.ReadingType, obtaroData).ToList();
            var routes = Routes.ToList();
            var stopIDs = new HashSet<long?>(objects.Select(x => x.StopID));
            BulkAddEventFilteredRecords = new BulkAddEventFilteredRecords
            {
                RouteList = routes.OrderBy(x => x.RouteName),
                StopList = obtaroData.LocalStops.Where(x => stopIDs.Contains(x.StopID) && routes.Any(r => r.RouteID.Equals(x.RouteID))).OrderBy(x => x.StopName),
                StopObjectList = objects.OrderBy(x => x.StopObjectName)
            };
            BulkAddEventRoutes.Clear();
            BulkAddEventStops.Clear();
            BulkAddEventStopObjects.Clear();
            OnPropertyChanged("BulkAddEventFilteredRecords");
            IsBulkAddEventViewOpen = true;
        }

        /// <summary>
        /// Stores the event readings entered on the selected object and a copy of them (new
        /// reading ids) for every other ticked object.
        /// </summary>
        private void ApplyBulkAddEvents()
        {
            IsBulkAddEventViewOpen = false;
            var copies = new CustomReadingInfo();
            copies.CustomReadings.AddRange(CustomEventReading.CustomReadings);
            copies.StringReadings.AddRange(CustomEventReading.StringReadings);
            copies.IntegerReadings.AddRange(CustomEventReading.IntegerReadings);
            copies.DecimalReadings.AddRange(CustomEventReading.DecimalReadings);
            copies.DateReadings.AddRange(CustomEventReading.DateReadings);
            copies.BitReadings.AddRange(CustomEventReading.BitReadings);
            copies.TextReadings.AddRange(CustomEventReading.TextReadings);
            foreach (var so in BulkAddEventStopObjects.Where(x => !(x.StopObjectID.Equals(SelectedStopObject?.StopObjectID) && x.StopObjectTypeID.Equals(SelectedStopObject?.StopObjectTypeID))))
            {
                foreach (var rdng in CustomEventReading.CustomReadings)
                {
                    var copy = rdng.DeepCopy();
                    copy.ReadingID = new Random(Guid.NewGuid().GetHashCode()).Next();
                    copy.UUID = Guid.NewGuid().ToString();
                    copy.StopObjectID = so.StopObjectID.Value;
                    copy.ObjectTypeID = so.StopObjectTypeID.Value;
                    copy.StopID = so.StopID;
                    copies.CustomReadings.Add(copy);
                    copies.StringReadings.AddRange(CustomEventReading.StringReadings.Where(x => x.ReadingID == rdng.ReadingID).Select(x => { var c = x.DeepCopy(); c.ReadingID = copy.ReadingID; return c; }));
                    copies.IntegerReadings.AddRange(CustomEventReading.IntegerReadings.Where(x => x.ReadingID == rdng.ReadingID).Select(x => { var c = x.DeepCopy(); c.ReadingID = copy.ReadingID; return c; }));
                    copies.DecimalReadings.AddRange(CustomEventReading.DecimalReadings.Where(x => x.ReadingID == rdng.ReadingID).Select(x => { var c = x.DeepCopy(); c.ReadingID = copy.ReadingID; return c; }));
                    copies.DateReadings.AddRange(CustomEventReading.DateReadings.Where(x => x.ReadingID == rdng.ReadingID).Select(x => { var c = x.DeepCopy(); c.ReadingID = copy.ReadingID; return c; }));
                    copies.BitReadings.AddRange(CustomEventReading.BitReadings.Where(x => x.ReadingID == rdng.ReadingID).Select(x => { var c = x.DeepCopy(); c.ReadingID = copy.ReadingID; return c; }));
                    copies.TextReadings.AddRange(CustomEventReading.TextReadings.Where(x => x.ReadingID == rdng.ReadingID).Select(x => { var c = x.DeepCopy(); c.ReadingID = copy.ReadingID; return c; }));
                }
            }
            SaveCustomReadings(copies);
            foreach (var route in BulkAddEventRoutes.Concat(new[] { SelectedRoute }).Where(x => x != null).Distinct())
                new RouteBL().SetCountsForSubReadings(route.RouteID.Value);
        }

        #endregion
    }
}
