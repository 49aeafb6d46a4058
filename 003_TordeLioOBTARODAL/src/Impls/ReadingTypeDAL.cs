/*
 * Reads and writes ReadingType rows through the Entity Framework context mainEntities, and reports
 * on readings held by the other reading DALs. Every method opens its own context in a using block
 * and disposes it before returning, so entities returned from queries are no longer tracked. The
 * count methods and GetNotReadyForSyncRecordCount create one DAL per reading category, call its
 * GetMany with the caller's RequestContext, and either sum the result sizes or turn each row into
 * a route/stop breadcrumb entry. The flag methods mark reading types as opened from a parent's
 * button or as well readings or well tests. SetWellReadingTypeFlag skips types already flagged as
 * children, so SetFlagForChildReadingTypes must run before it.
 */
using TordeLio.OBTARO.DataEntities;
using TordeLio.OBTARO.Model.Model;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.Entity.Migrations;
using TordeLio.OBTARO.Common.Requests;
using TordeLio.OBTARO.Common.Utils;
using System.Data.Entity;

namespace TordeLio.OBTARO.DAL.Impls
{
    /// <summary>
    /// Stateless implementation of IReadingTypeManagementDAL: it has no fields, and each call
    /// builds its own context and helper DAL instances.
    /// </summary>
    public class ReadingTypeDAL : Interfaces.IReadingTypeManagementDAL
    {
        /// <summary>
        /// Inserts the given reading types only when the ReadingType table is empty. Returns the
        /// same sequence when at least one row was written. Returns null when the table already has
        /// rows, when objs is empty, or when nothing was saved.
        /// </summary>
        public IEnumerable<DataEntities.ReadingType> Create(IEnumerable<DataEntities.ReadingType> objs)
        {
            IEnumerable<DataEntities.ReadingType> outputObj = null;

            using (var context = new mainEntities())
            {
                // All rows are loaded untracked and counted in memory; a count of zero is what
                // allows the insert. Any existing row makes the method skip all inserts and return
                // null.
                if(context.ReadingType.AsNoTracking().AsQueryable().ToList().Count == 0)
                {
                    // objs is copied to a list first, so a lazily built sequence is enumerated
                    // once for adding. It is enumerated again only if the caller reads the
                    // returned value.
                    foreach (var item in objs.ToList())
                    {
                        context.ReadingType.Add(item);                        
                    }
                    // SaveChanges returns the number of rows written. Zero, for example when objs
                    // is empty, leaves outputObj null.
                    if (context.SaveChanges() > 0)
                        outputObj = objs;                                        
                }
            }

            return outputObj;
        }

        /// <summary>
        /// Overwrites existing rows with the given detached entities and returns them when at least
        /// one row changed. Returns null when nothing was affected, including for an empty objs.
        /// </summary>
        public IEnumerable<DataEntities.ReadingType> Update(IEnumerable<DataEntities.ReadingType> objs)
        {
            IEnumerable<DataEntities.ReadingType> outputObj = null;

            using (var context = new mainEntities())
            {
                foreach (var item in objs)
                {
                    // Attach starts tracking the item as unchanged. Marking it Modified afterwards
                    // makes SaveChanges write every mapped column, not just the changed ones. If
                    // two items share a key, Attach throws, because one context can track only one
                    // instance per key.
                    context.ReadingType.Attach(item);
                    context.Entry(item).State = System.Data.Entity.EntityState.Modified;
                }
                // A row count of zero makes the method return null, so callers cannot tell an
                // empty input apart from a failed match.
                if (context.SaveChanges() > 0)
                    outputObj = objs;                
            }

            return outputObj;
        }

        /// <summary>
        /// Deletes reading types whose EntityID matches each given ID. IDs that match no row are
        /// skipped.
        /// </summary>
        public int Delete(IEnumerable<int> lIDs)
        {
            int outputCount = 0;

            using (var context = new mainEntities())
            {
                foreach (var curID in lIDs)
                {
                    // The int ID is widened to long to compare with EntityID. SingleOrDefault
                    // throws if two rows share the same EntityID, and returns null when none
                    // match.
                    var delObj = context.ReadingType.SingleOrDefault(p => p.EntityID.Value.Equals((long)curID));
                    if(delObj != null)
                    {
                        context.ReadingType.Remove(delObj);
                        // Each removal is saved immediately, so rows removed before a later
                        // exception stay deleted. outputCount keeps the value returned by the most
                        // recent save and stays 0 if no ID matched.
                        outputCount = context.SaveChanges();
                    }
                }
            }

            return outputCount;
        }

        /// <summary>
        /// Adds up the rows returned by GetMany for 14 reading DALs: well, well test, equipment,
        /// both digital meter kinds, LACT meter and ticket, three tank kinds, run tickets, custom,
        /// odometer and downtime events. Every list is fully materialised just to take its Count.
        /// </summary>
        public object GetUnSyncedRecordCount(RequestContext ctx)
        {
            object response = new object();

