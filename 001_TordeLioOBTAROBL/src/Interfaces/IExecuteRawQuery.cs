/*
 * Declares one call that runs a query string and returns a DataTable wrapped in OBTAROApiResult.
 */
using System.Data;
using TordeLio.OBTARO.Common.Responses;

namespace TordeLio.OBTARO.BL.Interfaces
{
    public interface IExecuteRawQuery
    {
        OBTAROApiResult<DataTable> RunQuery(string query);
    }
}
