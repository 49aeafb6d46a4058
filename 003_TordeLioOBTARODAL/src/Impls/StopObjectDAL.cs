/*
 * Reads and writes stop object rows through an Entity Framework context. Each method opens its own
 * context and disposes it before returning, so no tracked entities carry over between calls.
 * Inserts skip rows already stored with the same stop, type and unique IDs. Full updates write
 * every column from the supplied objects, while partial updates copy only non-null values onto
 * freshly loaded rows. Queries filter on the StopID, StopObjectID and StopObjectTypeID of a
 * RequestContext, and two lookups join stops to routes to return names or a route ID for an
 * object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TordeLio.OBTARO.Model.Model;
using TordeLio.OBTARO.DataEntities;
using TordeLio.OBTARO.DAL.Interfaces;
using TordeLio.OBTARO.Common.Requests;
using System.Data.Entity.Validation;

namespace TordeLio.OBTARO.DAL.Impls
{
    public class StopObjectDAL : IStopObjectManagementDAL
    {
        /// <summary>
        /// Saves a list of StopObject
        /// </summary>
        /// <param name="objs"></param>
        /// <returns></returns>
        public IEnumerable<StopObject> CreateMany(IEnumerable<StopObject> objs)
        {
            // Stays null when SaveChanges writes nothing, so a call whose inputs were all
            // duplicates returns null rather than an empty list.
            var retVal = default(IEnumerable<StopObject>);
            using (var ctx = new mainEntities())
            {
                // Loads the stored rows for every incoming stop without change tracking, so
                // duplicates can be found in memory after a single query.
                var stopIDs = objs.Select(x => x.StopID).ToList();
                var existingObjects = ctx.StopObject.AsNoTracking().Where(x => stopIDs.Contains(x.StopID.Value)).ToList();

                // An input is dropped when a stored row has the same StopID, StopObjectTypeID and
                // StopObjectUniqueID. For example, inputs (5,2,9) and (5,2,10) checked against a
                // stored (5,2,9) leave only the second. Inputs that repeat each other are not
                // filtered, and ToList fixes the set so the loop and the returned value hold the
                // same items.
                objs = objs.Where(x => !existingObjects.Any(y => x.StopID.Value.Equals(y.StopID.Value)
                                            && x.StopObjectTypeID.Value.Equals(y.StopObjectTypeID.Value)
                                            && x.StopObjectUniqueID.Value.Equals(y.StopObjectUniqueID.Value))).ToList();

                foreach (var singleObj in objs)
                {
                    ctx.StopObject.Add(singleObj);
                }

                // SaveChanges returns the number of rows written, so zero means nothing was
                // inserted.
                if (ctx.SaveChanges() > 0)
                    retVal = objs;
            }
            return retVal;
        }

        /// <summary>
        /// Single object being added
        /// </summary>
        /// <param name="curObj"></param>
        /// <returns></returns>
        public StopObject Create(StopObject curObj)
        {
            StopObject retVal = default(StopObject);
            using (var ctx = new mainEntities())
            {
                ctx.StopObject.Add(curObj);

                // On success the caller gets back the same instance it passed in, with any
                // store-generated values that Entity Framework fills in after the insert.
                if (ctx.SaveChanges() > 0)
                {
                    retVal = curObj;
                }
            }
            return retVal;
        }

        /// <summary>
        /// Gets Stop Object for the stop id
        /// </summary>
        /// <param name="reqCxt"></param>
        /// <returns></returns>
        public StopObject GetStopObject(RequestContext reqCxt)
        {
            var retObj = default(StopObject);
            using (var ctx = new mainEntities())
            {

                // The query is built lazily: the optional filters below add WHERE conditions, and
                // a single SQL statement runs at SingleOrDefault. A request without a StopID
                // throws here.
                var objList = ctx.StopObject.Where(x => (x.StopID.Value).Equals(reqCxt.StopID.Value));

                // A null, zero or negative ID means no filter on that field; the same rule applies
                // to the type filter below.
                if (reqCxt.StopObjectID != null && reqCxt.StopObjectID > 0)
                {
                    objList = objList.Where(p => p.StopObjectID.Value.Equals(reqCxt.StopObjectID.Value));
                }

                if (reqCxt.StopObjectTypeID != null && reqCxt.StopObjectTypeID > 0)
                {
                    objList = objList.Where(s => s.StopObjectTypeID.Value.Equals(reqCxt.StopObjectTypeID.Value));
                }

                // Returns null when no row matches and throws when more than one does, so a call
                // carrying only a StopID works only for stops that hold at most one object.
                retObj = objList.SingleOrDefault();
            }
            return retObj;
        }

        public IEnumerable<StopObject> GetStopObjects(RequestContext reqCxt)
        {
            var retObj = default(IEnumerable<StopObject>);

            using (var ctx = new mainEntities())
            {
                // Only the exact, case-sensitive value "All" takes this branch, which ignores
                // every ID on the request and reads the whole table.
                if (reqCxt.RequestLevel != null && reqCxt.RequestLevel.Equals("All"))
                {
                    // This branch is not sorted by name, so within each type group below the rows
                    // keep the order the query returned them in.
                    retObj = ctx.StopObject.Select(x => x).Distinct().ToList();
                }
                else
                {
                    var objList = ctx.StopObject.Where(x => (x.StopID.Value).Equals(reqCxt.StopID.Value));

                    if (reqCxt.StopObjectID != null && reqCxt.StopObjectID > 0)
                    {
                        objList = objList.Where(p => p.StopObjectID.Value.Equals(reqCxt.StopObjectID.Value));
                    }

                    if (reqCxt.StopObjectTypeID != null && reqCxt.StopObjectTypeID > 0)
                    {
                        objList = objList.Where(s => s.StopObjectTypeID.Value.Equals(reqCxt.StopObjectTypeID.Value));
                    }

                    // The rows are materialized before sorting, so the sort runs in memory and the
                    // result can still be enumerated after the context is disposed.
                    retObj = objList.Distinct().ToList().OrderBy(p => p.StopObjectName);
                }
            }

            // The result is regrouped as Well, Tank, Meter, then Equipment (the object types the
            // server sends), keeping the name order within each group. Objects whose type matches
            // none of these four are left out, and a null StopObjectType throws here.
            List<StopObject> tmpList = new List<StopObject>();
            tmpList.AddRange(retObj.Where(x => x.StopObjectType.Equals(Common.Utils.Enumerations.ObjectType.Well.ToString(), StringComparison.CurrentCultureIgnoreCase)));
            tmpList.AddRange(retObj.Where(x => x.StopObjectType.Equals(Common.Utils.Enumerations.ObjectType.Tank.ToString(), StringComparison.CurrentCultureIgnoreCase)));
            tmpList.AddRange(retObj.Where(x => x.StopObjectType.Equals(Common.Utils.Enumerations.ObjectType.Meter.ToString(), StringComparison.CurrentCultureIgnoreCase)));
            tmpList.AddRange(retObj.Where(x => x.StopObjectType.Equals(Common.Utils.Enumerations.ObjectType.Equipment.ToString(), StringComparison.CurrentCultureIgnoreCase)));

            retObj = null;

            return tmpList.AsEnumerable();
        }

        [System.ComponentModel.Description("gets stop objects by StopObjectID")]
        public IEnumerable<StopObject> GetManyByObjectID(RequestContext reqCxt)
        {
            var retObj = default(IEnumerable<StopObject>);

            using (var ctx = new mainEntities())
            {
                // Matches the object ID and only rows whose type equals "Tank". Because this
                // comparison runs in SQL, its case handling follows the database collation.
                retObj = ctx.StopObject.Where(x => (x.StopObjectID.Value.Equals(reqCxt.StopObjectID.Value) && x.StopObjectType == "Tank")).Distinct().ToList();
            }
            return retObj;
        }


        [System.ComponentModel.Description("Gets Stop Objects by StopObjectTypeID")]
        public IEnumerable<StopObject> GetStopObjectsByObjectTypeID(RequestContext requestContext)
        {
            var retObj = default(IEnumerable<StopObject>);

            using (var ctx = new mainEntities())
            {
                // Returns every object of the requested type across all stops, in no particular
                // order. A request whose StopObjectTypeID is null throws.
                retObj = ctx.StopObject.Where(x => (x.StopObjectTypeID.Value.Equals(requestContext.StopObjectTypeID.Value))).Distinct().ToList();
            }

            return retObj;
        }

        /// <summary>
        /// Saves a list of StopObject
        /// Updates all columns.
        /// </summary>
        /// <param name="objs"></param>
        /// <returns></returns>
        public IEnumerable<StopObject> Update(IEnumerable<StopObject> objs)
        {
            var retVal = default(IEnumerable<StopObject>);

            using (var ctx = new mainEntities())
            {
                foreach (var singleObj in objs)
                {
                    ctx.StopObject.Attach(singleObj);
                    // Marking the entity Modified makes SaveChanges write every mapped column, so
                    // null or default properties on the input overwrite the stored values.
                    ctx.Entry(singleObj).State = System.Data.Entity.EntityState.Modified;
                }

                if (ctx.SaveChanges() > 0)
                    retVal = objs;
            }
            return retVal;
        }


        /// <summary>
        /// Saves a list of StopObject
        /// </summary>
        /// <param name="objs"></param>
        /// <returns></returns>
        public IEnumerable<StopObject> UpdatePartial(IEnumerable<StopObject> objs)
        {
            var retVal = default(IEnumerable<StopObject>);
            using (var ctx = new mainEntities())
            {
                var stopIDs = objs.Select(x => x.StopID).ToList();
                // Uses the same untracked preload as CreateMany, which gives the merge below the
                // current stored values.
                var existingObjects = ctx.StopObject.AsNoTracking().Where(x => stopIDs.Contains(x.StopID.Value)).ToList();

                foreach (var updObj in objs)
                {
                    // An input with no stored row matching its object, type and stop IDs is
                    // skipped without notice. SingleOrDefault throws if two loaded rows share all
                    // three values.
                    var currentObj = existingObjects.SingleOrDefault(p => p.StopObjectID.Value.Equals(updObj.StopObjectID.Value) &&
                                                                        p.StopObjectTypeID.Value.Equals(updObj.StopObjectTypeID.Value) &&
                                                                        p.StopID.Value.Equals(updObj.StopID.Value));
                    if (currentObj != null)
                    {
                        // As used here, Item2 is read from the incoming object and Item1 is
                        // written onto the loaded row.
                        foreach (var singleMap in ClassPropertyUtils<StopObject, StopObject>.PropertyMap)
                        {
                            //--update values accordingly.
                            object updatedVal = singleMap.Item2.GetValue(updObj, null);
                            // Null incoming values leave the stored value in place, so this path
                            // cannot clear a field. An input that sets only StopObjectName changes
                            // just the name, but any non-nullable property boxes to a non-null
                            // value and is always copied.
                            if (updatedVal != null)
                            {
                                if (singleMap.Item1.Name != "PK") // do not update Primary key
                                {
                                    singleMap.Item1.SetValue(currentObj, updatedVal, null);
                                }
                            }
                        }
                        ctx.StopObject.Attach(currentObj);
                        // The row was loaded untracked, so it must be attached and marked
                        // Modified. SaveChanges then writes all of its columns with the merged
                        // values.
                        ctx.Entry(currentObj).State = System.Data.Entity.EntityState.Modified;
                    }
                }

                // The input objects are returned, not the merged rows.
                if (ctx.SaveChanges() > 0)
                    retVal = objs;
            }
            return retVal;
        }


        /// <summary>
        /// Deletes Stop Objects by their IDs
        /// </summary>
        /// <param name="lIDs"></param>
        public int Delete(IEnumerable<int> lIDs)
        {
            int retVal = 0;
            using (var ctx = new mainEntities())
            {
                foreach (var curID in lIDs)
                {
                    // Each ID is looked up on its own, and IDs with no row are skipped.
                    var curObj = ctx.StopObject.SingleOrDefault(p => p.StopObjectID.Value.Equals(curID));

                    if (curObj != null)
                    {
                        //--just do the single remove
                        ctx.StopObject.Remove(curObj);

                        // Each removal is saved separately and retVal keeps only the last save's
                        // count. Deleting three existing IDs therefore returns 1, and an empty
                        // list returns 0. Removals saved before an exception stay committed.
                        retVal = ctx.SaveChanges();
                    }
                }
            }
            return retVal;
        }


        /// <summary>
        /// The default empty objType matches an object of any type.
        /// </summary>
        public Tuple<string, string, string> GetRouteStopObjInfo(long objectId, string objType = "")
        {
            var retVal = default(Tuple<string, string, string>);
            var stopObjName = string.Empty;
            // Holds -1 when no stop is found, and the route lookup then runs with -1.
            long rtID = -1;
            var stopName = string.Empty;
            long stpId = -1;

            var routeName = string.Empty;
            using (var ctx = new mainEntities())
            {
                // Matches when objType is empty or equals the stored type ignoring case. When
                // nothing matches, FirstOrDefault yields null and the method returns null.
                var currStopObj = ctx.StopObject.Where(x => x.StopObjectID.Value.Equals(objectId) && (objType.Equals(string.Empty) || x.StopObjectType.ToUpper().Equals(objType.ToUpper()))).Distinct().FirstOrDefault();

                if (currStopObj != null)
                {
                    //--read the current stop object
                    stopObjName = currStopObj.StopObjectName;
                    stpId = currStopObj.StopID.Value;

                    //--get stop
                    var currStop = ctx.Stop.Join(ctx.Route, x => x.RouteID, r => r.RouteID, (x, r) => new { x, r }).Where(h => h.x.StopID.Value.Equals(stpId)).Select(h => h.x).Distinct().FirstOrDefault();

                    if (currStop != null)
                    {
                        stopName = currStop.StopName;
                        rtID = currStop.RouteID.Value;
                    }

                    var currRt = ctx.Route.Where(x => x.RouteID.Value.Equals(rtID)).Distinct().FirstOrDefault();

                    if (currRt != null)
                    {
                        routeName = currRt.RouteName;
                    }

                    // The tuple holds route name, stop name and object name, in that order.
                    retVal = new Tuple<string, string, string>(routeName, stopName, stopObjName);
                }
            }
            return retVal;
        }


        public long GetRouteID(long stopObjId)
        {
            using (var ctx = new mainEntities())
            {
                // Reads the RouteID of the object's stop, only for objects of type "Tank". First
                // throws when the object is missing, is not a Tank, or has no matching stop.
                var rID = ctx.StopObject.Join(ctx.Stop, x => x.StopID, y => y.StopID, (x, y) => new { x, y })
                                .Where(h => h.x.StopObjectID.Value.Equals(stopObjId) && h.x.StopObjectType == "Tank").Select(h => h.y.RouteID.Value).Distinct().First();
                return rID;
            }
        }
    }
}
