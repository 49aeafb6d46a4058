/*
 * Builds the workspace's reading set for the selected stop object and reading type from readings
 * already held in _readingLevelInfo. Each call resets ObjReadings, WorkspaceRdngDateList and
 * ObjReadingsOutsideRestoreWindow, then takes one branch: custom readings when isCustom is set,
 * otherwise one chosen by the stop object's type (well, tank, meter, equipment) and, for tanks,
 * meters and equipment, by the reading type's EntityRealName. In normal mode it shows readings
 * dated from endDate's day through startDate's day and gathers this object's older readings
 * separately. In infrequent mode it ignores dates, adds completed readings for dates that have
 * button events with tickets, and keeps only the newest NumOfReadings. The date list is then
 * rebuilt from the shown readings, newest first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TordeLio.OBTARO.Infrastructure;
using TordeLio.OBTARO.Model;
using TordeLio.OBTARO.Model.ModelExt;
using ReadingObjectType = TordeLio.OBTARO.Common.Utils.Enumerations.ReadingObjectType;
using ObjectType = TordeLio.OBTARO.Common.Utils.Enumerations.ObjectType;
using TordeLio.OBTARO.Common.Utils;
using TordeLio.OBTARO.Common;
using TordeLio.OBTARO.DataEntities;
using TordeLio.OBTARO.RestAPI.CommonUtils;

namespace TordeLio.OBTAROModule.Workspace.ViewModels
{
    /// <summary>
    /// class represents ViewModel for Work Space View
    /// </summary>
    public partial class WorkspaceViewViewModel : ViewModelBase, IWorkspaceViewViewModel
    {
        /// <summary>
        /// helper method to fill workspace objects from DB retrived model object
        /// </summary>
        private void FillObjRdngsFromDBSet(DateTime startDate, DateTime endDate, bool isInfrequent = false, bool isCustom = false)
        {
            // Clears the shown readings before anything is added, so readings from an earlier
            // object or window never mix into this result. If no branch below matches, the
            // workspace is left empty.
            ObjReadings.ClearReadings();
            // The list is replaced rather than cleared, so a holder of the old list keeps its
            // contents. It stays empty unless a branch below assigns it.
            WorkspaceRdngDateList = new List<DateTime>();
            // Older readings are collected into this only in normal mode. In infrequent mode it
            // stays a new, empty ReadingInfo.
            ObjReadingsOutsideRestoreWindow = new ReadingInfo();
            // Custom readings take precedence: when isCustom is true the stop object's type is
            // never checked. Readings come from the custom lists together with their typed value
            // rows.
            if (isCustom == true)
            {
                // startDate is the later bound and endDate the earlier one. With startDate Mar 10
                // and endDate Mar 1, readings dated Mar 1 through Mar 10 inclusive match,
                // comparing date parts only. When isInfrequent is true the date test is skipped,
                // and every custom reading with this object, object type and reading entity
                // matches. The query is deferred, so it re-runs against the list as it stands each
                // time it is enumerated.
                IEnumerable<CustomReading> customrdngsinwindow = _readingLevelInfo.CustomReadings.CustomReadings
                    .Where(a => (a.StopObjectID == SelectedStopObject.StopObjectID
                             && a.ObjectTypeID == SelectedStopObject.StopObjectTypeID
                             && (isInfrequent || ((a.ReadingDate.Date <= startDate.Date) && (a.ReadingDate.Date >= endDate.Date)))
                             && a.ReadingEntityID == SelectedReadingType.EntityID));
                // Infrequent mode uses NumOfReadings as the cap below. When it is null, both the
                // event step and the cap are skipped and every matching reading is kept.
                if ((isInfrequent == true)
                    && (SelectedReadingType.NumOfReadings != null) && (SelectedReadingType.NumOfReadings != null))
                {
                    // Collects the attribute IDs of this reading type's view whose type name is
                    // "button", compared in lower case. The query is deferred and re-runs for each
                    // Contains below, and each such attribute must carry an AttributeID because
                    // .Value is read.
                    IEnumerable<long> buttonAttrs = obtaroData.AllAttrs.Where(
                        x => x.EntityViewID == SelectedReadingType.EntityViewID && x.AttributeTypeName.ToLower().Equals("button")).Select(x => x.AttributeID.Value);
                    // With no button attribute on the view, no events are fetched and no readings
                    // are generated; only the cap applies.
                    if (buttonAttrs.Count() > 0)
                    {
                        // The call logs returned here are the only source of generated readings. A
                        // null or empty result leaves the window unchanged.
                        List<CallLog> evnts = GetEventCounts();

                        if (evnts != null && evnts.Count > 0)
                        {
                            // Only events whose AttributeID is one of the button attributes and
                            // whose TicketsCount is above zero are used. An event with a null
                            // AttributeID, or a null or zero TicketsCount, is skipped.
                            foreach (CallLog evnt in evnts.Where(x => x.AttributeID != null && buttonAttrs.Contains(x.AttributeID.Value) && x.TicketsCount != null && x.TicketsCount > 0))
                            {
                                // A reading is generated only when no reading in the window
                                // already has the event's calendar date. The window query is
                                // deferred and reads the live source list, so a reading added
                                // below is seen by this check for later events whenever it passes
                                // the window filter. The event's ReadingDate must have a value.
                                if ((customrdngsinwindow.Any
                                    (x => x.ReadingDate.Date == evnt.ReadingDate.Value.Date)) == false)
                                {

                                    // Creates the reading for the event's date, the selected
                                    // reading type and stop object, the stop's StopID and the
                                    // event's RouteID. StopID and RouteID are both read with
                                    // .Value, so each must be present. The result is cast to this
                                    // branch's reading class.
                                    var newRdng = (CustomReading)GetNewReadingObject(evnt.ReadingDate.Value.Date, SelectedReadingType, SelectedStopObject, SelectedStopObject.StopID.Value, evnt.RouteID.Value, true);
                                    // Defaults are filled before the reading is marked and stored,
                                    // so it enters the source list already populated.
                                    RouteUtils.FillDefaultValues(_readingLevelInfo, SelectedReadingType, obtaroData, newRdng);
                                    // The generated reading is flagged completed with the value 1.
                                    newRdng.IsCompleted = 1;
                                    // Added to the source list in _readingLevelInfo, not to
                                    // ObjReadings. It reaches the workspace through the deferred
                                    // window query when that query is next enumerated.
                                    _readingLevelInfo.CustomReadings.CustomReadings.Add(newRdng);
                                }
                            }
                        }
                    }
                    // Keeps the newest NumOfReadings readings. With a value of 3 and readings on
                    // Mar 5, Mar 3, Mar 1 and Feb 20, the Feb 20 reading is dropped. The cap is
                    // deferred too, so it includes readings generated above. A value of zero or
                    // less yields no readings.
                    customrdngsinwindow = customrdngsinwindow.OrderByDescending(x => x.ReadingDate).Take((int)SelectedReadingType.NumOfReadings);
                }
                // Older readings are gathered only in normal mode; in infrequent mode nothing
                // counts as outside the window.
                if (isInfrequent == false)
                {
                    // Selects this object's custom readings earlier than midnight of endDate's
                    // day, with no lower bound. For endDate Mar 1, a reading at Feb 28 23:00
                    // matches and one at Mar 1 00:00 does not.
                    IEnumerable<CustomReading> customrdng = _readingLevelInfo.CustomReadings.CustomReadings
                    .Where(a => (a.StopObjectID == SelectedStopObject.StopObjectID
                             && a.ObjectTypeID == SelectedStopObject.StopObjectTypeID
                             && a.ReadingDate < endDate.Date && a.ReadingEntityID == SelectedReadingType.EntityID));
                    // Count() runs the query. An empty result skips all copying and leaves the
                    // outside set empty.
                    if (customrdng != null && customrdng.Count() > 0)
                    {
                        // The outside readings are copied first so that their IDs can select the
                        // matching value rows in the next steps.
                        ObjReadingsOutsideRestoreWindow.CustomReadings.CustomReadings.AddRange(customrdng);
                        // ReadingIDs of the outside readings, used to pick typed value rows; each
                        // ReadingID must have a value. The HashSet gives a constant-time lookup
                        // for every value row scanned.
                        HashSet<long> outerreadingIDs = new HashSet<long>(ObjReadingsOutsideRestoreWindow.CustomReadings.CustomReadings.Select(x => x.ReadingID.Value).ToList());
                        // Value rows are copied one type at a time (decimal, string, integer, bit,
                        // date, text). Each is filtered by ReadingID against the set above, so the
                        // outside set carries exactly the values that belong to its readings.
                        ObjReadingsOutsideRestoreWindow.CustomReadings.DecimalReadings.AddRange(_readingLevelInfo.CustomReadings.DecimalReadings.Where(x => outerreadingIDs.Contains(x.ReadingID.Value)));
                        ObjReadingsOutsideRestoreWindow.CustomReadings.StringReadings.AddRange(_readingLevelInfo.CustomReadings.StringReadings.Where(x => outerreadingIDs.Contains(x.ReadingID.Value)));
                        ObjReadingsOutsideRestoreWindow.CustomReadings.IntegerReadings.AddRange(_readingLevelInfo.CustomReadings.IntegerReadings.Where(x => outerreadingIDs.Contains(x.ReadingID.Value)));
                        ObjReadingsOutsideRestoreWindow.CustomReadings.BitReadings.AddRange(_readingLevelInfo.CustomReadings.BitReadings.Where(x => outerreadingIDs.Contains(x.ReadingID.Value)));
                        ObjReadingsOutsideRestoreWindow.CustomReadings.DateReadings.AddRange(_readingLevelInfo.CustomReadings.DateReadings.Where(x => outerreadingIDs.Contains(x.ReadingID.Value)));
                        ObjReadingsOutsideRestoreWindow.CustomReadings.TextReadings.AddRange(_readingLevelInfo.CustomReadings.TextReadings.Where(x => outerreadingIDs.Contains(x.ReadingID.Value)));
                    }
                }
                // Window readings enter ObjReadings only here, after the outside step. Enumerating
                // the deferred query now applies the date filter or, in infrequent mode, the cap.
                ObjReadings.CustomReadings.CustomReadings.AddRange(customrdngsinwindow);

                // Dates of the shown custom readings, newest first, date part only. Duplicates are
                // kept, so two readings on Mar 3 put Mar 3 in the list twice.
                WorkspaceRdngDateList = ObjReadings.CustomReadings.CustomReadings.OrderByDescending(x => x.ReadingDate).Select(y => y.ReadingDate.Date).ToList();
                // IDs of the shown readings, used the same way as for the outside set. Only value
                // rows of shown readings are copied into ObjReadings.
                HashSet<long> readingIDs = new HashSet<long>(ObjReadings.CustomReadings.CustomReadings.Select(x => x.ReadingID.Value).ToList());
                // Each typed value list in ObjReadings receives only the rows whose ReadingID
                // belongs to a shown reading.
                ObjReadings.CustomReadings.DecimalReadings.AddRange(_readingLevelInfo.CustomReadings.DecimalReadings.Where(x => readingIDs.Contains(x.ReadingID.Value)));
                ObjReadings.CustomReadings.StringReadings.AddRange(_readingLevelInfo.CustomReadings.StringReadings.Where(x => readingIDs.Contains(x.ReadingID.Value)));
                ObjReadings.CustomReadings.IntegerReadings.AddRange(_readingLevelInfo.CustomReadings.IntegerReadings.Where(x => readingIDs.Contains(x.ReadingID.Value)));
                ObjReadings.CustomReadings.BitReadings.AddRange(_readingLevelInfo.CustomReadings.BitReadings.Where(x => readingIDs.Contains(x.ReadingID.Value)));
                ObjReadings.CustomReadings.DateReadings.AddRange(_readingLevelInfo.CustomReadings.DateReadings.Where(x => readingIDs.Contains(x.ReadingID.Value)));
                ObjReadings.CustomReadings.TextReadings.AddRange(_readingLevelInfo.CustomReadings.TextReadings.Where(x => readingIDs.Contains(x.ReadingID.Value)));
            }
            else if (SelectedStopObject.StopObjectType.Equals(ObjectType.Well.ToString(), StringComparison.CurrentCultureIgnoreCase))
            {
                // Wells are matched by WellID. Because && binds tighter than ||, normal mode needs
                // a ReadingDate from endDate's day through startDate's day. Infrequent mode skips
                // the date test, so it also takes readings with no ReadingDate.
                IEnumerable<WellReading> wellrdngsinwindow = _readingLevelInfo.WellLists.Wells.Where(a => ((a.WellID.Equals(SelectedStopObject.StopObjectID))
                    && ((isInfrequent == false)
                        && (((a.ReadingDate.HasValue) && (a.ReadingDate.Value.Date <= startDate.Date) && (a.ReadingDate.Value.Date >= endDate.Date)))
                    || (isInfrequent == true))));
                // Same infrequent step as for custom readings: fetch button events, generate
                // completed readings for event dates that lack one, then cap at NumOfReadings. A
                // null NumOfReadings skips all of it.
                if ((isInfrequent == true)
                    && (SelectedReadingType.NumOfReadings != null) && (SelectedReadingType.NumOfReadings != null))
                {
                    // Button attributes are looked up on the selected reading type's view, exactly
                    // as in the custom branch.
                    IEnumerable<long> buttonAttrs = obtaroData.AllAttrs.Where(
                        x => x.EntityViewID == SelectedReadingType.EntityViewID && x.AttributeTypeName.ToLower().Equals("button")).Select(x => x.AttributeID.Value);
                    if (buttonAttrs.Count() > 0)
                    {
                        // Events are fetched only when at least one button attribute exists.
                        List<CallLog> evnts = GetEventCounts();

                        if (evnts != null && evnts.Count > 0)
                        {
                            // Events without a matching button attribute or without a positive
                            // ticket count generate nothing.
                            foreach (CallLog evnt in evnts.Where(x => x.AttributeID != null && buttonAttrs.Contains(x.AttributeID.Value) && x.TicketsCount != null && x.TicketsCount > 0))
                            {
                                // Only dated readings can match an event's date, so undated well
                                // readings never block a generated reading.
                                if ((wellrdngsinwindow.Any
                                    (x => x.ReadingDate.HasValue && x.ReadingDate.Value.Date == evnt.ReadingDate.Value.Date)) == false)
                                {
                                    // The generated object is cast to WellReading; the event's
                                    // date, the stop's StopID and the event's RouteID are all read
                                    // with .Value.
                                    var newRdng = (WellReading)(GetNewReadingObject(evnt.ReadingDate.Value.Date, SelectedReadingType, SelectedStopObject, SelectedStopObject.StopID.Value, evnt.RouteID.Value, true));
                                    RouteUtils.FillDefaultValues(_readingLevelInfo, SelectedReadingType, obtaroData, newRdng);
                                    newRdng.IsCompleted = 1;
                                    // Stored in the wells source list; the deferred well query
                                    // picks it up when it passes the WellID filter.
                                    _readingLevelInfo.WellLists.Wells.Add(newRdng);
                                }
                            }
                        }
                    }
                    // Sorts by the nullable ReadingDate, newest first. LINQ orders null below
                    // every date, so undated readings fall to the end and are the first ones Take
                    // cuts.
                    wellrdngsinwindow = wellrdngsinwindow.OrderByDescending(x => x.ReadingDate).Take((int)SelectedReadingType.NumOfReadings);
                }
                // Enumerating here runs the window query or the cap. Each reading's ColorCodeDict
                // and DataInputMethodID are passed to FillColorCodes before the reading is added
                // to ObjReadings.
                foreach (WellReading rdng in wellrdngsinwindow)
                {
                    FillColorCodes(rdng.ColorCodeDict, rdng.DataInputMethodID, null);
                    ObjReadings.WellLists.Wells.Add(rdng);
                }
                // Undated readings are left out, so in infrequent mode this list can be shorter
                // than the shown well readings.
                WorkspaceRdngDateList = ObjReadings.WellLists.Wells.Where(z => z.ReadingDate.HasValue).OrderByDescending(x => x.ReadingDate.Value).Select(y => y.ReadingDate.Value.Date).ToList();
                // Unlike the custom branch, this runs after the window readings are added. In
                // normal mode the two sets cannot overlap: one needs a date before endDate's day,
                // the other a date on or after it.
                if (isInfrequent == false)
                {
                    // Every dated reading of this well before the window's first day, with no
                    // count limit. Undated readings are excluded.
                    IEnumerable<WellReading> wellrdng = _readingLevelInfo.WellLists.Wells
                .Where(a => ((a.WellID.Equals(SelectedStopObject.StopObjectID))
                    && (a.ReadingDate.HasValue && (a.ReadingDate.Value.Date < endDate.Date))));
                    // Only whole readings are collected here; unlike the custom branch, no
                    // separate value rows are copied.
                    if (wellrdng != null && wellrdng.Count() > 0)
                    {
                        foreach (var well in wellrdng)
                        {
                            ObjReadingsOutsideRestoreWindow.WellLists.Wells.Add(well);
                        }
                    }
                }

            }
            //Fill tank objects
            else if (SelectedStopObject.StopObjectType.Equals(ObjectType.Tank.ToString(), StringComparison.CurrentCultureIgnoreCase))
            {
                // Tank readings are split by the reading type's EntityRealName, compared
                // case-insensitively in the current culture with the enumeration names. A name
                // that is neither single-phase oil nor single-phase water falls to the dual-phase
                // branch.
                if (SelectedReadingType.EntityRealName.Equals(ReadingObjectType.SinglePhaseOilTankReading.ToString(), StringComparison.CurrentCultureIgnoreCase))
                {
                    // The condition reads as isInfrequent || (both date tests), since && binds
                    // tighter. Infrequent mode takes every reading of this TankID; normal mode
                    // takes those from endDate's day to startDate's day. StopObjectID must have a
                    // value.
                    IEnumerable<SinglePhaseOilTankReading> sinOilIRdngsInWindow = _readingLevelInfo.TankLists.SinglePhaseOilTankReadings
                    .Where(a => (a.TankID == SelectedStopObject.StopObjectID.Value
                        && (isInfrequent || (a.ReadingDate.Date <= startDate.Date) && (a.ReadingDate.Date >= endDate.Date))));
                    // Infrequent handling for oil tanks follows the same steps as the custom
                    // branch. A null NumOfReadings skips both the events and the cap.
                    if (isInfrequent == true)
                    {
                        if ((SelectedReadingType.NumOfReadings != null) && (SelectedReadingType.NumOfReadings != null))
                        {
                            IEnumerable<long> buttonAttrs = obtaroData.AllAttrs.Where(
                                x => x.EntityViewID == SelectedReadingType.EntityViewID && x.AttributeTypeName.ToLower().Equals("button")).Select(x => x.AttributeID.Value);
                            if (buttonAttrs.Count() > 0)
                            {
                                // Fetched only when the view has a button attribute; a null or
                                // empty list generates nothing.
                                List<CallLog> evnts = GetEventCounts();
                                if (evnts != null && evnts.Count > 0)
                                {
                                    foreach (CallLog evnt in evnts.Where(x => x.AttributeID != null && buttonAttrs.Contains(x.AttributeID.Value) && x.TicketsCount != null && x.TicketsCount > 0))
                                    {
                                        // Compares calendar dates only, so an existing reading at
                                        // any time on the event's day prevents a new one.
                                        if ((sinOilIRdngsInWindow.Any
                                            (x => x.ReadingDate.Date == evnt.ReadingDate.Value.Date)) == false)
                                        {

                                            // The event's date, the stop's StopID and the event's
                                            // RouteID must all be present.
                                            var newRdng = (SinglePhaseOilTankReading)GetNewReadingObject(evnt.ReadingDate.Value.Date, SelectedReadingType, SelectedStopObject, SelectedStopObject.StopID.Value, evnt.RouteID.Value, true);
                                            RouteUtils.FillDefaultValues(_readingLevelInfo, SelectedReadingType, obtaroData, newRdng);
                                            newRdng.IsCompleted = 1;
                                            // Added to the oil-tank source list, where the
                                            // deferred query and the cap that follows can include
                                            // it.
                                            _readingLevelInfo.TankLists.SinglePhaseOilTankReadings.Add(newRdng);
                                        }
                                    }
                                }
                            }
                            // Keeps the newest NumOfReadings oil-tank readings, generated ones
                            // included.
                            sinOilIRdngsInWindow = sinOilIRdngsInWindow.OrderByDescending(x => x.ReadingDate).Take((int)SelectedReadingType.NumOfReadings);
                        }
                    }
                    // Each chosen reading is passed to FillColorCodes with its own ColorCodeDict
                    // and DataInputMethodID before it is shown.
                    foreach (SinglePhaseOilTankReading rdng in sinOilIRdngsInWindow)
                    {
                        FillColorCodes(rdng.ColorCodeDict, rdng.DataInputMethodID, null);
                        ObjReadings.TankLists.SinglePhaseOilTankReadings.Add(rdng);
                    }
                    // Dates of the shown oil-tank readings, newest first, with duplicates kept.
                    WorkspaceRdngDateList = ObjReadings.TankLists.SinglePhaseOilTankReadings.OrderByDescending(x => x.ReadingDate).Select(y => y.ReadingDate.Date).ToList();
                    if (isInfrequent == false)
                    {
                        // Readings of this tank strictly before endDate's day, with no count
                        // limit, gathered in normal mode only.
                        IEnumerable<SinglePhaseOilTankReading> sinOilRdnglst = _readingLevelInfo.TankLists.SinglePhaseOilTankReadings
                            .Where(a => ((a.TankID.Equals(SelectedStopObject.StopObjectID.Value))
                                && (a.ReadingDate.Date < endDate.Date)));
                        // An empty result adds nothing to the outside set.
                        if (sinOilRdnglst != null && sinOilRdnglst.Count() > 0)
                        {
                            foreach (var well in sinOilRdnglst)
                            {
                                ObjReadingsOutsideRestoreWindow.TankLists.SinglePhaseOilTankReadings.Add(well);
                            }
                        }
                    }
                }
                else if (SelectedReadingType.EntityRealName.Equals(ReadingObjectType.SinglePhaseWaterTankReading.ToString(), StringComparison.CurrentCultureIgnoreCase))
                {
                    // Single-phase water tanks follow the same window and infrequent rules as oil
                    // tanks, applied to the water-tank list and keyed by TankID.
                    IEnumerable<SinglePhaseWaterTankReading> sinWaterRdnglst = _readingLevelInfo.TankLists.SinglePhaseWaterTankReadings
                    .Where(a => (a.TankID == SelectedStopObject.StopObjectID.Value
                        && (isInfrequent || (a.ReadingDate.Date <= startDate.Date) && (a.ReadingDate.Date >= endDate.Date))));
                    // A null NumOfReadings skips both the events and the cap, leaving every water
                    // reading of the tank in the result.
                    if (isInfrequent == true)
                    {
                        if ((SelectedReadingType.NumOfReadings != null) && (SelectedReadingType.NumOfReadings != null))
                        {
                            IEnumerable<long> buttonAttrs = obtaroData.AllAttrs.Where(
                                x => x.EntityViewID == SelectedReadingType.EntityViewID && x.AttributeTypeName.ToLower().Equals("button")).Select(x => x.AttributeID.Value);
                            if (buttonAttrs.Count() > 0)
                            {
                                List<CallLog> evnts = GetEventCounts();
                                if (evnts != null && evnts.Count > 0)
                                {
                                    foreach (CallLog evnt in evnts.Where(x => x.AttributeID != null && buttonAttrs.Contains(x.AttributeID.Value) && x.TicketsCount != null && x.TicketsCount > 0))
                                    {
                                        // A water reading already on the event's calendar day
                                        // blocks generation. Because the source query is deferred,
                                        // readings added for earlier events are counted too.
                                        if ((sinWaterRdnglst.Any
                                            (x => x.ReadingDate.Date == evnt.ReadingDate.Value.Date)) == false)
                                        {

                                            var newRdng = (SinglePhaseWaterTankReading)GetNewReadingObject(evnt.ReadingDate.Value.Date, SelectedReadingType, SelectedStopObject, SelectedStopObject.StopID.Value, evnt.RouteID.Value, true);
                                            RouteUtils.FillDefaultValues(_readingLevelInfo, SelectedReadingType, obtaroData, newRdng);
                                            newRdng.IsCompleted = 1;
                                            // Stored in the water-tank source list so the deferred
                                            // query can return it.
                                            _readingLevelInfo.TankLists.SinglePhaseWaterTankReadings.Add(newRdng);
                                        }
                                    }
                                }
                            }
                            // With NumOfReadings 2 and readings on Apr 9, Apr 7 and Apr 2, only
                            // the Apr 9 and Apr 7 readings are kept.
                            sinWaterRdnglst = sinWaterRdnglst.OrderByDescending(x => x.ReadingDate).Take((int)SelectedReadingType.NumOfReadings);
                        }
                    }
                    foreach (SinglePhaseWaterTankReading rdng in sinWaterRdnglst)
                    {
                        FillColorCodes(rdng.ColorCodeDict, rdng.DataInputMethodID, null);
                        ObjReadings.TankLists.SinglePhaseWaterTankReadings.Add(rdng);
                    }
                    // The date list follows the shown water readings, newest first.
                    WorkspaceRdngDateList = ObjReadings.TankLists.SinglePhaseWaterTankReadings.OrderByDescending(x => x.ReadingDate).Select(y => y.ReadingDate.Date).ToList();
                    if (isInfrequent == false)
                    {
                        // With endDate Mar 1, a reading on Feb 15 goes to the outside set, while
                        // one on Mar 1 stays in the window.
                        IEnumerable<SinglePhaseWaterTankReading> sinWaterRdng = _readingLevelInfo.TankLists.SinglePhaseWaterTankReadings
                            .Where(a => ((a.TankID.Equals(SelectedStopObject.StopObjectID.Value))
                                && (a.ReadingDate.Date < endDate.Date)));
                        if (sinWaterRdng != null && sinWaterRdng.Count() > 0)
                        {
                            foreach (var well in sinWaterRdng)
                            {
                                ObjReadingsOutsideRestoreWindow.TankLists.SinglePhaseWaterTankReadings.Add(well);
                            }
                        }
                    }
                }
                else
                {
                    // Fallback for any tank reading type other than the two single-phase names:
                    // dual-phase oil-water readings, filtered by TankID with the same window rule.
                    IEnumerable<DualPhaseOilWaterTankReading> dualRdnglst = _readingLevelInfo.TankLists.DualPhaseOilWaterTankReadings
                    .Where(a => (a.TankID == SelectedStopObject.StopObjectID.Value
                        && (isInfrequent || (a.ReadingDate.Date <= startDate.Date) && (a.ReadingDate.Date >= endDate.Date))));
                    // Infrequent handling for dual-phase readings follows the same steps as for
                    // single-phase tanks.
                    if (isInfrequent == true)
                    {
                        if ((SelectedReadingType.NumOfReadings != null) && (SelectedReadingType.NumOfReadings != null))
                        {
                            IEnumerable<long> buttonAttrs = obtaroData.AllAttrs.Where(
                                x => x.EntityViewID == SelectedReadingType.EntityViewID && x.AttributeTypeName.ToLower().Equals("button")).Select(x => x.AttributeID.Value);
                            if (buttonAttrs.Count() > 0)
                            {
                                List<CallLog> evnts = GetEventCounts();
                                if (evnts != null && evnts.Count > 0)
                                {
                                    foreach (CallLog evnt in evnts.Where(x => x.AttributeID != null && buttonAttrs.Contains(x.AttributeID.Value) && x.TicketsCount != null && x.TicketsCount > 0))
                                    {
                                        // Only a dual-phase reading on the same calendar day
                                        // blocks generation for an event.
                                        if ((dualRdnglst.Any
                                            (x => x.ReadingDate.Date == evnt.ReadingDate.Value.Date)) == false)
                                        {

                                            var newRdng = (DualPhaseOilWaterTankReading)GetNewReadingObject(evnt.ReadingDate.Value.Date, SelectedReadingType, SelectedStopObject, SelectedStopObject.StopID.Value, evnt.RouteID.Value, true);
                                            RouteUtils.FillDefaultValues(_readingLevelInfo, SelectedReadingType, obtaroData, newRdng);
                                            newRdng.IsCompleted = 1;
                                            // Stored in the dual-phase source list so the deferred
                                            // query can return it.
                                            _readingLevelInfo.TankLists.DualPhaseOilWaterTankReadings.Add(newRdng);
                                        }
                                    }
                                }
                            }
                            // The cap keeps the newest NumOfReadings dual-phase readings.
                            dualRdnglst = dualRdnglst.OrderByDescending(x => x.ReadingDate).Take((int)SelectedReadingType.NumOfReadings);
                        }
                    }
                    // FillColorCodes runs for each chosen reading before it is added to the shown
                    // dual-phase list.
                    foreach (DualPhaseOilWaterTankReading rdng in dualRdnglst)
                    {
                        FillColorCodes(rdng.ColorCodeDict, rdng.DataInputMethodID, null);
                        ObjReadings.TankLists.DualPhaseOilWaterTankReadings.Add(rdng);
                    }
                    // Date list from the shown dual-phase readings, newest first.
                    WorkspaceRdngDateList = ObjReadings.TankLists.DualPhaseOilWaterTankReadings.OrderByDescending(x => x.ReadingDate).Select(y => y.ReadingDate.Date).ToList();
                    if (isInfrequent == false)
                    {
                        // Dual-phase readings before the window's first day are gathered for the
                        // outside set in normal mode.
                        IEnumerable<DualPhaseOilWaterTankReading> dualRdng = _readingLevelInfo.TankLists.DualPhaseOilWaterTankReadings
                            .Where(a => ((a.TankID.Equals(SelectedStopObject.StopObjectID.Value))
                                && (a.ReadingDate.Date < endDate.Date)));
                        if (dualRdng != null && dualRdng.Count() > 0)
                        {
                            foreach (var well in dualRdng)
                            {
                                ObjReadingsOutsideRestoreWindow.TankLists.DualPhaseOilWaterTankReadings.Add(well);
                            }
                        }
                    }
                }
            }
            //Fill Meter objects
            else if (SelectedStopObject.StopObjectType.Equals(ObjectType.Meter.ToString(), StringComparison.CurrentCultureIgnoreCase))
            {
                // Meter reading types are matched by EntityRealName. A name matching none of the
                // four meter types leaves ObjReadings and the date list empty, as reset at the
                // top.
                if (SelectedReadingType.EntityRealName.Equals(ReadingObjectType.LACTMeterReading.ToString(), StringComparison.CurrentCultureIgnoreCase))
                {
                    // LACT readings are matched on MeterID; infrequent mode drops the date test.
                    IEnumerable<LactMeterReading> lactRdnglst = _readingLevelInfo.MeterLists.LACTMeters
                    .Where(a => (a.MeterID == SelectedStopObject.StopObjectID.Value
                        && (isInfrequent || (a.ReadingDate.Date <= startDate.Date) && (a.ReadingDate.Date >= endDate.Date))));
                    // Infrequent handling for LACT readings: generate readings from button events,
                    // then cap.
                    if (isInfrequent == true)
                    {
                        if ((SelectedReadingType.NumOfReadings != null) && (SelectedReadingType.NumOfReadings != null))
                        {
                            IEnumerable<long> buttonAttrs = obtaroData.AllAttrs.Where(
                                x => x.EntityViewID == SelectedReadingType.EntityViewID && x.AttributeTypeName.ToLower().Equals("button")).Select(x => x.AttributeID.Value);
                            if (buttonAttrs.Count() > 0)
                            {
                                List<CallLog> evnts = GetEventCounts();
                                if (evnts != null && evnts.Count > 0)
                                {
                                    foreach (CallLog evnt in evnts.Where(x => x.AttributeID != null && buttonAttrs.Contains(x.AttributeID.Value) && x.TicketsCount != null && x.TicketsCount > 0))
                                    {
                                        // Generation is skipped when a LACT reading already exists
                                        // on the event's day.
                                        if ((lactRdnglst.Any
                                            (x => x.ReadingDate.Date == evnt.ReadingDate.Value.Date)) == false)
                                        {
                                            var newRdng = (LactMeterReading)GetNewReadingObject(evnt.ReadingDate.Value.Date, SelectedReadingType, SelectedStopObject, SelectedStopObject.StopID.Value, evnt.RouteID.Value, true);
                                            RouteUtils.FillDefaultValues(_readingLevelInfo, SelectedReadingType, obtaroData, newRdng);
                                            newRdng.IsCompleted = 1;
                                            // Stored in the LACT source list so the deferred
                                            // query, and the cap, include it.
                                            _readingLevelInfo.MeterLists.LACTMeters.Add(newRdng);
                                        }
                                    }
                                }
                            }
                            
                            // Keeps the newest NumOfReadings LACT readings.
                            lactRdnglst = lactRdnglst.OrderByDescending(x => x.ReadingDate).Take((int)SelectedReadingType.NumOfReadings);
                        }
                    }
                    foreach (LactMeterReading rdng in lactRdnglst)
                    {
                        FillColorCodes(rdng.ColorCodeDict, rdng.DataInputMethodID, null);
                        ObjReadings.MeterLists.LACTMeters.Add(rdng);
                    }
                    // Date list from the shown LACT readings, newest first, with duplicates kept.
                    WorkspaceRdngDateList = ObjReadings.MeterLists.LACTMeters.OrderByDescending(x => x.ReadingDate).Select(y => y.ReadingDate.Date).ToList();
                    if (isInfrequent == false)
                    {
                        // LACT readings of this meter dated before endDate's day, with no count
                        // limit.
                        IEnumerable<LactMeterReading> lactRdng = _readingLevelInfo.MeterLists.LACTMeters
                            .Where(a => ((a.MeterID.Equals(SelectedStopObject.StopObjectID.Value))
                                && (a.ReadingDate.Date < endDate.Date)));
                        if (lactRdng != null && lactRdng.Count() > 0)
                        {
                            foreach (var well in lactRdng)
                            {
                                ObjReadingsOutsideRestoreWindow.MeterLists.LACTMeters.Add(well);
                            }
                        }
                    }
                }
                else if (SelectedReadingType.EntityRealName.Equals(ReadingObjectType.DigitalMeterGasReading.ToString(), StringComparison.CurrentCultureIgnoreCase))
                {
                    // Digital gas readings are keyed by DigitalMeterID rather than MeterID, with
                    // the same window rule.
                    IEnumerable<DigitalMeterGasReading> digMrRdnglst = _readingLevelInfo.MeterLists.DigitalMeterGasReadings
                    .Where(a => (a.DigitalMeterID == SelectedStopObject.StopObjectID.Value
                        && (isInfrequent || (a.ReadingDate.Date <= startDate.Date) && (a.ReadingDate.Date >= endDate.Date))));
                    // Infrequent handling for digital gas readings follows the steps used above.
                    if (isInfrequent == true)
                    {
                        if ((SelectedReadingType.NumOfReadings != null) && (SelectedReadingType.NumOfReadings != null))
                        {
                            IEnumerable<long> buttonAttrs = obtaroData.AllAttrs.Where(
                                x => x.EntityViewID == SelectedReadingType.EntityViewID && x.AttributeTypeName.ToLower().Equals("button")).Select(x => x.AttributeID.Value);
                            if (buttonAttrs.Count() > 0)
                            {
                                List<CallLog> evnts = GetEventCounts();
                                if (evnts != null && evnts.Count > 0)
                                {
                                    foreach (CallLog evnt in evnts.Where(x => x.AttributeID != null && buttonAttrs.Contains(x.AttributeID.Value) && x.TicketsCount != null && x.TicketsCount > 0))
                                    {
                                        // An existing gas reading on the event's calendar day
                                        // blocks generation.
                                        if ((digMrRdnglst.Any
                                            (x => x.ReadingDate.Date == evnt.ReadingDate.Value.Date)) == false)
                                        {

                                            var newRdng = (DigitalMeterGasReading)GetNewReadingObject(evnt.ReadingDate.Value.Date, SelectedReadingType, SelectedStopObject, SelectedStopObject.StopID.Value, evnt.RouteID.Value, true);
                                            RouteUtils.FillDefaultValues(_readingLevelInfo, SelectedReadingType, obtaroData, newRdng);
                                            newRdng.IsCompleted = 1;
                                            // Stored in the gas source list so the deferred query
                                            // can return it.
                                            _readingLevelInfo.MeterLists.DigitalMeterGasReadings.Add(newRdng);
                                        }
                                    }
                                }
                            }
                            
                            // The cap keeps the newest NumOfReadings gas readings.
                            digMrRdnglst = digMrRdnglst.OrderByDescending(x => x.ReadingDate).Take((int)SelectedReadingType.NumOfReadings);
                        }
                    }
                    foreach (DigitalMeterGasReading rdng in digMrRdnglst)
                    {
                        FillColorCodes(rdng.ColorCodeDict, rdng.DataInputMethodID, null);
                        ObjReadings.MeterLists.DigitalMeterGasReadings.Add(rdng);
                    }
                    // Date list from the shown gas readings, newest first.
                    WorkspaceRdngDateList = ObjReadings.MeterLists.DigitalMeterGasReadings.OrderByDescending(x => x.ReadingDate).Select(y => y.ReadingDate.Date).ToList();
                    if (isInfrequent == false)
                    {
                        // Gas readings of this meter before the window's first day, gathered in
                        // normal mode only.
                        IEnumerable<DigitalMeterGasReading> digMrRdng = _readingLevelInfo.MeterLists.DigitalMeterGasReadings
                            .Where(a => ((a.DigitalMeterID.Equals(SelectedStopObject.StopObjectID.Value))
                                && (a.ReadingDate.Date < endDate.Date)));
                        if (digMrRdng != null && digMrRdng.Count() > 0)
                        {
                            foreach (var well in digMrRdng)
                            {
                                ObjReadingsOutsideRestoreWindow.MeterLists.DigitalMeterGasReadings.Add(well);
                            }
                        }
                    }
                }
                else if (SelectedReadingType.EntityRealName.Equals(ReadingObjectType.DigitalMeterOilWaterReading.ToString(), StringComparison.CurrentCultureIgnoreCase))
                {
                    // Oil-water digital meter readings are also keyed by DigitalMeterID, but are
                    // kept in their own list, apart from the gas readings.
                    IEnumerable<DigitalMeterOilWaterReading> digMrRdnglst = _readingLevelInfo.MeterLists.DigitalMeterOilWaterReadings
                    .Where(a => (a.DigitalMeterID == SelectedStopObject.StopObjectID.Value
                        && (isInfrequent || (a.ReadingDate.Date <= startDate.Date) && (a.ReadingDate.Date >= endDate.Date))));
                    // Infrequent handling for oil-water readings follows the same steps.
                    if (isInfrequent == true)
                    {
                        if ((SelectedReadingType.NumOfReadings != null) && (SelectedReadingType.NumOfReadings != null))
                        {
                            IEnumerable<long> buttonAttrs = obtaroData.AllAttrs.Where(
                                x => x.EntityViewID == SelectedReadingType.EntityViewID && x.AttributeTypeName.ToLower().Equals("button")).Select(x => x.AttributeID.Value);
                            if (buttonAttrs.Count() > 0)
                            {
                                List<CallLog> evnts = GetEventCounts();
                                if (evnts != null && evnts.Count > 0)
                                {
                                    foreach (CallLog evnt in evnts.Where(x => x.AttributeID != null && buttonAttrs.Contains(x.AttributeID.Value) && x.TicketsCount != null && x.TicketsCount > 0))
                                    {
                                        // An existing oil-water reading on the event's calendar
                                        // day blocks generation.
                                        if ((digMrRdnglst.Any
                                            (x => x.ReadingDate.Date == evnt.ReadingDate.Value.Date)) == false)
                                        {

                                            var newRdng = (DigitalMeterOilWaterReading)GetNewReadingObject(evnt.ReadingDate.Value.Date, SelectedReadingType, SelectedStopObject, SelectedStopObject.StopID.Value, evnt.RouteID.Value, true);
                                            RouteUtils.FillDefaultValues(_readingLevelInfo, SelectedReadingType, obtaroData, newRdng);
                                            newRdng.IsCompleted = 1;
                                            // Stored in the oil-water source list so the deferred
                                            // query can return it.
                                            _readingLevelInfo.MeterLists.DigitalMeterOilWaterReadings.Add(newRdng);
                                        }

                                    }
                                }
                            }
                           
                            // The cap keeps the newest NumOfReadings oil-water readings.
                            digMrRdnglst = digMrRdnglst.OrderByDescending(x => x.ReadingDate).Take((int)SelectedReadingType.NumOfReadings);
                        }
                    }
                    foreach (DigitalMeterOilWaterReading rdng in digMrRdnglst)
                    {
                        FillColorCodes(rdng.ColorCodeDict, rdng.DataInputMethodID, null);
                        ObjReadings.MeterLists.DigitalMeterOilWaterReadings.Add(rdng);
                    }
                    // Date list from the shown oil-water readings, newest first.
                    WorkspaceRdngDateList = ObjReadings.MeterLists.DigitalMeterOilWaterReadings.OrderByDescending(x => x.ReadingDate).Select(y => y.ReadingDate.Date).ToList();
                    if (isInfrequent == false)
                    {
                        // Oil-water readings of this meter before endDate's day go to the outside
                        // set.
                        IEnumerable<DigitalMeterOilWaterReading> digmrRdng = _readingLevelInfo.MeterLists.DigitalMeterOilWaterReadings
                            .Where(a => ((a.DigitalMeterID.Equals(SelectedStopObject.StopObjectID.Value))
                                && (a.ReadingDate.Date < endDate.Date)));
                        if (digmrRdng != null && digmrRdng.Count() > 0)
                        {
                            foreach (var well in digmrRdng)
                            {
                                ObjReadingsOutsideRestoreWindow.MeterLists.DigitalMeterOilWaterReadings.Add(well);
                            }
                        }
                    }
                }
                else if (SelectedReadingType.EntityRealName.Equals(ReadingObjectType.OdoMeterReading.ToString(), StringComparison.CurrentCultureIgnoreCase))
                {
                    // Odometer readings are matched on MeterID, like LACT readings, with the same
                    // window rule.
                    IEnumerable<OdoMeterReading> odoRdnglist = _readingLevelInfo.MeterLists.OdoMeterReadings
                    .Where(a => (a.MeterID == SelectedStopObject.StopObjectID.Value
                        && (isInfrequent || (a.ReadingDate.Date <= startDate.Date) && (a.ReadingDate.Date >= endDate.Date))));
                    // Infrequent handling for odometer readings: generate readings from button
                    // events, then cap.
                    if (isInfrequent == true)
                    {
                        if ((SelectedReadingType.NumOfReadings != null) && (SelectedReadingType.NumOfReadings != null))
                        {
                            IEnumerable<long> buttonAttrs = obtaroData.AllAttrs.Where(
                                x => x.EntityViewID == SelectedReadingType.EntityViewID && x.AttributeTypeName.ToLower().Equals("button")).Select(x => x.AttributeID.Value);
                            if (buttonAttrs.Count() > 0)
                            {
                                List<CallLog> evnts = GetEventCounts();
                                if (evnts != null && evnts.Count > 0)
                                {
                                    foreach (CallLog evnt in evnts.Where(x => x.AttributeID != null && buttonAttrs.Contains(x.AttributeID.Value) && x.TicketsCount != null && x.TicketsCount > 0))
                                    {
                                        // An existing odometer reading on the event's calendar day
                                        // blocks generation.
                                        if ((odoRdnglist.Any
                                            (x => x.ReadingDate.Date == evnt.ReadingDate.Value.Date)) == false)
                                        {

                                            var newRdng = (OdoMeterReading)GetNewReadingObject(evnt.ReadingDate.Value.Date, SelectedReadingType, SelectedStopObject, SelectedStopObject.StopID.Value, evnt.RouteID.Value, true);
                                            RouteUtils.FillDefaultValues(_readingLevelInfo, SelectedReadingType, obtaroData, newRdng);
                                            newRdng.IsCompleted = 1;
                                            // Stored in the odometer source list so the deferred
                                            // query can return it.
                                            _readingLevelInfo.MeterLists.OdoMeterReadings.Add(newRdng);
                                        }

                                    }
                                }
                            }                            
                            // The cap keeps the newest NumOfReadings odometer readings.
                            odoRdnglist = odoRdnglist.OrderByDescending(x => x.ReadingDate).Take((int)SelectedReadingType.NumOfReadings);
                        }
                    }
                    foreach (OdoMeterReading rdng in odoRdnglist)
                    {
                        FillColorCodes(rdng.ColorCodeDict, rdng.DataInputMethodID, null);
                        ObjReadings.MeterLists.OdoMeterReadings.Add(rdng);
                    }
                    // Date list from the shown odometer readings, newest first.
                    WorkspaceRdngDateList = ObjReadings.MeterLists.OdoMeterReadings.OrderByDescending(x => x.ReadingDate).Select(y => y.ReadingDate.Date).ToList();
                    if (isInfrequent == false)
                    {
                        // Odometer readings of this meter before the window's first day, with no
                        // count limit.
                        IEnumerable<OdoMeterReading> odorRdng = _readingLevelInfo.MeterLists.OdoMeterReadings
                            .Where(a => ((a.MeterID.Equals(SelectedStopObject.StopObjectID.Value))
                                && (a.ReadingDate.Date < endDate.Date)));
                        if (odorRdng != null && odorRdng.Count() > 0)
                        {
                            foreach (var well in odorRdng)
                            {
                                ObjReadingsOutsideRestoreWindow.MeterLists.OdoMeterReadings.Add(well);
                            }
                        }
                    }
                }
            }
            else if (SelectedStopObject.StopObjectType.Equals(ObjectType.Equipment.ToString(), StringComparison.CurrentCultureIgnoreCase))
            {
                // Equipment objects are handled only when the reading type's EntityRealName is the
                // equipment name. Any other reading type leaves the workspace empty.
                if (SelectedReadingType.EntityRealName.Equals(ReadingObjectType.Equipment.ToString(), StringComparison.CurrentCultureIgnoreCase))
                {
                    // Filters by EquipmentID with the same window rule: all dates in infrequent
                    // mode, otherwise endDate's day through startDate's day.
                    IEnumerable<EquipmentReading> eqpRdngslist = _readingLevelInfo.EquipmentLists.EquipmentReadings
                    .Where(a => (a.EquipmentID == SelectedStopObject.StopObjectID.Value
                        && (isInfrequent || (a.ReadingDate.Date <= startDate.Date) && (a.ReadingDate.Date >= endDate.Date))));
                    // Infrequent handling for equipment readings follows the same steps as the
                    // other branches.
                    if (isInfrequent == true)
                    {
                        if ((SelectedReadingType.NumOfReadings != null) && (SelectedReadingType.NumOfReadings != null))
                        {
                            IEnumerable<long> buttonAttrs = obtaroData.AllAttrs.Where(
                                x => x.EntityViewID == SelectedReadingType.EntityViewID && x.AttributeTypeName.ToLower().Equals("button")).Select(x => x.AttributeID.Value);
                            if (buttonAttrs.Count() > 0)
                            {
                                List<CallLog> evnts = GetEventCounts();
                                if (evnts != null && evnts.Count > 0)
                                {
                                    foreach (CallLog evnt in evnts.Where(x => x.AttributeID != null && buttonAttrs.Contains(x.AttributeID.Value) && x.TicketsCount != null && x.TicketsCount > 0))
                                    {
                                        // An existing equipment reading on the event's calendar
                                        // day blocks generation.
                                        if ((eqpRdngslist.Any
                                            (x => x.ReadingDate.Date == evnt.ReadingDate.Value.Date)) == false)
                                        {

                                            var newRdng = (EquipmentReading)GetNewReadingObject(evnt.ReadingDate.Value.Date, SelectedReadingType, SelectedStopObject, SelectedStopObject.StopID.Value, evnt.RouteID.Value, true);
                                            RouteUtils.FillDefaultValues(_readingLevelInfo, SelectedReadingType, obtaroData, newRdng);
                                            newRdng.IsCompleted = 1;
                                            // Stored in the equipment source list so the deferred
                                            // query and the cap include it.
                                            _readingLevelInfo.EquipmentLists.EquipmentReadings.Add(newRdng);
                                        }
                                    }
                                }
                            }
                            // The cap keeps the newest NumOfReadings equipment readings.
                            eqpRdngslist = eqpRdngslist.OrderByDescending(x => x.ReadingDate).Take((int)SelectedReadingType.NumOfReadings);
                        }
                    }
                    // Each chosen equipment reading is passed to FillColorCodes before it is
                    // shown.
                    foreach (EquipmentReading rdng in eqpRdngslist)
                    {
                        FillColorCodes(rdng.ColorCodeDict, rdng.DataInputMethodID, null);
                        ObjReadings.EquipmentLists.EquipmentReadings.Add(rdng);
                    }
                    // Date list from the shown equipment readings, newest first, with duplicates
                    // kept.
                    WorkspaceRdngDateList = ObjReadings.EquipmentLists.EquipmentReadings.OrderByDescending(x => x.ReadingDate).Select(y => y.ReadingDate.Date).ToList();
                    if (isInfrequent == false)
                    {
                        // Equipment readings before endDate's day are gathered for the outside set
                        // in normal mode only.
                        IEnumerable<EquipmentReading> eqpRdng = _readingLevelInfo.EquipmentLists.EquipmentReadings
                            .Where(a => ((a.EquipmentID.Equals(SelectedStopObject.StopObjectID.Value))
                                && (a.ReadingDate.Date < endDate.Date)));
                        if (eqpRdng != null && eqpRdng.Count() > 0)
                        {
                            foreach (var well in eqpRdng)
                            {
                                ObjReadingsOutsideRestoreWindow.EquipmentLists.EquipmentReadings.Add(well);
                            }
                        }
                    }
                }
            }
        }
    }
}
