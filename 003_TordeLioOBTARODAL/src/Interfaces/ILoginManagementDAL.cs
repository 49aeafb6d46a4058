/*
 * Declares storage of LoginInfo records: creation, logout, credential lookup, listing and two
 * kinds of deletion.
 */
using TordeLio.OBTARO.DataEntities;
using System;
using System.Collections.Generic;

namespace TordeLio.OBTARO.DAL.Interfaces
{
   public interface ILoginManagementDAL
   {
      LoginInfo Create(LoginInfo objs);
      bool Logout(LoginInfo obj);
      /// <summary>
      /// Looks up one LoginInfo from a user name and password pair.
      /// </summary>
      LoginInfo GetLoginInfo(string userName, string password);
       IEnumerable<LoginInfo> GetAll();
       void DeleteAll();
       /// <summary>
       /// Deletion is bounded by a DateTime rather than by identifiers.
       /// </summary>
       void DeleteAllTillDate(DateTime lastLoginDate);
   }
}
