/*
 * Reads and writes Route rows through the Entity Framework context mainEntities, and runs raw SQL
 * to clear out or summarise data that hangs off a route. Each public method opens its own context
 * and disposes it before returning, so the entities handed back are detached. The class has no
 * fields, so calls share nothing but the database. CreateMany reconciles stored routes with an
 * incoming set, and the Update methods overwrite or merge stored rows. The SQL methods delete a
 * route's readings or its stops and stop objects, or rebuild the PrimaryKey and CallLog tables.
 * The custom-reading counts in SetCountsForSubReadings join PrimaryKey, so
 * SetParentRdngTypeInAttrInfo must have filled that table first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.Entity.Infrastructure;
using TordeLio.OBTARO.Common.Requests;
using System.Data.Entity;
using System.Diagnostics;
using TordeLio.OBTARO.Common.Utils;
using System.Configuration;
using System.Reflection;
using TordeLio.OBTARO.Model.Model;
using TordeLio.OBTARO.DataEntities;
using TordeLio.OBTARO.DAL.Interfaces;

namespace TordeLio.OBTARO.DAL.Impls
{
    public class RouteDAL : IRouteManagementDAL
    {
        /// <summary>
        /// Brings the stored routes in line with objs. It deletes stored routes that match no
        /// incoming route and drops stored routes held by a different reader. It then updates in
        /// place the ones held by the same reader and inserts routes that are then missing. Returns
        /// objs when the final save writes at least one row, otherwise null.
        /// </summary>
        public IEnumerable<Route> CreateMany(IEnumerable<Route> objs)
        {
            IEnumerable<Route> resultObjs = null;
            using (mainEntities context = new mainEntities())
            {
                // A stored route survives only if some incoming route has the same RouteID and the
                // same RouteCategory, compared case-insensitively. Each removal is saved at once,
                // so these deletes do not count toward the final SaveChanges result.
                foreach (Route existingRoute in context.Route)
                {
                    // RouteID is nullable and read with .Value on both sides, so an incoming or
                    // stored route with a null RouteID throws here.
                    if (objs.Any(x => x.RouteID.Value == existingRoute.RouteID.Value && 
                                                   x.RouteCategory.Equals(existingRoute.RouteCategory, StringComparison.CurrentCultureIgnoreCase)) == false)
                    {
                        context.Route.Remove(existingRoute);
                        context.SaveChanges();
                    }
                }
                foreach (var curObj in objs.ToList())
                {
                    // Both lookups run before anything is removed. A stored row with this RouteID
                    // and another LastReaderID counts as held by someone else, and a row with the
                    // same LastReaderID counts as this reader's copy.
                    var activeRoute = context.Route.FirstOrDefault(a => a.RouteID == curObj.RouteID && a.LastReaderID != curObj.LastReaderID);
                    var changedRoute = context.Route.FirstOrDefault(a => a.RouteID == curObj.RouteID && a.LastReaderID == curObj.LastReaderID);
                    if (activeRoute != null)
                    {
                        // Saving the removal now means the sameRoute query below no longer finds
                        // the row. Example: stored route 7 has reader 3 and the incoming route 7
                        // has reader 5. The stored row is deleted, changedRoute is null, sameRoute
                        // is empty, and the incoming route is inserted as new with
                        // CompletionStatus 2.
                        context.Route.Remove(activeRoute);
                        context.SaveChanges();
                    }

                    if(changedRoute != null)
                    {
                        // Copies the server-kept fields (key, dates, activity, counts, team) onto
                        // the incoming object before SetValues. Without this, the incoming values,
                        // which may be unset, would overwrite them on the tracked row.
                        curObj.PK = changedRoute.PK;
                        curObj.LastRestoreDate = changedRoute.LastRestoreDate;
                        curObj.LastSyncDate = changedRoute.LastSyncDate;
                        curObj.LatestReadingDisplayDate = changedRoute.LatestReadingDisplayDate;
                        curObj.IsActive = changedRoute.IsActive;
                        curObj.EventsCount = changedRoute.EventsCount;
                        curObj.ReadingDisplayCount = changedRoute.ReadingDisplayCount;
                        curObj.TeamID = changedRoute.TeamID;        
                        context.Entry<Route>(changedRoute).CurrentValues.SetValues(curObj);
                    }

                    // This query goes to the database, so a row updated through changedRoute still
                    // counts here and is not added a second time.
                    var sameRoute = context.Route.Where(x => x.RouteID.Value.Equals(curObj.RouteID.Value)).ToList();
                    if(sameRoute.Count == 0)
                    {
                        // Only newly inserted routes get CompletionStatus 2. Routes updated in
                        // place keep the status that came in on curObj.
                        curObj.CompletionStatus = 2;
                        context.Route.Add(curObj);
                    }                       
                }
                if(context.SaveChanges() > 0)
                {
                    resultObjs = objs;                    
                }
            }   

            return resultObjs;         
        }

        /// <summary>
        /// Inserts curobj, or overwrites the stored route with the same RouteID. Returns curobj
        /// when a row was written, otherwise null.
        /// </summary>
        public Route Create(Route curobj)
        {
            Route routeToReturn = null;
            using (mainEntities context = new mainEntities())
            {
                // AsNoTracking keeps the stored copy out of the context. Otherwise attaching
                // curobj with the same PK below would clash with an already tracked entity of that
                // key.
                var storedRoute = context.Route.AsNoTracking().FirstOrDefault(x => x.RouteID.Value.Equals(curobj.RouteID.Value));
                if (storedRoute != null)
                {
                     curobj.PK = storedRoute.PK;
                     // Marking the whole entity Modified writes every column from curobj,
                     // including nulls, not just the changed ones.
                     context.Entry<Route>(curobj).State = System.Data.Entity.EntityState.Modified;
                }
                else
                {
                    context.Entry<Route>(curobj).State = System.Data.Entity.EntityState.Added;
                    context.Route.Add(curobj);
                }
                if (context.SaveChanges() > 0)
                {
                    routeToReturn = curobj;
                }
            }
            return routeToReturn;
        }

        /// <summary>
        /// Looks up a single route by RouteID. SingleOrDefault returns null when none matches and
        /// throws when more than one row shares the RouteID.
        /// </summary>
        public Route GetRoute(RequestContext reqCxt)
        {
            Route route = null;
            using (mainEntities context = new mainEntities())
            {
                route = context.Route.Where(x => x.RouteID.Value.Equals(reqCxt.RouteID.Value)).SingleOrDefault();               
            }
            return route;
        }

        /// <summary>
        /// Routes downloaded for a user carry that user as LastReaderID. A null UserID does not
        /// filter, so an empty request returns every route.
        /// </summary>
        public IEnumerable<Route> GetRoutes(RequestContext reqCxt)
        {
            IEnumerable<Route> routes = null;
            using (mainEntities context = new mainEntities())
            {
                // ToList runs the query while the context is still open. Returning the
                // unmaterialised query would fail after the context is disposed.
                routes = context.Route.Where(x => reqCxt.UserID == null || x.LastReaderID == reqCxt.UserID).Distinct().ToList();
            }
            return routes;
        }

        /// <summary>
        /// Writes each route back whole by primary key, after stamping it as active and restored
        /// now. The objects must carry a valid PK, because Attach plus Modified issues an update on
        /// that key without reading the row first.
        /// </summary>
        public IEnumerable<Route> Update(IEnumerable<Route> objs)
        {
            IEnumerable<Route> routesToReturn = null;
            using (mainEntities context = new mainEntities())
            {
                foreach (Route route in objs)
                {
                    route.IsActive = 1;
                    route.LastRestoreDate = DateTime.Now;
                    context.Route.Attach(route);
                    context.Entry(route).State = System.Data.Entity.EntityState.Modified;
                }
                if (context.SaveChanges() > 0)
                {
                    routesToReturn = objs;
                }
            }
            return routesToReturn;
        }

        /// <summary>
        /// Merges each incoming route into its stored row, matched by RouteID. Any property the
        /// incoming object leaves null keeps its stored value. Routes with no stored match are
        /// skipped without error. The return value is the incoming objs, not the merged rows.
        /// </summary>
        public IEnumerable<Route> UpdatePartial(IEnumerable<Route> objs)
        {
            IEnumerable<Route> updatedobj = null;
            using (mainEntities context = new mainEntities())
            {
                foreach (var item in objs)
                {
                    var existingobj = context.Route.AsNoTracking().SingleOrDefault(p => p.RouteID.Value.Equals(item.RouteID.Value));
                    if (existingobj != null)
                    {
                        // Each tuple pairs a property read from the incoming route (Item2) with
                        // the property written on the stored copy (Item1).
                        foreach (Tuple<PropertyInfo, PropertyInfo> prop in ClassPropertyUtils<Route, Route>.PropertyMap)
                        {
                            var value = prop.Item2.GetValue(item, null);
                            // PK is never copied, so the stored row keeps its own key even when
                            // the incoming object carries a different one.
                            if (value != null && prop.Item1.Name != "PK")
                            {
                                prop.Item1.SetValue(existingobj, value, null);
                            }
                        }

                        // existingobj was read with AsNoTracking, so it has to be attached and
                        // marked Modified for SaveChanges to write it. Every column is then
                        // written, including the unchanged ones.
                        context.Route.Attach(existingobj);
                        context.Entry(existingobj).State = System.Data.Entity.EntityState.Modified;
                    }

                }
                if (context.SaveChanges() > 0)
                {
                    updatedobj = objs;
                }
            }
            return updatedobj;
        }

        /// <summary>
        /// Restores one route for a reader. It updates activity, reader, team, counts, completion
        /// status and the reading display date on the stored row, and leaves its other columns as
        /// stored. Any exception is logged and turned into a null result.
        /// </summary>
        public Route Update(Route curObj)
        {
            Route routeToReturn = null;
            try
            {
                using (mainEntities context = new mainEntities())
                {
                    Route routeToUpdate = context.Route.AsNoTracking().Where(x => x.RouteID == curObj.RouteID).SingleOrDefault();   
                    if(routeToUpdate != null)
                    {
                        routeToUpdate.IsActive = 1;
                        routeToUpdate.LastReaderID = curObj.LastReaderID;
                        // Convert.ToBoolean returns false for a missing setting, so the custom
                        // date is used only when AllowCustomStartDate is set to true and the given
                        // date falls on a day other than today. With the flag on, a null
                        // LatestReadingDisplayDate throws InvalidOperationException, which the
                        // catch below logs, and null is returned.
                        if (System.Convert.ToBoolean(System.Configuration.ConfigurationManager.AppSettings["AllowCustomStartDate"]) &&
                            DateTime.Compare(curObj.LatestReadingDisplayDate.Value.Date, DateTime.Now.Date) != 0)
                        {
                            routeToUpdate.LatestReadingDisplayDate = curObj.LatestReadingDisplayDate;
                        }
                        else
                        {
                            // Also used when the custom date falls on today, so in that case the
                            // stored value carries the current time rather than the time given.
                            routeToUpdate.LatestReadingDisplayDate = DateTime.Now;
                        }
                        routeToUpdate.TeamID = curObj.TeamID;
                        routeToUpdate.LastRestoreDate = DateTime.Now;
                        routeToUpdate.ReadingDisplayCount = curObj.ReadingDisplayCount;                                                
			            routeToUpdate.CompletionStatus = curObj.CompletionStatus;
                        context.Route.Attach(routeToUpdate);
                        context.Entry(routeToUpdate).State = System.Data.Entity.EntityState.Modified;
                        if(context.SaveChanges() > 0)
                        {
                            routeToReturn = routeToUpdate;
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                Logger.Log("Exception updating routedal during restore " + ex.Message, EventLogEntryType.Error, ex);
            }
            return routeToReturn;
        }

        /// <summary>
        /// The ids are matched against RouteID, not PK. Ids with no matching route are skipped.
        /// Each removal is saved on its own, so a failure partway keeps the deletes already made.
        /// </summary>
        public int Delete(IEnumerable<int> ids)
        {
            int numRowsDeleted = 0;
            using (mainEntities context = new mainEntities())
            {
                foreach (var curID in ids)
                {
                    Route objToDel = context.Route.Where(x => x.RouteID == curID).SingleOrDefault();
                    if (objToDel != null)
                    {
                        context.Route.Remove(objToDel);
                        context.SaveChanges();
                    }
                }
            }
            return numRowsDeleted;
        }

        /// <summary>
        /// Rebuilds a parenthesised SQL IN list from a comma-separated string of ids. It strips
        /// outer parentheses, splits on commas, trims spaces and single quotes from each piece, and
        /// keeps only pieces that parse as long. Example: "('5', 7,x)" becomes "(5,7)". Null or
        /// empty input gives "()".
        /// </summary>
        private static string ToSafeIdList(string routeIDsCSV)
        {
            var ids = new List<string>();
            foreach (var part in (routeIDsCSV ?? string.Empty).Trim().TrimStart('(').TrimEnd(')').Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                long id;
                if (long.TryParse(part.Trim().Trim('\''), out id))
                {
                    ids.Add(id.ToString());
                }
            }
            return "(" + string.Join(",", ids) + ")";
        }

        /// <summary>
        /// Deletes the readings and tickets of every route in routeIDsCSV. Each statement reaches
        /// its rows through stop, then well, tank, meter or equipment, to the reading tables. Only
        /// rows whose shouldsync is null, or a value other than 0 or 1, are removed.
        /// </summary>
        public int DeleteMultipleRouteReadings(string routeIDsCSV)
        {
            int delResultCount = 0;
            using (mainEntities context = new mainEntities())
            {
                // The list is rebuilt from parsed numbers before being concatenated into the SQL
                // below, so only digits and commas reach the statements.
                routeIDsCSV = ToSafeIdList(routeIDsCSV);
		// Appended after the closing parenthesis of each subquery, so it tests the shouldsync
		// column of the reading table being deleted from, not of stop or well.
		string condition = " and (shouldsync is null or (shouldsync <>  1 and shouldsync <> 0 ))";
		context.Database.ExecuteSqlCommand("delete from wellreading where wellid in ( select wellid from well where stopid in ( select stopid from stop where RouteID in " + routeIDsCSV + "))" + condition);
                context.Database.ExecuteSqlCommand("delete from welltest where wellid in ( select wellid from well where stopid in ( select stopid from stop where RouteID in " + routeIDsCSV + "))" + condition);
                context.Database.ExecuteSqlCommand("delete from downtimeevent where wellid in ( select wellid from well where stopid in ( select stopid from stop where RouteID in " + routeIDsCSV + "))" + condition);

                context.Database.ExecuteSqlCommand("delete from singlephaseoiltankreading where tankid in ( select tankid from tank where stopid in ( select stopid from stop where RouteID in " + routeIDsCSV + "))" + condition);
                context.Database.ExecuteSqlCommand("delete from singlephasewatertankreading where tankid in ( select tankid from tank where stopid in ( select stopid from stop where RouteID in " + routeIDsCSV + "))" + condition);
                context.Database.ExecuteSqlCommand("delete from dualphaseoilwatertankreading where tankid in ( select tankid from tank where stopid in ( select stopid from stop where RouteID in " + routeIDsCSV + "))" + condition);
                context.Database.ExecuteSqlCommand("delete from tankrunticket where tankid in ( select tankid from tank where stopid in ( select stopid from stop where RouteID in " + routeIDsCSV + "))" + condition);

                context.Database.ExecuteSqlCommand("delete from lactmeterreading where meterid in ( select meterid from meter where stopid in ( select stopid from stop where RouteID in " + routeIDsCSV + "))" + condition);
                context.Database.ExecuteSqlCommand("delete from meterlactticket where meterid in ( select meterid from meter where stopid in ( select stopid from stop where RouteID in " + routeIDsCSV + "))" + condition);
                context.Database.ExecuteSqlCommand("delete from odometerreading where meterid in ( select meterid from meter where stopid in ( select stopid from stop where RouteID in " + routeIDsCSV + "))" + condition);
                context.Database.ExecuteSqlCommand("delete from digitalmetergasreading where digitalmeterid in ( select meterid from meter where stopid in ( select stopid from stop where RouteID in " + routeIDsCSV + "))" + condition);
                context.Database.ExecuteSqlCommand("delete from digitalmeteroilwaterreading where digitalmeterid in ( select meterid from meter where stopid in ( select stopid from stop where RouteID in " + routeIDsCSV + "))" + condition);
                context.Database.ExecuteSqlCommand("delete from orficemeterreading where meterid in ( select meterid from meter where stopid in ( select stopid from stop where RouteID in " + routeIDsCSV + "))" + condition);
		context.Database.ExecuteSqlCommand("delete from orficehrcoefficientmeterreading where meterid in ( select meterid from meter where stopid in ( select stopid from stop where RouteID in " + routeIDsCSV + "))" + condition);


                context.Database.ExecuteSqlCommand("delete from equipmentreading where equipmentid in ( select equipmentid from equipment where stopid in ( select stopid from stop where RouteID in " + routeIDsCSV + "))" + condition);

                
                // Custom readings hang directly off the stop, so there is one subquery level fewer
                // here. The shouldsync filter applies to customreading itself.
                context.Database.ExecuteSqlCommand("delete from customreading where stopid in (select stopid from stop where RouteID in " + routeIDsCSV + ")" + condition);
              
                // These six statements have no route or shouldsync filter. They remove every typed
                // reading whose readingid no longer appears in customreading, for any route. They
                // must run after the customreading delete to pick up the rows it freed.
                context.Database.ExecuteSqlCommand("delete from decimalreading where readingid not in (select readingid from customreading)");
                context.Database.ExecuteSqlCommand("delete from integerreading where readingid not in (select readingid from customreading)");
                context.Database.ExecuteSqlCommand("delete from textreading where readingid not in (select readingid from customreading)");
                context.Database.ExecuteSqlCommand("delete from stringreading where readingid not in (select readingid from customreading)");
                context.Database.ExecuteSqlCommand("delete from bitreading where readingid not in (select readingid from customreading)");
                context.Database.ExecuteSqlCommand("delete from datereading where readingid not in (select readingid from customreading)");            

            }
            return delResultCount;
        }

        /// <summary>
        /// Deletes all readings, tickets and custom readings under one route's stops, without the
        /// shouldsync filter that DeleteMultipleRouteReadings applies. Stops, wells, tanks, meters
        /// and equipment themselves are kept; DeleteRouteMeta removes those.
        /// </summary>
        public int DeleteRouteReadings(long routeId)
        {
            int delResultCount = 0;
            using (mainEntities context = new mainEntities())
            {
                context.Database.ExecuteSqlCommand("delete from wellreading where wellid in ( select wellid from well where stopid in ( select stopid from stop where RouteID=" + routeId + "))");
                context.Database.ExecuteSqlCommand("delete from welltest where wellid in ( select wellid from well where stopid in ( select stopid from stop where RouteID=" + routeId + "))");
                context.Database.ExecuteSqlCommand("delete from downtimeevent where wellid in ( select wellid from well where stopid in ( select stopid from stop where RouteID=" + routeId + "))");

                context.Database.ExecuteSqlCommand("delete from singlephaseoiltankreading where tankid in ( select tankid from tank where stopid in ( select stopid from stop where RouteID=" + routeId + "))");
                context.Database.ExecuteSqlCommand("delete from singlephasewatertankreading where tankid in ( select tankid from tank where stopid in ( select stopid from stop where RouteID=" + routeId + "))");
                context.Database.ExecuteSqlCommand("delete from dualphaseoilwatertankreading where tankid in ( select tankid from tank where stopid in ( select stopid from stop where RouteID=" + routeId + "))");
                context.Database.ExecuteSqlCommand("delete from tankrunticket where tankid in ( select tankid from tank where stopid in ( select stopid from stop where RouteID=" + routeId + "))");

                context.Database.ExecuteSqlCommand("delete from lactmeterreading where meterid in ( select meterid from meter where stopid in ( select stopid from stop where RouteID=" + routeId + "))");
                context.Database.ExecuteSqlCommand("delete from meterlactticket where meterid in ( select meterid from meter where stopid in ( select stopid from stop where RouteID=" + routeId + "))");
                context.Database.ExecuteSqlCommand("delete from odometerreading where meterid in ( select meterid from meter where stopid in ( select stopid from stop where RouteID=" + routeId + "))");
                context.Database.ExecuteSqlCommand("delete from digitalmetergasreading where digitalmeterid in ( select meterid from meter where stopid in ( select stopid from stop where RouteID=" + routeId + "))");
                context.Database.ExecuteSqlCommand("delete from digitalmeteroilwaterreading where digitalmeterid in ( select meterid from meter where stopid in ( select stopid from stop where RouteID=" + routeId + "))");
                context.Database.ExecuteSqlCommand("delete from orficemeterreading where meterid in ( select meterid from meter where stopid in ( select stopid from stop where RouteID=" + routeId + "))");
                context.Database.ExecuteSqlCommand("delete from orficehrcoefficientmeterreading where meterid in ( select meterid from meter where stopid in ( select stopid from stop where RouteID=" + routeId + "))");


                context.Database.ExecuteSqlCommand("delete from equipmentreading where equipmentid in ( select equipmentid from equipment where stopid in ( select stopid from stop where RouteID=" + routeId + "))");


                // Custom readings are removed before the typed-reading cleanup below, because that
                // cleanup deletes whatever customreading no longer references.
                context.Database.ExecuteSqlCommand("delete from customreading where stopid in (select stopid from stop where RouteID=" + routeId + ")");

                context.Database.ExecuteSqlCommand("delete from decimalreading where readingid not in (select readingid from customreading)");
                context.Database.ExecuteSqlCommand("delete from integerreading where readingid not in (select readingid from customreading)");
                context.Database.ExecuteSqlCommand("delete from textreading where readingid not in (select readingid from customreading)");
                context.Database.ExecuteSqlCommand("delete from stringreading where readingid not in (select readingid from customreading)");
                context.Database.ExecuteSqlCommand("delete from bitreading where readingid not in (select readingid from customreading)");
                context.Database.ExecuteSqlCommand("delete from datereading where readingid not in (select readingid from customreading)");

            }
            return delResultCount;
        }

      
        /// <summary>
        /// Rebuilds the PrimaryKey lookup from scratch. For each selected Button attribute with a
        /// picklist option set, it stores the attribute name and id (Super). It also stores the
        /// ReadingType entityID (Max) whose EntityDisplayName equals the code of the attribute's
        /// Metadata option set. SetCountsForSubReadings joins custom readings to this table through
        /// Max.
        /// </summary>
        public void SetParentRdngTypeInAttrInfo()
        {           
            using (mainEntities context = new mainEntities())
            {
                // The table is emptied first, so the insert below leaves no entries behind from an
                // earlier run; distinct only removes duplicates within one run.
                context.Database.ExecuteSqlCommand("delete from PrimaryKey");
                context.Database.ExecuteSqlCommand(@"
                        insert into PrimaryKey (Name,Super,Max) select distinct a.attributename as Name, a.attributeid as Super,r.entityID as max from AttributeInfo A
				        join Metadata md on a.PicklistOptionSetID = md.MetaDataList	
				        join ReadingType R on md.Code = R.EntityDisplayName
                        where a.attributetypename = 'Button' and a.picklistoptionsetid <> 0 and a.isselected = 1 ");

            }
        }
        
        /// <summary>
        /// Rebuilds the CallLog rows of one route. It writes one row per object per calendar day,
        /// with the number of non-deleted well tests, tank run tickets, LACT tickets or custom
        /// readings recorded that day.
        /// </summary>
        public void SetCountsForSubReadings(long routeID)
        {
            using (mainEntities context = new mainEntities())
            {
                // The route's old rows are cleared first, so the inserts below replace the summary
                // rather than add to it.
                context.Database.ExecuteSqlCommand("delete from calllog where routeid=" + routeID);
                    // Grouping uses datetime(DATE(...)), which cuts the timestamp to midnight, so
                    // counts are per day. Example: two well tests on one well at 08:00 and 15:00
                    // on the same day give one CallLog row with TicketsCount 2. StopObjectTypeID 1
                    // restricts the join to stop objects of the well kind.
                    context.Database.ExecuteSqlCommand(
                    @"insert into CallLog(ObjectID,ReadingDate,StopID,RouteID,TicketsCount,TicketName,ObjectTypeID) 
                                                                                select src.WellID ObjectID, src.RecordDate ReadingDate, so.StopID StopID, s.RouteID, count(1) TicketsCount, 'WellTest' TicketName,so.StopObjectTypeID as ObjectTypeID
                                                                                from WellTest src join StopObject so on src.WellID = so.StopObjectID join Stop s on s.StopID = so.StopID 
																								where so.StopObjectTypeID = 1
                                                                                and (src.isDeleted is null or src.isdeleted <> 1) and s.RouteID = " + routeID + @" 
                                                                                group by  src.WellID, datetime(DATE(src.RecordDate)), so.StopID, s.RouteID");
                // Same per-day count for tank run tickets, joined through StopObject rows of type
                // 3 and grouped by the day of TicketDate.
                context.Database.ExecuteSqlCommand(
                    @"insert into CallLog(ObjectID,ReadingDate,StopID,RouteID,TicketsCount,TicketName,ObjectTypeID) 
                                                                                select src.TankID ObjectID, src.TicketDate ReadingDate, so.StopID StopID, s.RouteID, count(1) TicketsCount, 'TankrunTicket' TicketName,so.StopObjectTypeID as ObjectTypeID from 
                                                                                TankrunTicket src join StopObject so on src.TankID = so.StopObjectID join Stop s on s.StopID = so.StopID 
																				where so.StopObjectTypeID = 3
                                                                                and (src.isDeleted is null or src.isdeleted <> 1) and s.RouteID = " + routeID + @" 
                                                                                group by  src.TankID, datetime(DATE(src.TicketDate)), so.StopID, s.RouteID");
                // Same per-day count for LACT tickets on meters, joined through StopObject rows of
                // type 2.
                context.Database.ExecuteSqlCommand(
                    @"insert into CallLog(ObjectID,ReadingDate,StopID,RouteID,TicketsCount,TicketName,ObjectTypeID) 
                                                                                select src.MeterID ObjectID, src.TicketDate ReadingDate, so.StopID StopID, s.RouteID, count(1) TicketsCount, 'LactTicket' TicketName,so.StopObjectTypeID as ObjectTypeID from 
                                                                                MeterLactTicket src join StopObject so on src.MeterID = so.StopObjectID join Stop s on s.StopID = so.StopID 
																				where so.StopObjectTypeID = 2
                                                                                and (src.isDeleted is null or src.isdeleted <> 1) and s.RouteID = " + routeID + @" 
                                                                                group by  src.MeterID, datetime(DATE(src.TicketDate)), so.StopID, s.RouteID");
                // Custom readings are counted per attribute (PrimaryKey.Super) rather than per
                // ticket name, and ReadingDate is stored already cut to the day. Readings whose
                // readingentityID has no PrimaryKey row are left out by the inner join.
                context.Database.ExecuteSqlCommand(
                    @"insert into CallLog(AttributeID,ReadingDate, ObjectID,ObjectTypeID, TicketsCount, RouteID, StopID)
                                                                                  select A.super as AttributeID, datetime(date(CR.ReadingDate)), CR.stopobjectID as ObjectID, CR.ObjectTypeID, sum(1) as TicketsCount, stp.RouteID, CR.StopID 
                                                                                  from CustomReading CR 
                                                                                  join Stop stp on CR.StopID = stp.StopID  
                                                                                  join  PrimaryKey A on CR.readingentityID = A.max
                                                                                  where stp.RouteID=" + routeID + @"  and (CR.isDeleted is null or CR.isdeleted <> 1) 
                                                                                   group by A.super, datetime(date(CR.ReadingDate)), CR.stopobjectID, CR.ObjectTypeID,stp.RouteID,CR.StopID");

            }

        }

        /// <summary>
        /// Deletes a route's stops and everything attached to them (totals, image pointers,
        /// equipment, wells, tanks, meters, strapping and stop objects). The Route row itself is
        /// left in place.
        /// </summary>
        public int DeleteRouteMeta(long routeId)
        {
          int delResultCount = 0;
          using (mainEntities context = new mainEntities())
          {
            // Most of these statements find their rows through select stopid from stop. Deleting
            // from stop has to come last; run earlier, those subqueries would match nothing and
            // the dependent rows would remain.
            context.Database.ExecuteSqlCommand("delete from stoptotalvalue where stopid in (select stopid from stop where RouteID=" + routeId + ")");
            context.Database.ExecuteSqlCommand("delete from TicketImagePointer where routeid=" + routeId);
            context.Database.ExecuteSqlCommand("delete from ObjectImagePointer where routeid=" + routeId);
            context.Database.ExecuteSqlCommand("delete from equipment where stopid in(select stopid from stop where RouteID=" + routeId + ")");
            context.Database.ExecuteSqlCommand("delete from well where stopid in(select stopid from stop where RouteID=" + routeId + ")");
            context.Database.ExecuteSqlCommand("delete from tank where stopid in(select stopid from stop where RouteID=" + routeId + ")");
            context.Database.ExecuteSqlCommand("delete from meter where stopid in(select stopid from stop where RouteID=" + routeId + ")");
            context.Database.ExecuteSqlCommand("delete from TankStrapping Where RouteID=" + routeId);
            context.Database.ExecuteSqlCommand("delete from StopObject where stopid in(select stopid from stop where RouteID=" + routeId + ")");
            // Runs after every statement that looks up stop ids, so those lookups still find the
            // route's stops.
            context.Database.ExecuteSqlCommand("delete from stop where routeid=" + routeId);
          }
          return delResultCount;
        }
    }
}
