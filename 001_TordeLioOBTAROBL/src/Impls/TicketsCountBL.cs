/*
 * Thin business layer over TicketsCountDAL: each method builds its own DAL instance, forwards its
 * arguments as received and catches any exception. GetTicketsCount, Create, CreateMany and GetMany
 * wrap the DAL's answer in an OBTAROApiResult with a success flag, and pass the exception as the
 * error on failure. DeleteMany instead returns the DAL's plain integer, with -1 standing for
 * failure. The class holds no fields, so no state is shared between calls.
 */
using System;
using System.Collections.Generic;
using TordeLio.OBTARO.DataEntities;
using TordeLio.OBTARO.DAL;
using TordeLio.OBTARO.DAL.Impls;
using TordeLio.OBTARO.DAL.Interfaces;
using TordeLio.OBTARO.Common.Responses;
using TordeLio.OBTARO.Common.Requests;
using TordeLio.OBTARO.Common.Utils;
using TordeLio.OBTARO.Common.Validation;
using TordeLio.OBTARO.BL.Properties;

namespace TordeLio.OBTARO.BL.Impls
{
    public class TicketsCountBL : Interfaces.ITicketsCountBL
    {
        /// <summary>
        /// gets the ticket count based on type
        /// </summary>
        /// <param name="ticketType"></param>
        /// <returns></returns>
        public OBTAROApiResult<int?> GetTicketsCount(string ticketType,long objectID ,DateTime readingDate)
        {
            OBTAROApiResult<int?> _apiResult = null;
            // The count is nullable and starts as null, so a failed lookup returns a result whose
            // data is null rather than zero.
            int? _Count = null;
            
          

            ITicketsCountDAL calllogdal = new TicketsCountDAL();
            try
            {
                // ticketType, objectID and readingDate go to the DAL exactly as received; this
                // layer checks none of them.
                _Count = calllogdal.GetTicketsCount(ticketType, objectID, readingDate);

                _apiResult = ApiResultHelper.GetResult<int?>(true, string.Empty, string.Empty, _Count, 0, 0);
            }
            catch (Exception ex)
            {

                _apiResult = ApiResultHelper.GetResult<int?>(false, string.Empty, ex, _Count, 0, 0);
            }

            return _apiResult;
        }

        /// <summary>
        /// insers the calllog entries
        /// </summary>
        /// <param name="objs"></param>
        /// <returns></returns>
        public OBTAROApiResult<IEnumerable<CallLog>> CreateMany(IEnumerable<CallLog> objs)
        {
            OBTAROApiResult<IEnumerable<CallLog>> _apiResult = null;
            IEnumerable<CallLog> _objectCreateResponse = null;

            ITicketsCountDAL _dal = new TicketsCountDAL();

            try
            {
                // The entries are handed to the DAL with no checks in this layer; whatever
                // collection it returns becomes the result's data.
                _objectCreateResponse = _dal.CreateMany(objs);
                _apiResult = ApiResultHelper.GetResult<IEnumerable<CallLog>>(true, string.Empty,
                                                                                  string.Empty, _objectCreateResponse, 0, 0);

            }
            catch (Exception ex)
            {
                _apiResult = ApiResultHelper.GetResult<IEnumerable<CallLog>>(false, string.Empty, ex, _objectCreateResponse, 0, 0);

            }

            return _apiResult;

        }

        /// <summary>
        /// create call log entry
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public OBTAROApiResult<CallLog> Create(CallLog obj)
        {
            OBTAROApiResult<CallLog> _apiResult = null;
            CallLog _objectCreateResponse=null; 

            ITicketsCountDAL _dal = new TicketsCountDAL();

            try
            {
                // Same pattern as CreateMany for a single entry; on an exception
                // _objectCreateResponse is still null in the failed result.
                _objectCreateResponse = _dal.Create(obj);
                _apiResult = ApiResultHelper.GetResult<CallLog>(true, string.Empty,
                                                                                  string.Empty, _objectCreateResponse, 0, 0);

            }
            catch (Exception ex)
            {
                _apiResult = ApiResultHelper.GetResult<CallLog>(false, string.Empty, ex, _objectCreateResponse, 0, 0);

            }

            return _apiResult;
            
            }

        /// <summary>
        /// delete call log entries
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public int DeleteMany(IEnumerable<CallLog> obj)
        {
            ITicketsCountDAL _dal = new TicketsCountDAL();
            try
            {

              // Returns the DAL's integer directly rather than an OBTAROApiResult, so callers must
              // inspect the number itself.
              return  _dal.DeleteMany(obj);
            }
            catch (Exception)
            {

                // Any exception is caught and reported only as -1; its details are not passed on,
                // so callers cannot tell one failure from another.
                return -1;
            }
        }


        public OBTAROApiResult<IEnumerable<CallLog>> GetMany(RequestContext rctx)
        {
            OBTAROApiResult<IEnumerable<CallLog>> _apiResult = null;
            IEnumerable<CallLog> _objs = null;

            ITicketsCountDAL _dal = new TicketsCountDAL();

            try
            {
                // rctx is passed to the DAL as received, with no null or range checks in this
                // layer.
                _objs = _dal.GetMany(rctx);

                _apiResult = ApiResultHelper.GetResult<IEnumerable<CallLog>>(true, string.Empty,
                    string.Empty, _objs, 0, 0);
            }
            catch (Exception ex)
            {
                _apiResult = ApiResultHelper.GetResult<IEnumerable<CallLog>>(false, string.Empty,
                    ex, _objs, 0, 0);
            }

            return _apiResult;
           }
    }
}
