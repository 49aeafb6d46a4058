/*
 * Declares the data-access contract for well tests: batch update, single and batch creation,
 * stored-entity lookup, deletion, a context query, and lookup of a well's test before a given
 * date.
 */
using System;
using System.Collections.Generic;

namespace TordeLio.OBTARO.DAL.Interfaces
{
    using TordeLio.OBTARO.Common.Requests;
    using TordeLio.OBTARO.DataEntities;

    public interface IWell_WellTestReadingDAL
    {
        void UpdateMany(IEnumerable<WellTest> objs);

        IEnumerable<WellTest> CreateMany(IEnumerable<WellTest> objs, bool isFromRestore = false, bool isFromSync = false);

        WellTest Create(WellTest obj);

        WellTest GetEntityFromDB(WellTest obj);

        int Delete(WellTest obj);

        IEnumerable<WellTest> GetMany(RequestContext rctx);

        /// <summary>
        /// Keyed only by well and date, with no oil flag, unlike the tank run ticket lookup.
        /// </summary>
        WellTest GetPreviousTicket(long wellID, DateTime ticketDate);
    }
}
