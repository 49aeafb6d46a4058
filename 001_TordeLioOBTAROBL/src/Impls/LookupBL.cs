/*
 * Exposes lookup reads, bulk creation and two tank/lookup ID conversions, each forwarding its
 * arguments to a fresh LookupDAL and packaging the returned value with ApiResultHelper.GetResult.
 * Every method has the same shape: a success result built from the DAL value, or, when the DAL
 * call or result building throws, a failure result carrying the exception and whatever value the
 * local variable held at that point. No state is kept between calls, so the methods can be called
 * in any order.
 */
using TordeLio.OBTARO.Common.Responses;
using TordeLio.OBTARO.Common.Utils;
using TordeLio.OBTARO.DataEntities;
using System;
 
using System.Collections.Generic;
using System.Linq;
using TordeLio.OBTARO.BL.Interfaces;
using TordeLio.OBTARO.DAL.Interfaces;
using TordeLio.OBTARO.DAL.Impls;
using TordeLio.OBTARO.Model;



namespace TordeLio.OBTARO.BL.Impls
{
   /// <summary>
   /// Business-logic wrapper over the lookup data layer. Each call builds its own LookupDAL and
   /// turns the outcome into an OBTAROApiResult, so callers receive a result object in place of an
   /// exception.
   /// </summary>
   public class LookupBL : ILookupBL
    {
        public OBTAROApiResult<IEnumerable<Lookup>> CreateMany(IEnumerable<Lookup> objs)
        {
            OBTAROApiResult<IEnumerable<Lookup>> rslt = null;
            IEnumerable<Lookup> objsCreated = null;
            // The DAL is constructed before the try, so an exception from its constructor is not
            // caught here and reaches the caller; only the DAL call and result building are
            // covered by the catch.
            ILookupDAL lookupDAL = new LookupDAL();
            try
            {
                objsCreated = lookupDAL.CreateMany(objs);
                rslt = ApiResultHelper.GetResult(true
                                                 , string.Empty
                                                 , string.Empty
                                                 , objsCreated
                                                 , 0
                                                 , 0);

            }
            catch (Exception ex)
            {
                // Failure passes string.Empty as the message and the exception itself; objsCreated
                // is still null unless CreateMany returned and GetResult then threw.
                rslt = ApiResultHelper.GetResult(false
                                                 , string.Empty
                                                 , ex
                                                 , objsCreated
                                                 , 0
                                                 , 0);
            }

            return rslt;
        }

        public OBTAROApiResult<IEnumerable<Lookup>> GetAllLookups()
        {
            OBTAROApiResult<IEnumerable<Lookup>> rslt = null;
            // objsCreated holds the fetched lookups here despite its name, and stays null on
            // failure.
            IEnumerable<Lookup> objsCreated = null;
            ILookupDAL lookupDAL = new LookupDAL();
            try
            {
                objsCreated = lookupDAL.GetAllLookups();
                rslt = ApiResultHelper.GetResult(true
                                                 , string.Empty
                                                 , string.Empty
                                                 , objsCreated
                                                 , 0
                                                 , 0);

            }
            catch (Exception ex)
            {
                rslt = ApiResultHelper.GetResult(false
                                                 , string.Empty
                                                 , ex
                                                 , objsCreated
                                                 , 0
                                                 , 0);
            }

            return rslt;

        }

        public OBTAROApiResult<IEnumerable<Lookup>> GetLookupBySetID(long lookupSetID)
        {
            OBTAROApiResult<IEnumerable<Lookup>> rslt = null;
            IEnumerable<Lookup> objsCreated = null;
            ILookupDAL lookupDAL = new LookupDAL();
            try
            {
                // lookupSetID is passed through without any check in this layer.
                objsCreated = lookupDAL.GetLookupBySetID(lookupSetID);
                rslt = ApiResultHelper.GetResult(true
                                                 , string.Empty
                                                 , string.Empty
                                                 , objsCreated
                                                 , 0
                                                 , 0);

            }
            catch (Exception ex)
            {
                rslt = ApiResultHelper.GetResult(false
                                                 , string.Empty
                                                 , ex
                                                 , objsCreated
                                                 , 0
                                                 , 0);
            }

            return rslt;
        }



        public OBTAROApiResult<long> GetTankIDFromLookupID(long lookupID)
        {
            OBTAROApiResult<long> rslt = null;
            // tankId starts at -1 so a failure result carries -1 when the DAL call or the cast
            // throws; for example, an exception from GetTankIDFromLookup yields a result with
            // success false and value -1.
            long tankId = -1;
            ILookupDAL lookupDAL = new LookupDAL();
            try
            {
                // The explicit cast turns whatever the DAL returns into long; if the value cannot
                // be converted, the exception is caught below like any DAL error.
                tankId = (long)lookupDAL.GetTankIDFromLookup(lookupID);

                // On success the result's value is the converted ID and both message arguments are
                // empty strings.
                rslt = ApiResultHelper.GetResult(true
                                                 , string.Empty
                                                 , string.Empty
                                                 , tankId
                                                 , 0
                                                 , 0);

            }
            catch (Exception ex)
            {
                rslt = ApiResultHelper.GetResult(false
                                                 , string.Empty
                                                 , ex
                                                 , tankId
                                                 , 0
                                                 , 0);
            }

            return rslt;
        }


        public OBTAROApiResult<long> GetLookupIDFromTankName(string tankName)
        {
            OBTAROApiResult<long> rslt = null;
            // tankid receives the ID the DAL finds for tankName; -1 remains in the failure result
            // whenever the lookup or the cast throws.
            long tankid = -1;
            ILookupDAL lookupDAL = new LookupDAL();
            try
            {
                // tankName is passed as given, including null or empty values, with no trimming in
                // this layer.
                tankid = (long)lookupDAL.GetLookupIDFromTankName(tankName);

                rslt = ApiResultHelper.GetResult(true
                                                 , string.Empty
                                                 , string.Empty
                                                 , tankid
                                                 , 0
                                                 , 0);

            }
            catch (Exception ex)
            {
                // As in the other methods, the exception object is passed to GetResult while the
                // message argument stays empty.
                rslt = ApiResultHelper.GetResult(false
                                                 , string.Empty
                                                 , ex
                                                 , tankid
                                                 , 0
                                                 , 0);
            }

            return rslt;
        }
    }
}
