/*
 * Keeps one LoginInfo row per signed-in user. Create replaces any row with the same username,
 * GetLoginInfo checks credentials against the stored rows, and Logout deletes the user's row. The
 * delete methods clear all rows or only those whose last login falls before a cutoff.
 */
using TordeLio.OBTARO.DAL.Interfaces;
using TordeLio.OBTARO.DataEntities;
using TordeLio.OBTARO.Model.Model;
using System.Linq;
using System.Collections.Generic;
using System;
using System.Diagnostics;
using TordeLio.OBTARO.Common.Utils;

namespace TordeLio.OBTARO.DAL.Impls
{
    public class LoginDAL : ILoginManagementDAL
    {
        public LoginInfo Create(LoginInfo curObj)
        {
            LoginInfo createdLoginInfo = null;
            try
            {
                using (mainEntities dbContext = new mainEntities())
                {
                    if (dbContext.LoginInfo.Where(x => x.Username.Equals(curObj.Username)).ToList().Count <= 0)
                    {
                        dbContext.Configuration.ValidateOnSaveEnabled = true;
                        dbContext.LoginInfo.Add(curObj);
                    }
                    else
                    {
                        // The existing row is removed, and that delete is saved at once before the
                        // new row is added, so it stays committed even if the later save fails.
                        LoginInfo curLoginObj = dbContext.LoginInfo.First(a => a.Username.Equals(curObj.Username));
                        if (curLoginObj != null)
                        {
                            dbContext.LoginInfo.Attach(curLoginObj);
                            dbContext.Entry(curLoginObj).State = System.Data.Entity.EntityState.Deleted;
                            dbContext.LoginInfo.Remove(curLoginObj);
                            dbContext.SaveChanges();
                            dbContext.LoginInfo.Add(curObj);
                        }
                    }
                    // Returns curObj when the final save wrote a row, else null.
                    if (dbContext.SaveChanges() > 0)
                    {
                        createdLoginInfo = curObj;
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are logged with message and stack trace, then thrown again to the caller.
                Logger.Log(ex.Message + "Stacktrace: " + ex.StackTrace, EventLogEntryType.Error);
                throw ex;
            }

            return createdLoginInfo;
        }

        public LoginInfo GetLoginInfo(string userName, string password)
        {
            LoginInfo curObj = null;
            // The password is Base64-encoded before comparing, so stored passwords must be held in
            // that form. The username comparison ignores case, while the password must match
            // exactly.
            password = HelperFunctions.Base64Encode(password);
            using (mainEntities dbContext = new mainEntities())
            {
                // Returns null both for an empty table and for a failed match.
                if (dbContext.LoginInfo.Count() > 0)
                {
                    curObj = dbContext.LoginInfo.FirstOrDefault(a => a.Username.Equals(userName, StringComparison.CurrentCultureIgnoreCase) && a.Password.Equals(password));
                }
            }
            return curObj;
        }


        public IEnumerable<LoginInfo> GetAll()
        {
            IEnumerable<LoginInfo> current = null;
            using (mainEntities dbContext = new mainEntities())
            {
                // Returns null, not an empty list, when there are no rows.
                if (dbContext.LoginInfo.Count() > 0)
                {
                    current = dbContext.LoginInfo.ToList();
                }
            }
            return current;
        }

        public void DeleteAll()
        {
            using (mainEntities dbContext = new mainEntities())
            {
                // Every row is loaded and marked removed, then all are deleted in one SaveChanges.
                foreach (LoginInfo curObj in dbContext.LoginInfo.ToList())
                {
                    dbContext.LoginInfo.Remove(curObj);
                }
                dbContext.SaveChanges();
            }
        }

        public void DeleteAllTillDate(DateTime lastLoginDate)
        {
            using (mainEntities dbContext = new mainEntities())
            {
                // Only rows strictly earlier than the cutoff are removed: with a 10:00 cutoff, a
                // login at 09:59 goes and one at 10:00 stays.
                foreach (LoginInfo curObj in dbContext.LoginInfo.Where(x => DateTime.Compare(x.LastLogInTime.Value, lastLoginDate) < 0).ToList())
                {
                    dbContext.LoginInfo.Remove(curObj);
                }
                dbContext.SaveChanges();
            }
        }


        public bool Logout(LoginInfo obj)
        {
            using (mainEntities dbContext = new mainEntities())
            {
                // Returns false when no row has the username. Otherwise the row is deleted, so
                // GetLoginInfo finds nothing for that user until Create adds a row again.
                LoginInfo curObj = dbContext.LoginInfo.FirstOrDefault(x => x.Username.Equals(obj.Username, StringComparison.CurrentCultureIgnoreCase));
                if (curObj != null)
                {
                    dbContext.LoginInfo.Remove(curObj);
                }
                else
                {
                    return false;
                }
                dbContext.SaveChanges();
                return true;
            }
        }
    }
}
