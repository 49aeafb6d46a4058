/*
 * Works out which reading types apply to a stop object, which local stop objects a reading type
 * applies to, and which stored readings exist for a set of objects. Reading types come from the
 * shared IFDGData. They are filtered by object type and subtype, and for wells also by well type
 * and producing method. Each filter is a chain of fallbacks that stops at the first tier that
 * matches anything. GetObjectsToReadingTypeMapping calls GetAllReadingTypesForObject once per
 * object. GetAllReadingsForObjects fills one ReadingInfo with core readings and then custom
 * readings. A well fetched by ID may be appended to the shared VisitedWells list, so later calls
 * can find it without another fetch.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Configuration;
using System.Linq;
using TordeLio.OBTARO.BL.AppLevelData;
using TordeLio.OBTARO.BL.Impls;
using TordeLio.OBTARO.BL.Interfaces;
using TordeLio.OBTARO.Common.Requests;
using TordeLio.OBTARO.Common.Responses;
using TordeLio.OBTARO.Common.Utils;
using static TordeLio.OBTARO.Common.Utils.Enumerations;
using TordeLio.OBTARO.DataEntities;
using TordeLio.OBTARO.Model.ModelExt;
using StopObject = TordeLio.OBTARO.DataEntities.StopObject;

namespace TordeLio.OBTARO.RestAPI.CommonUtils
{
    /// <summary>
    /// Stateless static helpers. Every business-layer object is created inside the method that uses
    /// it, so nothing is shared between calls except the IFDGData passed in.
    /// </summary>
    public class StopObjectUtils
    {
        /// <summary>
        /// Returns the reading types for one object, ordered for display. Wells are matched on
        /// their well type and producing method. Other objects are matched on stopObjSubTypeID.
        /// stopObjTypeID selects which EntityIDs are considered at all.
        /// </summary>
        public static ObservableCollection<ReadingType> GetAllReadingTypesForObject(long stopObjID,
            string stopObjType, long stopObjTypeID, long stopObjSubTypeID, IFDGData obtaroData,
            bool isFirstLoad = false, List<Well> allWells = null)
        {
            IWell_WellBL iwellBL = new WellObjectBL();
            var allReadingTypes = new List<ReadingType>();
            // Only the text "WELL", compared case-insensitively in the current culture, takes the
            // well path. Any other value, including "TANK", takes the subtype path below.
            if (stopObjType.Equals("WELL", StringComparison.CurrentCultureIgnoreCase))
            {
                Well well = null;
                // Lookup order: a supplied allWells list wins outright. VisitedWells is searched
                // only when no list is supplied and this is not the first load. The well is
                // fetched by ID only when neither source has it.
                if (allWells != null)
                {
                    well = allWells.FirstOrDefault(x => x.WellID.Value.Equals(stopObjID));
                }
                else if (obtaroData.VisitedWells != null && !isFirstLoad)
                {
                    well = obtaroData.VisitedWells.FirstOrDefault(x => x.WellID.Value.Equals(stopObjID));
                }

                // Reached both when the caches miss and when no cache was searched at all, such as
                // on a first load with allWells null.
                if (well == null)
                {
                    var apiResult = iwellBL.GetWellFromID(stopObjID);
                    if (apiResult.Success)
                    {
                        well = apiResult.Result;
                        // The fetched well is cached only outside the first load, and only when
                        // VisitedWells exists. If allWells is passed and the well is
                        // missing from it, the fetched well is still added here, so repeated calls
                        // can add duplicates.
                        if (!isFirstLoad && obtaroData.VisitedWells != null)
                        {
                            obtaroData.VisitedWells.Add(well);
                        }
                    }
                }

                // If the well was neither cached nor fetched successfully, this branch adds
                // nothing, and the method returns an empty collection.
                if (well != null)
                {
                    var currWellTypeID = well.WellTypeID;
                    var currWellProducingMethodID = well.ProducingMethodID;
                    // Each distinct EntityID of the reading types for this object type is resolved
                    // on its own, so one entity can fall back to a generic definition while
                    // another keeps a specific one.
                    var readingTypeIDs = obtaroData.ReadingTypes.Where(a => a.ObjectTypeID.Value.Equals(stopObjTypeID))
                        .Select(b => b.EntityID).Distinct();
                    foreach (var rdngType in readingTypeIDs)
                    {
                        // Tier one needs both conditions: the well's type ID must appear in the
                        // comma-separated ViewObjectSubTypeIDs, and MethodID must equal the well's
                        // producing method. Entries are compared as exact strings after Split with
                        // no trimming. For a well of type 3 with method 2, a row with "1,3" and
                        // MethodID 2 matches here.
                        var allApplicableReadingTypes = obtaroData.ReadingTypes.Where(
                            a => a.EntityID.Value.Equals(rdngType.Value) && !string.IsNullOrEmpty(a.ViewObjectSubTypeIDs) &&
                            a.ViewObjectSubTypeIDs.Split(',').Contains(currWellTypeID.Value.ToString()) &&
                            a.MethodID.Value.Equals(currWellProducingMethodID.Value)).ToList();
                        // Tier two keeps the well-type match but accepts MethodID 0, which stands
                        // for any method. A row with "1,3" and MethodID 0 would be chosen for the
                        // well in the example above only if no method-2 row exists.
                        if (allApplicableReadingTypes == null || allApplicableReadingTypes.Count() == 0)
                        {
                            allApplicableReadingTypes = obtaroData.ReadingTypes.Where(
                                a => a.EntityID.Value.Equals(rdngType.Value) && !string.IsNullOrEmpty(a.ViewObjectSubTypeIDs) &&
                                a.ViewObjectSubTypeIDs.Split(',').Contains(currWellTypeID.Value.ToString()) &&
                                a.MethodID.Value.Equals(0)).ToList();
                            if (allApplicableReadingTypes == null || allApplicableReadingTypes.Count() == 0)
                            {
                                // Tiers three and four only take rows with no
                                // ViewObjectSubTypeIDs, first with the exact producing method and
                                // then with MethodID 0. A row that lists other well types is
                                // therefore never used for this well.
                                allApplicableReadingTypes = obtaroData.ReadingTypes.Where(
                                    a => a.EntityID.Value.Equals(rdngType.Value) && string.IsNullOrEmpty(a.ViewObjectSubTypeIDs) &&
                                    a.MethodID.Value.Equals(currWellProducingMethodID.Value)).ToList();
                                if (allApplicableReadingTypes == null || allApplicableReadingTypes.Count() == 0)
                                {
                                    allApplicableReadingTypes = obtaroData.ReadingTypes.Where(
                                        a => a.EntityID.Value.Equals(rdngType.Value) && string.IsNullOrEmpty(a.ViewObjectSubTypeIDs) &&
                                        a.MethodID.Value.Equals(0)).ToList();
                                }
                            }
                        }

                        // Every row of the winning tier is kept, so one EntityID can add several
                        // views here. The final grouping decides which of them survive.
                        if (allApplicableReadingTypes != null)
                        {
                            allReadingTypes.AddRange(allApplicableReadingTypes);
                        }
                    }
                }
            }
            else
            {
                // The path for all objects other than wells. It has three tiers and drops
                // duplicate rows by EntityViewID within each tier.
                var assocReadingTypes = obtaroData.ReadingTypes.Where(a => a.ObjectTypeID.Value.Equals(stopObjTypeID))
                    .Select(b => b.EntityID).Distinct();
                foreach (var rdnTypeID in assocReadingTypes)
                {
                    // Tier one: stopObjSubTypeID must appear in ViewObjectSubTypeIDs, using the
                    // same exact string match after Split as on the well path.
                    var readingTypes = CollectionUtils.DistinctBy(obtaroData.ReadingTypes
                        .Where(x => x.EntityID.Value.Equals(rdnTypeID) && !string.IsNullOrEmpty(x.ViewObjectSubTypeIDs) &&
                        x.ViewObjectSubTypeIDs.Split(',').Contains(stopObjSubTypeID.ToString())),
                        y => y.EntityViewID.Value).ToList();
                    if (readingTypes == null || readingTypes.Count() == 0)
                    {
                        // Tier two only takes rows without a view list whose ObjectSubTypeID
                        // equals the object's subtype exactly. Rows with a null ObjectSubTypeID
                        // are excluded by the HasValue check.
                        readingTypes = CollectionUtils.DistinctBy(obtaroData.ReadingTypes
                            .Where(x => x.EntityID.Value.Equals(rdnTypeID) && x.ObjectSubTypeID.HasValue &&
                            x.ObjectSubTypeID.Value.Equals(stopObjSubTypeID)
                            && string.IsNullOrEmpty(x.ViewObjectSubTypeIDs)),
                            y => y.EntityViewID.Value).ToList();
                    }

                    if (readingTypes == null || readingTypes.Count() == 0)
                    {
                        // Tier three takes rows without a view list whose ObjectSubTypeID is 0.
                        // This is the generic definition used when nothing specific exists for the
                        // subtype.
                        readingTypes = CollectionUtils.DistinctBy(obtaroData.ReadingTypes
                            .Where(x => x.EntityID.Value.Equals(rdnTypeID) && x.ObjectSubTypeID.HasValue &&
                            x.ObjectSubTypeID.Value.Equals(0) && string.IsNullOrEmpty(x.ViewObjectSubTypeIDs)),
                            y => y.EntityViewID.Value).ToList();
                    }

                    if (readingTypes != null)
                    {
                        allReadingTypes.AddRange(readingTypes);
                    }
                }
            }

            // TryParse leaves the flag false when the setting is missing or is not "true" or
            // "false", so the default ordering applies.
            bool enableWhitingCustomChanges = false;
            bool.TryParse(ConfigurationManager.AppSettings["IsWhitingCustomChangesEnabled"], out enableWhitingCustomChanges);
            // Rows whose IsChildViaButton is exactly 1 are dropped. Rows where it is null or any
            // other value are kept.
            allReadingTypes = allReadingTypes.Where(x => !x.IsChildViaButton.HasValue || x.IsChildViaButton.Value != 1).ToList();
            // Tanks skip the grouping by EntityID. Every view row collected for a tank entity is
            // returned, while other objects keep one row per entity.
            if (stopObjType.Equals("TANK", StringComparison.CurrentCultureIgnoreCase))
            {
                if (enableWhitingCustomChanges)
                {
                    // IsCustom sorts ascending, so core types (0) come before custom types (1),
                    // and each group is then sorted by display name.
                    return new ObservableCollection<ReadingType>(allReadingTypes.OrderBy(x => x.IsCustom.Value).
                        ThenBy(y => y.EntityDisplayName));
                }
                else
                {
                    return new ObservableCollection<ReadingType>(allReadingTypes.OrderBy(x => x.SequenceNumber.Value).
                        ThenBy(y => y.EntityViewID.Value));
                }
            }

            if (enableWhitingCustomChanges)
            {
                // GroupBy keeps the first row per EntityID in the order it was collected, which is
                // the order of the winning tier's query. That row is the one shown.
                return new ObservableCollection<ReadingType>(allReadingTypes.GroupBy(a => a.EntityID).Select(g => g.First())
                    .OrderBy(x => x.IsCustom.Value).ThenBy(y => y.EntityDisplayName));
            }

            // The default order is by SequenceNumber, with ties broken by EntityViewID.
            return new ObservableCollection<ReadingType>(allReadingTypes.GroupBy(a => a.EntityID).Select(g => g.First())
                .OrderBy(x => x.SequenceNumber.Value).ThenBy(y => y.EntityViewID.Value).ToList());
        }

        /// <summary>
        /// Builds a map from each object's (StopObjectID, StopObjectTypeID) pair to its reading
        /// types. Pairs are used because different object types can share an ID. Each object needs
        /// values in StopObjectID, StopObjectTypeID and ObjectSubTypeID, because .Value is read on
        /// each of them. Two objects with the same pair make Dictionary.Add throw
        /// ArgumentException.
        /// </summary>
        public static Dictionary<Tuple<long, long>, List<ReadingType>> GetObjectsToReadingTypeMapping(List<StopObject> objects,
            IFDGData obtaroData, List<Well> allWells = null)
        {
            var mapping = new Dictionary<Tuple<long, long>, List<ReadingType>>();
            foreach (var stopObject in objects)
            {
                var key = new Tuple<long, long>(stopObject.StopObjectID.Value, stopObject.StopObjectTypeID.Value);
                // isFirstLoad is always false here, so when allWells is null the VisitedWells
                // cache is searched and can grow during the loop.
                mapping.Add(key, GetAllReadingTypesForObject(stopObject.StopObjectID.Value, stopObject.StopObjectType,
                    stopObject.StopObjectTypeID.Value, stopObject.ObjectSubTypeID.Value, obtaroData, false, allWells).ToList());
            }

            return mapping;
        }

        /// <summary>
        /// Loads the stored readings for the given objects, limited to the given reading types,
        /// into one new ReadingInfo. Core readings are loaded first, then custom readings.
        /// </summary>
        public static ReadingInfo GetAllReadingsForObjects(List<StopObject> objects, List<ReadingType> readingTypes)
        {
            var readingInfo = new ReadingInfo();
            var objectTypeIDs = new List<long?>();
            // The types are first reduced to one per EntityID. Ticket and well-test entities are
            // then removed. DowntimeEvent is removed only when it is core (IsCustom 0), so a
            // custom downtime type still loads.
            readingTypes = CollectionUtils.DistinctBy(readingTypes, x => x.EntityID).Where(a =>
                !a.EntityRealName.Equals("WellTestReading", StringComparison.CurrentCultureIgnoreCase) &&
                !a.EntityRealName.Equals("TankrunTicket", StringComparison.CurrentCultureIgnoreCase) &&
                !(a.EntityRealName.Equals("DowntimeEvent", StringComparison.CurrentCultureIgnoreCase) && a.IsCustom.Value.Equals(0)) &&
                !a.EntityRealName.Equals("WaterTicket", StringComparison.CurrentCultureIgnoreCase) &&
                !a.EntityRealName.Equals("MeterLactTicket", StringComparison.CurrentCultureIgnoreCase)).ToList();
            PopulateCoreReadings(readingInfo, readingTypes, objects);
            PopulateCustomReadings(readingInfo, readingTypes, objects);
            return readingInfo;
        }

        /// <summary>
        /// Loads custom readings in two stages. Header readings are loaded first. Their IDs then
        /// select the bit, date, decimal, integer and string values, which go into the matching
        /// lists of CustomReadings.
        /// </summary>
        private static void PopulateCustomReadings(ReadingInfo stpObjRdngs, List<ReadingType> readingTypes, List<StopObject> objects)
        {
            ICustomReadingsManagementBL iCustomReadingsBL = new CustomObjectBL();
            ICustomBitReadingsManagementBL iCustomBitReadingsBL = new CustomBitObjectBL();
            ICustomDateTimeReadingsManagementBL iCustomDateReadingsBL = new CustomDateObjectBL();
            ICustomDecimalReadingsManagementBL iCustomDecimalReadingsBL = new CustomDecimalObjectBL();
            ICustomIntegerReadingsManagementBL iCustomIntegerReadingsBL = new CustomIntegerObjectBL();
            ICustomStringReadingsManagementBL iCustomStringReadingsBL = new CustomStringObjectBL();

            // Only custom types (IsCustom 1) take part. Their EntityIDs are sent as ReadingTypeIDs
            // in every query below, because the same context object is reused.
            var readingTypeIDs = readingTypes.Where(x => x.IsCustom.Value == 1).Select(x => x.EntityID).Distinct().ToList();
            var context = new RequestContext { ReadingTypeIDs = readingTypeIDs };
            // The header readings are fetched first, and only those of the given objects are
            // kept, because their ReadingIDs scope every typed-value query below. If the header
            // fetch fails, no typed values are loaded.
            var apiResult = iCustomReadingsBL.GetMany(context);
            if (apiResult.Success)
            {
                // A header is kept only when both its object ID and its object type match one of
                // the given objects, so an object of another type with the same ID is not counted.
                apiResult.Result = apiResult.Result.Where(x => objects.Any(o => o.StopObjectID == x.StopObjectID && o.StopObjectTypeID == x.ObjectTypeID)).ToList();
                stpObjRdngs.CustomReadings.CustomReadings.AddRange(apiResult.Result);
                // ReadingIDs is set after filtering. The five typed queries below therefore carry
                // both the reading type IDs and only the kept reading IDs.
                context.ReadingIDs = apiResult.Result.Select(x => x.ReadingID).ToList();
                // Each typed query is checked on its own. A failed query leaves only its own list
                // empty and does not stop the ones after it.
                var bitApiResult = iCustomBitReadingsBL.GetMany(context);
                if (bitApiResult.Success)
                    stpObjRdngs.CustomReadings.BitReadings.AddRange(bitApiResult.Result);
                var dateApiResult = iCustomDateReadingsBL.GetMany(context);
                if (dateApiResult.Success)
                    stpObjRdngs.CustomReadings.DateReadings.AddRange(dateApiResult.Result);
                var decimalApiResult = iCustomDecimalReadingsBL.GetMany(context);
                if (decimalApiResult.Success)
                    stpObjRdngs.CustomReadings.DecimalReadings.AddRange(decimalApiResult.Result);
                var integerApiResult = iCustomIntegerReadingsBL.GetMany(context);
                if (integerApiResult.Success)
                    stpObjRdngs.CustomReadings.IntegerReadings.AddRange(integerApiResult.Result);
                var stringApiResult = iCustomStringReadingsBL.GetMany(context);
                if (stringApiResult.Success)
                    stpObjRdngs.CustomReadings.StringReadings.AddRange(stringApiResult.Result);
            }
        }

        /// <summary>
        /// Loads core readings by sending one query per distinct core reading type. Each query is
        /// scoped to the IDs of the objects that match that reading type's object kind.
        /// </summary>
        private static void PopulateCoreReadings(ReadingInfo stpObjRdngs, List<ReadingType> readingTypes, List<StopObject> objects)
        {
            var dedupedCoreReadingTypes = CollectionUtils.DistinctBy(readingTypes.Where(x => x.IsCustom.Value == 0),
                x => x.EntityID).ToList();
            // The objects are split into ID lists once, by the object-type index, and these lists
            // are reused inside the loop. Three tank types share tankIDs, and four meter types
            // share meterIDs.
            var wellIDs = objects.Where(x => x.StopObjectTypeID == (long)ObjectTypeIndices.Well).
                Select(x => x.StopObjectID).ToList();
            var meterIDs = objects.Where(x => x.StopObjectTypeID == (long)ObjectTypeIndices.Meter).
                Select(x => x.StopObjectID).ToList();
            var tankIDs = objects.Where(x => x.StopObjectTypeID == (long)ObjectTypeIndices.Tank).
                Select(x => x.StopObjectID).ToList();
            var equipmentIDs = objects.Where(x => x.StopObjectTypeID == (long)ObjectTypeIndices.Equipment).
                Select(x => x.StopObjectID).ToList();

            foreach (var readingType in dedupedCoreReadingTypes)
            {
                // EntityRealName is parsed into ReadingObjectType. A value that has no case below
                // passes through the switch and loads nothing.
                var objectTypeEnum = EnumUtils.ParseEnum<ReadingObjectType>(readingType.EntityRealName, true);
                switch (objectTypeEnum)
                {
                    case ReadingObjectType.WellReading:
                        IWell_WellReadingBL iWellReadingBL = new WellReadingObjectBL();
                        var wellBncRdngApiResult =
                            iWellReadingBL.GetMany(new RequestContext { StopObjectIDs = wellIDs });
                        if (wellBncRdngApiResult.Success)
                        {
                            foreach (var wellReading in wellBncRdngApiResult.Result)
                            {
                                // Well readings are added after an as-cast to WellReading, while
                                // the other cases add the result items as they are.
                                stpObjRdngs.WellLists.Wells.Add(wellReading as WellReading);
                            }
                        }
                        break;

                    // This and the next two cases all query by tankIDs. Which tank list is filled
                    // depends only on the reading type's name.
                    case ReadingObjectType.TankOilWaterReading:
                        ITank_DualPhaseOilWaterTankReadingBL iTankOilWaterReadingBL =
                            new DualPhaseOilWaterTankReadingBL();
                        var wellOilWaterTankRdngApiResult =
                            iTankOilWaterReadingBL.GetMany(new RequestContext { StopObjectIDs = tankIDs });
                        if (wellOilWaterTankRdngApiResult.Success)
                        {
                            foreach (var oilWyTnkRdng in wellOilWaterTankRdngApiResult.Result)
                            {
                                stpObjRdngs.TankLists.DualPhaseOilWaterTankReadings.Add(oilWyTnkRdng);
                            }
                        }
                        break;

                    case ReadingObjectType.TankOilReading:
                        ITank_SinglePhaseOilTankReadingBL singlePhaseOilTankReadingBL = new SinglePhaseOilTankObjectBL();
                        var singlePhaseOilTankReadings = singlePhaseOilTankReadingBL.GetMany(
                            new RequestContext { StopObjectIDs = tankIDs });
                        if (singlePhaseOilTankReadings.Success)
                        {
                            foreach (var singlePhaseOilTankReading in singlePhaseOilTankReadings.Result)
                            {
                                stpObjRdngs.TankLists.SinglePhaseOilTankReadings.Add(singlePhaseOilTankReading);
                            }
                        }

                        break;

                    case ReadingObjectType.TankWaterReading:
                        ITank_SinglePhaseWaterTankReadingBL singlePhaseWaterTankReadingBL = new SinglePhaseWaterTankObjectBL();
                        var singlePhaseWaterTankReadings =
                            singlePhaseWaterTankReadingBL.GetMany(new RequestContext { StopObjectIDs = tankIDs });
                        if (singlePhaseWaterTankReadings.Success)
                        {
                            foreach (var singlePhaseWaterTankReading in singlePhaseWaterTankReadings.Result)
                            {
                                stpObjRdngs.TankLists.SinglePhaseWaterTankReadings.Add(singlePhaseWaterTankReading);
                            }
                        }
                        break;

                    // The LACT, odometer and two digital meter cases all query by the same
                    // meterIDs. Each case fills its own list in MeterLists.
                    case ReadingObjectType.MeterLACTReading:
                        IMeter_LactMeterReadingBL iLactMtrBL = new LACTReadingObjectBL();
                        var lactMtrRdngApiResult = iLactMtrBL.GetMany(new RequestContext { StopObjectIDs = meterIDs });
                        if (lactMtrRdngApiResult.Success)
                        {
                            foreach (var lactMtrReading in lactMtrRdngApiResult.Result)
                            {
                                stpObjRdngs.MeterLists.LACTMeters.Add(lactMtrReading);
                            }
                        }
                        break;

                    case ReadingObjectType.MeterOdometerReading:
                        IMeter_OdoMeterReadingBL iOdoMtrBL = new OdoMeterReadingObjectBL();
                        var odoMtrRdngApiResult = iOdoMtrBL.GetMany(new RequestContext { StopObjectIDs = meterIDs });
                        if (odoMtrRdngApiResult.Success)
                        {
                            foreach (var odoMtrReading in odoMtrRdngApiResult.Result)
                            {
                                stpObjRdngs.MeterLists.OdoMeterReadings.Add(odoMtrReading);
                            }
                        }
                        break;

                    case ReadingObjectType.MeterOilWaterDigitalReading:
                        IMeter_DigitalMeterOilWaterReadingBL iMtrDigitalOilWaterBL = new DigitalMeterOilWaterReadingObjectBL();
                        var digitalOilWaterRdngApiResult = iMtrDigitalOilWaterBL.GetMany(
                            new RequestContext { StopObjectIDs = meterIDs });
                        if (digitalOilWaterRdngApiResult.Success)
                        {
                            foreach (var digitalOilWaterReading in digitalOilWaterRdngApiResult.Result)
                            {
                                stpObjRdngs.MeterLists.DigitalMeterOilWaterReadings.Add(digitalOilWaterReading);
                            }
                        }
                        break;

                    case ReadingObjectType.MeterGasDigitalReading:
                        IMeter_DigitalMeterGasReadingBL iMtrDigitalGasBL = new DigitalMeterGasReadingReadingObjectBL();
                        var digitalGasRdngApiResult = iMtrDigitalGasBL.GetMany(
                            new RequestContext { StopObjectIDs = meterIDs });
                        if (digitalGasRdngApiResult.Success)
                        {
                            foreach (var digitalGasReading in digitalGasRdngApiResult.Result)
                            {
                                stpObjRdngs.MeterLists.DigitalMeterGasReadings.Add(digitalGasReading);
                            }
                        }
                        break;

                    // Equipment readings are the only core kind scoped by equipmentIDs. Any failed
                    // query in this switch just leaves its list empty.
                    case ReadingObjectType.EquipmentReading:
                        IEquipmentReadingBL iEqtRdngBL = new EquipmentReadingObjectBL();
                        var equipmentRdngApiResult =
                            iEqtRdngBL.GetMany(new RequestContext { StopObjectIDs = equipmentIDs });
                        if (equipmentRdngApiResult.Success)
                        {
                            foreach (var equipmentReading in equipmentRdngApiResult.Result)
                            {
                                stpObjRdngs.EquipmentLists.EquipmentReadings.Add(equipmentReading);
                            }
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Works in the reverse direction: returns the local stop objects that a single reading
        /// type applies to. An ObjectTypeID of 1 takes the well path, and every other value is
        /// matched by subtype.
        /// </summary>
        public static ObservableCollection<StopObject> GetAllObjectsForReadingType(ReadingType readingType, IFDGData obtaroData)
        {
            var objects = new List<StopObject>();
            if (readingType.ObjectTypeID.HasValue && readingType.ObjectTypeID.Value == 1L)
            {
                IWell_WellBL iWellObjBL = new WellObjectBL();
                // All wells are loaded on each call, because well type and producing method are
                // not fields of the local stop objects.
                var wells = iWellObjBL.GetAllWells();
                // Tier one mirrors the forward lookup: the well type must appear in
                // ViewObjectSubTypeIDs and the well's producing method must equal MethodID. Wells
                // with a null well type or producing method are skipped.
                var filteredWells = wells.Result.Where(
                    w => w.WellTypeID != null && !string.IsNullOrEmpty(readingType.ViewObjectSubTypeIDs) &&
                    readingType.ViewObjectSubTypeIDs.Split(',').Contains(w.WellTypeID.ToString()) &&
                    w.ProducingMethodID != null && w.ProducingMethodID.Value == readingType.MethodID)
                    .ToList();
                if (filteredWells == null || filteredWells.Count == 0)
                {
                    // Tier two depends only on the reading type: with MethodID 0 it takes every
                    // well whose type is listed, whatever its producing method.
                    filteredWells = wells.Result.Where(
                    w => w.WellTypeID != null && !string.IsNullOrEmpty(readingType.ViewObjectSubTypeIDs) &&
                    readingType.ViewObjectSubTypeIDs.Split(',').Contains(w.WellTypeID.Value.ToString()) &&
                    readingType.MethodID.Value == 0).ToList();
                    if (filteredWells == null || filteredWells.Count == 0)
                    {
                        // Tiers three and four apply only when the reading type has no view list.
                        // Tier three takes wells with the matching method. Tier four, when
                        // MethodID is 0, takes every well.
                        filteredWells = wells.Result.Where(
                        w => string.IsNullOrEmpty(readingType.ViewObjectSubTypeIDs) &&
                        w.ProducingMethodID != null && w.ProducingMethodID.Value == readingType.MethodID).ToList();
                        if (filteredWells == null || filteredWells.Count == 0)
                        {
                            filteredWells = wells.Result.Where(
                            w => string.IsNullOrEmpty(readingType.ViewObjectSubTypeIDs) &&
                            readingType.MethodID.Value == 0).ToList();
                        }
                        
                    }
                }


                // The matched well IDs are mapped back onto LocalStopObjects of the Well object
                // type. Only wells that are also local stop objects are returned.
                if (filteredWells != null && filteredWells.Count > 0)
                {
                    var wellIds = filteredWells.Select(w => w.WellID.Value).ToList();
                    objects = obtaroData.LocalStopObjects.Where(so => so.StopObjectTypeID == (long)ObjectTypeIndices.Well && wellIds.Contains(so.StopObjectID.Value)).ToList();
                }
            }
            else
            {
                // Non-well objects are filtered once by object type, and that list is searched in
                // two tiers. The first tier matches the object's subtype against the view list.
                var stopObjectsMatchingObjectTypeID = obtaroData.LocalStopObjects.Where(so => so.StopObjectTypeID == readingType.ObjectTypeID).ToList();
                objects = stopObjectsMatchingObjectTypeID.Where(so => so.ObjectSubTypeID.HasValue && !string.IsNullOrEmpty(readingType.ViewObjectSubTypeIDs) &&
                    readingType.ViewObjectSubTypeIDs.Split(',').Contains(so.ObjectSubTypeID.Value.ToString())).ToList();
                if (objects == null || objects.Count == 0)
                {
                    // Second tier: the object's subtype must equal the reading type's
                    // ObjectSubTypeID exactly. Objects with no subtype never match either tier.
                    objects = stopObjectsMatchingObjectTypeID.Where(so =>
                        so.ObjectSubTypeID.HasValue && so.ObjectSubTypeID.Value == readingType.ObjectSubTypeID).ToList();
                }
            }



            // Returns an empty collection when no tier matched anything.
            return new ObservableCollection<StopObject>(objects);
        }
    }
}
