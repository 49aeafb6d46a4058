/*
 * Stores and reads build-version records in the Version table, each method using its own
 * mainEntities context. Lookups go either by exact BuildVersion or, for the newest entry, by the
 * latest UpdateNotifyTime. Updates and deletes attach the caller's detached object to a fresh
 * context and let SaveChanges write the change. Update also sets UpdateNotifyTime itself, and that
 * timestamp is what the parameterless lookup orders by.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;

namespace TordeLio.OBTARO.DAL.Impls
{
    using DAL.Interfaces;
    using Model.Model;
    using TordeLio.OBTARO.DataEntities;

    /// <summary>
    /// Main DAL class for fetching version informaiton 
    /// </summary>
    public class VersionInfoDAL : IVersionManagementDAL
    {
        /// <summary>
        /// Create update entry
        /// </summary>
        /// <param name="curObj"></param>
        /// <returns></returns>
        public DataEntities.Version Create(DataEntities.Version curObj)
        {
            using (var contextIns = new mainEntities())
            {
                contextIns.Version.Add(curObj);
                // The same object is returned after saving, and nothing reports whether a row was
                // written.
                contextIns.SaveChanges();
            }
            return curObj;
        }

        /// <summary>
        /// Get entry from DB
        /// </summary>
        /// <param name="versionNumber"></param>
        /// <returns></returns>
        public DataEntities.Version GetEntityFromDB(String versionNumber)
        {
            DataEntities.Version returnObj = null;

            using (var contextIns = new mainEntities())
            {
                returnObj = contextIns
                            .Version
                            .FirstOrDefault(x => x.BuildVersion.Equals(versionNumber));
            }

            return returnObj;
        }


        /// <summary>
        /// Get last version from DB
        /// </summary>
        /// <returns></returns>
        public DataEntities.Version GetEntityFromDB()
        {
            DataEntities.Version returnObj = null;

            using (var contextIns = new mainEntities())
            {
                returnObj = contextIns
                            .Version
                            .OrderByDescending(x => x.UpdateNotifyTime)
                            .FirstOrDefault();
            }

            return returnObj;
        }

        /// <summary>
        /// Update already created entry (possibly for future use only)
        /// </summary>
        /// <param name="curObj"></param>
        /// <returns></returns>
        public DataEntities.Version Update(DataEntities.Version curObj)
        {
            DataEntities.Version returnObj = null;

            using (var contextIns = new mainEntities())
            {
                // Local time is stamped before attaching, so the new value is part of the saved
                // row and moves this entry to the top of the parameterless lookup.
                curObj.UpdateNotifyTime = DateTime.Now;
                contextIns.Version.Attach(curObj);
                // Marking the attached object Modified writes every column from the caller's copy,
                // not just the changed ones.
                contextIns.Entry(curObj).State = EntityState.Modified;
                if (contextIns.SaveChanges() > 0)
                {
                    returnObj = curObj;
                }
            }

            return returnObj;
        }


        /// <summary>
        /// Delete entry
        /// </summary>
        /// <param name="curObj"></param>
        /// <returns></returns>
        public int Delete(DataEntities.Version curObj)
        {
            using (var contextIns = new mainEntities())
            {
                // A null argument deletes all rows with raw SQL. Because the success code is set
                // only in the other branch, this path still returns -1.
                if (curObj == null)
                {
                    contextIns.Database.ExecuteSqlCommand("delete from version");
                    contextIns.SaveChanges();
                }
                else
                {
                    // The existence check is by BuildVersion, but Attach and Remove delete the row
                    // matching the object's key, so both must describe the same row.
                    if (contextIns.Version.Any(x => x.BuildVersion.Equals(curObj.BuildVersion)))
                    {
                        contextIns.Version.Attach(curObj);
                        contextIns.Version.Remove(curObj);
                        if (contextIns.SaveChanges() > 0)
                        {
                            return 1;
                        }
                    }
                }
            }
            // -1 covers an unknown build version, a save that removed nothing and the delete-all
            // path.
            return -1;
        }
    }
}
