using TordeLio.OBTARO.Common.Responses;
using TordeLio.OBTARO.DataEntities;
using TordeLio.OBTARO.Model.Model;
using System.Collections.Generic;

namespace TordeLio.OBTARO.BL.Interfaces
{
    /// <summary>
    /// Business-layer contract for tanks.
    /// </summary>
    public interface ITankBL
    {
        OBTAROApiResult<IEnumerable<Tank>> CreateMany(IEnumerable<Tank> objs);

        OBTAROApiResult<Tank> Create(Tank obj);

        /// <summary>
        /// Reports whether the given tank is down, wrapped in an OBTAROApiResult.
        /// </summary>
        OBTAROApiResult<bool> IsTankDown(long tankID);
    }
}
