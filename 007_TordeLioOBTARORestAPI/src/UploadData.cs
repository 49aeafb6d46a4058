/*
 * Builds per-day upload payloads from locally stored readings and, after upload, saves those
 * records back flagged as synced. GetReadingsCollectionData loads every reading kind through the
 * business-logic objects held by the UploadRequest. It then steps back one calendar day at a time
 * over the route's display window, and for each day hand-assembles a JSON fragment in
 * sbReadingsString beside the typed lists in an UploadResponse. Older custom readings are appended
 * by SyncDataForCustomReading, one response per distinct reading time. SyncObjects consumes such a
 * response, and EventUpsertData builds the custom-reading fragment for lists the caller supplies.
 */
using Newtonsoft.Json;
using TordeLio.OBTARO.BL;
using TordeLio.OBTARO.BL.Impls;
using TordeLio.OBTARO.Common;
using TordeLio.OBTARO.Common.Requests;
using TordeLio.OBTARO.Common.Utils;
using TordeLio.OBTARO.DAL.Impls;
using TordeLio.OBTARO.DataEntities;
using TordeLio.OBTARO.Model.ModelExt;
using Route = TordeLio.OBTARO.DataEntities.Route;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace TordeLio.OBTARO.RestAPI
{
    /// <summary>
    /// Each instance carries one UploadRequest for its whole life. GetReadingsCollectionData and
    /// SyncDataForCustomReading both write into the shared sbReadingsString field, so two builds
    /// running at once on one instance would replace each other's builder mid-write.
    /// </summary>
    public class UploadData
    {
        /// <summary>
        /// Replaced by a new StringBuilder for every day in GetReadingsCollectionData and for every
        /// group in SyncDataForCustomReading. After a build it therefore holds only the last
        /// fragment produced: the last custom group's if older custom readings exist, otherwise the
        /// oldest day in the window. It stays null until a build runs at least one iteration.
        /// </summary>
        public StringBuilder sbReadingsString;
        /// <summary>
        /// Supplies the context and every business-logic object used to load and save records. It
        /// is null when the parameterless constructor was used, and then GetReadingsCollectionData
        /// and SyncObjects fail with the NullReferenceException message rethrown by their catch
        /// blocks.
        /// </summary>
        private UploadRequest _uploadRequest { get; set; }

        /// <summary>
        /// Fourteen entity names that fix the order in which kinds are processed. Because each name
        /// is also written verbatim as a JSON key, they fix the order of members in every day's
        /// SyncData. GetReadingsCollectionData and SyncObjects each have a branch for every one of
        /// these names, and a name with no matching branch would simply be passed over in both
        /// loops.
        /// </summary>
        private String[] currReadings = { "LEquipmentReading", "LDigitalMeterGASReading", "LDigitalMeterOilWaterReading", "LLACTMeterReading", "LOdometerMeterReading", "LSinglePhaseOilTankReading", "LSinglePhaseWaterTankReading", "LDualPhaseOilWaterTankReading", "LWellReading", "LWellTestReading", "LMeterLACTTicket", "LTankRunTicket", "LDowntimeEvent", "LCustomEntity" };
     
        /// <summary>
        /// Leaves _uploadRequest null, so only EventUpsertData, which reads nothing from the
        /// request, is usable on such an instance.
        /// </summary>
        public UploadData()
        { }
        /// <summary>
        /// The request is stored as given without a null check; a null request only shows when a
        /// method first dereferences it.
        /// </summary>
        public UploadData(UploadRequest uploadRequest)
        {
            _uploadRequest = uploadRequest;
        }

        /// <summary>
        /// Returns one PerDateUploadResponse per day of the route's window, newest day first,
        /// followed by one per distinct timestamp of custom readings dated before the window. Each
        /// response pairs the typed lists found for that date with SyncData. SyncData is a
        /// comma-separated run of "Name" : [...] members with no enclosing braces, so a consumer
        /// must wrap it to get a complete JSON object. Days with nothing to send still yield a
        /// response, with an empty SyncData.
        /// </summary>
        public List<PerDateUploadResponse> GetReadingsCollectionData(Route currRoute)
        {
            List<PerDateUploadResponse> lstResponse = new List<PerDateUploadResponse>();
            // Any failure, including a faulted GetMany task, reaches the caller as a plain
            // Exception carrying only the original message; the original exception type, inner
            // exception and stack trace are not passed on.
            try
            {
                //Fetching all new ToBeSynced Readings
                List<WellReading> lstAllWellReadings = _uploadRequest.wellReadingBL.GetMany(_uploadRequest.ctx).Result.ToList();
                // Each load blocks on .Result before the next one starts, so the fourteen loads
                // run one after another on the calling thread. A faulted task throws an
                // AggregateException here, and its message is what the catch block rethrows.
                List<WellTest> lstAllWellTestReadings = _uploadRequest.wellTestBL.GetMany(_uploadRequest.ctx).Result.ToList();
                List<DownTimeEvent> lstAllDowntimes = _uploadRequest.downtimeBL.GetMany(_uploadRequest.ctx).Result.ToList();
                List<EquipmentReading> lstAllEquipmentReadings = _uploadRequest.equipmentReadingBL.GetMany(_uploadRequest.ctx).Result.ToList();
                List<DigitalMeterGasReading> lstAlldmgReadings = _uploadRequest.meterDMGRBL.GetMany(_uploadRequest.ctx).Result.ToList();
                List<DigitalMeterOilWaterReading> lstAlldmowReadings = _uploadRequest.meterDMOWBL.GetMany(_uploadRequest.ctx).Result.ToList();
                List<DualPhaseOilWaterTankReading> lstAlldpowtReadings = _uploadRequest.tankDPWTBL.GetMany(_uploadRequest.ctx).Result.ToList();
                List<SinglePhaseOilTankReading> lstAllspotReadings = _uploadRequest.tankSPOTBL.GetMany(_uploadRequest.ctx).Result.ToList();
                List<SinglePhaseWaterTankReading> lstAllspwtReadings = _uploadRequest.tankSPWTBL.GetMany(_uploadRequest.ctx).Result.ToList();
                List<LactMeterReading> lstAllLactmeterReadings = _uploadRequest.meterLACTBL.GetMany(_uploadRequest.ctx).Result.ToList();
                List<OdoMeterReading> lstAllOdoReadings = _uploadRequest.meteromBL.GetMany(_uploadRequest.ctx).Result.ToList();
                List<TankRunTicket> lstAlltankrunTickets = _uploadRequest.tankRunTicketBL.GetMany(_uploadRequest.ctx).Result.ToList();
                List<MeterLactTicket> lstAllmeterlactTickets = _uploadRequest.meterLactTicketBL.GetMany(_uploadRequest.ctx).Result.ToList();
                // Custom readings are the parent records. Their typed attribute values live in the
                // six lists below and are joined to them by ReadingID.
                List<CustomReading> lstAllcustomReadings = _uploadRequest.custBL.GetMany(_uploadRequest.ctx).Result.ToList();

                // Initialised empty so that the later per-day filters can run without null checks
                // when there are no custom readings and the attribute fetch below is skipped.
                List<IntegerReading> lstAllcustomIntegerReadings = new List<IntegerReading>();
                List<DateReading> lstAllcustomDateReadings = new List<DateReading>();
                List<StringReading> lstAllcustomStringReadings = new List<StringReading>();
                List<TextReading> lstAllcustomTextReadings = new List<TextReading>();
                List<DecimalReading> lstAllcustomDecimalReadings = new List<DecimalReading>();
                List<BitReading> lstAllcustomBitReadings = new List<BitReading>();

                // The attribute value fetches run only when at least one custom reading was
                // loaded. With none, all six lists stay empty.
                if (lstAllcustomReadings != null && lstAllcustomReadings.Count > 0)
                {
                    // Distinct removes repeated ReadingIDs, so several custom readings that share
                    // a ReadingID produce one lookup entry. A null ReadingID is kept as a single
                    // null entry.
                    List<Nullable<Int64>> data = lstAllcustomReadings.Select(x => x.ReadingID).Distinct().ToList();
                    // Each attribute fetch gets a fresh RequestContext holding only the
                    // ReadingIDs. These fetches are therefore filtered by reading ID rather than
                    // by the request's ctx used for the loads above.
                    IEnumerable<IntegerReading> lstAllcustomIntegerReadings1 = _uploadRequest.custIntegerBL.GetMany(new RequestContext { ReadingIDs = data }).Result;
                    // DistinctBy leaves one value per (ReadingID, AttributeID) pair, so if a fetch
                    // returns two rows for the same attribute of the same reading, only one of
                    // them is sent. The same rule is applied to each of the six value kinds below.
                    lstAllcustomIntegerReadings = lstAllcustomIntegerReadings1.DistinctBy(x => new { x.ReadingID, x.AttributeID }).ToList();
                    IEnumerable<DateReading> lstAllcustomDateReadings1 = _uploadRequest.custDateBL.GetMany(new RequestContext { ReadingIDs = data }).Result;
                    lstAllcustomDateReadings = lstAllcustomDateReadings1.DistinctBy(x => new { x.ReadingID, x.AttributeID }).ToList();
                    IEnumerable<StringReading> lstAllcustomStringReadings1 = _uploadRequest.custStringBL.GetMany(new RequestContext { ReadingIDs = data }).Result;
                    lstAllcustomStringReadings = lstAllcustomStringReadings1.DistinctBy(x => new { x.ReadingID, x.AttributeID }).ToList();
                    IEnumerable<TextReading> lstAllcustomTextReadings1 = _uploadRequest.custTextBL.GetMany(new RequestContext { ReadingIDs = data }).Result;
                    lstAllcustomTextReadings = lstAllcustomTextReadings1.DistinctBy(x => new { x.ReadingID, x.AttributeID }).ToList();
                    IEnumerable<DecimalReading> lstAllcustomDecimalReadings1 = _uploadRequest.custDecimalBL.GetMany(new RequestContext { ReadingIDs = data }).Result;
                    lstAllcustomDecimalReadings = lstAllcustomDecimalReadings1.DistinctBy(x => new { x.ReadingID, x.AttributeID }).ToList();
                    IEnumerable<BitReading> lstAllcustomBitReadings1 = _uploadRequest.custBitBL.GetMany(new RequestContext { ReadingIDs = data }).Result;
                    lstAllcustomBitReadings = lstAllcustomBitReadings1.DistinctBy(x => new { x.ReadingID, x.AttributeID }).ToList();
                }
                // The window length in days. A count of zero or less means the loop body never
                // runs, and only the older custom readings can produce responses. The casts
                // require the route to have both this count and the latest display date set.
                long numReadingDays = (long)currRoute.ReadingDisplayCount;
                // Starts one day past the latest display date because the loop subtracts a day
                // before using it. For example, a latest date of the 10th at 15:30 with a count of
                // 3 gives iterations for the 10th, 9th and 8th, each at midnight, since .Date
                // drops the time after the first subtraction.
                DateTime currentDay = ((DateTime)currRoute.LatestReadingDisplayDate).AddDays(1);
                for (int i = 0; i < numReadingDays; i++)
                {
                    // A fresh builder per day keeps each day's SyncData independent. The field is
                    // reassigned rather than cleared, so anything still holding the previous
                    // builder keeps the earlier text.
                    sbReadingsString = new StringBuilder();
                    currentDay = currentDay.AddDays(-1).Date;
                    // Holds the typed lists for this day alongside SyncData, so the same record
                    // objects can later be handed to SyncObjects without reading them again.
                    var currResponse = new UploadResponse();
                    // Kinds are visited in currReadings order, which is also the order their
                    // members appear in SyncData.
                    foreach (String curr in currReadings)
                    {
                        if (curr.Equals("LWellReading"))
                        {
                            // Matches on the calendar day only, since both sides are midnight
                            // values. A well reading with no ReadingDate makes .Value throw, which
                            // ends the whole build rather than just this day.
                            var currentDayWellReadings = lstAllWellReadings.Where(wr => wr.ReadingDate.Value.Date.Equals(currentDay)).ToList();
                            //Entity Type string
                            if (currentDayWellReadings != null && currentDayWellReadings.Count > 0)
                            {
                                // The key and opening bracket are written only when this day has
                                // at least one record of the kind, so kinds with no records leave
                                // no trace in SyncData.
                                sbReadingsString.Append('\"');
                                sbReadingsString.Append(curr);
                                sbReadingsString.Append('\"');
                                sbReadingsString.Append(" : [");
                            }
                            currentDayWellReadings.ForEach(item =>
                            {
                                // IsFinalized is overwritten with ShouldSync on the loaded object
                                // just before serialising, so the payload reports the pending flag
                                // in that field. The same objects are the ones stored in the
                                // response list below.
                                item.IsFinalized = item.ShouldSync;
                                // Compact output with null properties left out and every non-ASCII
                                // character written as a backslash-u escape, so the fragment is
                                // plain ASCII whatever text the reading holds.
                                sbReadingsString.Append(Newtonsoft.Json.JsonConvert.SerializeObject(item,
                                    Newtonsoft.Json.Formatting.None,
                                    new Newtonsoft.Json.JsonSerializerSettings
                                    {
                                        NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore,
                                        StringEscapeHandling = StringEscapeHandling.EscapeNonAscii
                                    }));

                                // When the day has two or more records, a comma follows every
                                // record including the last, and that final comma is removed
                                // below. For one record no comma is written. Either way the result
                                // is a clean array: records A and B give [A,B, which is trimmed to
                                // [A,B].
                                if (currentDayWellReadings.Count > 1)
                                    sbReadingsString.Append(",");
                            }
                            );
                            if (currentDayWellReadings.Count > 0)
                            {
                                // The typed list is kept only for non-empty days, so an
                                // UploadResponse property stays at its default for kinds with no
                                // records that day.
                                currResponse.WellReadings = currentDayWellReadings;
                                // Removes the comma left after the last record. When only one
                                // record was written the last character is a closing brace, and
                                // nothing is removed.
                                if (sbReadingsString.Length > 0 && sbReadingsString[sbReadingsString.Length - 1] == ',')
                                    sbReadingsString.Remove(sbReadingsString.Length - 1, 1);
                                // Closes the array and adds a separator for the next kind. The
                                // separator after the last member written for the day is stripped
                                // after the kind loop.
                                sbReadingsString.Append("],");
                            }
                        }
                        else if (curr.Equals("LWellTestReading"))
                        {
                            // Well tests are matched on RecordDate rather than a ReadingDate and,
                            // like well readings, need that date to be set on every record.
                            var currentDayWellTestReadings = lstAllWellTestReadings.Where(a => a.RecordDate.Value.Date.Equals(currentDay)).ToList();
                            //Entity Type string
                            if (currentDayWellTestReadings != null && currentDayWellTestReadings.Count > 0)
                            {
                                sbReadingsString.Append('\"');
                                sbReadingsString.Append(curr);
                                sbReadingsString.Append('\"');
                                sbReadingsString.Append(" : [");
                            }
                            currentDayWellTestReadings.ForEach(item =>
                            {
                                item.IsFinalized = item.ShouldSync;
                                sbReadingsString.Append(Newtonsoft.Json.JsonConvert.SerializeObject(item,
                                    Newtonsoft.Json.Formatting.None,
                                    new Newtonsoft.Json.JsonSerializerSettings
                                    {
                                        NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore,
                                        StringEscapeHandling = StringEscapeHandling.EscapeNonAscii
                                    }));

                                if (currentDayWellTestReadings.Count > 1)
                                    sbReadingsString.Append(",");
                            }
                            );
                            if (currentDayWellTestReadings.Count > 0)
                            {
                                // SyncObjects reads this list back in its LWellTestReading branch
                                // and saves it through wellTestBL.
                                currResponse.WellTestReadings = currentDayWellTestReadings;
                                if (sbReadingsString.Length > 0 && sbReadingsString[sbReadingsString.Length - 1] == ',')
                                    sbReadingsString.Remove(sbReadingsString.Length - 1, 1);
                                sbReadingsString.Append("],");
                            }
                        }
                        else if (curr.Equals("LDowntimeEvent"))
                        {
                            // Downtime events are matched on ProductionDate. Unlike the other
                            // kinds, their IsFinalized is not overwritten before serialising.
                            var currentDayDowntimes = lstAllDowntimes.Where(a => a.ProductionDate.Value.Date.Equals(currentDay)).ToList();
                            //Entity Type string
                            if (currentDayDowntimes != null && currentDayDowntimes.Count > 0)
                            {
                                sbReadingsString.Append('\"');
                                sbReadingsString.Append(curr);
                                sbReadingsString.Append('\"');
                                sbReadingsString.Append(" : [");
                            }
                            currentDayDowntimes.ForEach(item =>
                            {
                                sbReadingsString.Append(Newtonsoft.Json.JsonConvert.SerializeObject(item,
                                    Newtonsoft.Json.Formatting.None,
                                    new Newtonsoft.Json.JsonSerializerSettings
                                    {
                                        NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore,
                                        StringEscapeHandling = StringEscapeHandling.EscapeNonAscii
                                    }));

                                if (currentDayDowntimes.Count > 1)
                                    sbReadingsString.Append(",");
                            }
                            );
                            if (currentDayDowntimes.Count > 0)
                            {
                                // SyncObjects saves this list through downtimeBL and clears only
                                // ShouldSync on these events.
                                currResponse.DownTimeEvents = currentDayDowntimes;
                                if (sbReadingsString.Length > 0 && sbReadingsString[sbReadingsString.Length - 1] == ',')
                                    sbReadingsString.Remove(sbReadingsString.Length - 1, 1);
                                sbReadingsString.Append("],");
                            }
                        }
                        else if (curr.Equals("LEquipmentReading"))
                        {
                            // Equipment readings, like the meter and tank kinds below, have a
                            // ReadingDate read without .Value, so it is a plain DateTime and a
                            // missing date cannot stop the build here.
                            var currentDayEquipmentReadings = lstAllEquipmentReadings.Where(a => a.ReadingDate.Date.Equals(currentDay)).ToList();
                            //Entity Type string
                            if (currentDayEquipmentReadings != null && currentDayEquipmentReadings.Count > 0)
                            {
                                sbReadingsString.Append('\"');
                                sbReadingsString.Append(curr);
                                sbReadingsString.Append('\"');
                                sbReadingsString.Append(" : [");
                            }
                            currentDayEquipmentReadings.ForEach(item =>
                            {
                                item.IsFinalized = item.ShouldSync;
                                sbReadingsString.Append(Newtonsoft.Json.JsonConvert.SerializeObject(item,
                                    Newtonsoft.Json.Formatting.None,
                                    new Newtonsoft.Json.JsonSerializerSettings
                                    {
                                        NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore,
                                        StringEscapeHandling = StringEscapeHandling.EscapeNonAscii
                                    }));

                                if (currentDayEquipmentReadings.Count > 1)
                                    sbReadingsString.Append(",");
                            }
                           );
                            if (currentDayEquipmentReadings.Count > 0)
                            {
                                // SyncObjects saves this list through equipmentReadingBL after
                                // resetting each reading's flags.
                                currResponse.EquipmentReadings = currentDayEquipmentReadings;
                                if (sbReadingsString.Length > 0 && sbReadingsString[sbReadingsString.Length - 1] == ',')
                                    sbReadingsString.Remove(sbReadingsString.Length - 1, 1);
                                sbReadingsString.Append("],");
                            }
                        }
                        else if (curr.Equals("LDigitalMeterGASReading"))
                        {
                            // Gas meter readings follow the same pattern as above: header,
                            // serialised items, trimmed comma and closing bracket.
                            var currentDaydmgReadings = lstAlldmgReadings.Where(a => a.ReadingDate.Date.Equals(currentDay)).ToList();
                            //Entity Type string
                            if (currentDaydmgReadings != null && currentDaydmgReadings.Count > 0)
                            {
                                sbReadingsString.Append('\"');
                                sbReadingsString.Append(curr);
                                sbReadingsString.Append('\"');
                                sbReadingsString.Append(" : [");
                            }
                            currentDaydmgReadings.ForEach(item =>
                            {
                                item.IsFinalized = item.ShouldSync;
                                sbReadingsString.Append(Newtonsoft.Json.JsonConvert.SerializeObject(item,
                                    Newtonsoft.Json.Formatting.None,
                                    new Newtonsoft.Json.JsonSerializerSettings
                                    {
                                        NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore,
                                        StringEscapeHandling = StringEscapeHandling.EscapeNonAscii
                                    }));

                                if (currentDaydmgReadings.Count > 1)
                                    sbReadingsString.Append(",");
                            }
                             );
                            if (currentDaydmgReadings.Count > 0)
                            {
                                // SyncObjects reads this list back in its LDigitalMeterGASReading
                                // branch and saves it through meterDMGRBL.
                                currResponse.DigitalMeterGasReadings = currentDaydmgReadings;
                                if (sbReadingsString.Length > 0 && sbReadingsString[sbReadingsString.Length - 1] == ',')
                                    sbReadingsString.Remove(sbReadingsString.Length - 1, 1);
                                sbReadingsString.Append("],");
                            }
                        }
                        else if (curr.Equals("LDigitalMeterOilWaterReading"))
                        {
                            // Oil and water meter readings go through the same steps, keyed by
                            // LDigitalMeterOilWaterReading.
                            var currentDaydmowReadings = lstAlldmowReadings.Where(a => a.ReadingDate.Date.Equals(currentDay)).ToList();
                            //Entity Type string
                            if (currentDaydmowReadings != null && currentDaydmowReadings.Count > 0)
                            {
                                sbReadingsString.Append('\"');
                                sbReadingsString.Append(curr);
                                sbReadingsString.Append('\"');
                                sbReadingsString.Append(" : [");
                            }
                            currentDaydmowReadings.ForEach(item =>
                            {
                                item.IsFinalized = item.ShouldSync;
                                sbReadingsString.Append(Newtonsoft.Json.JsonConvert.SerializeObject(item,
                                    Newtonsoft.Json.Formatting.None,
                                    new Newtonsoft.Json.JsonSerializerSettings
                                    {
                                        NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore,
                                        StringEscapeHandling = StringEscapeHandling.EscapeNonAscii
                                    }));

                                if (currentDaydmowReadings.Count > 1)
                                    sbReadingsString.Append(",");
                            }
                           );
                            if (currentDaydmowReadings.Count > 0)
                            {
                                // SyncObjects saves this list through meterDMOWBL.
                                currResponse.DigitalMeterOilWaterReadings = currentDaydmowReadings;
                                if (sbReadingsString.Length > 0 && sbReadingsString[sbReadingsString.Length - 1] == ',')
                                    sbReadingsString.Remove(sbReadingsString.Length - 1, 1);
                                sbReadingsString.Append("],");
                            }
                        }
                        else if (curr.Equals("LSinglePhaseOilTankReading"))
                        {
                            // Single-phase oil tank readings are filtered on their non-nullable
                            // ReadingDate like the other meter and tank kinds.
                            var currentDayspotReadings = lstAllspotReadings.Where(a => a.ReadingDate.Date.Equals(currentDay)).ToList();
                            //Entity Type string
                            if (currentDayspotReadings != null && currentDayspotReadings.Count > 0)
                            {
                                sbReadingsString.Append('\"');
                                sbReadingsString.Append(curr);
                                sbReadingsString.Append('\"');
                                sbReadingsString.Append(" : [");
                            }
                            currentDayspotReadings.ForEach(item =>
                            {
                                item.IsFinalized = item.ShouldSync;
                                sbReadingsString.Append(Newtonsoft.Json.JsonConvert.SerializeObject(item,
                                    Newtonsoft.Json.Formatting.None,
                                    new Newtonsoft.Json.JsonSerializerSettings
                                    {
                                        NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore,
                                        StringEscapeHandling = StringEscapeHandling.EscapeNonAscii
                                    }));

                                if (currentDayspotReadings.Count > 1)
                                    sbReadingsString.Append(",");
                            }
                           );
                            if (currentDayspotReadings.Count > 0)
                            {
                                // SyncObjects saves this list through tankSPOTBL.
                                currResponse.SinglePhaseOilTankReadings = currentDayspotReadings;
                                if (sbReadingsString.Length > 0 && sbReadingsString[sbReadingsString.Length - 1] == ',')
                                    sbReadingsString.Remove(sbReadingsString.Length - 1, 1);
                                sbReadingsString.Append("],");
                            }
                        }
                        else if (curr.Equals("LSinglePhaseWaterTankReading"))
                        {
                            var currentDayspwtReadings = lstAllspwtReadings.Where(a => a.ReadingDate.Date.Equals(currentDay)).ToList();
                            //Entity Type string
                            if (currentDayspwtReadings != null && currentDayspwtReadings.Count > 0)
                            {
                                sbReadingsString.Append('\"');
                                sbReadingsString.Append(curr);
                                sbReadingsString.Append('\"');
                                sbReadingsString.Append(" : [");
                            }
                            currentDayspwtReadings.ForEach(item =>
                            {
                                item.IsFinalized = item.ShouldSync;
                                sbReadingsString.Append(Newtonsoft.Json.JsonConvert.SerializeObject(item,
                                    Newtonsoft.Json.Formatting.None,
                                    new Newtonsoft.Json.JsonSerializerSettings
                                    {
                                        NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore,
                                        StringEscapeHandling = StringEscapeHandling.EscapeNonAscii
                                    }));

                                if (currentDayspwtReadings.Count > 1)
                                    sbReadingsString.Append(",");
                            }
                            );
                            if (currentDayspwtReadings.Count > 0)
                            {
                                // SyncObjects saves this list through tankSPWTBL.
                                currResponse.SinglePhaseWaterTankReadings = currentDayspwtReadings;
                                if (sbReadingsString.Length > 0 && sbReadingsString[sbReadingsString.Length - 1] == ',')
                                    sbReadingsString.Remove(sbReadingsString.Length - 1, 1);
                                sbReadingsString.Append("],");
                            }
                        }
                        else if (curr.Equals("LDualPhaseOilWaterTankReading"))
                        {
                            // Dual-phase tank readings are written under
                            // LDualPhaseOilWaterTankReading and later saved through tankDPWTBL.
                            var currentDayDPowtReadings = lstAlldpowtReadings.Where(a => a.ReadingDate.Date.Equals(currentDay)).ToList();
                            //Entity Type string
                            if (currentDayDPowtReadings != null && currentDayDPowtReadings.Count > 0)
                            {
                                sbReadingsString.Append('\"');
                                sbReadingsString.Append(curr);
                                sbReadingsString.Append('\"');
                                sbReadingsString.Append(" : [");
                            }
                            currentDayDPowtReadings.ForEach(item =>
                            {
                                item.IsFinalized = item.ShouldSync;
                                sbReadingsString.Append(Newtonsoft.Json.JsonConvert.SerializeObject(item,
                                    Newtonsoft.Json.Formatting.None,
                                    new Newtonsoft.Json.JsonSerializerSettings
                                    {
                                        NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore,
                                        StringEscapeHandling = StringEscapeHandling.EscapeNonAscii
                                    }));

                                if (currentDayDPowtReadings.Count > 1)
                                    sbReadingsString.Append(",");
                            }
                       );
                            if (currentDayDPowtReadings.Count > 0)
                            {
                                currResponse.DualPhaseOilWaterTankReadings = currentDayDPowtReadings;
                                if (sbReadingsString.Length > 0 && sbReadingsString[sbReadingsString.Length - 1] == ',')
                                    sbReadingsString.Remove(sbReadingsString.Length - 1, 1);
                                sbReadingsString.Append("],");
                            }
                        }
                        else if (curr.Equals("LLACTMeterReading"))
                        {
                            // LACT meter readings are written under the LLACTMeterReading key.
                            var currentDayLactmeterReadings = lstAllLactmeterReadings.Where(a => a.ReadingDate.Date.Equals(currentDay)).ToList();
                            //Entity Type string
                            if (currentDayLactmeterReadings != null && currentDayLactmeterReadings.Count > 0)
                            {
                                sbReadingsString.Append('\"');
                                sbReadingsString.Append(curr);
                                sbReadingsString.Append('\"');
                                sbReadingsString.Append(" : [");
                            }
                            currentDayLactmeterReadings.ForEach(item =>
                            {
                                item.IsFinalized = item.ShouldSync;
                                sbReadingsString.Append(Newtonsoft.Json.JsonConvert.SerializeObject(item,
                                    Newtonsoft.Json.Formatting.None,
                                    new Newtonsoft.Json.JsonSerializerSettings
                                    {
                                        NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore,
                                        StringEscapeHandling = StringEscapeHandling.EscapeNonAscii
                                    }));

                                if (currentDayLactmeterReadings.Count > 1)
                                    sbReadingsString.Append(",");
                            }
                           );
                            if (currentDayLactmeterReadings.Count > 0)
                            {
                                // Kept in the response's LACTMeters property, which SyncObjects
                                // reads back under the LLACTMeterReading name and saves through
                                // meterLACTBL.
                                currResponse.LACTMeters = currentDayLactmeterReadings;
                                if (sbReadingsString.Length > 0 && sbReadingsString[sbReadingsString.Length - 1] == ',')
                                    sbReadingsString.Remove(sbReadingsString.Length - 1, 1);
                                sbReadingsString.Append("],");
                            }
                        }
                        else if (curr.Equals("LOdometerMeterReading"))
                        {
                            // Odometer readings are written under LOdometerMeterReading and later
                            // saved through meteromBL.
                            var currentDayOdoReadings = lstAllOdoReadings.Where(a => a.ReadingDate.Date.Equals(currentDay)).ToList();
                            //Entity Type string
                            if (currentDayOdoReadings != null && currentDayOdoReadings.Count > 0)
                            {
                                sbReadingsString.Append('\"');
                                sbReadingsString.Append(curr);
                                sbReadingsString.Append('\"');
                                sbReadingsString.Append(" : [");
                            }
                            currentDayOdoReadings.ForEach(item =>
                            {
                                item.IsFinalized = item.ShouldSync;
                                sbReadingsString.Append(Newtonsoft.Json.JsonConvert.SerializeObject(item,
                                   Newtonsoft.Json.Formatting.None,
                                   new Newtonsoft.Json.JsonSerializerSettings
                                   {
                                       NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore,
                                       StringEscapeHandling = StringEscapeHandling.EscapeNonAscii
                                   }));

                                if (currentDayOdoReadings.Count > 1)
                                    sbReadingsString.Append(",");
                            }
                             );
                            if (currentDayOdoReadings.Count > 0)
                            {
                                currResponse.OdoMeterReadings = currentDayOdoReadings;
                                if (sbReadingsString.Length > 0 && sbReadingsString[sbReadingsString.Length - 1] == ',')
                                    sbReadingsString.Remove(sbReadingsString.Length - 1, 1);
                                sbReadingsString.Append("],");
                            }
                        }
                        else if (curr.Equals("LMeterLACTTicket"))
                        {
                            // Both ticket kinds are filtered on TicketDate, which must be set on
                            // every ticket for the .Value call to succeed.
                            var currentDayMeterlactTickets = lstAllmeterlactTickets.Where(a => a.TicketDate.Value.Date.Equals(currentDay)).ToList();
                            //Entity Type string
                            if (currentDayMeterlactTickets != null && currentDayMeterlactTickets.Count > 0)
                            {
                                sbReadingsString.Append('\"');
                                sbReadingsString.Append(curr);
                                sbReadingsString.Append('\"');
                                sbReadingsString.Append(" : [");
                            }
                            currentDayMeterlactTickets.ForEach(item =>
                            {
                                item.IsFinalized = item.ShouldSync;
                                sbReadingsString.Append(Newtonsoft.Json.JsonConvert.SerializeObject(item,
                                    Newtonsoft.Json.Formatting.None,
                                    new Newtonsoft.Json.JsonSerializerSettings
                                    {
                                        NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore,
                                        StringEscapeHandling = StringEscapeHandling.EscapeNonAscii
                                    }));

                                if (currentDayMeterlactTickets.Count > 1)
                                    sbReadingsString.Append(",");
                            }
                            );
                            if (currentDayMeterlactTickets.Count > 0)
                            {
                                // Kept in LACTTickets, which SyncObjects saves through
                                // meterLactTicketBL.
                                currResponse.LACTTickets = currentDayMeterlactTickets;
                                if (sbReadingsString.Length > 0 && sbReadingsString[sbReadingsString.Length - 1] == ',')
                                    sbReadingsString.Remove(sbReadingsString.Length - 1, 1);
                                sbReadingsString.Append("],");
                            }
                        }
                        else if (curr.Equals("LTankRunTicket"))
                        {
                            // Tank run tickets follow the same steps as LACT tickets, under the
                            // LTankRunTicket key.
                            var currentDayTankrunTickets = lstAlltankrunTickets.Where(a => a.TicketDate.Value.Date.Equals(currentDay)).ToList();
                            //Entity Type string
                            if (currentDayTankrunTickets != null && currentDayTankrunTickets.Count > 0)
                            {
                                sbReadingsString.Append('\"');
                                sbReadingsString.Append(curr);
                                sbReadingsString.Append('\"');
                                sbReadingsString.Append(" : [");
                            }
                            currentDayTankrunTickets.ForEach(item =>
                            {
                                item.IsFinalized = item.ShouldSync;
                                sbReadingsString.Append(Newtonsoft.Json.JsonConvert.SerializeObject(item,
                                    Newtonsoft.Json.Formatting.None,
                                    new Newtonsoft.Json.JsonSerializerSettings
                                    {
                                        NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore,
                                        StringEscapeHandling = StringEscapeHandling.EscapeNonAscii
                                    }));

                                if (currentDayTankrunTickets.Count > 1)
                                    sbReadingsString.Append(",");
                            }
                          );
                            if (currentDayTankrunTickets.Count > 0)
                            {
                                // SyncObjects saves this list through tankRunTicketBL.
                                currResponse.TankRunTickets = currentDayTankrunTickets;
                                if (sbReadingsString.Length > 0 && sbReadingsString[sbReadingsString.Length - 1] == ',')
                                    sbReadingsString.Remove(sbReadingsString.Length - 1, 1);
                                sbReadingsString.Append("],");
                            }
                        }
                        else if (curr.Equals("LCustomEntity"))
                        {
                            // Records whether this day opened an LCustomEntity object, so the
                            // matching closing braces are added only when it did.
                            bool isLCustom = false;
                            var currentDaycustomReadings = lstAllcustomReadings.Where(a => a.ReadingDate.Date.Equals(currentDay)).ToList();
                            //Entity Type string
                            if (currentDaycustomReadings != null && currentDaycustomReadings.Count > 0)
                            {
                                sbReadingsString.Append('\"');
                                sbReadingsString.Append(curr);
                                sbReadingsString.Append('\"');
                                // Custom readings are written as an object rather than an array: a
                                // Readings array followed by a custo object holding the attribute
                                // values by type. The final shape is "LCustomEntity" : {
                                // "Readings":[...],"custo":{...}}.
                                sbReadingsString.Append(" : { \"Readings\":[");
                                isLCustom = true;
                            }
                            currentDaycustomReadings.ForEach(item =>
                            {
                                item.IsFinalized = item.ShouldSync;
                                // Unlike the other kinds, custom readings are serialised without
                                // EscapeNonAscii, so non-ASCII text in their own fields is written
                                // as-is. Their string attribute values below are still escaped.
                                sbReadingsString.Append(Newtonsoft.Json.JsonConvert.SerializeObject(item,
                                    Newtonsoft.Json.Formatting.None,
                                    new Newtonsoft.Json.JsonSerializerSettings
                                    {
                                        NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore
                                    }));

                                if (currentDaycustomReadings.Count > 1)
                                    sbReadingsString.Append(",");
                            }
                          );
                            if (currentDaycustomReadings.Count > 0)
                            {
                                // The typed attribute lists below are kept on currResponse only
                                // for value kinds that have entries on this day.
                                currResponse.CustomReadings = currentDaycustomReadings;

                                if (sbReadingsString.Length > 0 && sbReadingsString[sbReadingsString.Length - 1] == ',')
                                    sbReadingsString.Remove(sbReadingsString.Length - 1, 1);
                                sbReadingsString.Append("],");
                                // Opens the custo object. If none of the six value kinds has
                                // entries, the object stays empty and ends up as "custo":{} once
                                // the closing braces are added.
                                sbReadingsString.Append("\"custo\":{");
                                // Attribute values belong to this day when their ReadingID equals
                                // that of any custom reading of the day. For example, readings
                                // with IDs 5 and 7 pick up every decimal value whose ReadingID is
                                // 5 or 7. Every ReadingID on both sides must be set for .Value to
                                // succeed.
                                var currentDayDecimalReadings = lstAllcustomDecimalReadings.Where(a => currentDaycustomReadings.Exists(b => b.ReadingID.Value.Equals(a.ReadingID.Value))).ToList();
                                var currentDayIntegerReadings = lstAllcustomIntegerReadings.Where(a => currentDaycustomReadings.Exists(b => b.ReadingID.Value.Equals(a.ReadingID.Value))).ToList();
                                var currentDayStringReadings = lstAllcustomStringReadings.Where(a => currentDaycustomReadings.Exists(b => b.ReadingID.Value.Equals(a.ReadingID.Value))).ToList();
                                var currentDayTextReadings = lstAllcustomTextReadings.Where(a => currentDaycustomReadings.Exists(b => b.ReadingID.Value.Equals(a.ReadingID.Value))).ToList();
                                var currentDayDateReadings = lstAllcustomDateReadings.Where(a => currentDaycustomReadings.Exists(b => b.ReadingID.Value.Equals(a.ReadingID.Value))).ToList();
                                var currentDayBitReadings = lstAllcustomBitReadings.Where(a => currentDaycustomReadings.Exists(b => b.ReadingID.Value.Equals(a.ReadingID.Value))).ToList();
                                // Value kinds are written under short keys in a fixed order: decs,
                                // ints, strs, txts, bits, dts. This order does not depend on the
                                // order of the filters above.
                                if (currentDayDecimalReadings != null && currentDayDecimalReadings.Count > 0)
                                {
                                    sbReadingsString.Append("\"decs\":[");
                                }
                                currentDayDecimalReadings.ForEach(item =>
                                {
                                    // Attribute values keep null properties, written as null,
                                    // unlike the parent records, where nulls are omitted.
                                    sbReadingsString.Append(Newtonsoft.Json.JsonConvert.SerializeObject(item,
                                    Newtonsoft.Json.Formatting.None,
                                    new Newtonsoft.Json.JsonSerializerSettings
                                    {
                                        NullValueHandling = Newtonsoft.Json.NullValueHandling.Include
                                    }));

                                    if (currentDayDecimalReadings.Count > 1)
                                        sbReadingsString.Append(",");
                                }
                                );
                                if (currentDayDecimalReadings.Count > 0)
                                {
                                    // Stored so SyncObjects can tell that decimal values were sent
                                    // and delete the stored decimal rows before saving the
                                    // readings.
                                    currResponse.DecimalReadings = currentDayDecimalReadings;
                                    if (sbReadingsString.Length > 0 && sbReadingsString[sbReadingsString.Length - 1] == ',')
                                        sbReadingsString.Remove(sbReadingsString.Length - 1, 1);
                                    sbReadingsString.Append("],");
                                }
                                if (currentDayIntegerReadings != null && currentDayIntegerReadings.Count > 0)
                                {
                                    sbReadingsString.Append("\"ints\":[");
                                }
                                currentDayIntegerReadings.ForEach(item =>
                                {
                                    sbReadingsString.Append(Newtonsoft.Json.JsonConvert.SerializeObject(item,
                                    Newtonsoft.Json.Formatting.None,
                                    new Newtonsoft.Json.JsonSerializerSettings
                                    {
                                        NullValueHandling = Newtonsoft.Json.NullValueHandling.Include
                                    }));

                                    if (currentDayIntegerReadings.Count > 1)
                                        sbReadingsString.Append(",");
                                }
                               );
                                if (currentDayIntegerReadings.Count > 0)
                                {
                                    currResponse.IntegerReadings = currentDayIntegerReadings;
                                    if (sbReadingsString.Length > 0 && sbReadingsString[sbReadingsString.Length - 1] == ',')
                                        sbReadingsString.Remove(sbReadingsString.Length - 1, 1);
                                    sbReadingsString.Append("],");
                                }
                                // String values are the only attribute kind serialised with
                                // EscapeNonAscii.
                                if (currentDayStringReadings != null && currentDayStringReadings.Count > 0)
                                {
                                    sbReadingsString.Append("\"strs\":[");
                                }
                                currentDayStringReadings.ForEach(item =>
                                {
                                    sbReadingsString.Append(Newtonsoft.Json.JsonConvert.SerializeObject(item,
                                        Newtonsoft.Json.Formatting.None,
                                        new Newtonsoft.Json.JsonSerializerSettings
                                        {
                                            NullValueHandling = Newtonsoft.Json.NullValueHandling.Include,
                                            StringEscapeHandling = StringEscapeHandling.EscapeNonAscii
                                        }));

                                    if (currentDayStringReadings.Count > 1)
                                        sbReadingsString.Append(",");
                                }
                            );
                                if (currentDayStringReadings.Count > 0)
                                {
                                    currResponse.StringReadings = currentDayStringReadings;
                                    if (sbReadingsString.Length > 0 && sbReadingsString[sbReadingsString.Length - 1] == ',')
                                        sbReadingsString.Remove(sbReadingsString.Length - 1, 1);
                                    sbReadingsString.Append("],");
                                }
                                // Text values, unlike string values, are written without escaping
                                // non-ASCII characters.
                                if (currentDayTextReadings != null && currentDayTextReadings.Count > 0)
                                    sbReadingsString.Append("\"txts\":[");
                                currentDayTextReadings.ForEach(item =>
                                {
                                    sbReadingsString.Append(Newtonsoft.Json.JsonConvert.SerializeObject(item,
                                        Newtonsoft.Json.Formatting.None,
                                        new Newtonsoft.Json.JsonSerializerSettings
                                        {
                                            NullValueHandling = Newtonsoft.Json.NullValueHandling.Include
                                        }));

                                    if (currentDayTextReadings.Count > 1)
                                        sbReadingsString.Append(",");
                                }
                                );
                                if (currentDayTextReadings.Count > 0)
                                {
                                    currResponse.TextReadings = currentDayTextReadings;
                                    if (sbReadingsString.Length > 0 && sbReadingsString[sbReadingsString.Length - 1] == ',')
                                        sbReadingsString.Remove(sbReadingsString.Length - 1, 1);
                                    sbReadingsString.Append("],");
                                }
                                // Bit values come before date values, even though the date values
                                // were filtered earlier.
                                if (currentDayBitReadings != null && currentDayBitReadings.Count > 0)
                                    sbReadingsString.Append("\"bits\":[");
                                currentDayBitReadings.ForEach(item =>
                                {
                                    sbReadingsString.Append(Newtonsoft.Json.JsonConvert.SerializeObject(item,
                                        Newtonsoft.Json.Formatting.None,
                                        new Newtonsoft.Json.JsonSerializerSettings
                                        {
                                            NullValueHandling = Newtonsoft.Json.NullValueHandling.Include
                                        }));

                                    if (currentDayBitReadings.Count > 1)
                                        sbReadingsString.Append(",");
                                }
                                );
                                if (currentDayBitReadings.Count > 0)
                                {
                                    currResponse.BitReadings = currentDayBitReadings;
                                    if (sbReadingsString.Length > 0 && sbReadingsString[sbReadingsString.Length - 1] == ',')
                                        sbReadingsString.Remove(sbReadingsString.Length - 1, 1);
                                    sbReadingsString.Append("],");
                                }
                                // Date values are the last array inside custo.
                                if (currentDayDateReadings != null && currentDayDateReadings.Count > 0)
                                    sbReadingsString.Append("\"dts\":[");
                                currentDayDateReadings.ForEach(item =>
                                {
                                    sbReadingsString.Append(Newtonsoft.Json.JsonConvert.SerializeObject(item,
                                        Newtonsoft.Json.Formatting.None,
                                        new Newtonsoft.Json.JsonSerializerSettings
                                        {
                                            NullValueHandling = Newtonsoft.Json.NullValueHandling.Include
                                        }));

                                    if (currentDayDateReadings.Count > 1)
                                        sbReadingsString.Append(",");
                                }
                                );
                                if (currentDayDateReadings.Count > 0)
                                {
                                    currResponse.DateReadings = currentDayDateReadings;
                                    if (sbReadingsString.Length > 0 && sbReadingsString[sbReadingsString.Length - 1] == ',')
                                        sbReadingsString.Remove(sbReadingsString.Length - 1, 1);
                                    sbReadingsString.Append("],");
                                }
                            }
                            // Drops the separator after the last value array, so custo ends with a
                            // bracket before it is closed.
                            if (sbReadingsString.Length > 0 && sbReadingsString[sbReadingsString.Length - 1] == ',')
                                sbReadingsString.Remove(sbReadingsString.Length - 1, 1);
                            // The first brace closes custo and the second closes the LCustomEntity
                            // object. No separator follows because LCustomEntity is the last kind
                            // in currReadings.
                            if (isLCustom)
                                sbReadingsString.Append("}}");
                        }
                    }
                    // Strips the separator left by the last kind that had records. When the day
                    // ends with custom readings, the text already ends in a brace and nothing
                    // changes.
                    if (sbReadingsString.Length > 0 && sbReadingsString[sbReadingsString.Length - 1] == ',')
                        sbReadingsString.Remove(sbReadingsString.Length - 1, 1);
                    // An empty day produces an empty string here. For a day with one equipment
                    // reading and two well readings, the text is "LEquipmentReading" :
                    // [{...}],"LWellReading" : [{...},{...}].
                    currResponse.SyncData = sbReadingsString.ToString();
                    // ReadingDate is the midnight value of the day, so daily responses are
                    // appended newest first.
                    lstResponse.Add(new PerDateUploadResponse { ReadingDate = currentDay, PerDayUploadResponse = currResponse });

                }

                //Custom readings Sync data

                List<PerDateUploadResponse> lstNewApproachResponse = new List<PerDateUploadResponse>();
                // Passes the undecremented latest display date rather than the loop's currentDay,
                // so the window the helper excludes is measured from the same end as the loop
                // above. Custom readings inside the window were already sent in the daily
                // responses and are not sent again here.
                lstNewApproachResponse = SyncDataForCustomReading(lstAllcustomReadings, (DateTime)currRoute.LatestReadingDisplayDate, numReadingDays, lstAllcustomIntegerReadings, lstAllcustomDateReadings, lstAllcustomStringReadings, lstAllcustomTextReadings, lstAllcustomDecimalReadings, lstAllcustomBitReadings);
                // Older custom readings come after all the daily responses, so the returned list
                // is not in one date order overall.
                if (lstNewApproachResponse.Count > 0)
                    lstResponse.AddRange(lstNewApproachResponse);
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
            // Reached only when no exception occurred; the returned list is never null but may be
            // empty.
            return lstResponse;
        }

        /// <summary>
        /// Clears the pending flag on each list in the response and saves the records again with
        /// isFromRestore: false and isFromSync: true. It returns true on completion; every failure
        /// surfaces as a thrown Exception, never as false.
        /// </summary>
        public bool SyncObjects(UploadResponse response)
        {
            // A failure while saving one kind stops processing of the remaining kinds. Kinds
            // handled earlier in currReadings order have already been saved by then, and the
            // caller sees only a plain Exception with the message.
            try
            {
                // Every kind is visited once in currReadings order. Each branch tests the name
                // together with its list, so a null list falls through to the empty else.
                foreach (string curr in currReadings)
                {
                    // The PK list is new for every kind. Only the custom-reading branch passes it
                    // on, as the key list for deleting attribute rows.
                    List<long> lstPKs = new List<long>();

                    if (curr.Equals("LWellReading") && response.WellReadings != null)
                    {
                        response.WellReadings.ForEach(item =>
                        {
                            // ShouldSync is cleared to null and IsSyncedToServer set to 1 before
                            // saving, so the stored record no longer carries the flags that made
                            // it part of an upload.
                            item.ShouldSync = null;
                            item.IsSyncedToServer = 1;
                            // ColorCodeDict is replaced with an empty dictionary on every saved
                            // record of this kind.
                            item.ColorCodeDict = new Dictionary<string, byte>();
                        });
                        // An empty but non-null list skips the save.
                        if (response.WellReadings.Count > 0)
                        {
                            // CreateMany receives the whole list at once, with isFromRestore false
                            // and isFromSync true; what those flags change is decided inside the
                            // business-logic layer.
                            _uploadRequest.wellReadingBL.CreateMany(response.WellReadings, isFromRestore: false, isFromSync: true);
                        }
                    }
                    else if (curr.Equals("LCustomEntity") && response.CustomReadings != null)
                    {
                        // Starts true and turns false as soon as any attribute delete reports
                        // failure.
                        bool bRes = true;
                        // Custom readings get the same flag changes as the other kinds, except
                        // that ColorCodeDict is left as it was.
                        response.CustomReadings.ForEach(item =>
                        {
                            item.ShouldSync = null;
                            item.IsSyncedToServer = 1;
                            // The PK of each custom reading is gathered to select the attribute
                            // rows to delete before the readings are saved again.
                            lstPKs.Add(item.PK);
                        });
                        if (response.CustomReadings.Count > 0)
                        {
                            // Each delete runs only when the response carries values of that type.
                            // A type with no values in the response leaves its stored rows
                            // untouched.
                            if (response.IntegerReadings != null && response.IntegerReadings.Count > 0)
                            {
                                CustomIntegerObjectDAL cio = new CustomIntegerObjectDAL();
                                // Because of the && operator, once one delete has returned false
                                // the later DeleteMany calls are not made at all. Each DAL object
                                // is created on the spot with its parameterless constructor rather
                                // than taken from _uploadRequest.
                                bRes = bRes && cio.DeleteMany(lstPKs);
                            }
                            if (response.DecimalReadings != null && response.DecimalReadings.Count > 0)
                            {
                                CustomDecimalObjectDAL cdo = new CustomDecimalObjectDAL();
                                bRes = bRes && cdo.DeleteMany(lstPKs);
                            }
                            if (response.DateReadings != null && response.DateReadings.Count > 0)
                            {
                                CustomDateObjectDAL cdto = new CustomDateObjectDAL();
                                bRes = bRes && cdto.DeleteMany(lstPKs);
                            }
                            if (response.StringReadings != null && response.StringReadings.Count > 0)
                            {
                                CustomStringObjectDAL cso = new CustomStringObjectDAL();
                                bRes = bRes && cso.DeleteMany(lstPKs);
                            }
                            if (response.TextReadings != null && response.TextReadings.Count > 0)
                            {
                                CustomTextObjectDAL cto = new CustomTextObjectDAL();
                                bRes = bRes && cto.DeleteMany(lstPKs);
                            }
                            if (response.BitReadings != null && response.BitReadings.Count > 0)
                            {
                                CustomBitObjectDAL cbo = new CustomBitObjectDAL();
                                bRes = bRes && cbo.DeleteMany(lstPKs);
                            }
                            // The readings are saved only when every delete that ran returned
                            // true. If one failed, the readings are not saved, no exception is
                            // thrown, and the method still returns true.
                            if (bRes)
                            {
                                // The typed attribute lists in the response are not saved here;
                                // only the parent custom readings are passed to CreateMany.
                                _uploadRequest.custBL.CreateMany(response.CustomReadings, isFromRestore: false, isFromSync: true);
                            }
                        }
                    }
                    else if (curr.Equals("LWellTestReading") && response.WellTestReadings != null)
                    {
                        // Well tests, like well readings and the meter, tank and ticket kinds
                        // below, get ShouldSync cleared, IsSyncedToServer set to 1 and an empty
                        // ColorCodeDict.
                        response.WellTestReadings.ForEach(item =>
                        {
                            item.ShouldSync = null;
                            item.IsSyncedToServer = 1;
                            item.ColorCodeDict = new Dictionary<string, byte>();
                        });
                        if (response.WellTestReadings.Count > 0)
                        {
                            _uploadRequest.wellTestBL.CreateMany(response.WellTestReadings, isFromRestore: false, isFromSync: true);
                        }
                    }
                    else if (curr.Equals("LEquipmentReading") && response.EquipmentReadings != null)
                    {
                        response.EquipmentReadings.ForEach(item =>
                        {
                            item.ShouldSync = null;
                            item.IsSyncedToServer = 1;
                            item.ColorCodeDict = new Dictionary<string, byte>();
                        });

                        if (response.EquipmentReadings.Count > 0)
                        {
                            _uploadRequest.equipmentReadingBL.CreateMany(response.EquipmentReadings, isFromRestore: false, isFromSync: true);
                        }
                    }
                    else if (curr.Equals("LDigitalMeterGASReading") && response.DigitalMeterGasReadings != null)
                    {
                        // Gas meter readings are reset the same way and saved through meterDMGRBL.
                        response.DigitalMeterGasReadings.ForEach(item =>
                        {
                            item.ShouldSync = null;
                            item.IsSyncedToServer = 1;
                            item.ColorCodeDict = new Dictionary<string, byte>();
                        });
                        if (response.DigitalMeterGasReadings.Count > 0)
                        {
                            _uploadRequest.meterDMGRBL.CreateMany(response.DigitalMeterGasReadings, isFromRestore: false, isFromSync: true);
                        }
                    }
                    else if (curr.Equals("LDigitalMeterOilWaterReading") && response.DigitalMeterOilWaterReadings != null)
                    {
                        response.DigitalMeterOilWaterReadings.ForEach(item =>
                        {
                            item.ShouldSync = null;
                            item.IsSyncedToServer = 1;
                            item.ColorCodeDict = new Dictionary<string, byte>();
                        });
                        if (response.DigitalMeterOilWaterReadings.Count > 0)
                        {
                            _uploadRequest.meterDMOWBL.CreateMany(response.DigitalMeterOilWaterReadings, isFromRestore: false, isFromSync: true);
                        }
                    }
                    else if (curr.Equals("LLACTMeterReading") && response.LACTMeters != null)
                    {
                        // The LACTMeters list, filled under the LLACTMeterReading key when the
                        // payload was built, is saved through meterLACTBL.
                        response.LACTMeters.ForEach(item =>
                        {
                            item.ShouldSync = null;
                            item.IsSyncedToServer = 1;
                            item.ColorCodeDict = new Dictionary<string, byte>();
                        });
                        if (response.LACTMeters.Count > 0)
                        {
                            _uploadRequest.meterLACTBL.CreateMany(response.LACTMeters, isFromRestore: false, isFromSync: true);
                        }
                    }
                    else if (curr.Equals("LOdometerMeterReading") && response.OdoMeterReadings != null)
                    {
                        response.OdoMeterReadings.ForEach(item =>
                        {
                            item.ShouldSync = null;
                            item.IsSyncedToServer = 1;
                            item.ColorCodeDict = new Dictionary<string, byte>();
                        });
                        if (response.OdoMeterReadings.Count > 0)
                        {
                            _uploadRequest.meteromBL.CreateMany(response.OdoMeterReadings, isFromRestore: false, isFromSync: true);
                        }
                    }
                    else if (curr.Equals("LSinglePhaseOilTankReading") && response.SinglePhaseOilTankReadings != null)
                    {
                        response.SinglePhaseOilTankReadings.ForEach(item =>
                        {
                            item.ShouldSync = null;
                            item.IsSyncedToServer = 1;
                            item.ColorCodeDict = new Dictionary<string, byte>();
                        });
                        if (response.SinglePhaseOilTankReadings.Count > 0)
                        {
                            _uploadRequest.tankSPOTBL.CreateMany(response.SinglePhaseOilTankReadings, isFromRestore: false, isFromSync: true);
                        }
                    }
                    else if (curr.Equals("LSinglePhaseWaterTankReading") && response.SinglePhaseWaterTankReadings != null)
                    {
                        response.SinglePhaseWaterTankReadings.ForEach(item =>
                        {
                            item.ShouldSync = null;
                            item.IsSyncedToServer = 1;
                            item.ColorCodeDict = new Dictionary<string, byte>();
                        });
                        if (response.SinglePhaseWaterTankReadings.Count > 0)
                        {
                            _uploadRequest.tankSPWTBL.CreateMany(response.SinglePhaseWaterTankReadings, isFromRestore: false, isFromSync: true);
                        }
                    }
                    else if (curr.Equals("LDualPhaseOilWaterTankReading") && response.DualPhaseOilWaterTankReadings != null)
                    {
                        response.DualPhaseOilWaterTankReadings.ForEach(item =>
                        {
                            item.ShouldSync = null;
                            item.IsSyncedToServer = 1;
                            item.ColorCodeDict = new Dictionary<string, byte>();
                        });
                        if (response.DualPhaseOilWaterTankReadings.Count > 0)
                        {
                            _uploadRequest.tankDPWTBL.CreateMany(response.DualPhaseOilWaterTankReadings, isFromRestore: false, isFromSync: true);
                        }
                    }
                    else if (curr.Equals("LMeterLACTTicket") && response.LACTTickets != null)
                    {
                        // This branch assigns the same three fields in a different order. The
                        // order has no effect, because each field is set independently.
                        response.LACTTickets.ForEach(item =>
                        {
                            item.ShouldSync = null;
                            item.ColorCodeDict = new Dictionary<string, byte>();
                            item.IsSyncedToServer = 1;
                        });
                        if (response.LACTTickets.Count > 0)
                        {
                            _uploadRequest.meterLactTicketBL.CreateMany(response.LACTTickets, isFromRestore: false, isFromSync: true);
                        }
                    }
                    else if (curr.Equals("LTankRunTicket") && response.TankRunTickets != null)
                    {
                        response.TankRunTickets.ForEach(item =>
                        {
                            item.ShouldSync = null;
                            item.IsSyncedToServer = 1;
                            item.ColorCodeDict = new Dictionary<string, byte>();
                        });
                        if (response.TankRunTickets.Count > 0)
                        {
                            _uploadRequest.tankRunTicketBL.CreateMany(response.TankRunTickets, isFromRestore: false, isFromSync: true);
                        }
                    }
                    else if (curr.Equals("LDowntimeEvent", StringComparison.CurrentCultureIgnoreCase) && response.DownTimeEvents != null)
                    {
                        // Only ShouldSync is cleared for downtime events; IsSyncedToServer and
                        // ColorCodeDict are left unchanged. This is also the only branch whose
                        // name test ignores case, which matches the same fixed entry in
                        // currReadings.
                        response.DownTimeEvents.ForEach(item =>
                        {
                            item.ShouldSync = null;
                            lstPKs.Add(item.PK);
                        });
                        if (response.DownTimeEvents.Count > 0)
                        {
                            // Saved with the same flags as every other kind.
                            _uploadRequest.downtimeBL.CreateMany(response.DownTimeEvents, isFromRestore: false, isFromSync: true);
                        }
                    }
                    else
                    {
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
            // True is returned whenever no exception escaped, including when custom readings were
            // skipped after a failed delete.
            return true;
        }


        /// <summary>
        /// Builds the LCustomEntity fragment for the given readings with no date filtering, and
        /// without changing any record's flags or filling any UploadResponse. It reads nothing from
        /// _uploadRequest, so it also works on an instance made with the parameterless constructor.
        /// An empty customReadings list yields an empty string, but the list itself must not be
        /// null, because the null test guards only the header.
        /// </summary>
        public String EventUpsertData(List<CustomReading> customReadings, List<IntegerReading> customIntegerReadings,
                                                  List<DateReading> customDateReadings, List<StringReading> customStringReadings, List<TextReading> customTextReadings,
                                                  List<DecimalReading> customDecimalReadings, List<BitReading> customBitReadings)
        {
            // A local builder is used, so this method leaves sbReadingsString as it was.
            StringBuilder eventReading = new StringBuilder();


            // Set only when the header was written. It decides at the end whether the two opened
            // objects are closed.
            bool bSyncEntered = false;
            if (customReadings != null && customReadings.Count > 0)
            {
                eventReading.Append('\"');
                eventReading.Append("LCustomEntity");
                eventReading.Append('\"');
                eventReading.Append(" : { \"Readings\":[");
                bSyncEntered = true;
            }
            // IsFinalized is not copied from ShouldSync here, unlike the daily builds, so the
            // serialised readings carry whatever IsFinalized they already hold.
            customReadings.ForEach(item =>
            {
                // Parent readings are written with nulls omitted and without ASCII escaping, the
                // same as in the daily builds.
                eventReading.Append(Newtonsoft.Json.JsonConvert.SerializeObject(item,
                    Newtonsoft.Json.Formatting.None,
                    new Newtonsoft.Json.JsonSerializerSettings
                    {
                        NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore
                    }));

                if (customReadings.Count > 1)
                    eventReading.Append(",");
            }
            );

            // When customReadings is non-empty, the six attribute lists are filtered and must be
            // non-null then. With an empty list they are never read.
            if (customReadings.Count > 0)
            {
                if (eventReading.Length > 0 && eventReading[eventReading.Length - 1] == ',')
                    eventReading.Remove(eventReading.Length - 1, 1);
                eventReading.Append("],");
                eventReading.Append("\"custo\":{");
                // Only values whose ReadingID belongs to one of the given readings are included,
                // so the caller may pass attribute lists larger than the readings need.
                var currentDayDecimalReadings = customDecimalReadings.Where(a => customReadings.Exists(b => b.ReadingID.Value.Equals(a.ReadingID.Value))).ToList();
                var currentDayIntegerReadings = customIntegerReadings.Where(a => customReadings.Exists(b => b.ReadingID.Value.Equals(a.ReadingID.Value))).ToList();
                var currentDayStringReadings = customStringReadings.Where(a => customReadings.Exists(b => b.ReadingID.Value.Equals(a.ReadingID.Value))).ToList();
                var currentDayTextReadings = customTextReadings.Where(a => customReadings.Exists(b => b.ReadingID.Value.Equals(a.ReadingID.Value))).ToList();
                var currentDayDateReadings = customDateReadings.Where(a => customReadings.Exists(b => b.ReadingID.Value.Equals(a.ReadingID.Value))).ToList();
                var currentDayBitReadings = customBitReadings.Where(a => customReadings.Exists(b => b.ReadingID.Value.Equals(a.ReadingID.Value))).ToList();
                // Keys and serializer settings match the daily build: decs, ints, strs
                // (ASCII-escaped), txts, bits and dts, each written only when it has entries.
                if (currentDayDecimalReadings != null && currentDayDecimalReadings.Count > 0)
                {
                    eventReading.Append("\"decs\":[");

                }
                currentDayDecimalReadings.ForEach(item =>
                {
                    eventReading.Append(Newtonsoft.Json.JsonConvert.SerializeObject(item,
                        Newtonsoft.Json.Formatting.None,
                        new Newtonsoft.Json.JsonSerializerSettings
                        {
                            NullValueHandling = Newtonsoft.Json.NullValueHandling.Include
                        }));
                    if (currentDayDecimalReadings.Count > 1)
                        eventReading.Append(",");
                }
                );
                if (currentDayDecimalReadings.Count > 0)
                {
                    if (eventReading.Length > 0 && eventReading[eventReading.Length - 1] == ',')
                        eventReading.Remove(eventReading.Length - 1, 1);
                    eventReading.Append("],");
                }
                if (currentDayIntegerReadings != null && currentDayIntegerReadings.Count > 0)
                {
                    eventReading.Append("\"ints\":[");
                }
                currentDayIntegerReadings.ForEach(item =>
                {
                    eventReading.Append(Newtonsoft.Json.JsonConvert.SerializeObject(item,
                        Newtonsoft.Json.Formatting.None,
                        new Newtonsoft.Json.JsonSerializerSettings
                        {
                            NullValueHandling = Newtonsoft.Json.NullValueHandling.Include
                        }));

                    if (currentDayIntegerReadings.Count > 1)
                        eventReading.Append(",");
                }
               );
                if (currentDayIntegerReadings.Count > 0)
                {
                    if (eventReading.Length > 0 && eventReading[eventReading.Length - 1] == ',')
                        eventReading.Remove(eventReading.Length - 1, 1);
                    eventReading.Append("],");
                }
                // String values again use EscapeNonAscii, unlike every other part of this
                // fragment.
                if (currentDayStringReadings != null && currentDayStringReadings.Count > 0)
                {
                    eventReading.Append("\"strs\":[");
                }
                currentDayStringReadings.ForEach(item =>
                {
                    eventReading.Append(Newtonsoft.Json.JsonConvert.SerializeObject(item,
                        Newtonsoft.Json.Formatting.None,
                        new Newtonsoft.Json.JsonSerializerSettings
                        {
                            NullValueHandling = Newtonsoft.Json.NullValueHandling.Include,
                            StringEscapeHandling = StringEscapeHandling.EscapeNonAscii
                        }));

                    if (currentDayStringReadings.Count > 1)
                        eventReading.Append(",");
                }
            );
                if (currentDayStringReadings.Count > 0)
                {
                    if (eventReading.Length > 0 && eventReading[eventReading.Length - 1] == ',')
                        eventReading.Remove(eventReading.Length - 1, 1);
                    eventReading.Append("],");
                }
                if (currentDayTextReadings != null && currentDayTextReadings.Count > 0)
                    eventReading.Append("\"txts\":[");
                currentDayTextReadings.ForEach(item =>
                {
                    eventReading.Append(Newtonsoft.Json.JsonConvert.SerializeObject(item,
                        Newtonsoft.Json.Formatting.None,
                        new Newtonsoft.Json.JsonSerializerSettings
                        {
                            NullValueHandling = Newtonsoft.Json.NullValueHandling.Include
                        }));

                    if (currentDayTextReadings.Count > 1)
                        eventReading.Append(",");
                }
                );
                if (currentDayTextReadings.Count > 0)
                {
                    if (eventReading.Length > 0 && eventReading[eventReading.Length - 1] == ',')
                        eventReading.Remove(eventReading.Length - 1, 1);
                    eventReading.Append("],");
                }
                if (currentDayBitReadings != null && currentDayBitReadings.Count > 0)
                    eventReading.Append("\"bits\":[");
                currentDayBitReadings.ForEach(item =>
                {
                    eventReading.Append(Newtonsoft.Json.JsonConvert.SerializeObject(item,
                        Newtonsoft.Json.Formatting.None,
                        new Newtonsoft.Json.JsonSerializerSettings
                        {
                            NullValueHandling = Newtonsoft.Json.NullValueHandling.Include
                        }));
                    if (currentDayBitReadings.Count > 1)
                        eventReading.Append(",");
                }
                );
                if (currentDayBitReadings.Count > 0)
                {
                    if (eventReading.Length > 0 && eventReading[eventReading.Length - 1] == ',')
                        eventReading.Remove(eventReading.Length - 1, 1);
                    eventReading.Append("],");
                }
                if (currentDayDateReadings != null && currentDayDateReadings.Count > 0)
                    eventReading.Append("\"dts\":[");
                currentDayDateReadings.ForEach(item =>
                {
                    eventReading.Append(Newtonsoft.Json.JsonConvert.SerializeObject(item,
                        Newtonsoft.Json.Formatting.None,
                        new Newtonsoft.Json.JsonSerializerSettings
                        {
                            NullValueHandling = Newtonsoft.Json.NullValueHandling.Include
                        }));

                    if (currentDayDateReadings.Count > 1)
                        eventReading.Append(",");
                }
                );
                if (currentDayDateReadings.Count > 0)
                {
                    if (eventReading.Length > 0 && eventReading[eventReading.Length - 1] == ',')
                        eventReading.Remove(eventReading.Length - 1, 1);
                    eventReading.Append("],");
                }
            }
            // Removes the separator after the last array written inside custo.
            if (eventReading.Length > 0 && eventReading[eventReading.Length - 1] == ',')
                eventReading.Remove(eventReading.Length - 1, 1);
            // Closes custo and the LCustomEntity object. With no readings nothing was opened, and
            // the result stays empty.
            if (bSyncEntered)
                eventReading.Append("}}");

            if (eventReading.Length > 0 && eventReading[eventReading.Length - 1] == ',')
                eventReading.Remove(eventReading.Length - 1, 1);
            // The result has no enclosing braces and matches the form of SyncData, for example
            // "LCustomEntity" : { "Readings":[{...}],"custo":{"ints":[{...}]}}.
            return eventReading.ToString();
        }
        /// <summary>
        /// Produces one PerDateUploadResponse for each distinct ReadingDate among custom readings
        /// older than the window. Each response holds only custom data: its CustomReadings, the
        /// matching attribute lists, and a SyncData with a single LCustomEntity member. It writes
        /// through the shared sbReadingsString field, replacing the builder for every group.
        /// </summary>
        private List<PerDateUploadResponse> SyncDataForCustomReading(List<CustomReading> customReadings, DateTime currentDay, long numReadingDays, List<IntegerReading> customIntegerReadings,
                                                                      List<DateReading> customDateReadings, List<StringReading> customStringReadings, List<TextReading> customTextReadings,
                                                                      List<DecimalReading> customDecimalReadings, List<BitReading> customBitReadings)
        {
            List<PerDateUploadResponse> lstCustomOnlyResponse = new List<PerDateUploadResponse>();
            // Declared once for all groups and never reset. Since GroupBy never yields an empty
            // group, it is true from the first group on, and every group's fragment is closed with
            // two braces.
            bool bSyncEntered = false;

            // The empty dictionary created here is replaced by the query result below. GroupBy
            // keys are distinct, so ToDictionary cannot meet a duplicate key.
            Dictionary<DateTime, List<CustomReading>> customAllDateReadings = new Dictionary<DateTime, List<CustomReading>>();
            // The cutoff is the first day of the window, currentDay's date minus (numReadingDays - 1),
            // and only dates strictly earlier are kept. For example, the 10th with 3 days keeps
            // readings dated the 7th or earlier.
            // Grouping uses the full ReadingDate including its time, so two readings on the same
            // day at different times become separate entries.
            customAllDateReadings = customReadings.Where(a => a.ReadingDate.Date.CompareTo(currentDay.Date.AddDays(-1 * (numReadingDays - 1))) == -1).GroupBy(groupKey => groupKey.ReadingDate).OrderBy(order => order.Key).ToDictionary(kv => (kv.Key), v => v.ToList());


            // One response is built per entry. With no custom readings before the window the
            // dictionary is empty, and an empty list is returned.
            foreach (KeyValuePair<DateTime, List<CustomReading>> item2 in customAllDateReadings)
            {
                // Each group gets a new builder, so its SyncData holds only that group's readings.
                sbReadingsString = new StringBuilder();
                var customReadingObject = new UploadResponse();
                // Groups were formed on the exact ReadingDate, so every reading here shares one
                // timestamp.
                var currentDaycustomReadings = item2.Value;
                // Always true, since each group holds at least one reading, so the header is
                // written for every group.
                if (currentDaycustomReadings != null && currentDaycustomReadings.Count > 0)
                {
                    sbReadingsString.Append('\"');
                    sbReadingsString.Append("LCustomEntity");
                    sbReadingsString.Append('\"');
                    sbReadingsString.Append(" : { \"Readings\":[");
                    bSyncEntered = true;
                }
                currentDaycustomReadings.ForEach(item =>
                {
                    // As in the daily build, IsFinalized takes the value of ShouldSync before
                    // serialising.
                    item.IsFinalized = item.ShouldSync;
                    sbReadingsString.Append(Newtonsoft.Json.JsonConvert.SerializeObject(item,
                        Newtonsoft.Json.Formatting.None,
                        new Newtonsoft.Json.JsonSerializerSettings
                        {
                            NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore
                        }));

                    if (currentDaycustomReadings.Count > 1)
                        sbReadingsString.Append(",");
                }
                 );
                if (currentDaycustomReadings.Count > 0)
                {
                    // These readings are what SyncObjects later saves when this response is passed
                    // to it.
                    customReadingObject.CustomReadings = currentDaycustomReadings;

                    if (sbReadingsString.Length > 0 && sbReadingsString[sbReadingsString.Length - 1] == ',')
                        sbReadingsString.Remove(sbReadingsString.Length - 1, 1);
                    sbReadingsString.Append("],");
                    sbReadingsString.Append("\"custo\":{");
                    // Attribute values are matched to this group's readings by ReadingID in the
                    // same way as in the daily build, so each value lands in the group of the
                    // reading it belongs to.
                    var currentDayDecimalReadings = customDecimalReadings.Where(a => currentDaycustomReadings.Exists(b => b.ReadingID.Value.Equals(a.ReadingID.Value))).ToList();
                    var currentDayIntegerReadings = customIntegerReadings.Where(a => currentDaycustomReadings.Exists(b => b.ReadingID.Value.Equals(a.ReadingID.Value))).ToList();
                    var currentDayStringReadings = customStringReadings.Where(a => currentDaycustomReadings.Exists(b => b.ReadingID.Value.Equals(a.ReadingID.Value))).ToList();
                    var currentDayTextReadings = customTextReadings.Where(a => currentDaycustomReadings.Exists(b => b.ReadingID.Value.Equals(a.ReadingID.Value))).ToList();
                    var currentDayDateReadings = customDateReadings.Where(a => currentDaycustomReadings.Exists(b => b.ReadingID.Value.Equals(a.ReadingID.Value))).ToList();
                    var currentDayBitReadings = customBitReadings.Where(a => currentDaycustomReadings.Exists(b => b.ReadingID.Value.Equals(a.ReadingID.Value))).ToList();
                    if (currentDayDecimalReadings != null && currentDayDecimalReadings.Count > 0)
                    {
                        sbReadingsString.Append("\"decs\":[");
                    }
                    currentDayDecimalReadings.ForEach(item =>
                                                                {
                                                                    sbReadingsString.Append(Newtonsoft.Json.JsonConvert.SerializeObject(item,
                                                                        Newtonsoft.Json.Formatting.None,
                                                                        new Newtonsoft.Json.JsonSerializerSettings
                                                                        {
                                                                            NullValueHandling = Newtonsoft.Json.NullValueHandling.Include
                                                                        }));
                                                                    if (currentDayDecimalReadings.Count > 1)
                                                                        sbReadingsString.Append(",");
                                                                }
                                                                );
                    if (currentDayDecimalReadings.Count > 0)
                    {
                        // The typed lists stored on customReadingObject mirror exactly the arrays
                        // written into SyncData for this group.
                        customReadingObject.DecimalReadings = currentDayDecimalReadings;
                        if (sbReadingsString.Length > 0 && sbReadingsString[sbReadingsString.Length - 1] == ',')
                            sbReadingsString.Remove(sbReadingsString.Length - 1, 1);
                        sbReadingsString.Append("],");
                    }
                    if (currentDayIntegerReadings != null && currentDayIntegerReadings.Count > 0)
                    {
                        sbReadingsString.Append("\"ints\":[");
                    }
                    currentDayIntegerReadings.ForEach(item =>
                    {
                        sbReadingsString.Append(Newtonsoft.Json.JsonConvert.SerializeObject(item,
                            Newtonsoft.Json.Formatting.None,
                            new Newtonsoft.Json.JsonSerializerSettings
                            {
                                NullValueHandling = Newtonsoft.Json.NullValueHandling.Include
                            }));

                        if (currentDayIntegerReadings.Count > 1)
                            sbReadingsString.Append(",");
                    }
                   );
                    if (currentDayIntegerReadings.Count > 0)
                    {
                        customReadingObject.IntegerReadings = currentDayIntegerReadings;
                        if (sbReadingsString.Length > 0 && sbReadingsString[sbReadingsString.Length - 1] == ',')
                            sbReadingsString.Remove(sbReadingsString.Length - 1, 1);
                        sbReadingsString.Append("],");
                    }
                    if (currentDayStringReadings != null && currentDayStringReadings.Count > 0)
                    {
                        sbReadingsString.Append("\"strs\":[");
                    }
                    currentDayStringReadings.ForEach(item =>
                                                                {
                                                                    sbReadingsString.Append(Newtonsoft.Json.JsonConvert.SerializeObject(item,
                                                                        Newtonsoft.Json.Formatting.None,
                                                                        new Newtonsoft.Json.JsonSerializerSettings
                                                                        {
                                                                            NullValueHandling = Newtonsoft.Json.NullValueHandling.Include,
                                                                            StringEscapeHandling = StringEscapeHandling.EscapeNonAscii
                                                                        }));

                                                                    if (currentDayStringReadings.Count > 1)
                                                                        sbReadingsString.Append(",");
                                                                }
                                                                 );
                    if (currentDayStringReadings.Count > 0)
                    {
                        customReadingObject.StringReadings = currentDayStringReadings;
                        if (sbReadingsString.Length > 0 && sbReadingsString[sbReadingsString.Length - 1] == ',')
                            sbReadingsString.Remove(sbReadingsString.Length - 1, 1);
                        sbReadingsString.Append("],");
                    }
                    if (currentDayTextReadings != null && currentDayTextReadings.Count > 0)
                        sbReadingsString.Append("\"txts\":[");
                    currentDayTextReadings.ForEach(item =>
                                                                {
                                                                    sbReadingsString.Append(Newtonsoft.Json.JsonConvert.SerializeObject(item,
                                                                        Newtonsoft.Json.Formatting.None,
                                                                        new Newtonsoft.Json.JsonSerializerSettings
                                                                        {
                                                                            NullValueHandling = Newtonsoft.Json.NullValueHandling.Include
                                                                        }));

                                                                    if (currentDayTextReadings.Count > 1)
                                                                        sbReadingsString.Append(",");
                                                                }
                                                                 );
                    if (currentDayTextReadings.Count > 0)
                    {
                        customReadingObject.TextReadings = currentDayTextReadings;
                        if (sbReadingsString.Length > 0 && sbReadingsString[sbReadingsString.Length - 1] == ',')
                            sbReadingsString.Remove(sbReadingsString.Length - 1, 1);
                        sbReadingsString.Append("],");
                    }
                    if (currentDayBitReadings != null && currentDayBitReadings.Count > 0)
                        sbReadingsString.Append("\"bits\":[");
                    currentDayBitReadings.ForEach(item =>
                    {
                        sbReadingsString.Append(Newtonsoft.Json.JsonConvert.SerializeObject(item,
                            Newtonsoft.Json.Formatting.None,
                            new Newtonsoft.Json.JsonSerializerSettings
                            {
                                NullValueHandling = Newtonsoft.Json.NullValueHandling.Include
                            }));
                        if (currentDayBitReadings.Count > 1)
                            sbReadingsString.Append(",");
                    }
                     );
                    if (currentDayBitReadings.Count > 0)
                    {
                        customReadingObject.BitReadings = currentDayBitReadings;
                        if (sbReadingsString.Length > 0 && sbReadingsString[sbReadingsString.Length - 1] == ',')
                            sbReadingsString.Remove(sbReadingsString.Length - 1, 1);
                        sbReadingsString.Append("],");
                    }
                    if (currentDayDateReadings != null && currentDayDateReadings.Count > 0)
                        sbReadingsString.Append("\"dts\":[");
                    currentDayDateReadings.ForEach(item =>
                                                                {
                                                                    sbReadingsString.Append(Newtonsoft.Json.JsonConvert.SerializeObject(item,
                                                                        Newtonsoft.Json.Formatting.None,
                                                                        new Newtonsoft.Json.JsonSerializerSettings
                                                                        {
                                                                            NullValueHandling = Newtonsoft.Json.NullValueHandling.Include
                                                                        }));

                                                                    if (currentDayDateReadings.Count > 1)
                                                                        sbReadingsString.Append(",");
                                                                }
                                                                 );
                    if (currentDayDateReadings.Count > 0)
                    {
                        customReadingObject.DateReadings = currentDayDateReadings;
                        if (sbReadingsString.Length > 0 && sbReadingsString[sbReadingsString.Length - 1] == ',')
                            sbReadingsString.Remove(sbReadingsString.Length - 1, 1);
                        sbReadingsString.Append("],");
                    }
                }
                // Drops the separator after the last value array before custo is closed.
                if (sbReadingsString.Length > 0 && sbReadingsString[sbReadingsString.Length - 1] == ',')
                    sbReadingsString.Remove(sbReadingsString.Length - 1, 1);
                // Closes custo and LCustomEntity for every group, because bSyncEntered is already
                // true by the time any group reaches this point.
                if (bSyncEntered)
                    sbReadingsString.Append("}}");

                if (sbReadingsString.Length > 0 && sbReadingsString[sbReadingsString.Length - 1] == ',')
                    sbReadingsString.Remove(sbReadingsString.Length - 1, 1);
                // SyncData here contains only the LCustomEntity member, without enclosing braces.
                customReadingObject.SyncData = sbReadingsString.ToString();
                // The response's ReadingDate is the group's full timestamp, time of day included,
                // unlike the daily responses, whose dates are at midnight.
                lstCustomOnlyResponse.Add(new PerDateUploadResponse { ReadingDate = item2.Key, PerDayUploadResponse = customReadingObject });
            }
            return lstCustomOnlyResponse;
        }
    }

}
