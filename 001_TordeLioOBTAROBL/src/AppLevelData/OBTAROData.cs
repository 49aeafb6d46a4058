/*
 * Loads and caches, for one login session, the routes, stops, stop objects, events, image
 * pointers, reading types, error readings and lookup metadata that the screens work from. The
 * constructor resolves the business-layer objects from the Unity container, builds one shared
 * RequestContext and then calls FillLocalEntites, which fetches each kind of entity in turn. The
 * fetches run in a fixed order because each later one filters on IDs from the earlier ones. The
 * same RequestContext is changed between calls, so the order of those assignments matters. Several
 * feature switches are read from appSettings on every access.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TordeLio.OBTARO.DataEntities;
using System.Collections.ObjectModel;
using TordeLio.OBTARO.Common.Responses;
using TordeLio.OBTARO.Common.Requests;
using TordeLio.OBTARO.Model.ModelExt;
using TordeLio.OBTARO.BL.Interfaces;
using TordeLio.OBTARO.BL.Impls;
using System.ComponentModel;
using Unity;
using Tordelio.OBTARO.BL.Interfaces;
using TordeLio.OBTARO.Common.Utils;
using System.Configuration;
using Route = TordeLio.OBTARO.DataEntities.Route;
using Stop = TordeLio.OBTARO.DataEntities.Stop;
using StopObject = TordeLio.OBTARO.DataEntities.StopObject;
using StopObjectEvent = TordeLio.OBTARO.DataEntities.StopObjectEvent;

namespace TordeLio.OBTARO.BL.AppLevelData
{
    /// <summary>
    /// Session-wide data holder; properties that the UI binds to raise PropertyChanged when
    /// replaced, while the rest are plain get/set.
    /// </summary>
    public class OBTAROData : IFDGData
    {


        #region memebers

        /// <summary>
        /// Business-layer services resolved once in the constructor and reused by every later load.
        /// </summary>
        private IRouteManagementBL _routeBL { get; set; }
        private IAttributeInfoBL _attrBL { get; set; }        
        private IStopManagementBL _stopBL { get; set; }
        private IStopObjectManagementBL _stopObjectBL { get; set; }
        private IStopObjectEventManagementBL _stopObjectEventBL { get; set; }
        private IMetaDataBL _metadataBL { get; set; }
        private IReadingTypeManagementBL _readingTypeBL { get; set; }
        private IErrorReadingsBL _errorRdngsBL { get; set; }
        private ITicketImagePointerBL _ticketImagePointerBL { get; set; }
        private IObjectImagePointerBL _objectImagePointerBL { get; set; }
        /// <summary>
        /// Created only when orifice correction is switched on in configuration, so it stays null
        /// otherwise.
        /// </summary>
        private IOrificeCorrectionBL _orificeBL;

        /// <summary>
        /// Shared request context; FillLocalEntites changes its UserID, RouteID, StopID,
        /// RequestLevel, RouteIDs and Mode between calls, so each call sees whatever the previous
        /// step left behind.
        /// </summary>
        private RequestContext reqContext;
        private ErrorReading _currentError;
        private ObservableCollection<ErrorReading> _errorRecords;

        private List<ErrorReading> _filteredErrorRecords;

        private List<MetaData> _dataInpMethods;
        private ObservableCollection<Route> _localRoutes;
        private ObservableCollection<Stop> _localStops;
        private ObservableCollection<StopObject> _localStopObjects;
        /// <summary>
        /// Keyed by (RouteID, StopID, StopObjectID, EventRuleID); stop object type is not part of
        /// the key.
        /// </summary>
        private Dictionary<Tuple<long, long, long, long>, StopObjectEvent> _localStopObjectEvents;
        private ObservableCollection<TicketImagePointer> _localTicketImagePointers;
        private ObservableCollection<ObjectImagePointer> _localStopObjectImagePointers;
        private ReadingInfo _objReadings;
        private Dictionary<Tuple<long, long, long>, IEnumerable<Tuple<DateTime, long>>> _lastKnownReading;
        private List<KeyValuePair<long, string>> _visitedObjectReadings;
        private Dictionary<long, DateTime> _routeLastUpdatedDict;


        private string _currentView;
        private DateTime _readingsStartDate;        
        private ObservableCollection<ReadingType> _readingTypes;
        private List<Well> _visitedWells;
        private ObservableCollection<UserNotification> _activeActionItems;
        private ObservableCollection<UserNotification> _dismissedActionItems;
        private string _filterSettings;
        private long _loggedInUser;
        private FormulaEngineIntegrationObjectBL _fIBL;

        private List<OrificeCorrectionFactor> _orificeCorrectionLookup;


        //Mark Exceptions based on Authority Level
        private List<MetaData> _authorityLevels;
        private List<MetaData> _calculationTypes;
        private List<MetaData> _readingRecurrences;
        private List<AttributeInfo> _allAttrs;
        #endregion

        #region Constructor
        public OBTAROData(IUnityContainer container, LoginInfo loginInfo)
        {
            _routeBL        = container.Resolve<RouteBL>();
            _attrBL         = container.Resolve<AttributeInfoBL>();
            _stopBL         = container.Resolve<StopBL>();
            _stopObjectBL   = container.Resolve<StopObjectBL>();
            _stopObjectEventBL   = container.Resolve<StopObjectEventBL>();
            _metadataBL     = container.Resolve<MetaDataBL>();
            _readingTypeBL  = container.Resolve<ReadingTypeBL>();
            _errorRdngsBL   = container.Resolve<ErrorReadingsBL>();
            _ticketImagePointerBL = container.Resolve<TicketImagePointerBL>();
            _objectImagePointerBL = container.Resolve<ObjectImagePointerBL>();
            // Assigned through the FIBL property, unlike the other services, which go straight to
            // their backing members.
            FIBL            = container.Resolve<FormulaEngineIntegrationObjectBL>();


            // ForDate is fixed when this object is created and is not refreshed for the rest of
            // the session.
            reqContext = new RequestContext { stat = "All", sssid = loginInfo.SessionID, ForDate = DateTime.Now.ToString("yyyy/MM/dd", System.Globalization.CultureInfo.InvariantCulture)   
            };

            ObjReadings = new ReadingInfo(); // clear when logout
            AllAttrs = new List<AttributeInfo>(); //all available attributes in the system
            
            // Exactly one of the two stop-total lists is fetched, depending on the
            // EnhanceStopTotals setting. The other is set to an empty list so consumers can
            // iterate it without a null check.
            if (EnhancedStopTotals == false)
            {
                ObjReadings.StopTotalAttrs = _metadataBL.GetAllAttributeInfo().Result.ToList();
                ObjReadings.NewStopTotalAttrs = new List<StopTotalInfo>();
            } 
            else
            {
                ObjReadings.NewStopTotalAttrs = _metadataBL.GetNewStopTotalInfo().Result.ToList();
                ObjReadings.StopTotalAttrs = new List<StopTotalAttributeInfo>();
            }

            // Visited lists and the route timestamp map start empty and are filled by callers
            // during the session.
            VisitedObjectReadings = new List<KeyValuePair<long, string>>();
            VisitedWells = new List<Well>() /* should last through the day*/;
            RouteLastUpdatedDict = new Dictionary<long, DateTime>();

            FilteredErrorRecords = new List<ErrorReading>();
            
            // When the switch is off, OrificeCorrectionLookup is never assigned and stays null.
            // When it is on, it is at least an empty list.
            if (IsOrificeCorrectionEnabled)
            {
                OrificeCorrectionLookup = new List<OrificeCorrectionFactor>();
                //insert correction factors            
                _orificeBL = new OrificeCorrectionBL();
                var ocfResult = _orificeBL.GetAll();
                // The fetched factors replace the empty list only if the call succeeded and
                // returned at least one row.
                if (ocfResult != null && ocfResult.Success && ocfResult.Result != null && ocfResult.Result.Count() > 0)
                {
                    OrificeCorrectionLookup = ocfResult.Result.ToList();
                }
            }


            // Runs last because it needs every service above and the reqContext built earlier.
            FillLocalEntites();
        }
        #endregion

        #region properties
        public ErrorReading CurrentError {
            get { return _currentError; }
            set { _currentError = value; }
        }
        public ObservableCollection<ErrorReading> ErrorRecords {
            get { return _errorRecords; }
            set { _errorRecords = value; }
        }
        public List<ErrorReading> FilteredErrorRecords {
            get { return _filteredErrorRecords; }
            set { _filteredErrorRecords = value; }
        }
        public List<MetaData> DataInpMethods
        {
            get { return _dataInpMethods; }
            set { _dataInpMethods = value; }
        }
        /// <summary>
        /// Replacing the collection raises PropertyChanged, so bound views rebind. Adding to or
        /// removing from the existing collection is reported by ObservableCollection itself.
        /// </summary>
        public ObservableCollection<Route> LocalRoutes
        {
            get { return _localRoutes; }
            set { 
                _localRoutes = value;
                OnPropertyChanged("LocalRoutes");
            }
        }
        public ObservableCollection<Stop> LocalStops
        {
            get { return _localStops; }
            set
            {
                _localStops = value;
                OnPropertyChanged("LocalStops");
            }
        }
        public ObservableCollection<StopObject> LocalStopObjects
        {
            get { return _localStopObjects; }
            set
            {
                _localStopObjects = value;
                OnPropertyChanged("LocalStopObjects");
            }
        }
        public Dictionary<Tuple<long, long, long, long>, StopObjectEvent> LocalStopObjectEvents
        {
            get { return _localStopObjectEvents; }
            set
            {
                _localStopObjectEvents = value;
                OnPropertyChanged("LocalStopObjectEvents");
            }
        }


        public ObservableCollection<TicketImagePointer> LocalTicketImagePointers
        {
            get { return _localTicketImagePointers; }
            set
            {
                _localTicketImagePointers = value;
                OnPropertyChanged("LocalTicketImagePointers");
            }
        }
        public ObservableCollection<ObjectImagePointer> LocalStopObjectImagePointers
        {
            get { return _localStopObjectImagePointers; }
            set
            {
                _localStopObjectImagePointers = value;
                OnPropertyChanged("LocalStopObjectImagePointers");
            }
        }

        /// <summary>
        /// No change notification here; ClearObjReadings and ClearObjReadingsAfterLogin swap this
        /// object without telling bound views.
        /// </summary>
        public ReadingInfo ObjReadings
        {
            get { return _objReadings; }
            set
            {
                _objReadings = value;
            }
        }

        public Dictionary<Tuple<long, long, long>, IEnumerable<Tuple<DateTime, long>>> LastKnownReading
        {
            get { return _lastKnownReading; }
            set
            {
                _lastKnownReading = value;
            }
        }

        public List<KeyValuePair<long, string>> VisitedObjectReadings
        {
            get { return _visitedObjectReadings; }
            set
            {
                _visitedObjectReadings = value;
            }
        }

        #endregion

        #region member functions

        /// <summary>
        /// Reloads the whole local cache in dependency order: routes, then stops per route, then
        /// objects per stop, then events, image pointers, reading types, error readings and
        /// metadata. A failed step mostly keeps the previous data; the event dictionary is the
        /// exception and is replaced even on failure.
        /// </summary>
        public bool FillLocalEntites()
        {
            // Looks up the user ID by matching UserName against UsersList values, ignoring case.
            // If nothing matches, FirstOrDefault yields a default pair, so UserID becomes 0.
            reqContext.UserID = ObjReadings.UsersList.FirstOrDefault(a => a.Value.ToString().Equals(ObjReadings.UserName, StringComparison.CurrentCultureIgnoreCase)).Key;

            OBTAROApiResult<IEnumerable<Route>> result = _routeBL.GetRoutes(reqContext);
            // If the fetch fails, existing routes are kept. On the first load, when nothing exists
            // yet, an empty collection is used so the loops below still run.
            if (result.Success)
            {
                LocalRoutes = new ObservableCollection<Route>(result.Result.Distinct());
            }
            else if (LocalRoutes == null)
            {
                LocalRoutes = new ObservableCollection<Route>();
            }


            // The empty list is replaced at once by the full attribute list on the next line.
            AllAttrs = new List<AttributeInfo>(); //all available attributes in the system
            AllAttrs = _attrBL.GetAllAttributes().Result.ToList(); //load all attributes

            List<Stop> stops = new List<Stop>();
            reqContext.RequestLevel = null; // why? because other wise the below stop db is making network call always. this optimistically bets the stop db is upto date with respect to selected route

            foreach (var route in LocalRoutes)
            {
                // A route with no ID is requested as -1. After the loop, reqContext.RouteID still
                // holds the last route's value.
                reqContext.RouteID = (int)(route.RouteID ?? -1);
                var stopResult = _stopBL.GetStops(reqContext);

                if (stopResult.Success)
                {                    
                    stops.AddRange(stopResult.Result);
                }
            }
            // Stops reached through more than one route are de-duplicated using Stop's own
            // equality.
            LocalStops = new ObservableCollection<Stop>(stops.Distinct());


            List<StopObject> stopObjs = new List<StopObject>();
            foreach (var stop in LocalStops)
            {
                // StopID stays set to the last stop after this loop and is still present in the
                // later event and image requests.
                reqContext.StopID = (int)(stop.StopID ?? -1);
                var stopObjResult = _stopObjectBL.GetStopObjects(reqContext);

                if (stopObjResult.Success)
                {
                    stopObjs.AddRange(stopObjResult.Result);
                    // Records the object count on the stop itself; a failed fetch counts as 0
                    // rather than leaving an older value.
                    stop.NoOfObjects = stopObjResult.Result.Count();
                }
                else 
                { 
                    stop.NoOfObjects = 0;
                }
            }

            // De-duplicates on the pair (StopObjectID, StopObjectTypeID). Anonymous types compare
            // by value, so two objects with the same ID but different type IDs are both kept.
            LocalStopObjects = new ObservableCollection<StopObject>(
                       CollectionUtils.DistinctBy(stopObjs, x => new { x.StopObjectID, x.StopObjectTypeID }));


            //for stop object events

            
            Dictionary<Tuple<long, long, long,long>, StopObjectEvent> localStopObjectEvents = new Dictionary<Tuple<long, long, long, long>, StopObjectEvent>();
            // Switched back from null so the event fetch is not limited to the current user.
            reqContext.RequestLevel = "All"; //fetch all the events, regardless of user id

            var eventResult = _stopObjectEventBL.GetMany(reqContext);
            if (eventResult.Success)
            {
                //Stop Event Source INFO
                List<StopObjectEvent> updateList = new List<StopObjectEvent>();
                // Events stored with RouteID or StopID of -1 are given a home by matching their
                // object and type to a loaded stop object, then taking that stop's route and stop
                // IDs. For example, an event for object 40 of type 2 on stop 12 of route 3 ends up
                // keyed (3, 12, 40, ruleId).
                foreach (StopObjectEvent evt in eventResult.Result)
                {
                    if (evt.RouteID == -1 || evt.StopID == -1)                    
                    {
                        var evtObj = LocalStopObjects.FirstOrDefault(x => x.StopObjectID.Value.Equals(evt.StopObjectID.Value)
                                                                    && x.StopObjectTypeID.Value.Equals(evt.StopObjectTypeID.Value));

                        // If no loaded stop object matches, the event keeps its -1 IDs and is
                        // still stored under them.
                        if (evtObj != null)
                        {
                            var evtBlonging = LocalStops.FirstOrDefault(x => x.StopID.Value.Equals(evtObj.StopID.Value));
                            evt.RouteID = evtBlonging.RouteID;
                            evt.StopID = evtBlonging.StopID;

                            updateList.Add(evt);
                        }
                    }
                    // Indexer assignment, not Add, so a later event with the same four-part key
                    // overwrites an earlier one instead of throwing.
                    localStopObjectEvents[Tuple.Create<long, long, long, long>(evt.RouteID.Value, evt.StopID.Value, evt.StopObjectID.Value, evt.EventRuleID.Value)] = evt;
                }                
                // Only re-homed events are written back, so the -1 IDs are fixed in storage and
                // not just in this cache.
                if (updateList.Count() > 0) //update the stop route and stop id for events 
                {
                    _stopObjectEventBL.Update(updateList);
                }

            }
            // Assigned even when the fetch failed, so a failed load leaves an empty event
            // dictionary instead of keeping the old one.
            LocalStopObjectEvents = localStopObjectEvents;

            reqContext.RouteIDs = LocalRoutes.Select(x => x.RouteID.Value).ToArray(); //load only for current user's routes
            reqContext.Mode = null; //load all types of images 

            // Both pointer collections are replaced only on success; on the first load a failure
            // leaves them null.
            var imgPointerResult = _objectImagePointerBL.GetMany(reqContext);
            if (imgPointerResult.Success)
            {
                LocalStopObjectImagePointers = imgPointerResult.Result.ToObservableCollection();
            }

            var tktPointerResult = _ticketImagePointerBL.GetMany(reqContext);            
            if (tktPointerResult.Success)
            {
                LocalTicketImagePointers = tktPointerResult.Result.ToObservableCollection();
            }

            var rdtypeResult = _readingTypeBL.GetAllReadingTypes();
            // Unlike the other loads, the result here is used without checking Success. A null
            // result keeps the previous reading types.
            if (rdtypeResult.Result != null)
                ReadingTypes = new ObservableCollection<ReadingType>(rdtypeResult.Result);

            // A new, empty RequestContext is used here, so none of the session settings such as
            // session ID, user or route IDs go with the error-readings request.
            var errrecRef = new RequestContext();
            var errResult = _errorRdngsBL.GetErrorReadings(errrecRef);
            // On failure, ErrorRecords keeps its previous collection, which is null on the first
            // load.
            if (errResult.Success)
                ErrorRecords = new ObservableCollection<ErrorReading>(errResult.Result);


            // Four metadata types are fetched by their type name; each list below is filled from
            // the matching result.
            OBTAROApiResult<IEnumerable<MetaData>> datInpMetaRes = _metadataBL.GetMetadaForAType("DataInputMethod");
            OBTAROApiResult<IEnumerable<MetaData>> authetyMetaRes = _metadataBL.GetMetadaForAType("AuthorityLevel");   
            OBTAROApiResult<IEnumerable<MetaData>> calcetyMetaRes = _metadataBL.GetMetadaForAType("CalculationType");  
            OBTAROApiResult<IEnumerable<MetaData>> recruTypeMetaRes = _metadataBL.GetMetadaForAType("ReadingRecurrence");            


            // Each list is replaced only when its fetch succeeded and returned rows, so an empty
            // or failed result keeps the previous values.
            if (datInpMetaRes.Success && datInpMetaRes.Result != null && datInpMetaRes.Result.Count() > 0) DataInpMethods = datInpMetaRes.Result.ToList();
            if (authetyMetaRes.Success && authetyMetaRes.Result != null && authetyMetaRes.Result.Count() > 0) AuthorityLevels = authetyMetaRes.Result.ToList();
            if (calcetyMetaRes.Success && calcetyMetaRes.Result != null && calcetyMetaRes.Result.Count() > 0) CalculationTypes = calcetyMetaRes.Result.ToList();
            if (recruTypeMetaRes.Success && recruTypeMetaRes.Result != null && recruTypeMetaRes.Result.Count() > 0) ReadingRecurrences = recruTypeMetaRes.Result.ToList();


            // Returns true whenever it gets this far; callers cannot tell a partial load from a
            // full one.
            return true;
        }

        /// <summary>
        /// False when the key is missing. A present key goes through bool.Parse, which accepts only
        /// "true" or "false" (any case) and throws FormatException on anything else. The same
        /// pattern is used by the other configuration switches.
        /// </summary>
        public bool IsExceptionFrameworkEnabled
        {
            get { return ConfigurationManager.AppSettings.AllKeys.Contains("UseExceptionMode") && bool.Parse(ConfigurationManager.AppSettings["UseExceptionMode"]); }
        }

        private bool IsOrificeCorrectionEnabled
        {
            get { return ConfigurationManager.AppSettings.AllKeys.Contains("IsOrificeCorrectionEnabled") && bool.Parse(ConfigurationManager.AppSettings["IsOrificeCorrectionEnabled"]); }
        }

        #endregion

        #region INotifyable members
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Copying the delegate to a local first means an unsubscribe between the null check and
        /// the call cannot leave a null handler to invoke.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            var handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion

        /// <summary>
        /// Resets the reading state while carrying over the user list, user name and
        /// calculation-type metadata from the old ReadingInfo, and reloads the stop-total
        /// attributes for the active mode.
        /// </summary>
        public void ClearObjReadings()
        {
            // Captured before ClearObjRefs runs, since that call may clear the references held by
            // the old object.
            List<KeyValuePair<int, string>> usersList = this.ObjReadings.UsersList;
            IEnumerable<MetaData> calctypeMeta = this.ObjReadings.CalcTypeMeta;
            string UserName = this.ObjReadings.UserName;

            ObjReadings.ClearObjRefs();
            ObjReadings = null;
            ObjReadings = new ReadingInfo();

            // Unlike the constructor, only the list for the active mode is assigned here; the
            // other is left as the new ReadingInfo creates it.
            if (EnhancedStopTotals == false)
            {
                ObjReadings.StopTotalAttrs = _metadataBL.GetAllAttributeInfo().Result.ToList();
            }
            else { ObjReadings.NewStopTotalAttrs = _metadataBL.GetNewStopTotalInfo().Result.ToList(); }

            
            ObjReadings.UsersList = usersList;
            ObjReadings.UserName = UserName;
            ObjReadings.CalcTypeMeta = calctypeMeta;
        }

        /// <summary>
        /// Starts as an empty dictionary from the constructor; this class only stores it and does
        /// not fill it.
        /// </summary>
        public Dictionary<long, DateTime> RouteLastUpdatedDict
        {
            get { return _routeLastUpdatedDict; }
            set { _routeLastUpdatedDict = value; }
        }

        public string CurrentView
        {
            get { return _currentView; }
            set { _currentView = value; }
        }

        public DateTime ReadingsStartDate
        {
            get { return _readingsStartDate; }
            set { _readingsStartDate = value; }
        }
        

        public ObservableCollection<ReadingType> ReadingTypes
        {
            get { return _readingTypes; }
            set { _readingTypes = value; }
        }

        public List<Well> VisitedWells
        {
            get { return _visitedWells; }
            set { _visitedWells = value; }
        }

        public ObservableCollection<UserNotification> ActiveActionItems
        {
            get { return _activeActionItems; }
            set
            {
                _activeActionItems = value;
                OnPropertyChanged("ActiveActionItems");
            }
        }

        public ObservableCollection<UserNotification> DismissedActionItems
        {
            get { return _dismissedActionItems; }
            set
            {
                _dismissedActionItems = value;
                OnPropertyChanged("DismissedActionItems");
            }
        }

        public string FilterSettings
        {
            get { return _filterSettings; }
            set { _filterSettings = value; }
        }

        public long LoggedInUser
        {
            get { return _loggedInUser; }
            set { _loggedInUser = value; }
        }

        public FormulaEngineIntegrationObjectBL FIBL
        {
            get { return _fIBL; }
            set { _fIBL = value; }
        }

        public List<OrificeCorrectionFactor> OrificeCorrectionLookup
        {
            get { return _orificeCorrectionLookup; }
            set { _orificeCorrectionLookup = value; }
        }
        /// <summary>
        /// Unlike ClearObjReadings, carries nothing over and does not reload stop-total attributes,
        /// so the user list, user name and stop-total lists are only what a fresh ReadingInfo
        /// holds.
        /// </summary>
        public void ClearObjReadingsAfterLogin()
        {
            ObjReadings.ClearObjRefs();
            ObjReadings = null;
            ObjReadings = new ReadingInfo();
        }

        public List<MetaData> AuthorityLevels
        {
            get { return _authorityLevels; }
            set { _authorityLevels = value; }
        }


        public List<MetaData> CalculationTypes
        {
            get { return _calculationTypes; }
            set { _calculationTypes = value; }
        }

        public List<MetaData> ReadingRecurrences
        {
            get { return _readingRecurrences; }
            set { _readingRecurrences = value; }
        }


        public List<AttributeInfo> AllAttrs
        {
            get { return _allAttrs; }
            set { _allAttrs = value; }
        }


        /// <summary>
        /// Reads the PruneSQLiteDB key; the property name and the configuration key differ.
        /// </summary>
        public bool PruneSQLiteForOlderRoutes
        {
            get { return ConfigurationManager.AppSettings.AllKeys.Contains("PruneSQLiteDB") && bool.Parse(ConfigurationManager.AppSettings["PruneSQLiteDB"]); }
        }

        /// <summary>
        /// Reads the EnhanceStopTotals key on every access, so the constructor, ClearObjReadings
        /// and other callers all see the current configuration value.
        /// </summary>
        public bool EnhancedStopTotals
        {
            get { return ConfigurationManager.AppSettings.AllKeys.Contains("EnhanceStopTotals") && bool.Parse(ConfigurationManager.AppSettings["EnhanceStopTotals"]); }
        }
    }
}
