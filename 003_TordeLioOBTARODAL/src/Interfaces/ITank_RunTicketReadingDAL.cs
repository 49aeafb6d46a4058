/*
 * Declares the data-access contract for tank run tickets: batch update, creation, stored-entity
 * lookup, deletion and context queries, plus lookups of the ticket or on-seal value before a given
 * date for one tank.
 */
using System;
using System.Collections.Generic;

namespace TordeLio.OBTARO.DAL.Interfaces
{
    using TordeLio.OBTARO.Common.Requests;
    using TordeLio.OBTARO.DataEntities;
    public interface ITank_RunTicketReadingDAL
    {
        void UpdateMany(IEnumerable<TankRunTicket> objs);
        /// <summary>
        /// All three flags default to false, so a plain call is a normal, non-destination,
        /// non-restore, non-sync creation.
        /// </summary>
        IEnumerable<TankRunTicket> CreateMany(IEnumerable<TankRunTicket> objs, bool isFromRestore = false, bool isFromSync = false, bool isDestinationTicket = false);

        TankRunTicket Create(TankRunTicket obj);
        TankRunTicket GetEntityFromDB(TankRunTicket obj);
        int Delete(TankRunTicket obj);

        IEnumerable<DataEntities.TankRunTicket> GetMany(RequestContext reqCxt);

        /// <summary>
        /// Oil and non-oil tickets are told apart by isOilTicket, so the same tank and date can
        /// give two results.
        /// </summary>
        string GetPreviousOnSeal(long tankId, DateTime ticketDate, bool isOilTicket);

        DataEntities.TankRunTicket GetPreviousTicket(long tankID, DateTime ticketDate, bool isOilTicket);
    }
}
