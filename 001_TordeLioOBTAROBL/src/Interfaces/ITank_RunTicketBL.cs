/*
 * Business operations on tank run tickets: single and bulk creation, bulk update, deletion,
 * fetching the stored copy, filtered retrieval, and two lookups of an earlier ticket for a tank
 * before a date, split by an oil-ticket flag.
 */
using System;
using TordeLio.OBTARO.Common.Responses;
using TordeLio.OBTARO.DataEntities;
using TordeLio.OBTARO.Model.Model;
using System.Collections.Generic;

namespace TordeLio.OBTARO.BL.Interfaces
{
    public interface ITank_RunTicketBL
    {
        OBTAROApiResult<bool> UpdateMany(IEnumerable<TankRunTicket> objs);

        /// <summary>
        /// Adds isDestinationTicket beside the restore and sync flags; all three default to false.
        /// </summary>
        OBTAROApiResult<IEnumerable<TankRunTicket>> CreateMany(IEnumerable<TankRunTicket> objs, bool isFromRestore = false, bool isFromSync = false, bool isDestinationTicket = false);

        OBTAROApiResult<TankRunTicket> Create(TankRunTicket obj);

        OBTAROApiResult<TankRunTicket> GetEntityFromDB(TankRunTicket obj);
       
        OBTAROApiResult<int> Delete(TankRunTicket obj);

        OBTAROApiResult<IEnumerable<TankRunTicket>> GetMany(Common.Requests.RequestContext reqCxt);

        OBTAROApiResult<string> GetPrevOnSeal(long tankID, DateTime ticketDate, bool isOilTicket);
        OBTAROApiResult<TankRunTicket> GetPrevTicket(long tankID, DateTime ticketDate, bool isOilTicket);
    }
}
