/*
 * Declares the data-access contract for teams: batch creation and an unfiltered query for all
 * teams.
 */
using System.Collections.Generic;

namespace TordeLio.OBTARO.DAL.Interfaces
{
    using TordeLio.OBTARO.Common.Requests;
    using TordeLio.OBTARO.DataEntities;

    public interface ITeamsManagementDAL
    {
        IEnumerable<Teams> CreateMany(IEnumerable<Teams> objs);

        IEnumerable<Teams> GetMany();
    }
}
