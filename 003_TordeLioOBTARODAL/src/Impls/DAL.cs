/*
 * Stores and reads odometer readings, user notifications and the results of raw SQL through the
 * Entity Framework context mainEntities. The methods that use a context create their own and
 * dispose it before returning, so returned entities are no longer tracked. Readings are written by
 * insert-or-update, matched on meter, reading date and reading number, or bulk-inserted when
 * restoring. Reading queries first try the shared ReadingFilters path and build their own query
 * only when that yields null. Notifications are matched on MessageID, and a seen notification is
 * always stored as dismissed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using TordeLio.OBTARO.DataEntities;
using System.Data;
using TordeLio.OBTARO.Common.Requests;
using TordeLio.OBTARO.Common.Utils;

namespace TordeLio.OBTARO.DAL.Impls
{
    /// <summary>
    /// Reading rows are identified by MeterID, ReadingDate and ReadingNumber together; PK is only
    /// copied from a matched row so that EF can update it.
    /// </summary>
    public class OdoMeterReadingDAL : Interfaces.IMeter_OdoMeterReadingDAL
    {
        /// <summary>
        /// The whole set goes to DataUtils.BulkUpdate with the table name, without opening an EF
        /// context here.
        /// </summary>
        public void UpdateMany(IEnumerable<OdoMeterReading> objs)
        {
            // We know these are all reading entries, so specific
            DataUtils.BulkUpdate(objs, "OdoMeterReading");
        }

        /// <summary>
        /// Restore bulk-inserts the list as given and returns it. Otherwise each entry is updated
        /// when a row with the same meter, date and number exists and added when none does, all in
        /// one SaveChanges. The input is returned only when at least one row was written, else
        /// null. With neither flag set, an empty list makes First throw.
        /// </summary>
        public IEnumerable<OdoMeterReading> CreateMany(IEnumerable<OdoMeterReading> objs, bool isFromRestore = false, bool isFromSync = false)
        {
            IEnumerable<OdoMeterReading> retV = null; 
            using (Model.Model.mainEntities ctx = new Model.Model.mainEntities())
            {
                if (isFromRestore)
                {
                    DataUtils.BulkInsert(objs, "OdoMeterReading");
                    retV = objs;
                }
                else
                {
                    // Stays empty on the sync path, which looks each entry up in the database
                    // instead of in this list.
                    List<OdoMeterReading> existings = new List<OdoMeterReading>();
                    if (!isFromSync)
                    {
                        // Optimizing: We only get the entries with dates >= min date in the list that we are importing.
                        OdoMeterReading minDateEntry = objs.OrderBy(x => x.ReadingDate).First();
                        // Example: readings of meters 5 and 7 whose earliest ReadingDate is T load
                        // only stored rows of meters 5 and 7 dated T or later, which covers every
                        // key that can match below.
                        DateTime beginDate = minDateEntry.ReadingDate;
                        var eqIDs = objs.Select(x => x.MeterID).Distinct().ToList();
                        // Only rows for the meters in the list and on or after the earliest date
                        // are loaded, so the lookup below matches existing readings of those
                        // meters.
                        existings = ctx.OdoMeterReading.AsNoTracking().Where(x => eqIDs.Contains(x.MeterID) && x.ReadingDate.CompareTo(beginDate) >= 0).ToList();
                    }
                    foreach (OdoMeterReading appEntry in objs)
                    {
                        OdoMeterReading curObject = null;
                        // Refreshed on both update and insert, so the stored blob always mirrors
                        // the in-memory ColorCodeDict; a null dictionary is stored as the JSON
                        // text null.
                        appEntry.ColorCodeBlob = JsonConvert.SerializeObject(appEntry.ColorCodeDict);
                        // Update if exists, insert if not
                        if (!isFromSync)
                        {
                            // ReadingDate must match exactly, to the tick, for an entry to count
                            // as the same reading.
                            curObject = existings.FirstOrDefault(x => x.ReadingDate == appEntry.ReadingDate && x.ReadingNumber == appEntry.ReadingNumber && x.MeterID == appEntry.MeterID);
                        }
                        else
                        {
                            // One query per entry; AsNoTracking keeps the found row out of the
                            // context so appEntry can be attached under the same key.
                            curObject = ctx.OdoMeterReading.AsNoTracking().FirstOrDefault(x => x.ReadingDate == appEntry.ReadingDate && x.ReadingNumber == appEntry.ReadingNumber && x.MeterID == appEntry.MeterID);
                        }
                        if (curObject != null)
                        {
                            // With the stored PK, the Modified state makes SaveChanges overwrite
                            // every column of that row with the incoming values.
                            appEntry.PK = curObject.PK;
                            // A later reading with the same key replaces the one attached before it.
                            var tracked = ctx.OdoMeterReading.Local.FirstOrDefault(x => x.PK == curObject.PK);
                            if (tracked != null)
                            {
                                // Without this, attaching a second instance with the same key
                                // would throw; detaching means only the last duplicate in the list
                                // is saved.
                                ctx.Entry(tracked).State = System.Data.Entity.EntityState.Detached;
                            }
                            ctx.Entry(appEntry).State = System.Data.Entity.EntityState.Modified;
                        }
                        else
                        {
                            ctx.Entry(appEntry).State = System.Data.Entity.EntityState.Added;
                            ctx.OdoMeterReading.Add(appEntry);
                        }
                    }

                    // An all-empty save leaves retV null, which callers receive as the failure
                    // result.
                    if (ctx.SaveChanges() > 0)
                    {
                        retV = objs;
                    }
                }
            }
            return retV;
        }

        /// <summary>
        /// Validation runs on save, so an invalid reading throws from SaveChanges instead of being
        /// stored; the saved object is returned, or null when nothing was written.
        /// </summary>
        public OdoMeterReading Create(OdoMeterReading curObj)
        {
            OdoMeterReading retV = null;
            using (Model.Model.mainEntities ctx = new Model.Model.mainEntities())
            {
                ctx.Configuration.ValidateOnSaveEnabled = true;
                ctx.OdoMeterReading.Add(curObj);
                ctx.Entry(curObj).State = System.Data.Entity.EntityState.Added;
                if (ctx.SaveChanges() > 0)
                {
                    retV = curObj;
                }
            }
            return retV;
        }

        /// <summary>
        /// Looks up only by PK and returns null when no row has it.
        /// </summary>
        public OdoMeterReading GetEntityFromDB(OdoMeterReading objs)
        {
            OdoMeterReading retV = null;
            using (Model.Model.mainEntities ctx = new Model.Model.mainEntities())
            {
                retV = ctx.OdoMeterReading.FirstOrDefault(x => x.PK == objs.PK);
            }
            return retV;
        }

        /// <summary>
        /// Matches on meter, date and number rather than PK, and returns true whether or not a row
        /// was found.
        /// </summary>
        public bool Delete(OdoMeterReading obj)
        {
            using (Model.Model.mainEntities ctx = new Model.Model.mainEntities())
            {
                OdoMeterReading retV = ctx.OdoMeterReading.FirstOrDefault(x => x.MeterID == obj.MeterID && x.ReadingDate == obj.ReadingDate && x.ReadingNumber == obj.ReadingNumber);
                if (retV != null)
                {
                    ctx.OdoMeterReading.Remove(retV);
                    ctx.SaveChanges();
                }
            }
            return true;
        }

        /// <summary>
        /// Without a mode, a list of meters (StopObjectIDs) or one meter (StopObjectID) is read
        /// through the shared StringConsts queries, which leave out deleted rows and rows without
        /// a reading number. Otherwise the RequestContext filters apply, null meaning "don't
        /// filter": route and stop through the StopObject and Stop rows of the meter, the ReadingDate
        /// day range, and ShouldSync for the Sync, Count and NoSync modes.
        /// </summary>
        public IEnumerable<OdoMeterReading> GetMany(RequestContext rctx)
        {
            // A non-null result here is returned as is; none of the filters below apply to it.
            var coreReadings = ReadingFilters.CoreReadings<OdoMeterReading>(rctx, "OdoMeterReading", "Meter", "MeterID");
            if (coreReadings != null)
            {
                return coreReadings;
            }

            DateTime? fromDate, toDate;
            // toDate is used as an exclusive bound and fromDate as an inclusive one.
            ReadingFilters.DateRange(rctx, out fromDate, out toDate);
            long? shouldSync = ReadingFilters.ShouldSync(rctx);
            using (var dbContext = new Model.Model.mainEntities())
            {
                // Each null test switches its own filter off, so a context with no values returns
                // every reading.
                var query = dbContext.OdoMeterReading.Where(x => (rctx.StopObjectID == null || x.MeterID == rctx.StopObjectID)
                                                && (fromDate == null || x.ReadingDate >= fromDate)
                                                && (toDate == null || x.ReadingDate < toDate)
                                                && (shouldSync == null || x.ShouldSync == shouldSync));
                // The joins run only when a route or stop is asked for, and then keep only meters
                // whose StopObject has the FETMETERMASTER type.
                if (rctx.RouteID != null || rctx.StopID != null)
                {
                    query = from x in query
                            join so in dbContext.StopObject on (long?)x.MeterID equals so.StopObjectID
                            join s in dbContext.Stop on so.StopID equals s.StopID
                            where so.StopObjectTypeID == (long)SLStopObjectTypes.FETMETERMASTER
                                  && (rctx.RouteID == null || s.RouteID == rctx.RouteID)
                                  && (rctx.StopID == null || s.StopID == rctx.StopID)
                            select x;
                }
                // Distinct drops the copies a join yields when a meter matches more than one
                // StopObject or Stop row; ToList loads the rows before the context is disposed.
                return query.Distinct().ToList();
            }
        }
    }

    /// <summary>
    /// A notification's MessageID decides whether an incoming message replaces, joins or is dropped
    /// next to stored rows.
    /// </summary>
    public class PushMessagesDAL : Interfaces.IPushMessagesDAL
    {
        /// <summary>
        /// The first stored row with the same MessageID is removed and the new one added in the
        /// same SaveChanges; returns the notification or null.
        /// </summary>
        public UserNotification Create(UserNotification notification)
        {
            UserNotification savedObject = null;
            using (Model.Model.mainEntities ctx = new Model.Model.mainEntities())
            {
                var existing = ctx.UserNotifications.FirstOrDefault(x => x.MessageID == notification.MessageID);
                if (existing != null)
                {
                    ctx.UserNotifications.Remove(existing);
                }

                if (notification.IsSeen == 1)
                {
                    //we need to mark IsDismissed as well
                    notification.IsDismissed = 1;
                }

                // A null CreatedOn throws here; DateTime.MinValue is treated as unset and stamped
                // with the local time.
                if (notification.CreatedOn.Value.Equals(DateTime.MinValue))
                {
                    notification.CreatedOn = DateTime.Now;
                }

                ctx.Entry(notification).State = System.Data.Entity.EntityState.Added;
                ctx.UserNotifications.Add(notification);
                if (ctx.SaveChanges() > 0)
                {
                    savedObject = notification;
                }
            }

            return savedObject;
        }

        /// <summary>
        /// For each incoming message, stored copies that are not dismissed are deleted first, so
        /// only a dismissed copy can survive and that one blocks the new message from being added
        /// again.
        /// </summary>
        public IEnumerable<UserNotification> CreateMany(IEnumerable<UserNotification> notifications)
        {
            IEnumerable<UserNotification> savedObject = null;
            using (Model.Model.mainEntities ctx = new Model.Model.mainEntities())
            {
                foreach (var notification in notifications)
                {
                    //find all previous with matching guid and DELETE them
                    //this needs to happen, because someone could have picked a push message and deleted, while we are
                    //io the deleting processqueue. Then we would still get the message from the server; but it should not be downloaded
                    var existingAll = ctx.UserNotifications.Where(x => x.MessageID == notification.MessageID && x.IsDismissed != 1);
                    foreach (var existing in existingAll)
                    {
                        ctx.UserNotifications.Remove(existing);
                    }
                    // Count queries the database again, where the removed rows still exist until
                    // the save, so it is nonzero exactly when rows were marked for removal.
                    if (existingAll.Count() > 0)
                    {
                        ctx.SaveChanges();
                    }
                    
                    // Throws if more than one dismissed row shares the MessageID.
                    var existingSingle = ctx.UserNotifications.SingleOrDefault(a => a.MessageID == notification.MessageID);
                    if (existingSingle == null)
                    {
                        if (notification.CreatedOn.Value.Equals(DateTime.MinValue))
                        {
                            notification.CreatedOn = DateTime.Now;
                        }
                        ctx.Entry(notification).State = System.Data.Entity.EntityState.Added;
                        ctx.UserNotifications.Add(notification);
                    }
                }
                // Removals were saved above, so when every message was skipped this save writes
                // nothing and null is returned even though rows may have been deleted.
                if (ctx.SaveChanges() > 0)
                {
                    savedObject = notifications;
                }
            }
            return savedObject;
        }

        public IEnumerable<UserNotification> GetMany(long userID)
        {
            IEnumerable<UserNotification> retV = null;
            using (Model.Model.mainEntities ctx = new Model.Model.mainEntities())
            {
                // ToList loads the rows while the context is still open.
                retV = ctx.UserNotifications.Where(x => x.ToUser.Value.Equals(userID)).ToList();
            }
            return retV;
        }

        /// <summary>
        /// Removes every notification row for all users in one SaveChanges.
        /// </summary>
        public void Delete()
        {
            using (Model.Model.mainEntities ctx = new Model.Model.mainEntities())
            {
                ctx.Configuration.ValidateOnSaveEnabled = true;
                foreach (var u in ctx.UserNotifications)
                {
                    ctx.UserNotifications.Attach(u);
                    ctx.Entry(u).State = System.Data.Entity.EntityState.Deleted;
                    ctx.UserNotifications.Remove(u);
                }
                ctx.SaveChanges();
            }
        }

        /// <summary>
        /// Each notification is attached as Modified, so all its columns overwrite the stored row
        /// with the same key; the whole input is returned when anything was saved.
        /// </summary>
        public IEnumerable<UserNotification> Update(IEnumerable<UserNotification> objs)
        {
            IEnumerable<UserNotification> savedObject = null;
            using (Model.Model.mainEntities ctx = new Model.Model.mainEntities())
            {
                foreach (var notification in objs)
                {
                    if (notification.IsSeen == 1)
                    {
                        //we need to mark IsDismissed as well
                        notification.IsDismissed = 1;
                    }
                    ctx.UserNotifications.Attach(notification);
                    ctx.Entry(notification).State = System.Data.Entity.EntityState.Modified;
                }
                if (ctx.SaveChanges() > 0)
                {
                    savedObject = objs;
                }
            }
            return savedObject;
        }
    }

    public class RawQueryRunnerDAL : TordeLio.OBTARO.DAL.Interfaces.IRawQueryRunnerDAL
    {
        /// <summary>
        /// Runs the given SQL text unchanged on the context's connection and loads the full result
        /// into a DataTable, which is empty when no rows come back.
        /// </summary>
        public DataTable GetMany(string query)
        {
            DataTable dataTable = null;
            using (Model.Model.mainEntities ctx = new Model.Model.mainEntities())
            {
                using (var command = ctx.Database.Connection.CreateCommand())
                {
                    // The connection is opened by hand because the command is built directly on it
                    // rather than through EF.
                    ctx.Database.Connection.Open();
                    command.CommandText = query;
                    using (var reader = command.ExecuteReader())
                    {
                        dataTable = new DataTable();
                        dataTable.Load(reader);
                    }
                    ctx.Database.Connection.Close();
                }
            }

            return dataTable;
        }
    }
}
