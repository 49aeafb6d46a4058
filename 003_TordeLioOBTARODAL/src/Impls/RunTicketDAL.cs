/*
 * Stores and reads tank run tickets, opening a short-lived mainEntities context for each call.
 * CreateMany decides, ticket by ticket, whether to update a stored row or add a new one. Its
 * restore, sync and destination flags choose the matching rule. UpdateMany and restored batches
 * use the DataUtils bulk helpers instead. Delete removes a ticket along with a linked
 * transfer-destination ticket when one is found. The read methods fetch the latest earlier ticket
 * or seal number of a tank, or filter tickets by RequestContext fields through ReadingFilters and
 * an optional route/stop join.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TordeLio.OBTARO.DAL.Interfaces;
using TordeLio.OBTARO.Model.Model;
using TordeLio.OBTARO.DataEntities;
using System.Transactions;
using System.Data;
using System.Data.Entity;
using System.Linq.Expressions;
using Newtonsoft.Json;
using TordeLio.OBTARO.Common.Requests;
using TordeLio.OBTARO.Common.Utils;


namespace TordeLio.OBTARO.DAL.Impls
{
    public class RunTicketDAL : ITank_RunTicketReadingDAL
    {
        #region Update
        public void UpdateMany(IEnumerable<TankRunTicket> objs)
        {
            // The table is named by string here, so "TankRunTicket" must match the database table
            // that DataUtils writes to.
            DataUtils.BulkUpdate<TankRunTicket>(objs, "TankRunTicket");
        }

        #endregion

        #region Create

        /// <summary>
        /// Returns objs when SaveChanges reports at least one written row and null otherwise. A
        /// restore bulk-inserts the whole batch without matching and returns objs.
        /// </summary>
        public IEnumerable<TankRunTicket> CreateMany(IEnumerable<TankRunTicket> objs, bool isFromRestore = false, bool isFromSync = false, bool isDestinationTicket = false)
        {
            IEnumerable<TankRunTicket> retObjs = null;

            using (mainEntities db = new mainEntities())
            {
                if (!isFromRestore)
                {
                    List<TankRunTicket> dbTktsByTank = new List<TankRunTicket>();
                    if (!isFromSync)
                    {
                        // In a non-sync batch, the earliest-dated ticket supplies both the start
                        // date and the tank, so the batch is treated as one tank. An empty batch
                        // throws from First.
                        DateTime? beginDate = objs.OrderBy(x => x.TicketDate).First().TicketDate;
                        long tankID = objs.OrderBy(x => x.TicketDate).First().TankID;
                        // AsNoTracking keeps these rows out of the context. Incoming tickets with
                        // the same key can then be attached below without clashing with an already
                        // tracked copy. Only destination matching uses this list.
                        dbTktsByTank = db.TankRunTicket.AsNoTracking().Where(x => x.TankID == tankID && x.TicketDate.Value.CompareTo(beginDate.Value) >= 0).ToList();
                    }

                    foreach (TankRunTicket appEntry in objs)
                    {
                        // The colour-code dictionary is serialized into ColorCodeBlob before the
                        // state is set, so both updates and inserts store the current dictionary.
                        appEntry.ColorCodeBlob = JsonConvert.SerializeObject(appEntry.ColorCodeDict);

                        TankRunTicket dbEntry = null;
                        // Destination tickets match on TicketID with the same date and tank. Others
                        // match on PK and tank, and on the date only when syncing: a stored ticket
                        // whose date changed is updated in place.
                        if (isDestinationTicket)
                            dbEntry = dbTktsByTank.FirstOrDefault(x => x.TicketDate.Value == appEntry.TicketDate.Value && x.TicketID == appEntry.TicketID && x.TankID == appEntry.TankID);
                        else
                        {
                            if (!isFromSync)
                                dbEntry = db.TankRunTicket.AsNoTracking().FirstOrDefault(x => x.PK == appEntry.PK && x.TankID == appEntry.TankID);
                            else
                            {
                                if (isFromSync)
                                    dbEntry = db.TankRunTicket.AsNoTracking().FirstOrDefault(x => x.TicketDate.Value == appEntry.TicketDate.Value && x.PK == appEntry.PK && x.TankID == appEntry.TankID);
                            }
                        }
                        if (dbEntry != null)
                        {
                            // Copying the stored PK onto the incoming ticket makes the Modified
                            // state update that stored row. Every column is then written from
                            // appEntry.
                            appEntry.PK = dbEntry.PK;
                            db.Entry<TankRunTicket>(appEntry).State = EntityState.Modified;
                        }
                        else
                        {
                            db.Entry<TankRunTicket>(appEntry).State = EntityState.Added;
                            db.TankRunTicket.Add(appEntry);
                        }
                    }

                    // All adds and updates in the batch are committed by this one SaveChanges
                    // call.
                    if (db.SaveChanges() > 0)
                        retObjs = objs;

                    return retObjs;
                }
                else
                {
                    // The restore path skips matching entirely, so every ticket in objs is
                    // inserted as given.
                    DataUtils.BulkInsert<TankRunTicket>(objs, "TankRunTicket");
                    retObjs = objs;
                }
            }

            return retObjs;

        }

        public TankRunTicket Create(TankRunTicket curObj)
        {
            TankRunTicket retObj = null;
            using (mainEntities db = new mainEntities())
            {
                // With validation on, SaveChanges checks the entity first and throws on validation
                // errors instead of writing.
                db.Configuration.ValidateOnSaveEnabled = true;
                db.TankRunTicket.Add(curObj);
                db.Entry<TankRunTicket>(curObj).State = EntityState.Added;

                if (db.SaveChanges() > 0)
                {
                    retObj = curObj;
                }
            }

            return retObj;
        }

        #endregion

        #region Delete
        /// <summary>
        /// Returns 1 when the deletion is saved and -1 when no ticket has obj's PK or nothing was
        /// written.
        /// </summary>
        public int Delete(TankRunTicket obj)
        {
            using (mainEntities db = new mainEntities())
            {
                if (db.TankRunTicket.Any(x => x.PK.Equals(obj.PK)))
                {
                    try
                    {
                        // The transfer-destination type id is looked up by metadata name, compared
                        // in lowercase.
                        var meta = db.MetaData.FirstOrDefault(x => x.MetaDataName.ToLower().Equals("transfer destination"));
                        if (meta != null)
                        {
                            long destTrnTypeId = meta.MetaDataID.Value;
                            // A linked destination ticket has a TicketID one above obj's, a
                            // TicketNumber ending in "__" and the destination type id. For
                            // example, deleting TicketID 500 looks for ticket 501.
                            TankRunTicket masterOrDestTkt = db.TankRunTicket.FirstOrDefault(x => x.TicketID == obj.TicketID + 1
                                                                                    && x.TicketNumber.EndsWith("__")
                                                                                    && x.RunTicketTypeID != null
                                                                                    && x.RunTicketTypeID == destTrnTypeId);
                            if (masterOrDestTkt != null)
                            {
                                db.TankRunTicket.Attach(masterOrDestTkt);
                                // This only marks the linked ticket for removal. It is deleted by
                                // the same SaveChanges as obj below.
                                db.TankRunTicket.Remove(masterOrDestTkt);
                            }
                        }
                    }
                    catch (Exception ex)
                    {

                    }

                    // obj comes from outside this context, so it is attached before Remove marks
                    // it deleted.
                    db.TankRunTicket.Attach(obj);
                    db.TankRunTicket.Remove(obj);
                    if (db.SaveChanges() > 0)
                    {
                        return 1;
                    }
                }
            }

            return -1;
        }

        public TankRunTicket GetEntityFromDB(TankRunTicket obj)
        {
            TankRunTicket tkt = null;
            using (mainEntities db = new mainEntities())
            {
                // This context is disposed before returning, so the ticket comes back detached.
                tkt = db.TankRunTicket.FirstOrDefault(x => x.PK == obj.PK);

            }
            return tkt;
        }

        #endregion

        /// <summary>
        /// Returns the OnSealNumber of the most recently created oil or water ticket on this tank
        /// dated before ticketDate's day. It returns an empty string when there is no such ticket,
        /// and "No Onseal found" when an exception is caught.
        /// </summary>
        public string GetPreviousOnSeal(long tankId, DateTime ticketDate, bool isOilTicket)
        {
            string onSeal = string.Empty;
            try
            {
                using (mainEntities db = new mainEntities())
                {
                    // A null IsOilTicket or IsWaterTicket counts as 0, so only rows flagged 1 for
                    // the requested kind qualify. TruncateTime compares calendar days, so a ticket
                    // from the previous afternoon counts and an earlier one the same morning does
                    // not.
                    var allTickets = from e1 in db.TankRunTicket
                                     where (e1.TankID == tankId &&
                                     (isOilTicket ? ((e1.IsOilTicket == null ? 0L : e1.IsOilTicket) == 1L) : ((e1.IsWaterTicket == null ? 0L : e1.IsWaterTicket) == 1L))  
                                     && DbFunctions.TruncateTime(e1.TicketDate.Value) < DbFunctions.TruncateTime(ticketDate))
                                     orderby e1.CreatedOn.Value descending
                                     select e1;
                    if (allTickets != null && allTickets.Count() > 0)
                    {
                        onSeal = allTickets.First().OnSealNumber;
                        return onSeal;
                    }
                }

            } catch (Exception ex) 
            {
                onSeal = "No Onseal found";
            }

            return onSeal;
        }

        /// <summary>
        /// Unlike GetPreviousOnSeal, this includes tickets on the same day, skips rows whose
        /// IsDeleted is not 0, and orders by ticket date before creation time. It returns null when
        /// no ticket matches.
        /// </summary>
        public TankRunTicket GetPreviousTicket(long tankID, DateTime ticketDate, bool isOilTicket)
        {
            TankRunTicket tkt = null;
            try
            {
                using (mainEntities db = new mainEntities())
                {
                    var allTickets = from e1 in db.TankRunTicket
                                     where (e1.TankID == tankID && 
                                     e1.IsDeleted.Value.Equals(0L) &&
                                     (isOilTicket ? ((e1.IsOilTicket == null ? 0L : e1.IsOilTicket) == 1L) : ((e1.IsWaterTicket == null ? 0L : e1.IsWaterTicket) == 1L))  
                                     && DbFunctions.TruncateTime(e1.TicketDate.Value) <= DbFunctions.TruncateTime(ticketDate))
                                     orderby e1.TicketDate.Value descending, e1.CreatedOn.Value descending
                                     select e1;
                    if (allTickets != null && allTickets.Count() > 0)
                    {
                        return allTickets.First();
                    }
                }

            }
            catch (Exception ex)
            {
            }

            return tkt;

        }

        /// <summary>
        /// Without a mode, a list of tanks (StopObjectIDs) or one tank (StopObjectID) is read
        /// through the shared StringConsts queries, which leave out deleted rows and rows without
        /// a reading number. Otherwise the RequestContext filters apply, null meaning "don't
        /// filter": route and stop through the StopObject and Stop rows of the tank, the TicketDate
        /// day range, and ShouldSync for the Sync, Count and NoSync modes.
        /// </summary>
        public IEnumerable<TankRunTicket> GetMany(RequestContext rctx)
        {
            // A non-null result from CoreReadings ends the call, and the mode-based filters below
            // apply only when it returns null.
            var coreReadings = ReadingFilters.CoreReadings<TankRunTicket>(rctx, "TankRunTicket", "Tank", "TankID");
            if (coreReadings != null)
            {
                return coreReadings;
            }

            DateTime? fromDate, toDate;
            // fromDate is an inclusive lower bound and toDate an exclusive upper bound in the
            // query below.
            ReadingFilters.DateRange(rctx, out fromDate, out toDate);
            long? shouldSync = ReadingFilters.ShouldSync(rctx);
            using (var dbContext = new mainEntities())
            {
                // Each null check turns its filter off in SQL. For example, with only StopObjectID
                // set, every ticket of that tank is returned.
                var query = dbContext.TankRunTicket.Where(x => (rctx.StopObjectID == null || x.TankID == rctx.StopObjectID)
                                                && (fromDate == null || x.TicketDate >= fromDate)
                                                && (toDate == null || x.TicketDate < toDate)
                                                && (shouldSync == null || x.ShouldSync == shouldSync));
                // The joins are added only when a route or stop is requested. StopObjectTypeID
                // limits the join to FETTANKMASTER stop objects, so a ticket is linked to its stop
                // only through that kind of stop object.
                if (rctx.RouteID != null || rctx.StopID != null)
                {
                    query = from x in query
                            join so in dbContext.StopObject on (long?)x.TankID equals so.StopObjectID
                            join s in dbContext.Stop on so.StopID equals s.StopID
                            where so.StopObjectTypeID == (long)SLStopObjectTypes.FETTANKMASTER
                                  && (rctx.RouteID == null || s.RouteID == rctx.RouteID)
                                  && (rctx.StopID == null || s.StopID == rctx.StopID)
                            select x;
                }
                // Distinct removes duplicate tickets the joins may produce, and ToList loads the
                // results before the context is disposed.
                return query.Distinct().ToList();
            }
        }
    }
}
