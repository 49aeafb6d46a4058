/*
 * Declares a contract for fetching a user's route notifications, optionally for one date, and
 * posting modified notifications back, which returns a list of longs.
 */
namespace TordeLio.OBTARO.RestAPI.Interfaces
{
    using System;
    using System.Collections.Generic;
    using TordeLio.OBTARO.Common.Responses;
    using TordeLio.OBTARO.DataEntities;

    public interface IPushMessagesHelper
    {
        OBTAROApiResult<IEnumerable<UserNotification>> GetNotificationsForRoutes(long userID,DateTime? forDate = null);

        OBTAROApiResult<List<long>> PostNotifications (IEnumerable<UserNotification> modifiedNotifications);
    }
}