            Interfaces.IWell_WellReadingDAL wellMgmtDAL = new WellReadingObjectDAL();
            var wellObjs = wellMgmtDAL.GetMany(ctx).ToList().Count;

            Interfaces.IWell_WellTestReadingDAL wellTestMgmtDAL = new WellTestObjectDAL();
            var wellTestobjs = wellTestMgmtDAL.GetMany(ctx).ToList().Count;

            Interfaces.IEquipmentReadingManagementDAL equipmentyMgmtDAL = new EquipmentReadingObjectDAL();
            var equipmentObjs = equipmentyMgmtDAL.GetMany(ctx).ToList().Count;

            Interfaces.IMeter_DigitalMeterGasReadingDAL dmgasMgmtDAL = new DigitalMeterGasReadingDAL();
            var dmgasObjs = dmgasMgmtDAL.GetMany(ctx).ToList().Count;

            Interfaces.IMeter_DigitalMeterOilWaterReadingDAL dmoilMgmtDAL = new DigitalMeterOilWaterReadingDAL();
            var dmoilObjs = dmoilMgmtDAL.GetMany(ctx).ToList().Count;

            Interfaces.IMeter_LactMeterReadingDAL lactMgmtDAL = new LACTMeterReadingDAL();
            var lactObjs = lactMgmtDAL.GetMany(ctx).ToList().Count;

            Interfaces.IMeter_LactTicketReadingDAL lactTiketMgmtDAL = new MeterLACTTicketReadingDAL();
            var lactTicketobjs = lactTiketMgmtDAL.GetMany(ctx).ToList().Count;


            Interfaces.ITank_DualPhaseOilWaterTankReadingDAL dualMgmtDAL = new DualPhaseOilWaterTankReadingDAL();
            var dualObjs = dualMgmtDAL.GetMany(ctx).ToList().Count;

            Interfaces.ITank_SinglePhaseOilTankReadingDAL singleOilMgmtDAL = new SinglePhaseOilTankObjectDAL();
            var singleOilObjs = singleOilMgmtDAL.GetMany(ctx).ToList().Count;

            Interfaces.ITank_SinglePhaseWaterTankReadingDAL singleWaterMgmtDAL = new SinglePhaseWaterTankObjectDAL();
            var singleWaterObjs = singleWaterMgmtDAL.GetMany(ctx).ToList().Count;

            Interfaces.ITank_RunTicketReadingDAL runTicketmgmtDAL = new RunTicketDAL();
            var runTicketObjs = runTicketmgmtDAL.GetMany(ctx).ToList().Count;


            Interfaces.ICustomReadingsManagementDAL cdrMgmtDAL = new CustomReadingObjectDAL();
            var cdrObjs = cdrMgmtDAL.GetMany(ctx).ToList().Count;

            Interfaces.IMeter_OdoMeterReadingDAL odoMgmtDAL = new OdoMeterReadingDAL();
            var odoObjs = odoMgmtDAL.GetMany(ctx).ToList().Count;

            Interfaces.IWell_DownTimeEventDAL downTimeMgmtDAL = new DownTimeEventDAL();
            var downtimeObjs = downTimeMgmtDAL.GetMany(ctx).ToList().Count;

            // The int sum is boxed into the object result, which replaces the placeholder object
            // created at the start. For example, 3 well readings, 2 run tickets and nothing else
            // give 5.
            response = wellObjs + wellTestobjs + equipmentObjs + dmgasObjs + dmoilObjs + dualObjs + singleOilObjs + singleWaterObjs + odoObjs + cdrObjs + lactObjs + lactTicketobjs + runTicketObjs + downtimeObjs;

            return response;

        }

        /// <summary>
        /// Sums the rows that GetMany returns from the ticket image DAL and the object image DAL
        /// for ctx, and returns the int boxed as object.
        /// </summary>
        public object GetUnSyncedImageCount(RequestContext ctx)
        {

            object response = new object();

            Interfaces.ITicketImagePointerDAL ticketMgmtDAL = new TicketImagePointerDAL();
            var ticketObjs = ticketMgmtDAL.GetMany(ctx).ToList().Count;

            Interfaces.IObjectImagePointerDAL readingMgmtDAL = new ObjectImagePointerDAL();
            var readingbjs = readingMgmtDAL.GetMany(ctx).ToList().Count;

            response = ticketObjs + readingbjs;

            return response;

        }

