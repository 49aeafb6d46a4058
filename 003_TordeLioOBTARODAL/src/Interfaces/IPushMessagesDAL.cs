/*
 * Declares storage of UserNotification records: single and bulk creation, per-user reads, bulk
 * update and a parameterless delete.
 */
using TordeLio.OBTARO.DataEntities;
using System.Collections.Generic;

namespace TordeLio.OBTARO.DAL.Interfaces
{
   public interface IPushMessagesDAL
   {
      UserNotification Create(UserNotification notification);
      IEnumerable<UserNotification> CreateMany(IEnumerable<UserNotification> notifications);
      /// <summary>
      /// Reads notifications for one user ID.
      /// </summary>
      IEnumerable<UserNotification> GetMany(long userID);
      IEnumerable<UserNotification> Update(IEnumerable<UserNotification> objs);
      /// <summary>
      /// Takes no arguments, so there is no filter for the caller to supply.
      /// </summary>
      void Delete();
   }
}
