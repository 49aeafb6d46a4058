using TordeLio.OBTARO.BL.Interfaces;
using TordeLio.OBTARO.DAL.Impls;
using TordeLio.OBTARO.DAL.Interfaces;
using TordeLio.OBTARO.DataEntities;
using TordeLio.OBTARO.Common.Requests;
using TordeLio.OBTARO.Common.Responses;
using TordeLio.OBTARO.Common.Utils;
using System;
using System.Collections.Generic;


namespace TordeLio.OBTARO.BL.Impls
{
    /// <summary>
    /// Error Readings BL
    /// </summary>
    public class ErrorReadingsBL: IErrorReadingsBL
    {
        /// <summary>
        /// Creates a new object of type ErrorReading.
        /// </summary>
        /// <param name="obj">The ErrorReading class instance.</param>
        /// <returns>Returns the result with the ErrorReading class.</returns>
        public OBTAROApiResult<ErrorReading> Create(ErrorReading obj)
        {
            // Business layer for error readings: calls the DAL with no checks of its own and wraps
            // the outcome.
            OBTAROApiResult<ErrorReading> objApiResult = null;
            ErrorReading lobj = null;

            //Create an instance of the DAL Class
            IErrorReadingDAL errorReadingDAL = new ErrorReadingDAL();

            try
            {
                // The input is passed on unchecked; a null or invalid reading is left to the DAL,
                // and anything it throws comes back as a failed result.
                lobj = errorReadingDAL.Create(obj);
                objApiResult = ApiResultHelper.GetResult<ErrorReading>(true, string.Empty, string.Empty, lobj, 0, 1);
            }
            catch (Exception ex)
            {
                objApiResult = ApiResultHelper.GetResult<ErrorReading>(false, ex.Message, ex, lobj, 0, 0);
            }
            return objApiResult;
        }

        /// <summary>
        /// Gets all ErrorReading belonging to the RequestContext class.
        /// </summary>
        /// <param name="reqCxt">The RequestContext class instance.</param>
        /// <returns>Returns the ErrorReadings.</returns>
        public OBTAROApiResult<IEnumerable<ErrorReading>> GetErrorReadings(RequestContext reqCxt)
        {
            OBTAROApiResult<IEnumerable<ErrorReading>> objApiResult = null;
            IEnumerable<ErrorReading> lobjs = null;

            //Create an instance of the DAL Class
            IErrorReadingDAL errorReadingDAL = new ErrorReadingDAL();

            try
            {
                lobjs = errorReadingDAL.GetMany(reqCxt);
                objApiResult = ApiResultHelper.GetResult<IEnumerable<ErrorReading>>(true, string.Empty, string.Empty, lobjs, 0, 1);
            }
            catch (Exception ex)
            {
                // Unlike the equipment GetMany, this puts the exception message in the second
                // argument.
                objApiResult = ApiResultHelper.GetResult<IEnumerable<ErrorReading>>(false, ex.Message, ex, lobjs, 0, 0);
            }
            return objApiResult;
        }

        /// <summary>
        /// Creates many objects.
        /// </summary>
        /// <param name="objs">The objects.</param>
        /// <returns></returns>
        public OBTAROApiResult<IEnumerable<ErrorReading>> CreateMany(IEnumerable<ErrorReading> objs, bool isFromRestore = false)
        {
            OBTAROApiResult<IEnumerable<ErrorReading>> objApiResult = null;
            IEnumerable<ErrorReading> lobjs = null;

            //Create an instance of the DAL Class
            IErrorReadingDAL errorReadingDAL = new ErrorReadingDAL();

            try
            {
                // No validation here; the restore flag is passed straight to the DAL.
                lobjs = errorReadingDAL.CreateMany(objs, isFromRestore);
                objApiResult = ApiResultHelper.GetResult<IEnumerable<ErrorReading>>(true, string.Empty, string.Empty, lobjs, 0, 1);
            }
            catch (Exception ex)
            {
                objApiResult = ApiResultHelper.GetResult<IEnumerable<ErrorReading>>(false, ex.Message, ex, lobjs, 0, 0);
            }

            return objApiResult; 
			
        }

        /// <summary>
        /// Deletes All Error Readings for the given route Ids.
        /// </summary>
        /// <param name="routeIds">The RouteIDs</param>
        /// <returns>Returns the result with the bool value.</returns>
        public OBTAROApiResult<bool> DeleteAll(string routeIds)
        {
            OBTAROApiResult<bool> objApiResult = null;
            bool returnFlag = false;

            //Create an instance of the DAL Class
            IErrorReadingDAL errorReadingDAL = new ErrorReadingDAL();

            try
            {
                // The DAL's own flag becomes the payload, so a successful result can still carry
                // false.
                returnFlag = errorReadingDAL.DeleteAll(routeIds);
                objApiResult = ApiResultHelper.GetResult<bool>(true, string.Empty, string.Empty, returnFlag, 0, 1);
            }
            catch (Exception ex)
            {
                // On an exception the payload keeps its starting value, false.
                objApiResult = ApiResultHelper.GetResult<bool>(false, ex.Message, ex, returnFlag, 0, 0);

            }

            return objApiResult;
        }

    } // End of Class

}
