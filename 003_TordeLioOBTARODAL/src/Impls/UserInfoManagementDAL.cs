/*
 * Reads and writes the UserInfo table, each method opening its own short-lived mainEntities
 * context so nothing is shared between calls. The batch create splits the incoming users by
 * whether a row with the same UserID and UserName already exists. It sends the new ones through
 * DataUtils.BulkInsert and flags the existing ones for update through the context. The single
 * create inserts only when the UserID is absent, and the filter-settings update finds a user by
 * name regardless of case.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;

namespace TordeLio.OBTARO.DAL.Impls
{
    using DAL.Interfaces;
    using Model;
    using Model.Model;
    using TordeLio.OBTARO.DataEntities;


    public class UserInfoManagementDAL : IUserInfoManagementDAL
    {


        /// <summary>
        /// Add/Edit given users in master UserInfo table
        /// </summary>
        /// <param name="objects"></param>
        /// <returns></returns>
        public IEnumerable<DataEntities.UserInfo> CreateMany(IEnumerable<DataEntities.UserInfo> objects)
        {
            IEnumerable<DataEntities.UserInfo> returnList = null;
            try
            {


                // Every incoming user must have a UserID, since reading Value on a null nullable
                // throws before any database work starts.
                List<long> userIDs = objects.Select(x => x.UserID.Value).ToList();
                using (var contextIns = new mainEntities())
                {
                    // One query loads every existing row whose UserID appears in the batch, so the
                    // per-user matching below runs in memory rather than as one query per user.
                    List<UserInfo> dataObjs = contextIns.UserInfo.Where(x => userIDs.Contains(x.UserID.Value)).ToList();
                    List<UserInfo> bulkList = new List<UserInfo>();
                    foreach (var objs in objects)
                    {
                        // A user counts as existing only when both UserID and UserName match, the
                        // name compared exactly and case-sensitively, so the same ID under a
                        // different name goes to the insert list.
                        if (dataObjs.Where(x => x.UserID.Equals(objs.UserID) && x.UserName == objs.UserName).ToList().Count <= 0)
                        {
                            bulkList.Add(objs);
                        }
                        else
                        {
                            var dbObjs = dataObjs.FirstOrDefault(x => x.UserID.Equals(objs.UserID) && x.UserName == objs.UserName);
                            if (dbObjs != null)
                            {
                                // The row flagged here is the one loaded from the database, and
                                // marking it Modified makes SaveChanges issue an update for all
                                // its columns.
                                contextIns.Entry(dbObjs).State = System.Data.Entity.EntityState.Modified;
                            }
                        }
                    }


                    if (bulkList.Count > 0)
                    {
                        // The bulk insert is a separate call that does not go through this
                        // context, so these rows are not part of the SaveChanges result below.
                        DataUtils.BulkInsert(bulkList, "UserInfo");
                        returnList = bulkList;
                    }

                    // The result depends on which steps wrote rows: only inserts return the
                    // inserted users, and any update replaces that with the whole input. For
                    // example, with three users of which one exists, the two new ones are
                    // bulk-inserted, then the update succeeds and all three are returned; nothing
                    // written returns null.
                    if (contextIns.SaveChanges() > 0)
                    {
                        returnList = objects;
                    }

                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return returnList;
        }


        /// <summary>
        /// Add given single user in master UserInfo table if not already present
        /// </summary>
        /// <param name="objs"></param>
        /// <returns></returns>
        public UserInfo Create(DataEntities.UserInfo objs)
        {
            UserInfo returnInfo = null;
            try
            {
                using (var contextIns = new mainEntities())
                {
                    // Existence is checked on UserID alone, unlike the batch method, which also
                    // compares UserName.
                    List<UserInfo> dbUser = contextIns.UserInfo.Where(x => x.UserID.Equals(objs.UserID)).ToList();

                    if (dbUser.Count <= 0)
                    {
                        // With validation on, SaveChanges checks the entity against the model
                        // first and throws when it fails, which reaches the caller through the
                        // catch.
                        contextIns.Configuration.ValidateOnSaveEnabled = true;
                        contextIns.UserInfo.Add(objs);
                        if (contextIns.SaveChanges() > 0)
                        {
                            returnInfo = objs;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return returnInfo;
        }


        /// <summary>
        /// fetch users from DB
        /// </summary>
        /// <returns></returns>
        public IEnumerable<DataEntities.UserInfo> GetMany()
        {
            IEnumerable<DataEntities.UserInfo> returnInfo = null;
            using (var contextIns = new mainEntities())
            {
                // Distinct over whole entities leaves the table's rows as they are, and ToList
                // runs the query before the context is disposed.
                returnInfo = contextIns.UserInfo.Select(x => x)
                                         .Distinct()
                                         .ToList();
            }


            return returnInfo;
        }

        /// <summary>
        /// Update the filter settings for users
        /// </summary>
        /// <param name="userName"></param>
        /// <param name="filterSettings"></param>
        /// <returns></returns>
        public bool UpdateFilterSettings(string userName, string filterSettings)
        {
            try
            {
                using (var contextIns = new mainEntities())
                {
                    // Both names are upper-cased before comparing, so "Admin" and "ADMIN" find the
                    // same user. A null userName throws and is reported as false.
                    var dbUser = contextIns.UserInfo.FirstOrDefault(x => x.UserName.ToUpper().Equals(userName.ToUpper()));
                    if (dbUser != null)
                    {
                        dbUser.FilterSettings = filterSettings;
                        contextIns.Entry(dbUser).State = System.Data.Entity.EntityState.Modified;
                    }
                    // SaveChanges runs even when no user matched, so the method returns true
                    // whether or not a row changed. Only an exception gives false.
                    contextIns.SaveChanges();
                }

                return true;
            }
            catch (Exception)
            {

                return false;
            }
        }
    }
}
