/*
 * Declares one operation that takes the current attribute, its reading, all readings, the reading
 * type, reading info, named input-method ids and a user id, and returns a bool.
 */
using TordeLio.OBTARO.DataEntities;
using TordeLio.OBTARO.Model.ModelExt;
using System.Collections.Generic;

namespace TordeLio.OBTARO.BL.Interfaces
{
    public interface IAverageBack
    {
        bool AverageBack(AttributeInfo currAttr, object currentReading, List<object> allReadings, ReadingType rdngType,ReadingInfo objReadings, Dictionary<string, long> datainputMethods, long userID);
    }
}
