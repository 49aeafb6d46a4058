/*
 * Fills in daily readings for a route by walking, for each stop object and reading type, the
 * matching list in fullReadings backwards from the newest reading. Each pass handles one older
 * reading and the run of empty days between it and the newer one. Each empty day inside the
 * editable window gets a placeholder from GetNewReadingObject, which is added to the returned
 * ReadingInfo and then completed by FillDefaultValues. When an object has no live reading, a
 * sentinel entry is first added to fullReadings so the walk has a starting point. The same walk is
 * repeated once per reading list, changing only the list, the ID field that ties a reading to its
 * object, and the target list in the result. The readings that end a gap are gathered per object
 * and reading type into obtaroData.LastKnownReading.
 */
using TordeLio.OBTARO.BL.AppLevelData;
using TordeLio.OBTARO.DataEntities;
using TordeLio.OBTARO.Model.ModelExt;
using Route = TordeLio.OBTARO.Model.ModelExt.Route;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Runtime.InteropServices;
using EnumReadingObjectType = TordeLio.OBTARO.Common.Utils.Enumerations.ReadingObjectType;
using Newtonsoft.Json;
using RestReadingInfoObjects = TordeLio.OBTARO.RestAPI.RestModels;
using TordeLio.OBTARO.Common.Utils;

