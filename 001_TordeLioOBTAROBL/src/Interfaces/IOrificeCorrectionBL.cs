using TordeLio.OBTARO.Common.Responses;
using TordeLio.OBTARO.DataEntities;
using TordeLio.OBTARO.Model.Model;
using System.Collections.Generic;
namespace TordeLio.OBTARO.BL.Interfaces
{
    /// <summary>
    /// An Interface for Orifice Correction Factors
    /// </summary>
    public interface IOrificeCorrectionBL
    {
        /// <summary>
        /// Gets the Correct OrificeCorrectionFactor Matching the pressure
        /// and Temperature provided.
        /// </summary>
        /// <param name="obj">The obj.</param>
        /// <returns></returns>
        OBTAROApiResult<OrificeCorrectionFactor> GetMatchingRow(OrificeCorrectionFactor obj);
        /// <summary>
        /// Gets all.
        /// </summary>
        /// <returns></returns>
        OBTAROApiResult<IEnumerable<OrificeCorrectionFactor>> GetAll();
    }
}
