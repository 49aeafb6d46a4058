/*
 * Builds and stores the attribute definitions that describe a reading type, and assembles one
 * ReadingInfo for a request. GetSelectedObjectReadings sits at the centre. It takes the selected
 * attributes, either passed in or loaded through GetAttributesForReading, and uses them to decide
 * whether ticket and event counts are fetched. It then places attributes and counts under the
 * well, meter, tank or equipment list named by the request's stop object type. Next it calls one
 * reading DAL chosen by entity name, or the custom-reading DALs chosen by attribute data type, and
 * finally attaches the active picklist entries for picklist, button and tree attributes. Create,
 * Update and Delete each open their own mainEntities context and write AttributeInfo rows
 * directly.
 */
using TordeLio.OBTARO.Common.Requests;
using TordeLio.OBTARO.Common.Utils;
using TordeLio.OBTARO.DAL.Interfaces;
using TordeLio.OBTARO.DataEntities;
using TordeLio.OBTARO.Model.Model;
using TordeLio.OBTARO.Model.ModelExt;
using System;
using System.Collections.Generic;
using System.Linq;

namespace TordeLio.OBTARO.DAL.Impls
{
    public class ReadingAttributeDAL : IReadingAttributeManagementDAL
    {
        #region Create

        /// <summary>
        /// Seeds the AttributeInfo table only when it is empty, so calling this again once rows
        /// exist inserts nothing. It returns the input sequence if the insert ran and null
        /// otherwise, and callers can tell the two cases apart that way.
        /// </summary>
        public IEnumerable<AttributeInfo> Create(IEnumerable<AttributeInfo> objs)
        {
            IEnumerable<AttributeInfo> BulkSaveCount = null;
            using (var aEntities = new mainEntities())
            {
                // The whole table is materialized without change tracking and counted in memory,
                // and a single existing row is enough to skip the insert.
                if (aEntities.AttributeInfo.AsNoTracking().AsQueryable().ToList().Count == 0)
                {
                    // The rows go through the BulkInsert extension with the table name given as a
                    // string, not through the context, so aEntities neither tracks nor saves them.
                    objs.BulkInsert<AttributeInfo>("AttributeInfo");
                    BulkSaveCount = objs;
                }
            }

            return BulkSaveCount;

        }

        #endregion Create

        /// <summary>
        /// Gets the selected attributes of a reading type for an entity view.
        /// </summary>
        /// <param name="rdngTypeID">Unique Reading ID</param> <param name="entityViewID">Unique Entityview ID</param>
        /// <returns>AttributeInfo object</returns>
        public IEnumerable<AttributeInfo> GetAttributesForReading(long rdngTypeID, long entityViewID)
        {
            // ToList runs inside the using block, so the query executes before the context is
            // disposed and the caller gets a plain in-memory list, empty when nothing matches.
            var lstQuery = new List<AttributeInfo>();

            using (var dbEntities = new mainEntities())
            {
                // Only attributes flagged selected (IsSelected equal to 1) for this reading type
                // and entity view are kept. They are de-duplicated and returned in Sequence order,
                // which is the order later copied into the target lists.
                lstQuery = dbEntities.AttributeInfo.Where(x => x.IsSelected.Value.Equals(1L)
                    && x.ReadingTypeID.Value.Equals(rdngTypeID)
                    && x.EntityViewID.Value.Equals(entityViewID))
                    .Distinct()
                    .OrderBy(x => x.Sequence)
                    .ToList();
            }

            return lstQuery;
        }

