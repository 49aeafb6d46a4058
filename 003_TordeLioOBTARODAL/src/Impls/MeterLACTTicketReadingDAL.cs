/*
 * Reads and writes MeterLactTicket rows through Entity Framework. Every method except UpdateMany
 * opens its own mainEntities context in a using block, so calls share no tracked state. CreateMany
 * upserts a batch in one of three ways. In normal mode it matches entries against rows preloaded
 * for the batch. In sync mode it queries once per entry. In restore mode it bulk-inserts without
 * matching. The read methods return one row by PK, the latest non-deleted ticket on or before a
 * day, or a filtered list.
 */
namespace TordeLio.OBTARO.DAL.Impls
{
    using Newtonsoft.Json;
    using TordeLio.OBTARO.DAL.Interfaces;
    using TordeLio.OBTARO.DataEntities;
    using TordeLio.OBTARO.Model.Model;
    using System;
    using System.Collections.Generic;
    using System.Data.Entity;
    using System.Linq;
    using TordeLio.OBTARO.Common.Requests;
    using TordeLio.OBTARO.Common.Utils;

    public class MeterLACTTicketReadingDAL : IMeter_LactTicketReadingDAL
    {
        /// <summary>
        /// Hands the whole batch and the table name to DataUtils.BulkUpdate. No context is opened
        /// here, and there is no change tracking or SaveChanges.
        /// </summary>
        public void UpdateMany(System.Collections.Generic.IEnumerable<MeterLactTicket> objs)
        {
            DataUtils.BulkUpdate<MeterLactTicket>(objs, "MeterLactTicket");
        }

        /// <summary>
        /// Returns objs when the save wrote at least one row and null when SaveChanges reports
        /// zero. The restore branch always returns objs.
        /// </summary>
        public IEnumerable<MeterLactTicket> CreateMany(IEnumerable<MeterLactTicket> objs, bool isFromRestore = false, bool isFromSync = false)
        {
            IEnumerable<MeterLactTicket> objInserted = null;
            using (mainEntities context = new mainEntities())
            {
                // isFromRestore takes precedence, so the isFromSync flag is ignored when both
                // flags are true.
                if (!isFromRestore)
                {

                    List<MeterLactTicket> listExistingMeterLactTicket = new List<MeterLactTicket>();
                    if (!isFromSync)
                    {
                        // Ordering by TicketDate picks the earliest ticket; First throws on an
                        // empty list, and the meters of the batch set the lookup scope.
                        MeterLactTicket firstDateEntry = objs.OrderBy(x => x.TicketDate).First();
                        DateTime? beginDate = firstDateEntry.TicketDate;
                        // Distinct keeps the Contains list short when many tickets share a meter.
                        // For example, ten tickets on two meters give two IDs.
                        var eqIDs = objs.Select(x => x.MeterID).Distinct().ToList();

                        // Preloads these meters' rows on or after the earliest date so the match
                        // below runs in memory instead of issuing one query per entry.
                        listExistingMeterLactTicket = context.MeterLactTicket.AsNoTracking().Where(x => eqIDs.Contains(x.MeterID) && x.TicketDate.Value.CompareTo(beginDate.Value) >= 0).ToList();
                    }
                    // Matching tickets are marked Modified and the others Added. Everything is
                    // then written by the single SaveChanges below.
                    foreach (var appEntry in objs)
                    {

                        MeterLactTicket existingEntry = null;
                        // Runs on both the add and update paths, so the dictionary is stored as
                        // JSON text whichever way the entry is saved.
                        appEntry.ColorCodeBlob = Newtonsoft.Json.JsonConvert.SerializeObject(appEntry.ColorCodeDict);
                        if (!isFromSync)
                        {
                            // A row matches only when its TicketDate, ReadingNumber, MeterID and
                            // PK all equal the entry's. An entry whose PK differs from the stored
                            // row's PK is therefore added rather than updated.
                            existingEntry = listExistingMeterLactTicket.FirstOrDefault(x => x.TicketDate == appEntry.TicketDate && x.ReadingNumber.Equals(appEntry.ReadingNumber) && x.MeterID == appEntry.MeterID && x.PK == appEntry.PK);
                        }
                        else
                        {
                            // Sync mode skips the preload and issues one database query per entry.
                            existingEntry = context.MeterLactTicket.AsNoTracking().FirstOrDefault(x => x.TicketDate == appEntry.TicketDate && x.ReadingNumber.Equals(appEntry.ReadingNumber) && x.MeterID == appEntry.MeterID && x.PK == appEntry.PK);
                        }

                        if (existingEntry != null)
                        {
                            appEntry.PK = existingEntry.PK;
                            // Setting the state attaches appEntry to this context. Modified marks
                            // all of its properties for update, so the stored row is overwritten
                            // with the entry's values.
                            context.Entry(appEntry).State = System.Data.Entity.EntityState.Modified;
                        }
                        else
                        {
                            context.Entry(appEntry).State = System.Data.Entity.EntityState.Added;
                            context.MeterLactTicket.Add(appEntry);
                        }
                    }
                    // Returns the number of state entries written. One call covers the whole
                    // batch.
                    int status = context.SaveChanges();
                    if (status > 0)
                    {
                        objInserted = objs;
                    }
                }
                else
                {
                    // Restore inserts the batch as given. There is no duplicate check, and
                    // ColorCodeBlob is not serialized.
                    DataUtils.BulkInsert<MeterLactTicket>(objs, "MeterLactTicket");
                    objInserted = objs;
                }
            }
            return objInserted;
        }

