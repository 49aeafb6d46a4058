/*
 * Reads orifice correction factors. Each method creates its own OrificeCorrectionDAL, forwards the
 * call, and wraps either the returned data or the caught exception in an OBTAROApiResult via
 * ApiResultHelper. Neither method validates its input, so the data layer sees exactly what the
 * caller passes.
 */
using TordeLio.OBTARO.BL.Interfaces;
using TordeLio.OBTARO.Common.Responses;
using TordeLio.OBTARO.Common.Utils;
using TordeLio.OBTARO.Common.Requests;
using TordeLio.OBTARO.Common.Validation;
using System;
using System.Collections.Generic;
using TordeLio.OBTARO.DataEntities;

namespace TordeLio.OBTARO.BL.Impls
{
    public class OrificeCorrectionBL : IOrificeCorrectionBL
    {
        /// <summary>
        /// Returns the full set of factors the data layer gives back, with no filtering or ordering
        /// applied here.
        /// </summary>
        public OBTAROApiResult<IEnumerable<OrificeCorrectionFactor>> GetAll()
        {
            OBTAROApiResult<IEnumerable<OrificeCorrectionFactor>> OBTAROApiRes = null;
            IEnumerable<OrificeCorrectionFactor> OBTAROObjs = null;
            DAL.Interfaces.IOrificeCorrectionDAL OBTARORes = new DAL.Impls.OrificeCorrectionDAL();

            try
            {
                OBTAROObjs = OBTARORes.GetAll();

                OBTAROApiRes = ApiResultHelper.GetResult<IEnumerable<OrificeCorrectionFactor>>(true, string.Empty, string.Empty, OBTAROObjs, 0, 1);
            }
            catch (Exception exp)
            {
                OBTAROApiRes = ApiResultHelper.GetResult<IEnumerable<OrificeCorrectionFactor>>(false, exp.Message, exp, OBTAROObjs, 0, 0);
            }
            return OBTAROApiRes;
        }

        /// <summary>
        /// Passes obj straight to the data layer. The result counts as success even when no row
        /// matched and the returned factor is null.
        /// </summary>
        public OBTAROApiResult<OrificeCorrectionFactor> GetMatchingRow(OrificeCorrectionFactor obj)
        {
            OBTAROApiResult<OrificeCorrectionFactor> OBTAROApiRes = null;
            OrificeCorrectionFactor OBTAROObj = null;
            DAL.Interfaces.IOrificeCorrectionDAL OBTARORes = new DAL.Impls.OrificeCorrectionDAL();

            try
            {

                OBTAROObj = OBTARORes.GetMatchingRow(obj);

                OBTAROApiRes = ApiResultHelper.GetResult<OrificeCorrectionFactor>(true, string.Empty, string.Empty, OBTAROObj, 0, 1);
            }
            catch (Exception exp)
            {
                OBTAROApiRes = ApiResultHelper.GetResult<OrificeCorrectionFactor>(false, exp.Message, exp, OBTAROObj, 0, 0);
            }
            return OBTAROApiRes;
        }
    }
}