        /// <summary>
        /// Selected Stop Object Reading is Equipment, Wells, Tank and Meter.
        /// </summary>
        /// <param name="attrs">attributes of the selected reading</param>
        /// <param name="stopObjecTypeID">selected Stop Object Type ID</param>
        private bool DoesRdngHaveTicketsOrEvents(List<AttributeInfo> attrs, long stopObjecTypeID)
        {
            // The result starts as true and only the custom branch further down can turn it false.
            // A non-custom reading therefore always yields true, whatever its entity name or stop
            // type.
            bool bHasTicket = true;
            // The first attribute stands for the whole reading: its IsCustom and
            // AttributeEntityName decide the outcome. The caller checks Count > 0 before calling,
            // because First throws on an empty list.
            var ocAtt = attrs.First();

            //Attribute NewWellEntryLink... Sample ... '50' for 'WellReading', 'Isselected', 'IsDisabled' do not exist counting as attribute
            if (!attrs.Any(x => x.IsSelected == 1 && x.IsDisabled == 0 && x.AttributeTypeName.ToLower().Equals("button")))
            {
                //Custom Rdng readings Always returns "true" for attributes
                //for well Tickets, Events not required
                if (ocAtt.IsCustom == 0)
                {
                    // Whether this condition matches or not, bHasTicket is already true, so wells,
                    // the tank stop type and LACT meters give the same result as any other
                    // non-custom reading.
                    if (ocAtt.AttributeEntityName.ToLower().Equals("wellreading")
                        || stopObjecTypeID == (long)SLStopObjectTypes.FETTANKMASTER
                        || ocAtt.AttributeEntityName.ToLower().Equals("lactmeterreading"))
                        bHasTicket = true;
                }
                else
                {
                    // For a custom reading the answer is true only when its entity name contains
                    // tankreading, or when some attribute's formula mentions tankrunticket
                    // (case-insensitive). For example, a custom reading whose attributes have no
                    // formulas and whose entity name is customreading returns false.
                    if (ocAtt.AttributeEntityName.ToLower().Contains("tankreading")
                        || attrs.Any(x => !string.IsNullOrWhiteSpace(x.CalculationFormula) && x.CalculationFormula.ToLower().Contains("tankrunticket")))
                        return true; //If Tank Was Selected or as Per the "TankRunTicketID" in Calculation Check, we need to return 'True'.                        
                    else
                        bHasTicket = false;
                }
            }
            else
                bHasTicket = true;

            // A selected, enabled attribute of type button skips all the checks above and the
            // method returns true.
            return bHasTicket;
        }