        public MeterLactTicket Create(MeterLactTicket curObj)
        {
            MeterLactTicket objInserted = null;
            using (mainEntities context = new mainEntities())
            {
                // With validation on, SaveChanges checks the entity first and throws if it is
                // invalid instead of writing it.
                context.Configuration.ValidateOnSaveEnabled = true;
                context.MeterLactTicket.Add(curObj);
                context.Entry(curObj).State = System.Data.Entity.EntityState.Added;
                int status = context.SaveChanges();
                if (status > 0)
                {
                    objInserted = curObj;
                }
            }
            return objInserted;
        }

        /// <summary>
        /// Returns 1 after a successful removal. Returns -1 when no row has obj's PK or nothing was
        /// saved.
        /// </summary>
        public int Delete(MeterLactTicket obj)
        {
            using (mainEntities context = new mainEntities())
            {
                // The existence check runs as a separate query. Attach then tracks the caller's
                // object so that Remove can delete it by key.
                if (context.MeterLactTicket.Any(x => x.PK.Equals(obj.PK)))
                {
                    context.MeterLactTicket.Attach(obj);
                    context.MeterLactTicket.Remove(obj);
                    int status = context.SaveChanges();
                    if (status > 0)
                    {
                        return 1;
                    }
                }
            }
            return -1;
        }

        /// <summary>
        /// Only objs.PK is used. Returns null when no row has that PK.
        /// </summary>
        public MeterLactTicket GetEntityFromDB(MeterLactTicket objs)
        {
            MeterLactTicket retReading = null;
            using (mainEntities context = new mainEntities())
            {
                retReading = context.MeterLactTicket.FirstOrDefault(x => x.PK == objs.PK);
            }
            return retReading;
        }

        public MeterLactTicket GetPreviousTicket(long meterID, DateTime ticketDate)
        {
            MeterLactTicket retReading = null;
            using (mainEntities context = new mainEntities())
            {
                // TruncateTime compares whole days, so a ticket later on the same day still
                // counts. For example, with ticketDate at 10:00, a row at 15:00 that day
                // qualifies. Rows that share a TicketDate are ordered by CreatedOn, newest first.
                var previousEntry = context.MeterLactTicket.Where(x => x.MeterID == meterID && x.IsDeleted.Value.Equals(0) && DbFunctions.TruncateTime(x.TicketDate.Value) <= DbFunctions.TruncateTime(ticketDate))
                    .OrderByDescending(z => z.TicketDate.Value).ThenByDescending(y => y.CreatedOn.Value).Take(1);
                // Count and First each run their own query against the still-open context.
                if (previousEntry != null && previousEntry.Count() > 0)
                {
                    return previousEntry.First();
                }
            }
            return retReading;
        }

        /// <summary>
        /// Without a mode, a list of meters (StopObjectIDs) or one meter (StopObjectID) is read
        /// through the shared StringConsts queries, which leave out deleted rows and rows without
        /// a reading number. Otherwise the RequestContext filters apply, null meaning "don't
        /// filter": route and stop through the StopObject and Stop rows of the meter, the TicketDate
        /// day range, and ShouldSync for the Sync, Count and NoSync modes.
        /// </summary>
        public IEnumerable<MeterLactTicket> GetMany(RequestContext rctx)
        {
            // A non-null result means the request was fully handled there.
            var coreReadings = ReadingFilters.CoreReadings<MeterLactTicket>(rctx, "MeterLactTicket", "Meter", "MeterID");
            if (coreReadings != null)
            {
                return coreReadings;
            }

            DateTime? fromDate, toDate;
            // toDate works as an exclusive upper bound in the query below.
            ReadingFilters.DateRange(rctx, out fromDate, out toDate);
            long? shouldSync = ReadingFilters.ShouldSync(rctx);
            using (var dbContext = new mainEntities())
            {
                // Null request values collapse their condition to true, so each filter applies
                // only when it is set.
                var query = dbContext.MeterLactTicket.Where(x => (rctx.StopObjectID == null || x.MeterID == rctx.StopObjectID)
                                                && (fromDate == null || x.TicketDate >= fromDate)
                                                && (toDate == null || x.TicketDate < toDate)
                                                && (shouldSync == null || x.ShouldSync == shouldSync));
                if (rctx.RouteID != null || rctx.StopID != null)
                {
                    // The join keeps only tickets whose meter is a StopObject of type
                    // FETMETERMASTER with a matching Stop. The route and stop filters are read
                    // from that Stop row.
                    query = from x in query
                            join so in dbContext.StopObject on (long?)x.MeterID equals so.StopObjectID
                            join s in dbContext.Stop on so.StopID equals s.StopID
                            where so.StopObjectTypeID == (long)SLStopObjectTypes.FETMETERMASTER
                                  && (rctx.RouteID == null || s.RouteID == rctx.RouteID)
                                  && (rctx.StopID == null || s.StopID == rctx.StopID)
                            select x;
                }
                // ToList runs the query before the context is disposed. Distinct removes
                // duplicates the joins may produce.
                return query.Distinct().ToList();
            }
        }
    }
}
