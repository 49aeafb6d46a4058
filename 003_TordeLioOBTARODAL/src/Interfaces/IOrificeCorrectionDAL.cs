/*
 * Declares read-only access to OrificeCorrectionFactor rows: a match against a sample row, and a
 * full list.
 */
using TordeLio.OBTARO.DataEntities;
using System.Collections.Generic;

namespace TordeLio.OBTARO.DAL.Interfaces
{
    public interface IOrificeCorrectionDAL
    {
        /// <summary>
        /// The caller passes a partly filled factor and receives one row.
        /// </summary>
        OrificeCorrectionFactor GetMatchingRow(OrificeCorrectionFactor obj);
        IEnumerable<OrificeCorrectionFactor> GetAll();
    }
}
