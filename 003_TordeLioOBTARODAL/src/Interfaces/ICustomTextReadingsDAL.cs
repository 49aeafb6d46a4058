/*
 * Declares the TextReading data-access contract: bulk and single creation, reads by CustomReading
 * or RequestContext, bulk update, and delete by long identifiers.
 */
using TordeLio.OBTARO.Common.Requests;
using TordeLio.OBTARO.DataEntities;
using System.Collections.Generic;

namespace TordeLio.OBTARO.DAL.Interfaces
{
   public interface ICustomTextReadingsDAL
   {
      /// <summary>
      /// Passing only the sequence leaves both flags false.
      /// </summary>
      IEnumerable<TextReading> CreateMany(IEnumerable<TextReading> objs, bool isFromRestore = false, bool isFromSync = false);
      TextReading Create(TextReading objs);
      /// <summary>
      /// Returns a sequence of TextReading keyed by the parent CustomReading.
      /// </summary>
      IEnumerable<TextReading> GetEntitiesFromDB(CustomReading objs);
      IEnumerable<TextReading> GetMany(RequestContext reqCxt);
      IEnumerable<TextReading> UpdateMany(IEnumerable<TextReading> objs);
      /// <summary>
      /// Returns a bool rather than the entities or a number.
      /// </summary>
      bool DeleteMany(IEnumerable<long> rctx);
   }
}
