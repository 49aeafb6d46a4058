/*
 * Writes and reads Equipment rows, opening a separate mainEntities context for each call.
 * CreateMany is an upsert. It loads the stored rows for the batch's EquipmentIDs in one query,
 * reuses the stored PK and marks the object Modified when EquipmentID and EquipmentTypeID both
 * match, marks it Added otherwise, and saves everything at once. GetMany returns the rows for the
 * EquipmentID in the RequestContext.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using TordeLio.OBTARO.DAL.Interfaces;
using TordeLio.OBTARO.DataEntities;
using TordeLio.OBTARO.Model.Model;
using TordeLio.OBTARO.Common.Requests;

namespace TordeLio.OBTARO.DAL.Impls
{
    public class EquipmentObjectDAL : IEquipmentManagementDAL
    {
        public IEnumerable<Equipment> CreateMany(IEnumerable<Equipment> objs)
        {
            IEnumerable<Equipment> reVal = null;
            using (var db = new mainEntities())
            {
                // Every item needs EquipmentID and EquipmentTypeID set, because the match below
                // reads both through Value.
                List<long?> objectIDs = objs.Select(x => x.EquipmentID).ToList();
                List<Equipment> curDBRecords = db.Equipment.AsNoTracking().Where(x => objectIDs.Contains(x.EquipmentID.Value)).ToList();

                foreach (var curObj in objs.ToList())
                {
                    // A stored row with the same EquipmentID but a different EquipmentTypeID does
                    // not match, so the incoming item is inserted as a new row.
                    var cmpObj = curDBRecords.Where(x => x.EquipmentID.Value.Equals(curObj.EquipmentID.Value) && x.EquipmentTypeID.Value.Equals(curObj.EquipmentTypeID.Value));
                    if (cmpObj.ToList().Count > 0)
                    {
                        curObj.PK = cmpObj.First().PK;

                        (db as DbContext).Entry(curObj).State = System.Data.Entity.EntityState.Modified;
                    }
                    else
                    {
                        (db as DbContext).Entry(curObj).State = System.Data.Entity.EntityState.Added;
                        db.Equipment.Add(curObj);
                    }
                }
                // Returns the batch only if some row was written; an empty batch gives null.
                int insertCount = (db as DbContext).SaveChanges();
                if (insertCount > 0)
                {
                    reVal = objs;
                }
            }
            return reVal;
        }

        public Equipment Create(Equipment curObj)
        {
            Equipment reVal = null;

            using (var db = new mainEntities())
            {
                (db as DbContext).Entry(curObj).State = System.Data.Entity.EntityState.Added;
                db.Equipment.Add(curObj);
                int insertCount = (db as DbContext).SaveChanges();
                if (insertCount > 0)
                {
                    reVal = curObj;
                }
            }

            return reVal;
        }

        public IEnumerable<Equipment> GetMany(RequestContext reqCxt)
        {
            IEnumerable<Equipment> listOfEntities = null;
            using (var db = new mainEntities())
            {
                // Returns an empty list, not null, when no row matches.
                listOfEntities = db.Equipment.Where(x => x.EquipmentID.Value.Equals(reqCxt.EquipmentID.Value)).Distinct().ToList();
            }
            return listOfEntities;
        }
    }
}