namespace TordeLio.OBTARO.RestAPI.CommonUtils
{
    public partial class RouteUtils
    {
        /// <summary>
        /// Builds placeholder readings for every stop object on the route. The placeholders cover
        /// each day from the object's last recorded reading up to today, clipped to the editable
        /// window. It also records, per object and reading type, the dates and numbers of the
        /// readings the walk passed through. Placeholders go into the returned ReadingInfo.
        /// Sentinel readings and the last-known list are written into fullReadings and obtaroData, so
        /// both inputs are changed by the call.
        /// </summary>
        public static ReadingInfo FillLastKnownReadingsData(RestReadingInfoObjects.ReadingType fullReadings,
            Route currRoute,
            IFDGData obtaroData)
        {
            // Collects only the new placeholders; existing readings and sentinels stay in
            // fullReadings. It is returned even when an exception cuts the walk short, so a caller
            // may get placeholders for only the stops reached before the failure.
            var currReadingData = new ReadingInfo();
            // Read on every call and parsed with int.Parse. A missing or non-numeric
            // NoOfEditableReadingDays setting throws here, outside the try block, so that
            // exception reaches the caller instead of being logged.
            var NoOfEditableReadingDays = int.Parse(ConfigurationManager.AppSettings["NoOfEditableReadingDays"]);
            // The route must carry a LatestReadingDisplayDate; .Value on a null one throws before
            // the try block, like the setting above.
            var latestEditableDate = currRoute.LatestReadingDisplayDate.Value;
            // The window holds NoOfEditableReadingDays days ending on latestEditableDate, both
            // ends included. With 7 days and a latest date of June 10, earliestDate is June 10
            // minus 6 days, June 4 at midnight; with 1 day it is the latest date itself.
            var earliestDate = latestEditableDate.Date.AddDays(-NoOfEditableReadingDays + 1).Date;

            // Everything from here on runs under one handler, so a failure for one object also
            // stops all objects and stops after it. Entries already added to fullReadings,
            // obtaroData.LastKnownReading and currReadingData are kept.
            try
            {
                // With no obtaroData nothing is walked and an empty ReadingInfo comes back, since
                // the reading types, recurrences, user and input methods all come from it.
                if (obtaroData != null)
                {
                    // Stops are taken in list order. An object listed on two stops is walked
                    // twice, so its placeholders are built twice, while only the first set of
                    // recorded readings is stored.
                    foreach (var stop in currRoute.StopsList)
                    {
                        var thisStopObjectList = stop.StopObjectList;
                        // Objects are handled in the order of their type string, so within a stop
                        // the placeholders come out grouped by object type. StopObjectID,
                        // StopObjectTypeID and ObjectSubTypeID must all have values, because
                        // .Value is read on each of them for the reading-type lookup.
                        foreach (var currStopObject in thisStopObjectList.OrderBy(x => x.StopObjectType))
                        {
                            //Work on processing all the readings of associated readings for this stop object.
                            //Reading Types for the above pulled object
                            var readingTypes = StopObjectUtils.GetAllReadingTypesForObject(currStopObject.StopObjectID.Value,
                                currStopObject.StopObjectType,
                                currStopObject.StopObjectTypeID.Value,
                                currStopObject.ObjectSubTypeID.Value,
                                obtaroData, false, null);

                            // Five entity names are dropped before any walk, compared
                            // case-insensitively under the current culture, so those types get no
                            // placeholder, no sentinel and no last-known entry. Every other
                            // returned type goes through the loop, even when no branch below
                            // handles it; such a type simply records nothing.
                            var filteredReadingTypes = readingTypes.Where(a =>
                                !a.EntityRealName.Equals("WellTestReading", StringComparison.CurrentCultureIgnoreCase) &&
                                !a.EntityRealName.Equals("TankrunTicket", StringComparison.CurrentCultureIgnoreCase) &&
                                !a.EntityRealName.Equals("DowntimeEvent", StringComparison.CurrentCultureIgnoreCase) &&
                                !a.EntityRealName.Equals("WaterTicket", StringComparison.CurrentCultureIgnoreCase) &&
                                !a.EntityRealName.Equals("MeterLactTicket", StringComparison.CurrentCultureIgnoreCase));
                            foreach (var rdngType in filteredReadingTypes)
                            {
                                var currPeriodDictID = (long?)null;

                                // The lookup depends only on obtaroData, so it finds the same
                                // recurrence for every reading type. It takes the first recurrence
                                // in list order whose lower-cased code contains "as required -
                                // infrequent" anywhere, and Code must not be null for the
                                // recurrences checked before that match.
                                var thisPeriod = obtaroData.ReadingRecurrences.FirstOrDefault(x => 
                                    x.Code.ToLower().Contains("as required - infrequent"));

                                // Without such a recurrence currPeriodDictID stays null, and every
                                // reading type is then treated as frequent.
                                if (thisPeriod != null)
                                    currPeriodDictID = thisPeriod.MetaDataID.Value;

                                // A type is infrequent when its minimum recurrence is that
                                // recurrence. Infrequent types still have their readings recorded,
                                // but get no placeholder days. Once the infrequent recurrence
                                // exists, MinReadingRecurrence must have a value, or .Value throws
                                // and the handler ends the whole walk.
                                bool isInfrequentReading = (currPeriodDictID != null)
                                    ? rdngType.MinReadingRecurrence.Value.Equals(currPeriodDictID)
                                    : false;

                                // Key for obtaroData.LastKnownReading: object ID, object type ID
                                // and reading entity ID. Each object and reading type pair
                                // therefore has at most one stored list.
                                var currReadingConfig = Tuple.Create(currStopObject.StopObjectID.Value,
                                    currStopObject.StopObjectTypeID.Value, rdngType.EntityID.Value);

                                // Gathers (date, number) pairs of the readings that end a gap, in
                                // the order the walk meets them, newest first. It stays empty when
                                // the branch below finds no reading or has no handling for this
                                // type, and then nothing is stored for the key.
                                var completeReadingsSet = new List<Tuple<DateTime, long>>();

                                // An IsCustom value of exactly 1 sends the type to the generic
                                // CustomReadings list. A null or any other value falls through to
                                // the switch on the object's type, where the list is picked by
                                // object kind and, for tanks and meters, by the type's name.
                                if (rdngType.IsCustom.HasValue && rdngType.IsCustom.Value.Equals(1))
                                {
                                    // Custom readings are matched on object ID, object type ID and
                                    // entity ID together. An entry with a null IsDeleted counts as
                                    // live; only a non-zero IsDeleted leaves it out.
                                    var currLastFewReadingsD = fullReadings.CustomReadings
                                    .Where(x =>
                                        x.ObjectID.Value.Equals(currStopObject.StopObjectID.Value) &&
                                        x.ObjectTypeID.Value.Equals(currStopObject.StopObjectTypeID.Value) &&
                                        x.ReadingEntityID.Value.Equals(rdngType.EntityID.Value) &&
                                        (x.IsDeleted.HasValue && x.IsDeleted.HasValue ? x.IsDeleted.Value == 0 : true));

                                    // Sorted newest day first, same-day entries by descending
                                    // number, so FirstOrDefault gives the latest reading and the
                                    // walk moves back in time. The query is deferred: every Count,
                                    // FirstOrDefault and SkipWhile below reads CustomReadings
                                    // again, including entries added during this call.
                                    var lastFewReadingsD = currLastFewReadingsD
                                        .OrderByDescending(x => x.ReadingDate.Value)
                                        .ThenByDescending(x => x.ReadingNumber.Value);

                                    // Count enumerates the query once. An object and type with no
                                    // live entry gets one sentinel dated the day after
                                    // latestEditableDate, so the walk below has a reading to start
                                    // from.
                                    if (lastFewReadingsD != null && lastFewReadingsD.Count() == 0)
                                    {
                                        var lastReadingNumber = (long)1;
                                        // Counts every entry for this object, object type and
                                        // entity on the sentinel's day, deleted ones included,
                                        // because IsDeleted is not tested here. With entries
                                        // numbered 1 and 2 already on that day the sentinel gets
                                        // 3; with none it keeps 1.
                                        var preFilledReadingsD = fullReadings.CustomReadings
                                        .Where(x =>
                                            x.ReadingEntityID == rdngType.EntityID &&
                                            x.ObjectID == currStopObject.StopObjectID &&
                                            x.ObjectTypeID == currStopObject.StopObjectTypeID &&
                                            x.ReadingDate.Value.Date == latestEditableDate.AddDays(1).Date);

                                        //Handle a case where a new entity is added to an already existing stop entity type (adding dump site to an already existing llst)
                                        if (preFilledReadingsD.Count() > 0)
                                        {
                                            var maxNoOfReadingT = preFilledReadingsD;
                                            lastReadingNumber = maxNoOfReadingT.Max(x => x.ReadingNumber.Value) + 1;
                                        }

                                        // The sentinel goes into the caller's fullReadings, not
                                        // into the returned ReadingInfo. It carries a random
                                        // non-negative ID from a Random seeded with a new Guid's
                                        // hash code, a midnight time, and the first input method
                                        // named "manual" in any case. First throws when no such
                                        // method exists, which ends the walk through the handler.
                                        fullReadings.CustomReadings.Add(
                                            new RestReadingInfoObjects.CustomReading()
                                            {
                                                ReadingDate = latestEditableDate.AddDays(1),
                                                ID = new Random(Guid.NewGuid().GetHashCode()).Next(),
                                                //Reading type values
                                                ReadingEntityID = rdngType.EntityID,
                                                ObjectID = currStopObject.StopObjectID,
                                                ObjectTypeID = currStopObject.StopObjectTypeID,
                                                CreatedBy = obtaroData.LoggedInUser,
                                                ReadingNumber = lastReadingNumber,
                                                ReadingTime = "00:00:00",
                                                DataInputMethodID = obtaroData.DataInpMethods.First(a => a.MetaDataName.Equals("manual", 
                                                        StringComparison.CurrentCultureIgnoreCase))
                                                            .MetaDataID,
                                            });
                                    }

                                    // Because the query is re-run, a sentinel added just above is
                                    // found here whenever it passes the IsDeleted test. For a
                                    // window of June 4 to June 10, the sentinel is dated June 11.
                                    // The walk records it, finds no older entry, and then fills
                                    // June 4 to June 10, seven placeholders.
                                    var lastFilledRdng = lastFewReadingsD.FirstOrDefault();

                                    //Fill pre-last known reading entries for custom readings data.
                                    bool pendingReading = true;
                                    // When nothing is found, not even the sentinel, this object
                                    // and type get neither placeholders nor a stored list.
                                    if (lastFilledRdng != null)
                                    {
                                        // preFillDate starts one day after the current local time.
                                        // Since the fill loop stops before preFillDate.Date, the
                                        // first pass fills up to and including today.
                                        var prevReadingDate = DateTime.Now;
                                        var preFillDate = prevReadingDate.AddDays(1);

                                        // Each pass handles one reading and the days between it
                                        // and the newer edge in preFillDate. Example: window June
                                        // 4 to 10, today June 10, readings on June 9, 6 and 2.
                                        // Pass one records June 9 and fills June 10. Pass two
                                        // records June 6 and fills June 7 and 8. Pass three
                                        // records June 2 and fills June 4 and 5, the window's
                                        // first days. No older reading remains, so the loop ends.
                                        do
                                        {
                                            // Only readings that end a gap are recorded. A reading
                                            // whose next day already holds the newer reading was
                                            // reached with pendingReading false, so it is passed
                                            // over here and left out of the stored list.
                                            if (pendingReading)
                                            {
                                                if (lastFilledRdng != null)
                                                    completeReadingsSet.Add(Tuple.Create(lastFilledRdng.ReadingDate.Value, lastFilledRdng.ReadingNumber.Value));
                                            }

                                            // Infrequent types skip the fill, but the walk and
                                            // recording above still run for them.
                                            if (pendingReading && !isInfrequentReading)
                                            {
                                                // Placeholders start the day after this reading, but
                                                // not before earliestDate. A reading on June 7
                                                // starts the fill on June 8; a reading on June 2 is
                                                // replaced by June 3, so the fill starts on June 4.
                                                var startDate = (lastFilledRdng != null) ? ((lastFilledRdng.ReadingDate.Value.Date >= earliestDate.Date) ? lastFilledRdng.ReadingDate.Value.Date : earliestDate.Date.AddDays(-1)) : earliestDate.Date.AddDays(-1);

                                                // Will be done till today
                                                for (DateTime thisDate = startDate.AddDays(1); thisDate < preFillDate.Date; thisDate = thisDate.AddDays(1))
                                                {
                                                    //Find the most recent reading of an object earlier than this date
                                                    var readingToSave = (CustomReading)GetNewReadingObject(thisDate, rdngType, currStopObject, stop.RouteID, obtaroData);

                                                    // Looks for entries already on this day for the same
                                                    // object, object type and entity, deleted ones
                                                    // included. Only fullReadings is searched, so
                                                    // placeholders made earlier in this call, which sit
                                                    // in currReadingData, are not counted.
                                                    var alreadyPreFilledData = fullReadings.CustomReadings.Where(x =>
                                                        x.ReadingEntityID == rdngType.EntityID &&
                                                        x.ObjectID == currStopObject.StopObjectID &&
                                                        x.ObjectTypeID == currStopObject.StopObjectTypeID &&
                                                        x.ReadingDate.Value.Date == thisDate.Date);

                                                    // An existing entry on the day pushes the
                                                    // placeholder past the highest number there: entries
                                                    // 1 and 3 give 4. Otherwise the placeholder keeps
                                                    // the number GetNewReadingObject gave it.
                                                    if (alreadyPreFilledData.Count() > 0)
                                                    {
                                                        readingToSave.ReadingNumber = (alreadyPreFilledData.Max(x => x.ReadingNumber.Value) + 1);
                                                    }

                                                    // The placeholder is in the returned list before
                                                    // FillDefaultValues runs, and that call receives
                                                    // both the list's owner and the placeholder.
                                                    currReadingData.CustomReadings.CustomReadings.Add(readingToSave);
                                                    FillDefaultValues(currReadingData, rdngType, obtaroData, readingToSave);
                                                }
                                            }

                                            // Reached after the final fill from earliestDate, when
                                            // no older reading is left; going on would dereference
                                            // null.
                                            if (lastFilledRdng == null)
                                                break;

                                            // The current reading becomes the newer edge for the
                                            // next pass. Its time of day is kept, but the fill
                                            // only compares its date.
                                            preFillDate = lastFilledRdng.ReadingDate.Value;

                                            // SkipWhile drops every entry dated on or after the
                                            // current reading's day, so the next candidate is the
                                            // newest entry on a strictly earlier day. Other
                                            // entries on the same day are never recorded or used
                                            // as an edge.
                                            var newLastRdng = lastFewReadingsD.SkipWhile(x => DateTime.Compare(x.ReadingDate.Value.Date, lastFilledRdng.ReadingDate.Value.Date) >= 0).FirstOrDefault();

                                            //Will only continue if we have unfilled entries
                                            pendingReading = (newLastRdng != null || preFillDate <= earliestDate) ? ((newLastRdng != null) ? ((!(newLastRdng.ReadingDate.Value.Date + TimeSpan.FromDays(1)).Equals(preFillDate.Date)) ? preFillDate.Date >= earliestDate.Date : false) : false) : true;
                                            // pendingReading, set just above, is true with an
                                            // older reading only when that reading is more than a
                                            // day older and the newer edge is not before
                                            // earliestDate: June 6 under June 9 gives true, June 8
                                            // under June 9 gives false. With no older reading it
                                            // is true while the edge lies after earliestDate, so
                                            // one more pass fills from earliestDate.
                                            lastFilledRdng = newLastRdng;

                                        } while ((preFillDate > earliestDate || (lastFilledRdng != null && (earliestDate < lastFilledRdng.ReadingDate.Value))) || pendingReading);
                                    }
                                }
                                else
                                {
                                    // The object type is lower-cased under the current culture
                                    // before matching, so "Well" and "WELL" both reach the well
                                    // case. A null type throws, and the handler then ends the
                                    // walk.
                                    switch (currStopObject.StopObjectType.ToLower())
                                    {
                                        // Well readings use one list for every reading type of a
                                        // well.
                                        case "well":
                                        {
                                            //Fetching last few readings.
                                            var currLastFewReadingsE = fullReadings.WellReadings
                                                .Where(x =>
                                                    x.WellID.Equals(currStopObject.StopObjectID.Value) &&
                                                    (x.IsDeleted.HasValue && x.IsDeleted.HasValue ?
                                                    x.IsDeleted.Value == 0 : true));

                                            // Matched on WellID alone, not on the reading type, so
                                            // every reading type of a well walks the same readings
                                            // and builds its own placeholders for the same days.
                                            // Once one type has added a sentinel, later types of
                                            // that well find it and add none.
                                            var lastFewReadingsE = currLastFewReadingsE
                                                .OrderByDescending(x => x.ReadingDate.Value)
                                                .ThenByDescending(x => x.ReadingNumber.Value);

                                            // Count runs the query once here, and FirstOrDefault
                                            // runs it again below, after a possible sentinel has
                                            // been added.
                                            if (lastFewReadingsE != null && lastFewReadingsE.Count() == 0)
                                            {
                                                var lastReadingNumber = (long)1;
                                                // Any entry for the well on the sentinel's day
                                                // counts, whatever its type or deleted state, so the
                                                // sentinel's number follows all of them.
                                                var preFilledReadingsE = fullReadings.WellReadings
                                                .Where(x =>
                                                    x.WellID == currStopObject.StopObjectID &&
                                                    x.ReadingDate.Value.Date == latestEditableDate.AddDays(1).Date);

                                                if (preFilledReadingsE.Count() > 0)
                                                {
                                                    var maxNoOfReadingT = preFilledReadingsE;
                                                    lastReadingNumber = maxNoOfReadingT.Max(x => x.ReadingNumber.Value) + 1;
                                                }

                                                // Unlike the custom sentinel, this one sets EntityId
                                                // from the reading type the first time the well is
                                                // seen and sets no ID. Its number, date, time and
                                                // input method follow the same rules.
                                                fullReadings.WellReadings.Add(
                                                    new RestReadingInfoObjects.WellReading()
                                                    {
                                                        ReadingDate = latestEditableDate.AddDays(1),
                                                        EntityId = rdngType.EntityID.Value,
                                                        WellID = currStopObject.StopObjectID.Value,
                                                        CreatedBy = obtaroData.LoggedInUser,
                                                        ReadingNumber = lastReadingNumber,
                                                        ReadingTime = "00:00:00",
                                                        DataInputMethodID = obtaroData.DataInpMethods.First(a => a.MetaDataName.Equals("manual",
                                                                StringComparison.CurrentCultureIgnoreCase))
                                                                    .MetaDataID,
                                                    });
                                            }

                                            // As with custom readings, the deferred query returns
                                            // the sentinel just added when nothing else is
                                            // present.
                                            var lastFilledRdng = lastFewReadingsE.FirstOrDefault();

                                            //Fill pre-last known reading entries.
                                            bool pendingReading = true;
                                            DateTime prevReadingDate;
                                            if (lastFilledRdng != null)
                                            {
                                                // The tomorrow start makes the first pass fill up to
                                                // and including today, as in the custom walk.
                                                prevReadingDate = DateTime.Now;
                                                var preFillDate = prevReadingDate.AddDays(1);

                                                // The loop keeps stepping back while the newer edge
                                                // is after earliestDate, while the current reading
                                                // is after earliestDate, or while a gap is pending.
                                                // Once the walk has passed the window, it stops at
                                                // the first pass with nothing pending.
                                                do
                                                {
                                                    if (pendingReading)
                                                    {
                                                        if (lastFilledRdng != null)
                                                            completeReadingsSet.Add(Tuple.Create(lastFilledRdng.ReadingDate.Value, lastFilledRdng.ReadingNumber.Value));
                                                    }

                                                    // A pending gap is filled only for frequent types;
                                                    // infrequent ones are recorded and then walked past.
                                                    if (pendingReading && !isInfrequentReading)
                                                    {
                                                        // Same clipping as the custom walk: from the day
                                                        // after the reading, but from earliestDate when the
                                                        // reading is older than the window.
                                                        var startDate = (lastFilledRdng != null) ? ((lastFilledRdng.ReadingDate.Value.Date >= earliestDate.Date) ? lastFilledRdng.ReadingDate.Value.Date : earliestDate.Date.AddDays(-1)) : earliestDate.Date.AddDays(-1);

                                                        // Will be done till today
                                                        for (DateTime thisDate = startDate.AddDays(1); thisDate < preFillDate.Date;
                                                            thisDate = thisDate.AddDays(1))
                                                        {
                                                            //Find the most recent reading of an object earlier than this date
                                                            var readingToSave = GetNewReadingObject(thisDate, rdngType, currStopObject, stop.RouteID, obtaroData);
                                                            // Same-day entries are matched on WellID and date
                                                            // only, so readings of any type for the well,
                                                            // deleted ones included, raise the placeholder's
                                                            // number.
                                                            var alreadyPreFilledData = fullReadings.WellReadings.Where(x =>
                                                                x.WellID == currStopObject.StopObjectID &&
                                                                x.ReadingDate.Value.Date == thisDate.Date);

                                                            if (alreadyPreFilledData.Count() > 0)
                                                            {
                                                                // The number is set by property name through
                                                                // ObjReflectionHelper, to one more than the highest
                                                                // same-day number, for example 2 after a single
                                                                // entry numbered 1.
                                                                ObjReflectionHelper.SetValueFromObject(readingToSave, "ReadingNumber",
                                                                    alreadyPreFilledData.Max(x => x.ReadingNumber.Value) + 1);
                                                            }
                                                            // The cast throws if GetNewReadingObject returns
                                                            // something other than a WellReading for this type.
                                                            // The handler then ends the whole walk.
                                                            currReadingData.WellLists.Wells.Add((WellReading)readingToSave);
                                                            // The color-code blob is written after
                                                            // FillDefaultValues, so it holds ColorCodeDict as it
                                                            // stands after that call.
                                                            FillDefaultValues(currReadingData, rdngType, obtaroData, readingToSave);
                                                            (readingToSave as WellReading).ColorCodeBlob = JsonConvert.SerializeObject((readingToSave as WellReading).ColorCodeDict);
                                                        }
                                                    }

                                                    // Ends the walk after the fill from earliestDate
                                                    // when no older well reading remains.
                                                    if (lastFilledRdng == null)
                                                        break;

                                                    // The reading just handled becomes the newer edge
                                                    // for the next pass.
                                                    preFillDate = lastFilledRdng.ReadingDate.Value;
                                                    // The lambda reads lastFilledRdng before the
                                                    // assignment takes effect, because FirstOrDefault
                                                    // runs the query at once; the result is the newest
                                                    // reading on an earlier day, or null.
                                                    lastFilledRdng = lastFewReadingsE.SkipWhile(x => DateTime.Compare(x.ReadingDate.Value.Date, lastFilledRdng.ReadingDate.Value.Date) >= 0).FirstOrDefault();

                                                    //Will only continue if we have unfilled entries
                                                    pendingReading = (lastFilledRdng != null || preFillDate <= earliestDate) ? ((lastFilledRdng != null) ? ((!(lastFilledRdng.ReadingDate.Value.Date + TimeSpan.FromDays(1)).Equals(preFillDate.Date)) ? preFillDate.Date >= earliestDate.Date : false) : false) : true;

                                                } while ((preFillDate > earliestDate || (lastFilledRdng != null && (earliestDate < lastFilledRdng.ReadingDate.Value))) || pendingReading);
                                            }
                                        }
                                            // Leaves the well case after its single walk for this
                                            // reading type.
                                            break;
                                        // A tank object is walked in the one list that matches the
                                        // reading type's name. A tank reading type with any other
                                        // name falls through all three tests and records nothing.
                                        case "tank":
                                            // Names are compared with the enumeration member's
                                            // name, case-insensitively under the current culture.
                                            if (rdngType.EntityRealName.Equals(EnumReadingObjectType.SinglePhaseOilTank.ToString(), StringComparison.CurrentCultureIgnoreCase))
                                            {
                                                //Fetching last few readings.
                                                var currLastFewReadingsE = fullReadings.SinglePhaseOilTankReadings.Where(x =>
                                                    x.SinglePhaseTankID.Equals(currStopObject.StopObjectID.Value) &&
                                                    (x.IsDeleted.HasValue && x.IsDeleted.HasValue ?
                                                    x.IsDeleted.Value == 0 : true));

                                                // Oil-tank readings are matched on SinglePhaseTankID
                                                // alone within their own list, newest day first,
                                                // then highest number first.
                                                var lastFewReadingsE = currLastFewReadingsE
                                                    .OrderByDescending(x => x.ReadingDate.Value)
                                                    .ThenByDescending(x => x.ReadingNumber.Value);

                                                if (lastFewReadingsE != null && lastFewReadingsE.Count() == 0)
                                                {
                                                    var lastReadingNumber = (long)1;
                                                    // Counts entries for the tank on the sentinel's day,
                                                    // deleted or not, so the sentinel follows their
                                                    // highest number.
                                                    var preFilledReadingsE = fullReadings.SinglePhaseOilTankReadings.Where(x =>
                                                        x.SinglePhaseTankID == currStopObject.StopObjectID &&
                                                        x.ReadingDate.Value.Date == latestEditableDate.AddDays(1).Date);

                                                    if (preFilledReadingsE.Count() > 0)
                                                    {
                                                        var maxNoOfReadingT = preFilledReadingsE;
                                                        lastReadingNumber = maxNoOfReadingT.Max(x => x.ReadingNumber.Value) + 1;
                                                    }

                                                    // The tank sentinel sets no entity or ID, only the
                                                    // tank, user, date, number, midnight time and the
                                                    // first "manual" input method.
                                                    fullReadings.SinglePhaseOilTankReadings.Add(
                                                        new RestReadingInfoObjects.SinglePhaseOilTankReading()
                                                        {
                                                            ReadingDate = latestEditableDate.AddDays(1),
                                                            SinglePhaseTankID = currStopObject.StopObjectID.Value,
                                                            CreatedBy = obtaroData.LoggedInUser,
                                                            ReadingNumber = lastReadingNumber,
                                                            ReadingTime = "00:00:00",
                                                            DataInputMethodID = obtaroData.DataInpMethods.First(a => a.MetaDataName.Equals("manual",
                                                                    StringComparison.CurrentCultureIgnoreCase))
                                                                        .MetaDataID,
                                                        });
                                                }

                                                // Picks up the sentinel when the tank had no live
                                                // reading, through the deferred query.
                                                var lastFilledRdng = lastFewReadingsE.FirstOrDefault();

                                                //Fill pre-last known reading entries.
                                                bool pendingReading = true;
                                                DateTime prevReadingDate;
                                                if (lastFilledRdng != null)
                                                {
                                                    prevReadingDate = DateTime.Now;
                                                    var preFillDate = prevReadingDate.AddDays(1);

                                                    do
                                                    {
                                                        if (pendingReading)
                                                        {
                                                            // The first pass always records the newest reading;
                                                            // later passes record only readings that end a gap.
                                                            if (lastFilledRdng != null)
                                                                completeReadingsSet.Add(Tuple.Create(lastFilledRdng.ReadingDate.Value, lastFilledRdng.ReadingNumber.Value));
                                                        }

                                                        if (pendingReading && !isInfrequentReading)
                                                        {
                                                            // Clips the start to earliestDate; a tank read on
                                                            // June 9 with today June 10 gets one placeholder,
                                                            // for June 10.
                                                            var startDate = (lastFilledRdng != null) ? ((lastFilledRdng.ReadingDate.Value.Date >= earliestDate.Date) ? lastFilledRdng.ReadingDate.Value.Date : earliestDate.Date.AddDays(-1)) : earliestDate.Date.AddDays(-1);

                                                            // Will be done till today
                                                            for (DateTime thisDate = startDate.AddDays(1); thisDate < preFillDate.Date;
                                                                thisDate = thisDate.AddDays(1))
                                                            {
                                                                //Find the most recent reading of an object earlier than this date
                                                                var readingToSave = GetNewReadingObject(thisDate, rdngType, currStopObject, stop.RouteID, obtaroData);
                                                                // Same-day oil-tank entries are found by tank and
                                                                // date only; deleted ones count too.
                                                                var alreadyPreFilledData = fullReadings.SinglePhaseOilTankReadings.Where(x =>
                                                                    x.SinglePhaseTankID == currStopObject.StopObjectID &&
                                                                    x.ReadingDate.Value.Date == thisDate.Date);

                                                                if (alreadyPreFilledData.Count() > 0)
                                                                {
                                                                    ObjReflectionHelper.SetValueFromObject(readingToSave, "ReadingNumber",
                                                                        alreadyPreFilledData.Max(x => x.ReadingNumber.Value) + 1);
                                                                }
                                                                // The cast to SinglePhaseOilTankReading throws if
                                                                // the object from GetNewReadingObject has another
                                                                // type, and the handler then ends the walk.
                                                                currReadingData.TankLists.SinglePhaseOilTankReadings.Add((SinglePhaseOilTankReading)readingToSave);
                                                                FillDefaultValues(currReadingData, rdngType, obtaroData, readingToSave);
                                                                (readingToSave as SinglePhaseOilTankReading).ColorCodeBlob = JsonConvert.SerializeObject((readingToSave as SinglePhaseOilTankReading).ColorCodeDict);
                                                            }
                                                        }

                                                        if (lastFilledRdng == null)
                                                            break;

                                                        preFillDate = lastFilledRdng.ReadingDate.Value;
                                                        // Steps to the newest oil-tank reading on an earlier
                                                        // day, or null when none remains.
                                                        lastFilledRdng = lastFewReadingsE.SkipWhile(x => DateTime.Compare(x.ReadingDate.Value.Date, lastFilledRdng.ReadingDate.Value.Date) >= 0).FirstOrDefault();

                                                        //Will only continue if we have unfilled entries
                                                        pendingReading = (lastFilledRdng != null || preFillDate <= earliestDate) ? ((lastFilledRdng != null) ? ((!(lastFilledRdng.ReadingDate.Value.Date + TimeSpan.FromDays(1)).Equals(preFillDate.Date)) ? preFillDate.Date >= earliestDate.Date : false) : false) : true;

                                                    } while ((preFillDate > earliestDate || (lastFilledRdng != null && (earliestDate < lastFilledRdng.ReadingDate.Value))) || pendingReading);
                                                }
                                            }
                                            else if (rdngType.EntityRealName.Equals(EnumReadingObjectType.SinglePhaseWaterTank.ToString(), 
                                                StringComparison.CurrentCultureIgnoreCase))
                                            {
                                                //Fetching last few readings.
                                                var currLastFewReadingsE = fullReadings.SinglePhaseWaterTankReadings.Where(x =>
                                                    x.SinglePhaseTankID.Equals(currStopObject.StopObjectID.Value) &&
                                                    (x.IsDeleted.HasValue && x.IsDeleted.HasValue ?
                                                    x.IsDeleted.Value == 0 : true));

                                                // Water-tank readings share SinglePhaseTankID as the
                                                // key with the oil list, but they sit in their own
                                                // list, so the two walks do not see each other's
                                                // readings.
                                                var lastFewReadingsE = currLastFewReadingsE
                                                    .OrderByDescending(x => x.ReadingDate.Value)
                                                    .ThenByDescending(x => x.ReadingNumber.Value);

                                                if (lastFewReadingsE != null && lastFewReadingsE.Count() == 0)
                                                {
                                                    var lastReadingNumber = (long)1;
                                                    // Counts water-tank entries on the sentinel's day to
                                                    // choose the sentinel's number.
                                                    var preFilledReadingsE = fullReadings.SinglePhaseWaterTankReadings.Where(x =>
                                                        x.SinglePhaseTankID == currStopObject.StopObjectID &&
                                                        x.ReadingDate.Value.Date == latestEditableDate.AddDays(1).Date);

                                                    if (preFilledReadingsE.Count() > 0)
                                                    {
                                                        var maxNoOfReadingT = preFilledReadingsE;
                                                        lastReadingNumber = maxNoOfReadingT.Max(x => x.ReadingNumber.Value) + 1;
                                                    }

                                                    // Added to the water-tank list of the caller's
                                                    // fullReadings; later reading types for the same
                                                    // tank find it there.
                                                    fullReadings.SinglePhaseWaterTankReadings.Add(
                                                        new RestReadingInfoObjects.SinglePhaseWaterTankReading()
                                                        {
                                                            ReadingDate = latestEditableDate.AddDays(1),
                                                            SinglePhaseTankID = currStopObject.StopObjectID.Value,
                                                            CreatedBy = obtaroData.LoggedInUser,
                                                            ReadingNumber = lastReadingNumber,
                                                            ReadingTime = "00:00:00",
                                                            DataInputMethodID = obtaroData.DataInpMethods.First(a => a.MetaDataName.Equals("manual",
                                                                    StringComparison.CurrentCultureIgnoreCase))
                                                                        .MetaDataID,
                                                        });
                                                }

                                                // With a sentinel dated June 11 and a window of June
                                                // 4 to 10, this walk fills the whole window for the
                                                // tank.
                                                var lastFilledRdng = lastFewReadingsE.FirstOrDefault();

                                                //Fill pre-last known reading entries.
                                                bool pendingReading = true;
                                                DateTime prevReadingDate;
                                                if (lastFilledRdng != null)
                                                {
                                                    prevReadingDate = DateTime.Now;
                                                    var preFillDate = prevReadingDate.AddDays(1);

                                                    do
                                                    {
                                                        if (pendingReading)
                                                        {
                                                            if (lastFilledRdng != null)
                                                                completeReadingsSet.Add(Tuple.Create(lastFilledRdng.ReadingDate.Value, lastFilledRdng.ReadingNumber.Value));
                                                        }

                                                        if (pendingReading && !isInfrequentReading)
                                                        {
                                                            // For a reading on June 5 and a newer edge on June
                                                            // 9, the fill covers June 6, 7 and 8.
                                                            var startDate = (lastFilledRdng != null) ? ((lastFilledRdng.ReadingDate.Value.Date >= earliestDate.Date) ? lastFilledRdng.ReadingDate.Value.Date : earliestDate.Date.AddDays(-1)) : earliestDate.Date.AddDays(-1);
                                                            
                                                            // Will be done till today
                                                            for (DateTime thisDate = startDate.AddDays(1); thisDate < preFillDate.Date;
                                                                thisDate = thisDate.AddDays(1))
                                                            {
                                                                //Find the most recent reading of an object earlier than this date
                                                                var readingToSave = GetNewReadingObject(thisDate, rdngType, currStopObject, stop.RouteID, obtaroData);
                                                                // Only fullReadings is consulted, so placeholders of
                                                                // other water-tank types for the same day do not
                                                                // raise this number.
                                                                var alreadyPreFilledData = fullReadings.SinglePhaseWaterTankReadings.Where(x =>
                                                                    x.SinglePhaseTankID == currStopObject.StopObjectID &&
                                                                    x.ReadingDate.Value.Date == thisDate.Date);

                                                                if (alreadyPreFilledData.Count() > 0)
                                                                {
                                                                    ObjReflectionHelper.SetValueFromObject(readingToSave, "ReadingNumber",
                                                                        alreadyPreFilledData.Max(x => x.ReadingNumber.Value) + 1);
                                                                }
                                                                // Placeholders go to the water-tank list of the
                                                                // result, in the order the walk makes them: newest
                                                                // gap first, each gap oldest day first.
                                                                currReadingData.TankLists.SinglePhaseWaterTankReadings.Add((SinglePhaseWaterTankReading)readingToSave);
                                                                FillDefaultValues(currReadingData, rdngType, obtaroData, readingToSave);
                                                                (readingToSave as SinglePhaseWaterTankReading).ColorCodeBlob = JsonConvert.SerializeObject((readingToSave as SinglePhaseWaterTankReading).ColorCodeDict);
                                                            }
                                                        }

                                                        if (lastFilledRdng == null)
                                                            break;

                                                        preFillDate = lastFilledRdng.ReadingDate.Value;
                                                        // Moves the walk to the previous day's reading,
                                                        // skipping further entries on the current day.
                                                        lastFilledRdng = lastFewReadingsE.SkipWhile(x => DateTime.Compare(x.ReadingDate.Value.Date, lastFilledRdng.ReadingDate.Value.Date) >= 0).FirstOrDefault();

                                                        //Will only continue if we have unfilled entries
                                                        pendingReading = (lastFilledRdng != null || preFillDate <= earliestDate) ? ((lastFilledRdng != null) ? ((!(lastFilledRdng.ReadingDate.Value.Date + TimeSpan.FromDays(1)).Equals(preFillDate.Date)) ? preFillDate.Date >= earliestDate.Date : false) : false) : true;

                                                    } while ((preFillDate > earliestDate || (lastFilledRdng != null && (earliestDate < lastFilledRdng.ReadingDate.Value))) || pendingReading);
                                                }
                                            }
                                            else if (rdngType.EntityRealName.Equals(EnumReadingObjectType.DualPhaseOilWaterTank.ToString(), StringComparison.CurrentCultureIgnoreCase))
                                            {
                                                //Fetching last few readings.
                                                var currLastFewReadingsE = fullReadings.DualPhaseOilWaterTankReadings.Where(x =>
                                                    x.DualPhaseTankID.Equals(currStopObject.StopObjectID.Value) &&
                                                    (x.IsDeleted.HasValue && x.IsDeleted.HasValue ?
                                                    x.IsDeleted.Value == 0 : true));

                                                // Dual-phase tanks are matched on DualPhaseTankID in
                                                // their own list, with the same newest-first order.
                                                var lastFewReadingsE = currLastFewReadingsE
                                                    .OrderByDescending(x => x.ReadingDate.Value)
                                                    .ThenByDescending(x => x.ReadingNumber.Value);

                                                if (lastFewReadingsE != null && lastFewReadingsE.Count() == 0)
                                                {
                                                    var lastReadingNumber = (long)1;
                                                    // Counts dual-phase entries for the tank on the
                                                    // sentinel's day, deleted ones included.
                                                    var preFilledReadingsE = fullReadings.DualPhaseOilWaterTankReadings.Where(x =>
                                                        x.DualPhaseTankID == currStopObject.StopObjectID &&
                                                        x.ReadingDate.Value.Date == latestEditableDate.AddDays(1).Date);

                                                    if (preFilledReadingsE.Count() > 0)
                                                    {
                                                        var maxNoOfReadingT = preFilledReadingsE;
                                                        lastReadingNumber = maxNoOfReadingT.Max(x => x.ReadingNumber.Value) + 1;
                                                    }

                                                    // Dual-phase sentinel, keyed on DualPhaseTankID,
                                                    // with no entity or ID set.
                                                    fullReadings.DualPhaseOilWaterTankReadings.Add(
                                                        new RestReadingInfoObjects.DualPhaseOilWaterTankReading()
                                                        {
                                                            ReadingDate = latestEditableDate.AddDays(1),
                                                            DualPhaseTankID = currStopObject.StopObjectID.Value,
                                                            CreatedBy = obtaroData.LoggedInUser,
                                                            ReadingNumber = lastReadingNumber,
                                                            ReadingTime = "00:00:00",
                                                            DataInputMethodID = obtaroData.DataInpMethods.First(a => a.MetaDataName.Equals("manual",
                                                                    StringComparison.CurrentCultureIgnoreCase))
                                                                        .MetaDataID,
                                                        });
                                                }

                                                // Starts the dual-phase walk from the newest reading
                                                // or the sentinel.
                                                var lastFilledRdng = lastFewReadingsE.FirstOrDefault();

                                                //Fill pre-last known reading entries.
                                                bool pendingReading = true;
                                                DateTime prevReadingDate;
                                                if (lastFilledRdng != null)
                                                {
                                                    prevReadingDate = DateTime.Now;
                                                    var preFillDate = prevReadingDate.AddDays(1);

                                                    do
                                                    {
                                                        if (pendingReading)
                                                        {
                                                            if (lastFilledRdng != null)
                                                                completeReadingsSet.Add(Tuple.Create(lastFilledRdng.ReadingDate.Value, lastFilledRdng.ReadingNumber.Value));
                                                        }

                                                        if (pendingReading && !isInfrequentReading)
                                                        {
                                                            // A reading older than earliestDate yields a start
                                                            // of earliestDate minus one day, so the first
                                                            // placeholder lands on earliestDate itself.
                                                            var startDate = (lastFilledRdng != null) ? ((lastFilledRdng.ReadingDate.Value.Date >= earliestDate.Date) ? lastFilledRdng.ReadingDate.Value.Date : earliestDate.Date.AddDays(-1)) : earliestDate.Date.AddDays(-1);
                                                            
                                                            // Will be done till today
                                                            for (DateTime thisDate = startDate.AddDays(1); thisDate < preFillDate.Date;
                                                                thisDate = thisDate.AddDays(1))
                                                            {
                                                                //Find the most recent reading of an object earlier than this date
                                                                var readingToSave = GetNewReadingObject(thisDate, rdngType, currStopObject, stop.RouteID, obtaroData);
                                                                // Raises the number above same-day dual-phase
                                                                // entries for the tank, deleted ones included.
                                                                var alreadyPreFilledData = fullReadings.DualPhaseOilWaterTankReadings.Where(x =>
                                                                    x.DualPhaseTankID == currStopObject.StopObjectID &&
                                                                    x.ReadingDate.Value.Date == thisDate.Date);

                                                                if (alreadyPreFilledData.Count() > 0)
                                                                {
                                                                    ObjReflectionHelper.SetValueFromObject(readingToSave, "ReadingNumber",
                                                                        alreadyPreFilledData.Max(x => x.ReadingNumber.Value) + 1);
                                                                }
                                                                // The cast to DualPhaseOilWaterTankReading must
                                                                // match what GetNewReadingObject returns, or the
                                                                // walk ends in the handler.
                                                                currReadingData.TankLists.DualPhaseOilWaterTankReadings.Add((DualPhaseOilWaterTankReading)readingToSave);
                                                                FillDefaultValues(currReadingData, rdngType, obtaroData, readingToSave);
                                                                (readingToSave as DualPhaseOilWaterTankReading).ColorCodeBlob = JsonConvert.SerializeObject((readingToSave as DualPhaseOilWaterTankReading).ColorCodeDict);
                                                            }
                                                        }

                                                        if (lastFilledRdng == null)
                                                            break;

                                                        preFillDate = lastFilledRdng.ReadingDate.Value;
                                                        // Newest dual-phase reading on a strictly earlier
                                                        // day, or null when none remains.
                                                        lastFilledRdng = lastFewReadingsE.SkipWhile(x => DateTime.Compare(x.ReadingDate.Value.Date, lastFilledRdng.ReadingDate.Value.Date) >= 0).FirstOrDefault();
                                                        //Will only continue if we have unfilled entries
                                                        pendingReading = (lastFilledRdng != null || preFillDate <= earliestDate) ? ((lastFilledRdng != null) ? ((!(lastFilledRdng.ReadingDate.Value.Date + TimeSpan.FromDays(1)).Equals(preFillDate.Date)) ? preFillDate.Date >= earliestDate.Date : false) : false) : true;
                                                    } while ((preFillDate > earliestDate || (lastFilledRdng != null && (earliestDate < lastFilledRdng.ReadingDate.Value))) || pendingReading);
                                                }
                                            }
                                            break;
                                        // A meter object is walked in one of four lists, picked by
                                        // the reading type's name. A meter reading type with any
                                        // other name records nothing.
                                        case "meter":
                                            // Gas digital meters keep their readings in
                                            // DigitalMeterGasReadings, keyed by DigitalMeterID.
                                            if (rdngType.EntityRealName.Equals(EnumReadingObjectType.GasDigitalMeter.ToString(), StringComparison.CurrentCultureIgnoreCase))
                                            {
                                                //Fetching last few readings.
                                                var currLastFewReadingsM = fullReadings.DigitalMeterGasReadings.Where(x =>
                                                    x.DigitalMeterID.Equals(currStopObject.StopObjectID.Value) &&
                                                    (x.IsDeleted.HasValue && x.IsDeleted.HasValue ?
                                                    x.IsDeleted.Value == 0 : true));

                                                // Newest day first, then highest number, so two gas
                                                // readings on June 9 numbered 1 and 2 put number 2
                                                // first.
                                                var lastFewReadingsM = currLastFewReadingsM
                                                    .OrderByDescending(x => x.ReadingDate.Value)
                                                    .ThenByDescending(x => x.ReadingNumber.Value);

                                                if (lastFewReadingsM != null && lastFewReadingsM.Count() == 0)
                                                {
                                                    var lastReadingNumber = (long)1;
                                                    // Gas entries on the sentinel's day for this meter,
                                                    // deleted or not, decide the sentinel's number.
                                                    var preFilledReadingsM = fullReadings.DigitalMeterGasReadings.Where(x =>
                                                        x.DigitalMeterID == currStopObject.StopObjectID &&
                                                        x.ReadingDate.Value.Date == latestEditableDate.AddDays(1).Date);

                                                    //Handle a case where a new entity is added to an already existing stop entity type (adding dump site to an already existing llst)
                                                    if (preFilledReadingsM.Count() > 0)
                                                    {
                                                        var maxNoOfReadingT = preFilledReadingsM;
                                                        lastReadingNumber = maxNoOfReadingT.Max(x => x.ReadingNumber.Value) + 1;
                                                    }

                                                    // Gas-meter sentinel, keyed on DigitalMeterID, with
                                                    // no entity or ID set.
                                                    fullReadings.DigitalMeterGasReadings.Add(
                                                        new RestReadingInfoObjects.DigitalMeterGASReading()
                                                        {
                                                            ReadingDate = latestEditableDate.AddDays(1),
                                                            DigitalMeterID = currStopObject.StopObjectID.Value,
                                                            CreatedBy = obtaroData.LoggedInUser,
                                                            ReadingNumber = lastReadingNumber,
                                                            ReadingTime = "00:00:00",
                                                            DataInputMethodID = obtaroData.DataInpMethods.First(a => a.MetaDataName.Equals("manual",
                                                                    StringComparison.CurrentCultureIgnoreCase))
                                                                        .MetaDataID,
                                                        });
                                                }

                                                // Re-runs the deferred query, so the sentinel just
                                                // added is found here.
                                                var lastFilledRdng = lastFewReadingsM.FirstOrDefault();

                                                //Fill pre-last known reading entries.
                                                bool pendingReading = true;
                                                DateTime prevReadingDate;
                                                if (lastFilledRdng != null)
                                                {
                                                    prevReadingDate = DateTime.Now;
                                                    var preFillDate = prevReadingDate.AddDays(1);

                                                    do
                                                    {
                                                        if (pendingReading)
                                                        {
                                                            if (lastFilledRdng != null)
                                                                completeReadingsSet.Add(Tuple.Create(lastFilledRdng.ReadingDate.Value, lastFilledRdng.ReadingNumber.Value));
                                                        }

                                                        if (pendingReading && !isInfrequentReading)
                                                        {
                                                            // The fill begins the day after the current reading,
                                                            // clipped to earliestDate as in the other walks.
                                                            var startDate = (lastFilledRdng != null) ? ((lastFilledRdng.ReadingDate.Value.Date >= earliestDate.Date) ? lastFilledRdng.ReadingDate.Value.Date : earliestDate.Date.AddDays(-1)) : earliestDate.Date.AddDays(-1);

                                                            // Will be done till today
                                                            for (DateTime thisDate = startDate.AddDays(1); thisDate < preFillDate.Date;
                                                                thisDate = thisDate.AddDays(1))
                                                            {
                                                                //Find the most recent reading of an object earlier than this date
                                                                var readingToSave = GetNewReadingObject(thisDate, rdngType, currStopObject, stop.RouteID, obtaroData);
                                                                // Same-day gas entries for the meter, from
                                                                // fullReadings only.
                                                                var alreadyPreFilledData = fullReadings.DigitalMeterGasReadings.Where(x =>
                                                                    x.DigitalMeterID == currStopObject.StopObjectID &&
                                                                    x.ReadingDate.Value.Date == thisDate.Date);

                                                                if (alreadyPreFilledData.Count() > 0)
                                                                {
                                                                    ObjReflectionHelper.SetValueFromObject(readingToSave, "ReadingNumber",
                                                                        alreadyPreFilledData.Max(x => x.ReadingNumber.Value) + 1);
                                                                }

                                                                // The cast to DigitalMeterGasReading must match what
                                                                // GetNewReadingObject returns; a mismatch throws and
                                                                // ends the walk through the handler.
                                                                currReadingData.MeterLists.DigitalMeterGasReadings.Add((DigitalMeterGasReading)readingToSave);
                                                                FillDefaultValues(currReadingData, rdngType, obtaroData, readingToSave);
                                                                (readingToSave as DigitalMeterGasReading).ColorCodeBlob = JsonConvert.SerializeObject((readingToSave as DigitalMeterGasReading).ColorCodeDict);
                                                            }
                                                        }
                                                        if (lastFilledRdng == null)
                                                            break;

                                                        preFillDate = lastFilledRdng.ReadingDate.Value;
                                                        // Only the gas list is searched for the next older
                                                        // reading.
                                                        lastFilledRdng = lastFewReadingsM.SkipWhile(x => DateTime.Compare(x.ReadingDate.Value.Date, lastFilledRdng.ReadingDate.Value.Date) >= 0).FirstOrDefault();
                                                        //Will only continue if we have unfilled entries
                                                        pendingReading = (lastFilledRdng != null || preFillDate <= earliestDate) ? ((lastFilledRdng != null) ? ((!(lastFilledRdng.ReadingDate.Value.Date + TimeSpan.FromDays(1)).Equals(preFillDate.Date)) ? preFillDate.Date >= earliestDate.Date : false) : false) : true;
                                                    } while ((preFillDate > earliestDate || (lastFilledRdng != null && (earliestDate < lastFilledRdng.ReadingDate.Value))) || pendingReading);
                                                }
                                            }
                                            else if (rdngType.EntityRealName.Equals(EnumReadingObjectType.OilWaterDigitalMeter.ToString(), StringComparison.CurrentCultureIgnoreCase))
                                            {
                                                //Fetching last few readings.
                                                var currLastFewReadingsM = fullReadings.DigitalMeterOilWaterReadings.Where(x =>
                                                    x.DigitalMeterID.Equals(currStopObject.StopObjectID.Value) &&
                                                    (x.IsDeleted.HasValue && x.IsDeleted.HasValue ?
                                                    x.IsDeleted.Value == 0 : true));

                                                // Oil-water digital meters use their own list, also
                                                // keyed by DigitalMeterID, so gas and oil-water
                                                // readings of a meter are walked apart.
                                                var lastFewReadingsM = currLastFewReadingsM
                                                    .OrderByDescending(x => x.ReadingDate.Value)
                                                    .ThenByDescending(x => x.ReadingNumber.Value);

                                                if (lastFewReadingsM != null && lastFewReadingsM.Count() == 0)
                                                {
                                                    var lastReadingNumber = (long)1;
                                                    // Oil-water entries on the sentinel's day decide the
                                                    // sentinel's number.
                                                    var preFilledReadingsM = fullReadings.DigitalMeterOilWaterReadings.Where(x =>
                                                        x.DigitalMeterID == currStopObject.StopObjectID &&
                                                        x.ReadingDate.Value.Date == latestEditableDate.AddDays(1).Date);

                                                    //Handle a case where a new entity is added to an already existing stop entity type (adding dump site to an already existing llst)
                                                    if (preFilledReadingsM.Count() > 0)
                                                    {
                                                        var maxNoOfReadingT = preFilledReadingsM;
                                                        lastReadingNumber = maxNoOfReadingT.Max(x => x.ReadingNumber.Value) + 1;
                                                    }

                                                    // Oil-water sentinel, added to the caller's list so
                                                    // later types of the same meter find it.
                                                    fullReadings.DigitalMeterOilWaterReadings.Add(
                                                        new RestReadingInfoObjects.DigitalMeterOilWaterReading()
                                                        {
                                                            ReadingDate = latestEditableDate.AddDays(1),
                                                            DigitalMeterID = currStopObject.StopObjectID.Value,
                                                            CreatedBy = obtaroData.LoggedInUser,
                                                            ReadingNumber = lastReadingNumber,
                                                            ReadingTime = "00:00:00",
                                                            DataInputMethodID = obtaroData.DataInpMethods.First(a => a.MetaDataName.Equals("manual",
                                                                    StringComparison.CurrentCultureIgnoreCase))
                                                                        .MetaDataID,
                                                        });
                                                }

                                                // The newest oil-water reading, or the sentinel when
                                                // the meter had none.
                                                var lastFilledRdng = lastFewReadingsM.FirstOrDefault();
                                                //Fill pre-last known reading entries.
                                                bool pendingReading = true;
                                                DateTime prevReadingDate;
                                                if (lastFilledRdng != null)
                                                {
                                                    prevReadingDate = DateTime.Now;
                                                    var preFillDate = prevReadingDate.AddDays(1);

                                                    do
                                                    {
                                                        if (pendingReading)
                                                        {
                                                            if (lastFilledRdng != null)
                                                                completeReadingsSet.Add(Tuple.Create(lastFilledRdng.ReadingDate.Value, lastFilledRdng.ReadingNumber.Value));
                                                        }

                                                        if (pendingReading && !isInfrequentReading)
                                                        {
                                                            // The start is the reading's own day when it lies
                                                            // inside the window; otherwise it is the day before
                                                            // earliestDate.
                                                            var startDate = (lastFilledRdng != null) ? ((lastFilledRdng.ReadingDate.Value.Date >= earliestDate.Date) ? lastFilledRdng.ReadingDate.Value.Date : earliestDate.Date.AddDays(-1)) : earliestDate.Date.AddDays(-1);

                                                            // Will be done till today
                                                            for (DateTime thisDate = startDate.AddDays(1); thisDate < preFillDate.Date;
                                                                thisDate = thisDate.AddDays(1))
                                                            {
                                                                //Find the most recent reading of an object earlier than this date
                                                                var readingToSave = GetNewReadingObject(thisDate, rdngType, currStopObject, stop.RouteID, obtaroData);
                                                                // Same-day oil-water entries, deleted ones included,
                                                                // set a higher placeholder number.
                                                                var alreadyPreFilledData = fullReadings.DigitalMeterOilWaterReadings.Where(x =>
                                                                    x.DigitalMeterID == currStopObject.StopObjectID &&
                                                                    x.ReadingDate.Value.Date == thisDate.Date);

                                                                if (alreadyPreFilledData.Count() > 0)
                                                                {
                                                                    ObjReflectionHelper.SetValueFromObject(readingToSave, "ReadingNumber",
                                                                        alreadyPreFilledData.Max(x => x.ReadingNumber.Value) + 1);
                                                                }

                                                                // The cast to DigitalMeterOilWaterReading throws on
                                                                // a type mismatch, which ends the walk through the
                                                                // handler.
                                                                currReadingData.MeterLists.DigitalMeterOilWaterReadings.Add((DigitalMeterOilWaterReading)readingToSave);
                                                                FillDefaultValues(currReadingData, rdngType, obtaroData, readingToSave);
                                                                (readingToSave as DigitalMeterOilWaterReading).ColorCodeBlob = JsonConvert.SerializeObject((readingToSave as DigitalMeterOilWaterReading).ColorCodeDict);
                                                            }
                                                        }
                                                        if (lastFilledRdng == null)
                                                            break;

                                                        preFillDate = lastFilledRdng.ReadingDate.Value;
                                                        // Newest oil-water reading on an earlier day, or
                                                        // null.
                                                        lastFilledRdng = lastFewReadingsM.SkipWhile(x => DateTime.Compare(x.ReadingDate.Value.Date, lastFilledRdng.ReadingDate.Value.Date) >= 0).FirstOrDefault();
                                                        //Will only continue if we have unfilled entries
                                                        pendingReading = (lastFilledRdng != null || preFillDate <= earliestDate) ? ((lastFilledRdng != null) ? ((!(lastFilledRdng.ReadingDate.Value.Date + TimeSpan.FromDays(1)).Equals(preFillDate.Date)) ? preFillDate.Date >= earliestDate.Date : false) : false) : true;
                                                    } while ((preFillDate > earliestDate || (lastFilledRdng != null && (earliestDate < lastFilledRdng.ReadingDate.Value))) || pendingReading);
                                                }
                                            }
                                            else if (rdngType.EntityRealName.Equals(EnumReadingObjectType.LACTMeter.ToString(), StringComparison.CurrentCultureIgnoreCase))
                                            {
                                                //Fetching last few readings.
                                                var currLastFewReadingsM = fullReadings.LACTMeterReadings.Where(x =>
                                                    x.LACTMeterID.Equals(currStopObject.StopObjectID.Value) &&
                                                    (x.IsDeleted.HasValue && x.IsDeleted.HasValue ?
                                                    x.IsDeleted.Value == 0 : true));

                                                // LACT meter readings are matched on LACTMeterID in
                                                // their own list.
                                                var lastFewReadingsM = currLastFewReadingsM
                                                    .OrderByDescending(x => x.ReadingDate.Value)
                                                    .ThenByDescending(x => x.ReadingNumber.Value);

                                                if (lastFewReadingsM != null && lastFewReadingsM.Count() == 0)
                                                {
                                                    var lastReadingNumber = (long)1;
                                                    // LACT entries on the sentinel's day decide the
                                                    // sentinel's number.
                                                    var preFilledReadingsM = fullReadings.LACTMeterReadings.Where(x =>
                                                        x.LACTMeterID == currStopObject.StopObjectID &&
                                                        x.ReadingDate.Value.Date == latestEditableDate.AddDays(1).Date);

                                                    //Handle a case where a new entity is added to an already existing stop entity type (adding dump site to an already existing llst)
                                                    if (preFilledReadingsM.Count() > 0)
                                                    {
                                                        var maxNoOfReadingT = preFilledReadingsM;
                                                        lastReadingNumber = maxNoOfReadingT.Max(x => x.ReadingNumber.Value) + 1;
                                                    }

                                                    // LACT sentinel, keyed on LACTMeterID, with no
                                                    // entity or ID set.
                                                    fullReadings.LACTMeterReadings.Add(
                                                        new RestReadingInfoObjects.LACTMeterReading()
                                                        {
                                                            ReadingDate = latestEditableDate.AddDays(1),
                                                            LACTMeterID = currStopObject.StopObjectID.Value,
                                                            CreatedBy = obtaroData.LoggedInUser,
                                                            ReadingNumber = lastReadingNumber,
                                                            ReadingTime = "00:00:00",
                                                            DataInputMethodID = obtaroData.DataInpMethods.First(a => a.MetaDataName.Equals("manual",
                                                                    StringComparison.CurrentCultureIgnoreCase))
                                                                        .MetaDataID,
                                                        });
                                                }

                                                // The newest LACT reading, or the sentinel when none
                                                // was live.
                                                var lastFilledRdng = lastFewReadingsM.FirstOrDefault();

                                                //Fill pre-last known reading entries.
                                                bool pendingReading = true;
                                                DateTime prevReadingDate;
                                                if (lastFilledRdng != null)
                                                {
                                                    prevReadingDate = DateTime.Now;
                                                    var preFillDate = prevReadingDate.AddDays(1);

                                                    do
                                                    {
                                                        if (pendingReading)
                                                        {
                                                            if (lastFilledRdng != null)
                                                                completeReadingsSet.Add(Tuple.Create(lastFilledRdng.ReadingDate.Value, lastFilledRdng.ReadingNumber.Value));
                                                        }

                                                        if (pendingReading && !isInfrequentReading)
                                                        {
                                                            // With today June 10 and a LACT reading on June 10,
                                                            // the first pass fills nothing, because the loop
                                                            // starts on June 11, which is not before June 11.
                                                            var startDate = (lastFilledRdng != null) ? ((lastFilledRdng.ReadingDate.Value.Date >= earliestDate.Date) ? lastFilledRdng.ReadingDate.Value.Date : earliestDate.Date.AddDays(-1)) : earliestDate.Date.AddDays(-1);

                                                            // Will be done till today
                                                            for (DateTime thisDate = startDate.AddDays(1); thisDate < preFillDate.Date;
                                                                thisDate = thisDate.AddDays(1))
                                                            {
                                                                //Find the most recent reading of an object earlier than this date
                                                                var readingToSave = GetNewReadingObject(thisDate, rdngType, currStopObject, stop.RouteID, obtaroData);
                                                                // Same-day LACT entries for the meter, from
                                                                // fullReadings only.
                                                                var alreadyPreFilledData = fullReadings.LACTMeterReadings.Where(x =>
                                                                    x.LACTMeterID == currStopObject.StopObjectID &&
                                                                    x.ReadingDate.Value.Date == thisDate.Date);

                                                                if (alreadyPreFilledData.Count() > 0)
                                                                {
                                                                    ObjReflectionHelper.SetValueFromObject(readingToSave, "ReadingNumber",
                                                                        alreadyPreFilledData.Max(x => x.ReadingNumber.Value) + 1);
                                                                }

                                                                // The result list is LACTMeters and the cast is to
                                                                // LactMeterReading; a different object from
                                                                // GetNewReadingObject throws and ends the walk.
                                                                currReadingData.MeterLists.LACTMeters.Add((LactMeterReading)readingToSave);
                                                                FillDefaultValues(currReadingData, rdngType, obtaroData, readingToSave);
                                                                (readingToSave as LactMeterReading).ColorCodeBlob = JsonConvert.SerializeObject((readingToSave as LactMeterReading).ColorCodeDict);
                                                            }
                                                        }
                                                        if (lastFilledRdng == null)
                                                            break;

                                                        preFillDate = lastFilledRdng.ReadingDate.Value;
                                                        // Newest LACT reading on an earlier day, or null.
                                                        lastFilledRdng = lastFewReadingsM.SkipWhile(x => DateTime.Compare(x.ReadingDate.Value.Date, lastFilledRdng.ReadingDate.Value.Date) >= 0).FirstOrDefault();
                                                        //Will only continue if we have unfilled entries
                                                        pendingReading = (lastFilledRdng != null || preFillDate <= earliestDate) ? ((lastFilledRdng != null) ? ((!(lastFilledRdng.ReadingDate.Value.Date + TimeSpan.FromDays(1)).Equals(preFillDate.Date)) ? preFillDate.Date >= earliestDate.Date : false) : false) : true;
                                                    } while ((preFillDate > earliestDate || (lastFilledRdng != null && (earliestDate < lastFilledRdng.ReadingDate.Value))) || pendingReading);
                                                }
                                            }
                                            else if (rdngType.EntityRealName.Equals(EnumReadingObjectType.OdometerMeter.ToString(), StringComparison.CurrentCultureIgnoreCase))
                                            {
                                                //Fetching last few readings.
                                                var currLastFewReadingsM = fullReadings.OdometerMeterReadings.Where(x =>
                                                    x.OdometerMeterID.Equals(currStopObject.StopObjectID.Value) &&
                                                    (x.IsDeleted.HasValue && x.IsDeleted.HasValue ?
                                                    x.IsDeleted.Value == 0 : true));

                                                // Odometer readings are matched on OdometerMeterID
                                                // in their own list.
                                                var lastFewReadingsM = currLastFewReadingsM
                                                    .OrderByDescending(x => x.ReadingDate.Value)
                                                    .ThenByDescending(x => x.ReadingNumber.Value);

                                                if (lastFewReadingsM != null && lastFewReadingsM.Count() == 0)
                                                {
                                                    var lastReadingNumber = (long)1;
                                                    // Odometer entries on the sentinel's day decide the
                                                    // sentinel's number.
                                                    var preFilledReadingsM = fullReadings.OdometerMeterReadings.Where(x =>
                                                        x.OdometerMeterID == currStopObject.StopObjectID &&
                                                        x.ReadingDate.Value.Date == latestEditableDate.AddDays(1).Date);

                                                    //Handle a case where a new entity is added to an already existing stop entity type (adding dump site to an already existing llst)
                                                    if (preFilledReadingsM.Count() > 0)
                                                    {
                                                        var maxNoOfReadingT = preFilledReadingsM;
                                                        lastReadingNumber = maxNoOfReadingT.Max(x => x.ReadingNumber.Value) + 1;
                                                    }

                                                    // Odometer sentinel, keyed on OdometerMeterID, with
                                                    // no entity or ID set.
                                                    fullReadings.OdometerMeterReadings.Add(
                                                        new RestReadingInfoObjects.OdometerMeterReading()
                                                        {
                                                            ReadingDate = latestEditableDate.AddDays(1),
                                                            OdometerMeterID = currStopObject.StopObjectID.Value,
                                                            CreatedBy = obtaroData.LoggedInUser,
                                                            ReadingNumber = lastReadingNumber,
                                                            ReadingTime = "00:00:00",
                                                            DataInputMethodID = obtaroData.DataInpMethods.First(a => a.MetaDataName.Equals("manual",
                                                                    StringComparison.CurrentCultureIgnoreCase))
                                                                        .MetaDataID,
                                                        });
                                                }

                                                // The newest odometer reading, or the sentinel.
                                                var lastFilledRdng = lastFewReadingsM.FirstOrDefault();

                                                //Fill pre-last known reading entries.
                                                bool pendingReading = true;
                                                DateTime prevReadingDate;

                                                if (lastFilledRdng != null)
                                                {
                                                    prevReadingDate = DateTime.Now;
                                                    var preFillDate = prevReadingDate.AddDays(1);

                                                    do
                                                    {
                                                        if (pendingReading)
                                                        {
                                                            if (lastFilledRdng != null)
                                                                completeReadingsSet.Add(Tuple.Create(lastFilledRdng.ReadingDate.Value, lastFilledRdng.ReadingNumber.Value));
                                                        }

                                                        if (pendingReading && !isInfrequentReading)
                                                        {
                                                            // Same clipped start as the other walks: the
                                                            // reading's day, or the day before earliestDate.
                                                            var startDate = (lastFilledRdng != null) ? ((lastFilledRdng.ReadingDate.Value.Date >= earliestDate.Date) ? lastFilledRdng.ReadingDate.Value.Date : earliestDate.Date.AddDays(-1)) : earliestDate.Date.AddDays(-1);

                                                            // Will be done till today
                                                            for (DateTime thisDate = startDate.AddDays(1); thisDate < preFillDate.Date;
                                                                thisDate = thisDate.AddDays(1))
                                                            {
                                                                //Find the most recent reading of an object earlier than this date
                                                                var readingToSave = GetNewReadingObject(thisDate, rdngType, currStopObject, stop.RouteID, obtaroData);
                                                                // Same-day odometer entries for the meter, deleted
                                                                // ones included.
                                                                var alreadyPreFilledData = fullReadings.OdometerMeterReadings.Where(x =>
                                                                    x.OdometerMeterID == currStopObject.StopObjectID &&
                                                                    x.ReadingDate.Value.Date == thisDate.Date);

                                                                if (alreadyPreFilledData.Count() > 0)
                                                                {
                                                                    ObjReflectionHelper.SetValueFromObject(readingToSave, "ReadingNumber",
                                                                        alreadyPreFilledData.Max(x => x.ReadingNumber.Value) + 1);
                                                                }

                                                                // The result list is OdoMeterReadings with a cast to
                                                                // OdoMeterReading; a mismatch ends the walk through
                                                                // the handler.
                                                                currReadingData.MeterLists.OdoMeterReadings.Add((OdoMeterReading)readingToSave);
                                                                FillDefaultValues(currReadingData, rdngType, obtaroData, readingToSave);
                                                                (readingToSave as OdoMeterReading).ColorCodeBlob = JsonConvert.SerializeObject((readingToSave as OdoMeterReading).ColorCodeDict);
                                                            }
                                                        }
                                                        if (lastFilledRdng == null)
                                                            break;

                                                        preFillDate = lastFilledRdng.ReadingDate.Value;
                                                        // Newest odometer reading on an earlier day, or
                                                        // null.
                                                        lastFilledRdng = lastFewReadingsM.SkipWhile(x => DateTime.Compare(x.ReadingDate.Value.Date, lastFilledRdng.ReadingDate.Value.Date) >= 0).FirstOrDefault();

                                                        //Will only continue if we have unfilled entries
                                                        pendingReading = (lastFilledRdng != null || preFillDate <= earliestDate) ? ((lastFilledRdng != null) ? ((!(lastFilledRdng.ReadingDate.Value.Date + TimeSpan.FromDays(1)).Equals(preFillDate.Date)) ? preFillDate.Date >= earliestDate.Date : false) : false) : true;
                                                    } while ((preFillDate > earliestDate || (lastFilledRdng != null && (earliestDate < lastFilledRdng.ReadingDate.Value))) || pendingReading);
                                                }
                                            }
                                            break;
                                        // Equipment readings, like well readings, sit in one list
                                        // shared by every reading type of the item.
                                        case "equipment":
                                        {
                                            //Fetching last few readings.
                                            var currLastFewReadingsEq = fullReadings.EquipmentReadings
                                                .Where(x =>
                                                    x.EquipmentID.Equals(currStopObject.StopObjectID.Value) &&
                                                    (x.IsDeleted.HasValue && x.IsDeleted.HasValue ?
                                                    x.IsDeleted.Value == 0 : true));

                                            // Matched on EquipmentID alone, so all reading types
                                            // of a piece of equipment walk the same readings, and
                                            // only the first type seen adds a sentinel.
                                            var lastFewReadingsEq = currLastFewReadingsEq
                                                .OrderByDescending(x => x.ReadingDate.Value)
                                                .ThenByDescending(x => x.ReadingNumber.Value);

                                            if (lastFewReadingsEq != null && lastFewReadingsEq.Count() == 0)
                                            {
                                                var lastReadingNumber = (long)1;
                                                // Any entry for the equipment on the sentinel's day
                                                // counts toward its number, whatever its type.
                                                var preFilledReadingsEq = fullReadings.EquipmentReadings
                                                    .Where(x =>
                                                        x.EquipmentID == currStopObject.StopObjectID &&
                                                        x.ReadingDate.Value.Date == latestEditableDate.AddDays(1).Date);

                                                if (preFilledReadingsEq.Count() > 0)
                                                {
                                                    var maxNoOfReadingT = preFilledReadingsEq;
                                                    lastReadingNumber = maxNoOfReadingT.Max(x => x.ReadingNumber.Value) + 1;
                                                }

                                                // Equipment sentinel, keyed on EquipmentID, with no
                                                // entity or ID set.
                                                fullReadings.EquipmentReadings.Add(
                                                    new RestReadingInfoObjects.EquipmentReading()
                                                    {
                                                        ReadingDate = latestEditableDate.AddDays(1),
                                                        EquipmentID = currStopObject.StopObjectID.Value,
                                                        CreatedBy = obtaroData.LoggedInUser,
                                                        ReadingNumber = lastReadingNumber,
                                                        ReadingTime = "00:00:00",
                                                        DataInputMethodID = obtaroData.DataInpMethods.First(a => a.MetaDataName.Equals("manual",
                                                                StringComparison.CurrentCultureIgnoreCase))
                                                                    .MetaDataID,
                                                    });
                                            }

                                            // The newest equipment reading, or the sentinel.
                                            var lastFilledRdng = lastFewReadingsEq.FirstOrDefault();

                                            //Fill pre-last known reading entries.
                                            bool pendingReading = true;
                                            if (lastFilledRdng != null)
                                            {
                                                var prevReadingDate = DateTime.Now;
                                                var preFillDate = prevReadingDate.AddDays(1);

                                                do
                                                {
                                                    if (pendingReading)
                                                    {
                                                        if (lastFilledRdng != null)
                                                            completeReadingsSet.Add(Tuple.Create(lastFilledRdng.ReadingDate.Value, lastFilledRdng.ReadingNumber.Value));
                                                    }

                                                    if (pendingReading && !isInfrequentReading)
                                                    {
                                                        // Same clipped start as the other walks.
                                                        var startDate = (lastFilledRdng != null) ? ((lastFilledRdng.ReadingDate.Value.Date >= earliestDate.Date) ? lastFilledRdng.ReadingDate.Value.Date : earliestDate.Date.AddDays(-1)) : earliestDate.Date.AddDays(-1);

                                                        // Will be done till today
                                                        for (DateTime thisDate = startDate.AddDays(1); thisDate < preFillDate.Date;
                                                            thisDate = thisDate.AddDays(1))
                                                        {
                                                            //Find the most recent reading of an object earlier than this date
                                                            var readingToSave = GetNewReadingObject(thisDate, rdngType, currStopObject, stop.RouteID, obtaroData);
                                                            // Same-day equipment entries of any type, deleted
                                                            // ones included, raise the placeholder's number.
                                                            var alreadyPreFilledData = fullReadings.EquipmentReadings.Where(x =>
                                                                x.EquipmentID == currStopObject.StopObjectID &&
                                                                x.ReadingDate.Value.Date == thisDate.Date);

                                                            if (alreadyPreFilledData.Count() > 0)
                                                            {
                                                                ObjReflectionHelper.SetValueFromObject(readingToSave, "ReadingNumber",
                                                                    alreadyPreFilledData.Max(x => x.ReadingNumber.Value) + 1);
                                                            }

                                                            // The cast to EquipmentReading throws on a mismatch,
                                                            // and the handler then ends the walk.
                                                            currReadingData.EquipmentLists.EquipmentReadings.Add((EquipmentReading)readingToSave);
                                                            FillDefaultValues(currReadingData, rdngType, obtaroData, readingToSave);
                                                            (readingToSave as EquipmentReading).ColorCodeBlob = JsonConvert.SerializeObject((readingToSave as EquipmentReading).ColorCodeDict);
                                                        }
                                                    }
                                                    if (lastFilledRdng == null)
                                                        break;

                                                    preFillDate = lastFilledRdng.ReadingDate.Value;
                                                    // Newest equipment reading on an earlier day, or
                                                    // null.
                                                    lastFilledRdng = lastFewReadingsEq.SkipWhile(x => DateTime.Compare(x.ReadingDate.Value.Date, lastFilledRdng.ReadingDate.Value.Date) >= 0).FirstOrDefault();

                                                    //Will only continue if we have unfilled entries
                                                    pendingReading = (lastFilledRdng != null || preFillDate <= earliestDate) ? ((lastFilledRdng != null) ? ((!(lastFilledRdng.ReadingDate.Value.Date + TimeSpan.FromDays(1)).Equals(preFillDate.Date)) ? preFillDate.Date >= earliestDate.Date : false) : false) : true;
                                                } while ((preFillDate > earliestDate || (lastFilledRdng != null && (earliestDate < lastFilledRdng.ReadingDate.Value))) || pendingReading);
                                            }
                                        }
                                            break;
                                        // Any other object type gets no walk, so its stored list
                                        // stays empty and no key is added.
                                        default:
                                            break;
                                    }
                                }

                                // The first list stored for a key is kept. If the same object and
                                // entity appear again on another stop, or in an earlier call
                                // sharing this obtaroData, the later list is dropped rather than
                                // merged.
                                if (completeReadingsSet != null && completeReadingsSet.Count > 0 &&
                                    !obtaroData.LastKnownReading.ContainsKey(currReadingConfig))
                                    obtaroData.LastKnownReading.Add(currReadingConfig, completeReadingsSet);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Logged as an error with the exception attached. The method does not rethrow and
                // returns the placeholders built so far.
                Logger.Log("Exception while populating last known readings data during restore", System.Diagnostics.EventLogEntryType.Error, ex);
            }

            // Holds placeholders only. The sentinels and the stored reading lists reach the caller
            // through the changed fullReadings and obtaroData.
            return currReadingData;
        }
    }
}
