/*
 * Declares the data-access contract for CustomReading parent records. It covers bulk update,
 * create, lookup by example entity, clearing, context and unfiltered reads, deletion, and a
 * previous-reading query. Readers that take a CustomReading in the typed reading interfaces use
 * this entity as their key.
 */
using TordeLio.OBTARO.Common.Requests;
using TordeLio.OBTARO.DataEntities;
using System;
using System.Collections.Generic;

namespace TordeLio.OBTARO.DAL.Interfaces
{
    public interface ICustomReadingsManagementDAL
    {
        /// <summary>
        /// Returns nothing, unlike the typed reading interfaces, whose UpdateMany returns the
        /// updated sequence.
        /// </summary>
        void UpdateMany(IEnumerable<CustomReading> objs);
        IEnumerable<CustomReading> CreateMany(IEnumerable<CustomReading> objs, bool isFromRestore = false, bool isFromSync = false);
        CustomReading Create(CustomReading objs);
        CustomReading GetEntityFromDB(CustomReading objs);
        /// <summary>
        /// Takes one CustomReading and returns an int.
        /// </summary>
        int Clear(CustomReading objs);
        IEnumerable<CustomReading> GetMany(RequestContext reqCxt); 
        IEnumerable<CustomReading> GetAll();
        /// <summary>
        /// A parameterless read alongside GetAll, so neither takes a filter from the caller.
        /// </summary>
        IEnumerable<CustomReading> GetAllWellReadings();
        /// <summary>
        /// Takes a sequence of entities, not identifiers, and returns an int.
        /// </summary>
        int Delete(IEnumerable<CustomReading> objs);
        /// <summary>
        /// The caller supplies the object and its type, the current event date and the reading
        /// entity identifier. The result is a single CustomReading.
        /// </summary>
        CustomReading GetPreviousReading(long objectID, long objectTypeID, DateTime curreventDate, long readingEntityID);
    }
}
