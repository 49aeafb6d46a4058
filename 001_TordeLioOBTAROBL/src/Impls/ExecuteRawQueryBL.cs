using TordeLio.OBTARO.BL.Interfaces;
using TordeLio.OBTARO.DAL.Impls;
using TordeLio.OBTARO.DAL.Interfaces;
using TordeLio.OBTARO.DataEntities;
using TordeLio.OBTARO.Common.Requests; 
using TordeLio.OBTARO.Common.Responses;
using TordeLio.OBTARO.Common.Utils;
using System;
using System.Data;


namespace TordeLio.OBTARO.BL.Impls
{
    /// <summary>
    /// Raw Query BL
    /// </summary>
    public class ExecuteRawQueryBL : IExecuteRawQuery
    {
        /// <summary>
        /// Runs the query and returns data table.
        /// </summary>
        /// <param name="query">The query to run.</param>
        /// <returns>Returns the result with the data table.</returns>
        public OBTAROApiResult<DataTable> RunQuery(string query)
        {
            // Runs the given query text through the DAL and wraps the table or the exception in a
            // result.
            OBTAROApiResult<DataTable> objApiResult = null;
            DataTable lobjs = null;

            //Create an instance of the DAL Class
            IRawQueryRunnerDAL rawQueryDAL = new RawQueryRunnerDAL();

            try
            {
                // The query string goes to the DAL just as the caller wrote it.
                lobjs = rawQueryDAL.GetMany(query);
                objApiResult = ApiResultHelper.GetResult<DataTable>(true, string.Empty, string.Empty, lobjs, 0, 0);
            }
            catch (Exception ex)
            {
                // On failure the payload stays null and only the exception describes the error.
                objApiResult = ApiResultHelper.GetResult<DataTable>(false, string.Empty, ex, lobjs, 0, 0);
            }
            return objApiResult;
        }

    } // End of Class

}
