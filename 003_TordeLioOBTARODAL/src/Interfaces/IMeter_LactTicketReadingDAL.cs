/*
 * Declares the data-access contract for MeterLactTicket records: bulk update, creation, lookup by
 * example entity, delete, RequestContext reads, and a query for the ticket preceding a given date.
 */
using TordeLio.OBTARO.Common.Requests;
using TordeLio.OBTARO.DataEntities;
using System;
using System.Collections.Generic;

namespace TordeLio.OBTARO.DAL.Interfaces
{
    public interface IMeter_LactTicketReadingDAL
    {
        /// <summary>
        /// Returns void, like the other meter UpdateMany methods.
        /// </summary>
        void UpdateMany(IEnumerable<MeterLactTicket> objs);
        /// <summary>
        /// Optional flags that default to false.
        /// </summary>
        IEnumerable<MeterLactTicket> CreateMany(IEnumerable<MeterLactTicket> objs, bool isFromRestore = false, bool isFromSync = false);
        MeterLactTicket Create(MeterLactTicket objs);
        MeterLactTicket GetEntityFromDB(MeterLactTicket objs);
        /// <summary>
        /// Unlike the meter reading interfaces, Delete returns an int rather than a bool.
        /// </summary>
        int Delete(MeterLactTicket obj);
        IEnumerable<MeterLactTicket> GetMany(RequestContext reqCxt);
        /// <summary>
        /// Looks up by meter ID and a ticket date, and returns a single MeterLactTicket.
        /// </summary>
        MeterLactTicket GetPreviousTicket(long meterID, DateTime ticketDate);
    }
}
