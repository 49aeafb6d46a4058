/*
 * Declares the app-wide shared state: observable collections of routes, stops, stop objects,
 * reading types, notifications, error readings and image pointers, plus metadata lists and
 * tuple-keyed dictionaries. Most members have both a getter and a setter, so any holder can
 * replace a whole collection. Three flags are read-only. FillLocalEntites reports its outcome as a
 * bool, and two separate methods clear ObjReadings.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using TordeLio.OBTARO.BL.Impls;
using TordeLio.OBTARO.DataEntities;

namespace TordeLio.OBTARO.BL.AppLevelData
{
    public interface IFDGData
    {
        ObservableCollection<Route> LocalRoutes { get; set; }
        ObservableCollection<Stop> LocalStops { get; set; }
        ObservableCollection<StopObject> LocalStopObjects { get; set; }
        /// <summary>
        /// The key is a tuple of four longs. Tuple compares by value, so a new tuple with the same
        /// four numbers finds the same event.
        /// </summary>
        Dictionary<Tuple<long, long, long,long>, StopObjectEvent> LocalStopObjectEvents { get; set; }
        ObservableCollection<ReadingType> ReadingTypes { get; set; }

        TordeLio.OBTARO.Model.ModelExt.ReadingInfo ObjReadings { get; set; }
        /// <summary>
        /// Each three-long key maps to a sequence of (DateTime, long) pairs, so one key can hold
        /// several timed values.
        /// </summary>
        Dictionary<Tuple<long, long, long>, IEnumerable<Tuple<DateTime, long>>> LastKnownReading { get; set; }
        List<KeyValuePair<long, string>> VisitedObjectReadings { get; set; }
        List<Well> VisitedWells { get; set; }
        List<AttributeInfo> AllAttrs { get; set; }
        Dictionary<long, DateTime> RouteLastUpdatedDict { get; set; }
        List<ErrorReading> FilteredErrorRecords { get; set; }
        string CurrentView { get; set; }
        string FilterSettings { get; set; }
        /// <summary>
        /// These three flags have getters only, so code that uses this interface can read them but
        /// cannot set them.
        /// </summary>
        bool IsExceptionFrameworkEnabled { get;}
        bool PruneSQLiteForOlderRoutes { get; }
        bool EnhancedStopTotals { get; }
        DateTime ReadingsStartDate { get; set; }
        ObservableCollection<UserNotification> ActiveActionItems { get; set; }
        ObservableCollection<UserNotification> DismissedActionItems { get; set; }
        ObservableCollection<ErrorReading> ErrorRecords { get; set; }
        ErrorReading CurrentError { get; set; }
        ObservableCollection<TicketImagePointer> LocalTicketImagePointers { get; set; }
        ObservableCollection<ObjectImagePointer> LocalStopObjectImagePointers { get; set; }

        List<MetaData> DataInpMethods { get; set; }
        List<MetaData> AuthorityLevels { get; set; }
        List<MetaData> CalculationTypes { get; set; }
        List<MetaData> ReadingRecurrences { get; set; }
        List<OrificeCorrectionFactor> OrificeCorrectionLookup { get; set; } 

        long LoggedInUser { get; set; }

        FormulaEngineIntegrationObjectBL FIBL { get; set; }
        /// <summary>
        /// The result is a bool, so callers must check it; nothing is thrown through this
        /// signature.
        /// </summary>
        bool FillLocalEntites();

        void ClearObjReadings();

        void ClearObjReadingsAfterLogin();
    }
}
