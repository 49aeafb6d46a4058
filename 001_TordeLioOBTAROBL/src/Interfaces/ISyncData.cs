using TordeLio.OBTARO.Model.ModelExt;
using System;

namespace TordeLio.OBTARO.BL.Interfaces
{
    /// <summary>
    /// Contract for syncing route data; the result pairs a success flag with a message string.
    /// </summary>
    public interface ISyncData
    {
        /// <summary>
        /// Sync data for a list of routes
        /// </summary>
        /// <param name="data">The data.</param>
        /// <returns></returns>
        Tuple<bool, string> SyncData(SyncDataRequest data);
    }
}