        /// <summary>
        /// Fills a fresh ReadingInfo for one request. A caller that already holds the attributes
        /// can pass them in to avoid a second query; otherwise both ReadingTypeID and ReadingViewID
        /// on reqCxt must have values, because .Value is read on them.
        /// </summary>
        public ReadingInfo GetSelectedObjectReadings(RequestContext reqCxt, List<AttributeInfo> attrs = null)
        {
            var LTarget = new ReadingInfo();

            var ticketCountDAL = new TicketsCountDAL();
            // The list stays empty unless the ticket check below passes, so the later AddRange
            // calls add nothing for readings without tickets or events.
            var lstSubCounts = new List<CallLog>();

            //Any One List is Enough to Determine Whether Ticket or Evts Exists or Not
            var lstReadingAttr = new List<AttributeInfo>();
            lstReadingAttr = attrs ?? GetAttributesForReading(reqCxt.ReadingTypeID.Value, reqCxt.ReadingViewID.Value).ToList();

            // Ticket and event counts are queried only when a stop object type is set, at least
            // one attribute exists, and the helper returns true. The Count check is what keeps
            // First in the helper from failing.
            if (reqCxt.StopObjectTypeID != null && lstReadingAttr.Count > 0
                && DoesRdngHaveTicketsOrEvents(lstReadingAttr, reqCxt.StopObjectTypeID.Value))
                lstSubCounts = ticketCountDAL.GetMany(reqCxt).ToList();

            //AttributeRead
            if (reqCxt.StopObjectTypeID != null)
            {
                // Only four stop object types are routed. Any other value, or a null
                // StopObjectTypeID, leaves the attributes and counts out of the result entirely.
                switch (reqCxt.StopObjectTypeID)
                {
                    case (long)SLStopObjectTypes.FETWELLMASTER:
                        LTarget.WellLists.AttributeInfos.AddRange(lstReadingAttr);
                        //Ticket & Events Count for Wells
                        LTarget.WellLists.WellSubCounts.AddRange(lstSubCounts);
                        break;
                    case (long)SLStopObjectTypes.FETMETERMASTER:
                        LTarget.MeterLists.AttributeInfos.AddRange(lstReadingAttr);
                        //Ticket & Events Count for Meters
                        LTarget.MeterLists.MeterSubCounts.AddRange(lstSubCounts);
                        break;
                    case (long)SLStopObjectTypes.FETTANKMASTER:
                        LTarget.TankLists.AttributeInfos.AddRange(lstReadingAttr);
                        //Ticket & Events Count for Tanks
                        LTarget.TankLists.TankSubCounts.AddRange(lstSubCounts);
                        //Tank Strapping Charts
                        ITankStrappingManagementDAL tankStrapDAL = new TankStrappingObjectDAL();
                        // Tank requests also carry their strapping charts, fetched with the same
                        // request context and turned into an observable collection.
                        LTarget.TankLists.TankStrappings = tankStrapDAL.GetMany(reqCxt).ToObservableCollection<TankStrapping>();
                        break;
                    case (long)SLStopObjectTypes.FETEQUIPMENTMASTER:
                        LTarget.EquipmentLists.AttributeInfos.AddRange(lstReadingAttr);
                        //Ticket & Events Count for Equipment
                        LTarget.EquipmentLists.EquipmentSubCounts.AddRange(lstSubCounts);
                        break;
                    default:
                        //One time Default taken Care at Receiving Point i.e., In HandlerController
                        //No Need to HardCode...We can Infer from the ReadingTypeEntityName and DataType
                        //Inferring is Better for Any Ripple Effects if Coding is Shifted
                        break;
                }
            }

            //ReadingTypeEntityName determination is to be ensured at Orch level or Before Initialization level 

            if (reqCxt.IsCustom == false)
            {
                // ReadingTypeEntityName must be set before this call, since Trim is called on it
                // directly. Matching is case-insensitive after trimming, and exactly one typed DAL
                // runs per request. Names not listed fall through to default and fill no reading
                // collection.
                switch (reqCxt.ReadingTypeEntityName.Trim().ToLower())
                {
                    //Fetching Equipment and Wells
                    case "equipmentreading":
                        // Each case replaces the whole target collection with the DAL result
                        // rather than appending to it.
                        IEquipmentReadingManagementDAL equipRdngDAL = new EquipmentReadingObjectDAL();
                        LTarget.EquipmentLists.EquipmentReadings = equipRdngDAL.GetMany(reqCxt).ToObservableCollection<EquipmentReading>();
                        break;
                    case "welltestreading":
                        IWell_WellTestReadingDAL wellTestDAL = new WellTestObjectDAL();
                        // Well test and downtime results land in WellLists even though the earlier
                        // stop-type switch may have routed attributes and counts to another list;
                        // the entity name alone chooses the slot here.
                        LTarget.WellLists.WellTests = wellTestDAL.GetMany(reqCxt).ToObservableCollection<WellTest>();
                        break;
                    case "downtimeevent":
                        IWell_DownTimeEventDAL downTimeDAL = new DownTimeEventDAL();
                        LTarget.WellLists.DownTimeEvents = downTimeDAL.GetMany(reqCxt).ToObservableCollection<DownTimeEvent>();
                        break;

                    //Fetching Tanks
                    case "singlephasewatertankreading":
                        ITank_SinglePhaseWaterTankReadingDAL singlePhaseWtrRdngDAL = new SinglePhaseWaterTankObjectDAL();
                        LTarget.TankLists.SinglePhaseWaterTankReadings = singlePhaseWtrRdngDAL.GetMany(reqCxt).ToObservableCollection<SinglePhaseWaterTankReading>();
                        break;

                    case "singlephaseoiltankreading":
                        
                        ITank_SinglePhaseOilTankReadingDAL singlePhaseOilRdngDAL = new SinglePhaseOilTankObjectDAL();
                        LTarget.TankLists.SinglePhaseOilTankReadings = singlePhaseOilRdngDAL.GetMany(reqCxt).ToObservableCollection<SinglePhaseOilTankReading>();
                        break;
                    case "dualphaseoilwatertankreading":
                        ITank_DualPhaseOilWaterTankReadingDAL dualPhaseOilWtrRdngDAL = new DualPhaseOilWaterTankReadingDAL();
                        LTarget.TankLists.DualPhaseOilWaterTankReadings = dualPhaseOilWtrRdngDAL.GetMany(reqCxt).ToObservableCollection<DualPhaseOilWaterTankReading>();
                        break;
                    case "tankrunticket":
                        ITank_RunTicketReadingDAL tankRunTcktRdngDAL = new RunTicketDAL();
                        // Run tickets are stored under TankLists alongside the tank reading
                        // collections.
                        LTarget.TankLists.TankRunTickets = tankRunTcktRdngDAL.GetMany(reqCxt).ToObservableCollection<TankRunTicket>();
                        break;

                    //Fetching Meter
                    case "digitalmetergasreading":
                        IMeter_DigitalMeterGasReadingDAL digiMtrGasRdngDAL = new DigitalMeterGasReadingDAL();
                        LTarget.MeterLists.DigitalMeterGasReadings = digiMtrGasRdngDAL.GetMany(reqCxt).ToObservableCollection<DigitalMeterGasReading>();
                        break;

                    case "digitalmeteroilwaterreading":
                        IMeter_DigitalMeterOilWaterReadingDAL digiMtrOilRdngDAL = new DigitalMeterOilWaterReadingDAL();
                        LTarget.MeterLists.DigitalMeterOilWaterReadings = digiMtrOilRdngDAL.GetMany(reqCxt).ToObservableCollection<DigitalMeterOilWaterReading>();
                        break;
                    case "lactmeterreading":
                        IMeter_LactMeterReadingDAL lactRdngDAL = new LACTMeterReadingDAL();
                        // LACT meter readings and LACT tickets use separate DALs and separate
                        // collections under MeterLists.
                        LTarget.MeterLists.LACTMeters = lactRdngDAL.GetMany(reqCxt).ToObservableCollection<LactMeterReading>();
                        break;
                    case "meterlactticket":
                        IMeter_LactTicketReadingDAL lactTcktRdngDAL = new MeterLACTTicketReadingDAL();
                        LTarget.MeterLists.LACTTickets = lactTcktRdngDAL.GetMany(reqCxt).ToObservableCollection<MeterLactTicket>();
                        break;
                    case "odometermeterreading":
                        IMeter_OdoMeterReadingDAL odoRdngDAL = new OdoMeterReadingDAL();
                        LTarget.MeterLists.OdoMeterReadings = odoRdngDAL.GetMany(reqCxt).ToObservableCollection<OdoMeterReading>();
                        break;

                    //Reading itself of well , tank or meter
                    case "wellreading":
                        IWell_WellReadingDAL wellDAL = new WellReadingObjectDAL();
                        // The base well reading type fills WellLists.Wells.
                        LTarget.WellLists.Wells = wellDAL.GetMany(reqCxt).ToObservableCollection<WellReading>();
                        break;
                    default:
                        //One time Default taken Care at Receiving Point i.e., In HandlerController
                        //No Need to HardCode...We can Infer from the ReadingTypeEntityName and DataType
                        //Inferring is Better for Any Ripple Effects if Coding is Shifted
                        break;
                }
            }
            else
            {
                // Custom readings always get a new empty collection, so the result holds a
                // non-null list even when the DAL returns nothing.
                ICustomReadingsManagementDAL customObjDAL = new CustomReadingObjectDAL();
                LTarget.CustomReadings.CustomReadings = new ObservableRangeEnabled<CustomReading>();
                var lstCustRdng = customObjDAL.GetMany(reqCxt).ToList();

                // With no custom readings, the typed value queries below are skipped and those
                // collections keep whatever ReadingInfo initializes them to.
                if (lstCustRdng.Count > 0)
                {
                    LTarget.CustomReadings.CustomReadings.AddRange(lstCustRdng);

                    //To Fetch Readings based on the Input Stop/Wells Attr's DataType..hence below list of Attributes are Considered for this.
                    var hsRdngIDs = new HashSet<long>(lstCustRdng.Select(x => x.ReadingID.Value));
                    // Only attributes with a positive AttributeID contribute a data type, and
                    // Distinct guarantees that each case below runs at most once. For example,
                    // attributes typed int, int and bit trigger the integer and bit DALs once
                    // each.
                    var lstAttributes = lstReadingAttr.Where(x => x.AttributeID > 0).Select(y => y.AttributeDataType).Distinct();

                    //Modifications to Fetch Custom Attributes without being Reading Name specific.
                    //Hence, Setting the Mode
                    reqCxt.Mode = StringConsts.GetCustTypeRdngsForGivenRdng;
                    reqCxt.StopReadingIDs = hsRdngIDs;

                    foreach (var drow in lstAttributes)
                    {
                        // The data-type names are matched in lower case against the SQL-style
                        // names int, bit, decimal, datetime, nvarchar and text. Any other type
                        // fetches nothing.
                        switch (drow.ToLower())
                        {
                            //int
                            case "int":
                                ICustomIntegerReadingsDAL custIntDAL = new CustomIntegerObjectDAL();
                                // Each data type gets a newly created collection, filled with that
                                // DAL's results for the same request context.
                                LTarget.CustomReadings.IntegerReadings = new ObservableRangeEnabled<IntegerReading>();
                                LTarget.CustomReadings.IntegerReadings.AddRange(custIntDAL.GetMany(reqCxt));
                                break;

                            //bit
                            case "bit":
                                ICustomBitReadingsDAL custBitDAL = new CustomBitObjectDAL();
                                LTarget.CustomReadings.BitReadings = new ObservableRangeEnabled<BitReading>();
                                LTarget.CustomReadings.BitReadings.AddRange(custBitDAL.GetMany(reqCxt));

                                break;

                            //decimal
                            case "decimal":
                                ICustomDecimalReadingsDAL custDecimalDAL = new CustomDecimalObjectDAL();
                                LTarget.CustomReadings.DecimalReadings = new ObservableRangeEnabled<DecimalReading>();
                                LTarget.CustomReadings.DecimalReadings.AddRange(custDecimalDAL.GetMany(reqCxt));

                                break;

                            //DateTime
                            case "datetime":
                                ICustomDateTimeReadingsDAL custDateTimeDAL = new CustomDateObjectDAL();
                                LTarget.CustomReadings.DateReadings = new ObservableRangeEnabled<DateReading>();
                                LTarget.CustomReadings.DateReadings.AddRange(custDateTimeDAL.GetMany(reqCxt));

                                break;

                            //String
                            case "nvarchar":
                                ICustomStringReadingsDAL custStringDAL = new CustomStringObjectDAL();
                                LTarget.CustomReadings.StringReadings = new ObservableRangeEnabled<StringReading>();
                                LTarget.CustomReadings.StringReadings.AddRange(custStringDAL.GetMany(reqCxt));

                                break;

                            //Text
                            case "text":
                                ICustomTextReadingsDAL custTextDAL = new CustomTextObjectDAL();
                                LTarget.CustomReadings.TextReadings = new ObservableRangeEnabled<TextReading>();
                                LTarget.CustomReadings.TextReadings.AddRange(custTextDAL.GetMany(reqCxt));

                                break;

                            default:
                                //One time Default taken Care at Receiving Point i.e., In HandlerController
                                //No Need to HardCode...We can Infer from the ReadingTypeEntityName and DataType
                                //Inferring is Better for Any Ripple Effects if Coding is Shifted
                                break;
                        }
                    }
                }
            }

            //Code Block added to retrieve Picklists for Given Attribute ListofValues
            var FTpicklists = lstReadingAttr.Where(x => (x.PicklistOptionSetID != null && x.PicklistOptionSetID > 0) ||
                                               x.AttributeTypeName.Equals("Picklist", System.StringComparison.CurrentCultureIgnoreCase) ||
                                               x.AttributeTypeName.Equals("Button", System.StringComparison.CurrentCultureIgnoreCase) ||
                                               x.AttributeTypeName.Equals("Tree", System.StringComparison.CurrentCultureIgnoreCase))
                                   .Distinct(attr => attr.AttributeName).ToList();

            // The metadata context is opened only when at least one such attribute exists.
            if (FTpicklists.Count > 0)
            {
                using (var dbEntities = new mainEntities())
                {
                    // PicklistOptionSetID.Value is read for every filtered attribute, so each one
                    // is expected to carry a set ID here.
                    var picklistSetIDs = FTpicklists.Select(x => x.PicklistOptionSetID.Value).ToList();

                    // One query loads all active entries for every requested set, joining each
                    // MetaData row to its MetaDataList parent, ordered by SortOrder. Each row
                    // becomes a PickList whose MetaDataID is the set ID and whose PickLists holds
                    // the entry itself. ToList runs the query while the context is still open.
                    IEnumerable<PickList> picklistsets = (from md in dbEntities.MetaData
                                                          join mdl in dbEntities.MetaDataList on
                                                          md.MetaDataList equals mdl.MetaDataID
                                                          where picklistSetIDs.Contains(md.MetaDataList.Value)
                                                          && md.IsActive.Value == true
                                                          orderby md.SortOrder
                                                          select new PickList { MetaDataID = mdl.MetaDataID, MetaDataName = mdl.MetaDataName, PickLists = md }).ToList();

                    // The same filter as FTpicklists is applied again, so the same attributes are
                    // visited here.
                    var lstPickListAttrs = lstReadingAttr.Where(x => (x.PicklistOptionSetID != null && x.PicklistOptionSetID > 0) ||
                                               x.AttributeTypeName.Equals("Picklist", System.StringComparison.CurrentCultureIgnoreCase) ||
                                               x.AttributeTypeName.Equals("Button", System.StringComparison.CurrentCultureIgnoreCase) ||
                                               x.AttributeTypeName.Equals("Tree", System.StringComparison.CurrentCultureIgnoreCase))
                                                .Distinct(attr => attr.AttributeName).ToList();
                    // Each attribute receives the entries whose MetaDataID equals its own set ID,
                    // appended to the stop type's list. For example, an attribute with set ID 7
                    // adds only entries from set 7. Two attributes with different names but the
                    // same set ID add those entries twice.
                    lstPickListAttrs.ForEach(attribute =>
                    {
                        // A stop object type outside the four handled cases, or a null one,
                        // attaches no picklists at all.
                        switch (reqCxt.StopObjectTypeID)
                        {
                            case (long)(SLStopObjectTypes.FETWELLMASTER):
                                LTarget.WellLists.PickListSets.AddRange(picklistsets.Where(xx => xx.MetaDataID == attribute.PicklistOptionSetID.Value).ToList());
                                break;
                            case (long)(SLStopObjectTypes.FETMETERMASTER):
                                LTarget.MeterLists.PickListSets.AddRange(picklistsets.Where(xx => xx.MetaDataID == attribute.PicklistOptionSetID.Value).ToList());
                                break;
                            case (long)(SLStopObjectTypes.FETTANKMASTER):
                                LTarget.TankLists.PickListSets.AddRange(picklistsets.Where(xx => xx.MetaDataID == attribute.PicklistOptionSetID.Value).ToList());
                                break;
                            case (long)(SLStopObjectTypes.FETEQUIPMENTMASTER):
                                LTarget.EquipmentLists.PickListSets.AddRange(picklistsets.Where(xx => xx.MetaDataID == attribute.PicklistOptionSetID.Value).ToList());
                                break;
                        }
                    });
                }
            }

            // The caller receives the filled ReadingInfo; parts never reached above keep their
            // initial values.
            return LTarget;
        }

