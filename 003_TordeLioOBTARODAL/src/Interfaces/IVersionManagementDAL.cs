/*
 * Declares the data-access contract for version records: creation, update, deletion, and lookup
 * either by a version number string or with no argument.
 */
using TordeLio.OBTARO.DataEntities;
using TordeLio.OBTARO.Common.Requests;

namespace TordeLio.OBTARO.DAL.Interfaces
{
    public interface IVersionManagementDAL
    {
        DataEntities.Version Create(DataEntities.Version obj);

        DataEntities.Version GetEntityFromDB(string versionNumber);

        /// <summary>
        /// This overload takes no key, so callers cannot choose which record it returns.
        /// </summary>
        DataEntities.Version GetEntityFromDB();

        DataEntities.Version Update(DataEntities.Version obj);

        int Delete(DataEntities.Version obj);
    }
}