        /// <summary>
        /// Builds one UnsyncedReadingDetails group per reading category that has rows in GetMany
        /// for ctx. Each group lists every row with its route, stop and stop object names, reading
        /// date, object ID and type. Categories with no rows add no group, so the result is empty
        /// when every category is empty. Downtime events are counted by GetUnSyncedRecordCount but
        /// are not listed here.
        /// </summary>
        public List<UnsyncedReadingDetails> GetNotReadyForSyncRecordCount(RequestContext ctx)
        {
            // Active reading types are loaded once up front. GetReadingTypeName looks up custom
            // reading names in this list instead of querying the database for each row.
            IEnumerable<DataEntities.ReadingType> allReadingTypes = GetAllReadingTypes();

            List<UnsyncedReadingDetails> nonSyncedData = new List<UnsyncedReadingDetails>();

            // One StopObjectDAL serves every breadcrumb lookup below. GetRouteStopObjInfo receives
            // the object's ID and a type string: "Well", "Tank", "Equipment", "Meter", or the enum
            // name for custom readings.
            Interfaces.IStopObjectManagementDAL stopObjDAL = new StopObjectDAL();

            #region "Well Readings"
            Interfaces.IWell_WellReadingDAL wellMgmtDAL = new WellReadingObjectDAL();
            List<WellReading> wellObjs = wellMgmtDAL.GetMany(ctx).ToList();
            // The group is added only when at least one row exists, which keeps empty categories
            // out of the result.
            if (wellObjs.Count > 0)
            {
                var wellrdngs = new List<UnsyncedRecordDetails>();
                foreach (var reading in wellObjs)
                {
                    // WellID.Value and ReadingDate.Value throw if either is null. A null
                    // breadcrumb is tolerated: the route, stop and object names become empty
                    // strings. Item1, Item2 and Item3 map to route, stop and stop object names in
                    // that order.
                    var wellBreadCrumb = stopObjDAL.GetRouteStopObjInfo(reading.WellID.Value, "Well");

                    wellrdngs.Add(new UnsyncedRecordDetails
                    {
                        RouteName = wellBreadCrumb != null ? wellBreadCrumb.Item1 : string.Empty,
                        StopName = wellBreadCrumb != null ? wellBreadCrumb.Item2 : string.Empty,
                        StopObjectName = wellBreadCrumb != null ? wellBreadCrumb.Item3 : string.Empty,
                        ReadingDate = reading.ReadingDate.Value.ToString(),
                        Details = "WellReading",
                        StopObjectID = reading.WellID.Value,
                        ObjectType = "Well"
                    });
                }

                // ReadingType holds the enum member name as a string, and BadRecords holds the
                // per-row details built above.
                nonSyncedData.Add(new UnsyncedReadingDetails { ReadingType = Common.Utils.Enumerations.ReadingObjectType.Well_WellReading.ToString(), BadRecords = wellrdngs });

            }
            #endregion
            #region "Tank Tickets"
            Interfaces.ITank_RunTicketReadingDAL runTicketMgmtDAL = new RunTicketDAL();
            List<TankRunTicket> runticktObjs = runTicketMgmtDAL.GetMany(ctx).ToList();
            if (runticktObjs.Count > 0)
            {
                var runtikrdngs = new List<UnsyncedRecordDetails>();
                foreach (var runTicket in runticktObjs)
                {
                    var runTiktBreadCrumb = stopObjDAL.GetRouteStopObjInfo(runTicket.TankID, "Tank");

                    // Run tickets are located by TankID. The date comes from TicketDate with .Date
                    // applied, so the time part prints as midnight, unlike the other groups, which
                    // keep the full timestamp.
                    runtikrdngs.Add(new UnsyncedRecordDetails
                    {
                        RouteName = runTiktBreadCrumb != null ? runTiktBreadCrumb.Item1 : string.Empty,
                        StopName = runTiktBreadCrumb != null ? runTiktBreadCrumb.Item2 : string.Empty,
                        StopObjectName = runTiktBreadCrumb != null ? runTiktBreadCrumb.Item3 : string.Empty,
                        ReadingDate = runTicket.TicketDate.Value.Date.ToString(),
                        StopObjectID = runTicket.TankID,
                        ObjectType = "Tank",
                        Details = "TankRunTicket"
                    });
                }

                nonSyncedData.Add(new UnsyncedReadingDetails { ReadingType = Common.Utils.Enumerations.ReadingObjectType.Tank_RunTicketReading.ToString(), BadRecords = runtikrdngs });

            }
            #endregion
            #region "WellTest Readings"
            Interfaces.IWell_WellTestReadingDAL wellTestDAL = new WellTestObjectDAL();
            List<WellTest> wellTestObjs = wellTestDAL.GetMany(ctx).ToList();
            if (wellTestObjs.Count > 0)
            {
                var wellTestr = new List<UnsyncedRecordDetails>();
                foreach (var reading in wellTestObjs)
                {
                    // Well tests use the same well lookup as well readings, but their date comes
                    // from RecordDate.
                    var wellTestBreadCrumb = stopObjDAL.GetRouteStopObjInfo(reading.WellID.Value, "Well");

                    wellTestr.Add(new UnsyncedRecordDetails
                    {
                        RouteName = wellTestBreadCrumb != null ? wellTestBreadCrumb.Item1 : string.Empty,
                        StopName = wellTestBreadCrumb != null ? wellTestBreadCrumb.Item2 : string.Empty,
                        StopObjectName = wellTestBreadCrumb != null ? wellTestBreadCrumb.Item3 : string.Empty,
                        ReadingDate = reading.RecordDate.Value.ToString(),
                        StopObjectID = reading.WellID.Value,
                        ObjectType = "Well",
                        Details = "WellTestReading"
                    });
                }

                nonSyncedData.Add(new UnsyncedReadingDetails { ReadingType = Common.Utils.Enumerations.ReadingObjectType.WellTestReading.ToString(), BadRecords = wellTestr });

            }
            #endregion
            #region "Equipment Reading"
            Interfaces.IEquipmentReadingManagementDAL eqMgmtDAL = new EquipmentReadingObjectDAL();
            var equipmentObjs = eqMgmtDAL.GetMany(ctx).ToList();
            if (equipmentObjs.Count > 0)
            {
                var equipmentrdngs = new List<UnsyncedRecordDetails>();
                foreach (var equipmentReading in equipmentObjs)
                {
                    // Equipment readings are located by EquipmentID under the "Equipment" type
                    // string.
                    var equipmentBreadCrumb = stopObjDAL.GetRouteStopObjInfo(equipmentReading.EquipmentID, "Equipment");

                    equipmentrdngs.Add(new UnsyncedRecordDetails
                    {
                        RouteName = equipmentBreadCrumb != null ? equipmentBreadCrumb.Item1 : string.Empty,
                        StopName = equipmentBreadCrumb != null ? equipmentBreadCrumb.Item2 : string.Empty,
                        StopObjectName = equipmentBreadCrumb != null ? equipmentBreadCrumb.Item3 : string.Empty,
                        ReadingDate = equipmentReading.ReadingDate.ToString(),
                        StopObjectID = equipmentReading.EquipmentID,
                        ObjectType = "Equipment",
                        Details = "EquipmentReading"
                    });
                }

                nonSyncedData.Add(new UnsyncedReadingDetails { ReadingType = Common.Utils.Enumerations.ReadingObjectType.Equipment.ToString(), BadRecords = equipmentrdngs });

            }
            #endregion
            #region "Meter DM Gas"
            Interfaces.IMeter_DigitalMeterGasReadingDAL dmGasReadingDAL = new DigitalMeterGasReadingDAL();
            var dmGasObjs = dmGasReadingDAL.GetMany(ctx).ToList();
            if (dmGasObjs.Count > 0)
            {
                var dmGasrdngs = new List<UnsyncedRecordDetails>();
                foreach (var dmreading in dmGasObjs)
                {
                    // Both digital meter kinds and the odometer and LACT groups below are located
                    // by a meter ID under the "Meter" type string.
                    var dmBreadCrumb = stopObjDAL.GetRouteStopObjInfo(dmreading.DigitalMeterID, "Meter");

                    dmGasrdngs.Add(new UnsyncedRecordDetails
                    {
                        RouteName = dmBreadCrumb != null ? dmBreadCrumb.Item1 : string.Empty,
                        StopName = dmBreadCrumb != null ? dmBreadCrumb.Item2 : string.Empty,
                        StopObjectName = dmBreadCrumb != null ? dmBreadCrumb.Item3 : string.Empty,
                        ReadingDate = dmreading.ReadingDate.ToString(),
                        StopObjectID = dmreading.DigitalMeterID,
                        ObjectType = "Meter",
                        Details = "DigitalMeterGASReading"
                    });
                }

                nonSyncedData.Add(new UnsyncedReadingDetails { ReadingType = Common.Utils.Enumerations.ReadingObjectType.Meter_DMGasReading.ToString(), BadRecords = dmGasrdngs });

            }
            #endregion
            #region "Meter DM OilWater"
            Interfaces.IMeter_DigitalMeterOilWaterReadingDAL dmOilReadingDAL = new DigitalMeterOilWaterReadingDAL();
            var dmOilWaterObjs = dmOilReadingDAL.GetMany(ctx).ToList();
            if (dmOilWaterObjs.Count > 0)
            {
                var dmOilWaterrdngs = new List<UnsyncedRecordDetails>();
                foreach (var dmOilWaterReading in dmOilWaterObjs)
                {
                    var dmOilWaterBreadCrumb = stopObjDAL.GetRouteStopObjInfo(dmOilWaterReading.DigitalMeterID, "Meter");

                    dmOilWaterrdngs.Add(new UnsyncedRecordDetails
                    {
                        RouteName = dmOilWaterBreadCrumb != null ? dmOilWaterBreadCrumb.Item1 : string.Empty,
                        StopName = dmOilWaterBreadCrumb != null ? dmOilWaterBreadCrumb.Item2 : string.Empty,
                        StopObjectName = dmOilWaterBreadCrumb != null ? dmOilWaterBreadCrumb.Item3 : string.Empty,
                        ReadingDate = dmOilWaterReading.ReadingDate.ToString(),
                        StopObjectID = dmOilWaterReading.DigitalMeterID,
                        ObjectType = "Meter",
                        Details = "DigitalMeterOilWaterReading"
                    });
                }

                nonSyncedData.Add(new UnsyncedReadingDetails { ReadingType = Common.Utils.Enumerations.ReadingObjectType.Meter_DMOilReading.ToString(), BadRecords = dmOilWaterrdngs });

            }
            #endregion
            #region "Tank Dual Water"
            Interfaces.ITank_DualPhaseOilWaterTankReadingDAL dualPhaseReadingDAL = new DualPhaseOilWaterTankReadingDAL();
            var dualPhaseObjs = dualPhaseReadingDAL.GetMany(ctx).ToList();
            if (dualPhaseObjs.Count > 0)
            {
                var dualPhaserdngs = new List<UnsyncedRecordDetails>();
                foreach (var dualPahseReading in dualPhaseObjs)
                {
                    // Dual-phase and both single-phase tank readings are located by TankID under
                    // "Tank", and use ReadingDate.
                    var dualPahseBreadCrumb = stopObjDAL.GetRouteStopObjInfo(dualPahseReading.TankID, "Tank");

                    dualPhaserdngs.Add(new UnsyncedRecordDetails
                    {
                        RouteName = dualPahseBreadCrumb != null ? dualPahseBreadCrumb.Item1 : string.Empty,
                        StopName = dualPahseBreadCrumb != null ? dualPahseBreadCrumb.Item2 : string.Empty,
                        StopObjectName = dualPahseBreadCrumb != null ? dualPahseBreadCrumb.Item3 : string.Empty,
                        ReadingDate = dualPahseReading.ReadingDate.ToString(),
                        StopObjectID = dualPahseReading.TankID,
                        ObjectType = "Tank",
                        Details = "DualPhaseOilWaterTankReading"
                    });
                }
                nonSyncedData.Add(new UnsyncedReadingDetails { ReadingType = Common.Utils.Enumerations.ReadingObjectType.Tank_DualPhaseReading.ToString(), BadRecords = dualPhaserdngs });

            }
            #endregion
            #region "Tank Single OiL"
            Interfaces.ITank_SinglePhaseOilTankReadingDAL singlePhaseOilReadingDAL = new SinglePhaseOilTankObjectDAL();
            var singlePhaseOilObjs = singlePhaseOilReadingDAL.GetMany(ctx).ToList();
            if (singlePhaseOilObjs.Count > 0)
            {
                var singlePhaseOilrdngs = new List<UnsyncedRecordDetails>();
                foreach (var singlephaseOilReading in singlePhaseOilObjs)
                {
                    var singlephaseOilBreadCrumb = stopObjDAL.GetRouteStopObjInfo(singlephaseOilReading.TankID, "Tank");

                    singlePhaseOilrdngs.Add(new UnsyncedRecordDetails
                    {
                        RouteName = singlephaseOilBreadCrumb != null ? singlephaseOilBreadCrumb.Item1 : string.Empty,
                        StopName = singlephaseOilBreadCrumb != null ? singlephaseOilBreadCrumb.Item2 : string.Empty,
                        StopObjectName = singlephaseOilBreadCrumb != null ? singlephaseOilBreadCrumb.Item3 : string.Empty,
                        ReadingDate = singlephaseOilReading.ReadingDate.ToString(),
                        StopObjectID = singlephaseOilReading.TankID,
                        ObjectType = "Tank",
                        Details = "SinglePhaseOilTankReading"
                    });
                }
                nonSyncedData.Add(new UnsyncedReadingDetails { ReadingType = Common.Utils.Enumerations.ReadingObjectType.Tank_SinglePhaseReading.ToString(), BadRecords = singlePhaseOilrdngs });

            }
            #endregion
            #region "Tank Single Water"
            Interfaces.ITank_SinglePhaseWaterTankReadingDAL singlePhaseWaterReadingDAL = new SinglePhaseWaterTankObjectDAL();
            var singlePhaseWaterObjs = singlePhaseWaterReadingDAL.GetMany(ctx).ToList();
            if (singlePhaseWaterObjs.Count > 0)
            {
                var singlePhaseWaterrdngs = new List<UnsyncedRecordDetails>();
                foreach (var singlephaseWaterReading in singlePhaseWaterObjs)
                {
                    var singlephaseWaterBreadCrumb = stopObjDAL.GetRouteStopObjInfo(singlephaseWaterReading.TankID, "Tank");

                    singlePhaseWaterrdngs.Add(new UnsyncedRecordDetails
                    {
                        RouteName = singlephaseWaterBreadCrumb != null ? singlephaseWaterBreadCrumb.Item1 : string.Empty,
                        StopName = singlephaseWaterBreadCrumb != null ? singlephaseWaterBreadCrumb.Item2 : string.Empty,
                        StopObjectName = singlephaseWaterBreadCrumb != null ? singlephaseWaterBreadCrumb.Item3 : string.Empty,
                        ReadingDate = singlephaseWaterReading.ReadingDate.ToString(),
                        StopObjectID = singlephaseWaterReading.TankID,
                        ObjectType = "Tank",
                        Details = "SinglePhase WaterTankReading"
                    });
                }
                nonSyncedData.Add(new UnsyncedReadingDetails { ReadingType = Common.Utils.Enumerations.ReadingObjectType.Tank_SinglePhaseWaterReading.ToString(), BadRecords = singlePhaseWaterrdngs });

            }
            #endregion
            #region "Odo Meter Reading"
            Interfaces.IMeter_OdoMeterReadingDAL odoReadingDAL = new OdoMeterReadingDAL();
            var odoObjs = odoReadingDAL.GetMany(ctx).ToList();
            if (odoObjs.Count > 0)
            {
                var odorngs = new List<UnsyncedRecordDetails>();
                foreach (var odoReading in odoObjs)
                {
                    // Odometer readings use MeterID rather than DigitalMeterID.
                    var odorBreadCrumb = stopObjDAL.GetRouteStopObjInfo(odoReading.MeterID, "Meter");

                    odorngs.Add(new UnsyncedRecordDetails
                    {
                        RouteName = odorBreadCrumb != null ? odorBreadCrumb.Item1 : string.Empty,
                        StopName = odorBreadCrumb != null ? odorBreadCrumb.Item2 : string.Empty,
                        StopObjectName = odorBreadCrumb != null ? odorBreadCrumb.Item3 : string.Empty,
                        ReadingDate = odoReading.ReadingDate.ToString(),
                        StopObjectID = odoReading.MeterID,
                        ObjectType = "Meter",
                        Details = "Odometer Reading"
                    });
                }
                nonSyncedData.Add(new UnsyncedReadingDetails { ReadingType = Common.Utils.Enumerations.ReadingObjectType.Meter_OdoReading.ToString(), BadRecords = odorngs });

            }
            #endregion
            #region "Custom Readings"
            Interfaces.ICustomReadingsManagementDAL customReadingDAL = new CustomReadingObjectDAL();
            var customReadingObjs = customReadingDAL.GetMany(ctx).ToList();
            if (customReadingObjs.Count > 0)
            {
                var customReadingrdngs = new List<UnsyncedRecordDetails>();
                foreach (var customReading in customReadingObjs)
                {
                    // objTypePart stays an empty string if the cast below throws. The breadcrumb
                    // lookup then still runs with that empty type string.
                    var objTypePart = "";

                    try
                    {
                        // The numeric ObjectTypeID is cast to the ObjectType enum and its name is
                        // used as the lookup type, because a custom reading can belong to any kind
                        // of stop object.
                        objTypePart = ((Common.Utils.Enumerations.ObjectType)customReading.ObjectTypeID).ToString();
                    }
                    catch (Exception)
                    {
                        // The failure is logged as an error with the reading's ReadingID, and
                        // processing continues. ReadingID.Value itself throws if ReadingID is
                        // null.
                        Logger.Log("Custom reading doesnt have a objecttypeid " + customReading.ReadingID.Value.ToString(), System.Diagnostics.EventLogEntryType.Error);
                    }

                    // StopObjectID identifies the well, meter, tank or equipment that owns the
                    // custom reading.
                    var customReadingBreadCrumb = stopObjDAL.GetRouteStopObjInfo(customReading.StopObjectID, objTypePart);

                    // Details shows the owning reading type's real name, or an empty string if no
                    // active type matches. ObjectType maps 1 to Well, 2 to Meter and 3 to Tank;
                    // any other value, such as 5, falls through to Equipment.
                    customReadingrdngs.Add(new UnsyncedRecordDetails
                    {
                        RouteName = customReadingBreadCrumb != null ? customReadingBreadCrumb.Item1 : string.Empty,
                        StopName = customReadingBreadCrumb != null ? customReadingBreadCrumb.Item2 : string.Empty,
                        StopObjectName = customReadingBreadCrumb != null ? customReadingBreadCrumb.Item3 : string.Empty,
                        ReadingDate = customReading.ReadingDate.ToString(),
                        Details = GetReadingTypeName(allReadingTypes, customReading.ReadingEntityID),
                        ObjectType = customReading.ObjectTypeID == 1L
                                    ? "Well" : customReading.ObjectTypeID == 2L
                                        ? "Meter" : customReading.ObjectTypeID == 3L
                                            ? "Tank" : "Equipment",
                        StopObjectID = customReading.StopObjectID,
                    });
                }
                // All custom readings share one group, whatever reading type each belongs to.
                nonSyncedData.Add(new UnsyncedReadingDetails { ReadingType = Common.Utils.Enumerations.ReadingObjectType.CustomReading.ToString(), BadRecords = customReadingrdngs });

            }
            #endregion

            #region "LACT Meter Readings"
            Interfaces.IMeter_LactMeterReadingDAL lactMeterReadingDAL = new LACTMeterReadingDAL();
            var lactMeterObjs = lactMeterReadingDAL.GetMany(ctx).ToList();
            if (lactMeterObjs.Count > 0)
            {
                var lactMeterrdngs = new List<UnsyncedRecordDetails>();
                foreach (var lactMeter in lactMeterObjs)
                {
                    // LACT meter readings are located by MeterID under "Meter", using the
                    // nullable-free ReadingDate as written.
                    var lactMeterBreadCrumb = stopObjDAL.GetRouteStopObjInfo(lactMeter.MeterID, "Meter");

                    lactMeterrdngs.Add(new UnsyncedRecordDetails
                    {
                        RouteName = lactMeterBreadCrumb != null ? lactMeterBreadCrumb.Item1 : string.Empty,
                        StopName = lactMeterBreadCrumb != null ? lactMeterBreadCrumb.Item2 : string.Empty,
                        StopObjectName = lactMeterBreadCrumb != null ? lactMeterBreadCrumb.Item3 : string.Empty,
                        ReadingDate = lactMeter.ReadingDate.ToString(),
                        StopObjectID = lactMeter.MeterID,
                        ObjectType = "Meter",
                        Details = "LACT MeterReading"
                    });
                }
                nonSyncedData.Add(new UnsyncedReadingDetails { ReadingType = Common.Utils.Enumerations.ReadingObjectType.Meter_LactMeterReading.ToString(), BadRecords = lactMeterrdngs });

            }
            #endregion
            #region "LACT Meter Tickets"
            Interfaces.IMeter_LactTicketReadingDAL lactTicketReadingDAL = new MeterLACTTicketReadingDAL();
            var lactTicketObjs = lactTicketReadingDAL.GetMany(ctx).ToList();
            if (lactTicketObjs.Count > 0)
            {
                var lactTicketrdngs = new List<UnsyncedRecordDetails>();
                foreach (var lactTicket in lactTicketObjs)
                {
                    // LACT tickets take their date from TicketDate.Value with the time kept, which
                    // throws if TicketDate is null.
                    var lactTicketBreadCrumb = stopObjDAL.GetRouteStopObjInfo(lactTicket.MeterID, "Meter");

                    lactTicketrdngs.Add(new UnsyncedRecordDetails
                    {
                        RouteName = lactTicketBreadCrumb != null ? lactTicketBreadCrumb.Item1 : string.Empty,
                        StopName = lactTicketBreadCrumb != null ? lactTicketBreadCrumb.Item2 : string.Empty,
                        StopObjectName = lactTicketBreadCrumb != null ? lactTicketBreadCrumb.Item3 : string.Empty,
                        ReadingDate = lactTicket.TicketDate.Value.ToString(),
                        StopObjectID = lactTicket.MeterID,
                        ObjectType = "Meter",
                        Details = "Meter LACT Ticket"
                    });
                }
                nonSyncedData.Add(new UnsyncedReadingDetails { ReadingType = Common.Utils.Enumerations.ReadingObjectType.Meter_LactTicketReading.ToString(), BadRecords = lactTicketrdngs });

            }
            #endregion
            // Groups come out in a fixed order: well, run ticket, well test, equipment, the two
            // digital meter kinds, the three tank kinds, odometer, custom, LACT meter and LACT
            // ticket.
            return nonSyncedData;
        }

