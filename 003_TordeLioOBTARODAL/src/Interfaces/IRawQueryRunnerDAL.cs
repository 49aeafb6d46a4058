/*
 * Declares one method that takes a query string and returns a System.Data DataTable.
 */
using TordeLio.OBTARO.DataEntities;
using System.Data;

namespace TordeLio.OBTARO.DAL.Interfaces
{
    public interface IRawQueryRunnerDAL
    {
        DataTable GetMany(string query);
    }
}