        #region Update

        /// <summary>
        /// Writes back every attribute in one SaveChanges call. It returns the input when at least
        /// one row changed, and null when none did.
        /// </summary>
        public IEnumerable<AttributeInfo> Update(IEnumerable<AttributeInfo> objs)
        {
            IEnumerable<AttributeInfo> lobjs = null;

            using (var aEntities = new mainEntities())
            {
                // The entities come from outside this fresh context, so each one is attached and
                // then marked Modified. That makes SaveChanges issue an update for every mapped
                // column, not only the changed ones.
                foreach (var oAttrInfo in objs)
                {
                    //Not a MArker Class Though..Context Class
                    aEntities.AttributeInfo.Attach(oAttrInfo);

                    //Mark it as Modified
                    aEntities.Entry(oAttrInfo).State = System.Data.Entity.EntityState.Modified;
                }

                // An empty input saves nothing, so the method returns null.
                if (aEntities.SaveChanges() > 0)
                {
                    lobjs = objs;
                }
            }

            return lobjs;
        }

        #endregion Update

        #region Delete

        /// <summary>
        /// Deletes attributes by ID one at a time, loading each row first so it can be removed
        /// through the context. IDs that match no row are skipped.
        /// </summary>
        public int Delete(IEnumerable<int> lIDs)
        {
            int recCount = 0;
            using (var aEntities = new mainEntities())
            {
                AttributeInfo existingRecord = null;
                foreach (var curID in lIDs)
                {
                    // SingleOrDefault throws if more than one row carries the same AttributeID.
                    existingRecord = aEntities.AttributeInfo.SingleOrDefault(p => p.AttributeID == curID);

                    if (existingRecord != null)
                    {
                        aEntities.AttributeInfo.Remove(existingRecord);
                        // SaveChanges runs after each removal, so recCount is overwritten each
                        // time and ends up as the count from the last save. It stays 0 when no ID
                        // matched.
                        recCount = aEntities.SaveChanges();
                    }
                }
            }
            return recCount;
        }

        #endregion Delete
    }
}