        /// <summary>
        /// Returns the EntityRealName of the first type in allRdngTypes whose EntityID equals
        /// readingEntityID. When no type matches, First throws and the catch returns an empty
        /// string. A type with a null EntityID ahead of the match also throws on .Value and ends
        /// the same way.
        /// </summary>
        private string GetReadingTypeName(IEnumerable<DataEntities.ReadingType> allRdngTypes, Int64 readingEntityID)
        {
            try
            {
                return allRdngTypes.First(x => x.EntityID.Value.Equals(readingEntityID)).EntityRealName;
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Returns the active reading type whose EntityID equals reqCxt.ReadingTypeID, or null if
        /// none matches. ReadingTypeID must have a value.
        /// </summary>
        public DataEntities.ReadingType GetReadingTypeByID(RequestContext reqCxt)
        {
            DataEntities.ReadingType outputObj = null;

            using (var context = new mainEntities())
            {
                // Only rows with IsActive equal to 1 are treated as active. The query runs inside
                // the using block, so the entity is loaded before the context is disposed.
                outputObj = (from m in context.ReadingType
                             where m.EntityID.Value.Equals(reqCxt.ReadingTypeID.Value) && m.IsActive.Value.Equals(1L)
                             select m).FirstOrDefault();
            }

            return outputObj;
        }

        /// <summary>
        /// Returns every active reading type, where IsActive is 1, as a materialised list with
        /// duplicates removed.
        /// </summary>
        public IEnumerable<DataEntities.ReadingType> GetAllReadingTypes()
        {
            IEnumerable<DataEntities.ReadingType> outputObj = null;

            using (var context = new mainEntities())
            {
                // ToList runs the query before the context is disposed. Returning the bare query
                // would fail on first enumeration, because the context would already be gone.
                outputObj = (from m in context.ReadingType
                             where m.IsActive.Value == 1
                             select m).Distinct().ToList();
            }

            return outputObj;
        }

        /// <summary>
        /// A child reading type is opened from a button of its parent: the parent's attribute has
        /// a picklist whose metadata code is the child's display name (the same link
        /// SetFlagForChildReadingTypes follows). Returns the active parents of the given types.
        /// </summary>
        public IEnumerable<DataEntities.ReadingType> GetParentReadingTypes(IEnumerable<DataEntities.ReadingType> objs)
        {
            // Null display names are dropped and duplicates removed. The list is passed to the
            // query, so Contains can become an SQL IN test. An empty objs gives no names and
            // therefore an empty result.
            List<string> childNames = objs.Select(x => x.EntityDisplayName).Where(x => x != null).Distinct().ToList();
            using (var context = new mainEntities())
            {
                // The join runs from each attribute to the metadata rows of its picklist, and then
                // to the reading type that owns the attribute. Distinct collapses a parent that
                // links to several children, or through several attributes, into one row.
                return (from a in context.AttributeInfo
                        join m in context.MetaData on a.PicklistOptionSetID equals m.MetaDataList
                        join r in context.ReadingType on a.ReadingTypeID equals r.EntityID
                        where childNames.Contains(m.Code) && r.IsActive.Value == 1
                        select r).Distinct().ToList();
            }
        }

        /// <summary>
        /// Sets IsChildViaButton to 1 on every reading type whose display name equals the Code of a
        /// metadata row in some attribute's picklist. Any exception is swallowed, so a failure
        /// leaves the flags unchanged and gives the caller no signal.
        /// </summary>
        public void SetFlagForChildReadingTypes()
        {
            try
            {
                using (var context = new mainEntities())
                {
                    // Unlike GetParentReadingTypes, this query has no IsActive filter, so inactive
                    // child types are flagged too.
                    var query = from a in context.AttributeInfo
                                join m in context.MetaData
                                on a.PicklistOptionSetID equals m.MetaDataList
                                join r in context.ReadingType
                                on m.Code equals r.EntityDisplayName
                                select r;

                    // Count runs the query once only to decide whether anything needs saving. The
                    // foreach below runs it a second time, this time as tracked entities.
                    var childrdngs = query.Count();

                    if (childrdngs > 0)
                    {
                        // A type reachable through several attributes appears more than once.
                        // Tracking resolves every repeat to the same instance, so the flag is
                        // simply set again.
                        foreach (var curChild in query)
                        {
                            curChild.IsChildViaButton = 1;
                        }

                        // One SaveChanges writes all the flags together, after the loop has
                        // finished enumerating the query.
                        context.SaveChanges();
                    }                    
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Sets TypeName to 'WR' for well readings and to 'WT' for well tests using raw SQL.
        /// Exceptions are swallowed, and if the first statement throws, the second never runs.
        /// </summary>
        public void SetWellReadingTypeFlag()
        {
            try
            {
                using (var context = new mainEntities())
                {
                    // A type gets 'WR' when its object type is Well, it is not flagged as a child,
                    // and its entity view has a casingpressure or tubingpressure attribute.
                    // collate nocase is SQLite syntax, so both comparisons ignore case. Child
                    // types are excluded only if SetFlagForChildReadingTypes has already run.
                    var res = context.Database.ExecuteSqlCommand("update ReadingType set TypeName = 'WR' where EntityViewID in " +
                                " (select R.EntityViewID from"+
                                " ReadingType R join AttributeInfo A"+
                                " on R.entityviewID = a.entityViewID"+
                                " where r.objecttypename collate nocase in ('Well') and r.ischildviabutton is null and"+
                                " a.attributename collate nocase in ('casingpressure', 'tubingpressure'))");

                    // A well type whose real name contains welltest gets 'WT'. SQLite LIKE ignores
                    // ASCII case by default. Because this statement runs second, a type matching
                    // both conditions ends up as 'WT'.
                    var res1 = context.Database.ExecuteSqlCommand("update ReadingType set TypeName = 'WT' where EntityViewID in "+
                                " (select R.EntityViewID from"+
                                " ReadingType R "+
                                " where r.objecttypename collate nocase in ('Well') and R.entityrealname like '%welltest%')");


                }
            }
            catch (Exception)
            {
            }
        }
    }
}
