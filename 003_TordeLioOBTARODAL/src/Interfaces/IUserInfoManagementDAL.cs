/*
 * Declares the data-access contract for user info: single and batch creation, an unfiltered query,
 * and storing a filter settings string for a user name.
 */
using System.Collections.Generic;
using TordeLio.OBTARO.DataEntities;
using TordeLio.OBTARO.Common.Requests;

namespace TordeLio.OBTARO.DAL.Interfaces
{
    public interface IUserInfoManagementDAL
    {

        IEnumerable<UserInfo> CreateMany(IEnumerable<UserInfo> objs);

        UserInfo Create(UserInfo objs);

        IEnumerable<UserInfo> GetMany();
/// <summary>
/// Reports the outcome only as a bool.
/// </summary>
bool UpdateFilterSettings(string userName, string filterSettings);
    }
}
