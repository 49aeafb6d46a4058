using System;
using System.Collections.Generic;
using System.Linq;
using TordeLio.OBTARO.BL.Interfaces;
using TordeLio.OBTARO.DAL.Impls;
using TordeLio.OBTARO.DAL.Interfaces;
using TordeLio.OBTARO.Common.Responses;
using TordeLio.OBTARO.Common.Utils;
using TordeLio.OBTARO.DataEntities;
using TordeLio.OBTARO.Common.Requests;
using TordeLio.OBTARO.Common.Validation;
using TordeLio.OBTARO.BL.Properties;

namespace TordeLio.OBTARO.BL.Impls
{
    /// <summary>
    ///Stop Manager class to perform CRUD actions on Stop table with multiple records.
    /// </summary>
    public class StopBL : IStopManagementBL
    {
        /// <summary>
        /// Creates Stop table row entry in the databse.
        /// </summary>
        /// <param name="obj">Stop entity object instance.</param>
        /// <returns>Stop entity object instance.</returns>
        public OBTAROApiResult<Stop> Create(Stop obj)
        {
            OBTAROApiResult<Stop> result = null;
            Stop stop = null;
            IStopManagementDAL dal = new StopDAL();

            try
            {
                ValidationDetailedInfo valInfo = ValidateCreateInput(obj);
                if (valInfo.Result)
                {
                    stop = dal.Create(obj);
                    result = ApiResultHelper.GetResult<Stop>(true, string.Empty, string.Empty, stop, 0, 1);
                }
                else
                {
                    result = ApiResultHelper.GetResult<Stop>(false, string.Empty, valInfo.LErrorMsg, stop, 0, 0);
                }
            }
            catch (Exception ex)
            {                
                // Only Create puts the exception message in the message slot; the other methods
                // pass an empty string and only the exception.
                result = ApiResultHelper.GetResult<Stop>(false, ex.Message , ex, stop, 0, 0);
            }

            return result;
        }

        /// <summary>
        /// Creates Stop table multiple row entries in the database.
        /// </summary>
        /// <param name="objs">List of Stop entity object with multiple record instances.</param>
        /// <returns>List of Stop entity object with multiple record instances.</returns>
        public OBTAROApiResult<IEnumerable<Stop>> CreateMany(IEnumerable<Stop> objs)
        {
            OBTAROApiResult<IEnumerable<Stop>> result = null;
            IEnumerable<Stop> stop = null;            
            IStopManagementDAL dal = new StopDAL();

            try
            {
                // If validation fails, no exception is raised and nothing is written. The result
                // reports failure with a null list and the validation messages.
                ValidationDetailedInfo valInfo = ValidateCreateInput(objs);
                if (valInfo.Result)
                {
                    stop = dal.CreateMany(objs);

                    // The count argument stays 0 here even when rows were written, unlike Create.
                    result = ApiResultHelper.GetResult<IEnumerable<Stop>>(true, string.Empty, string.Empty, stop, 0, 0);
                }
                else
                {
                    result = ApiResultHelper.GetResult<IEnumerable<Stop>>(false, string.Empty, valInfo.LErrorMsg, stop, 0, 0);
                }
            }
            catch (Exception ex)
            {
                result = ApiResultHelper.GetResult<IEnumerable<Stop>>(false, string.Empty, ex, stop, 0, 0);
            }

            return result;
        }

        /// <summary>
        /// Gets Stop table row instance.
        /// </summary>
        /// <param name="reqCxt">Request search filter parameters to apply on Stop to fetch intended record.</param>
        /// <returns>Stop entity object instance.</returns>
        public OBTAROApiResult<Stop> GetStop(RequestContext reqCxt)
        {
            // Validate the arguments.
            OBTAROApiResult<Stop> result = null;
            Stop stop = null;

            ValidationDetailedInfo valInfo = ValidateInput(reqCxt);
            List<string> lErrorMsg = null;
            IStopManagementDAL dal = new StopDAL();

            // Validation runs before the try block, so an exception thrown by the validator itself
            // is not turned into a result object.
            if (!valInfo.Result)
            {
                lErrorMsg = valInfo.LErrorMsg;

                result = ApiResultHelper.GetResult<Stop>(false, string.Empty, lErrorMsg, stop, 0, 0);

                return result;
            }

            try
            {
                stop = dal.GetStop(reqCxt);

                result = ApiResultHelper.GetResult<Stop>(true, string.Empty, string.Empty, stop, 0, 0);
            }
            catch (Exception ex)
            {

                result = ApiResultHelper.GetResult<Stop>(false, string.Empty, ex, stop, 0, 0);
            }

            return result;
        }

        /// <summary>
        /// Gets Stop table multiple row instances.
        /// </summary>
        /// <param name="reqCxt">Request search filter parameters to fetch Stop record based on the filter.</param>
        /// <returns>List of Stop entity objects.</returns>
        public OBTAROApiResult<IEnumerable<Stop>> GetStops(RequestContext reqCxt)
        {
            // Validate the arguments.
            OBTAROApiResult<IEnumerable<Stop>> result = null;
            IEnumerable<Stop> stops = null;

            ValidationDetailedInfo valInfo = ValidateInput(reqCxt);
            List<string> lErrorMsg = null;
            IStopManagementDAL dal = new StopDAL();

            if (!valInfo.Result)
            {
                lErrorMsg = valInfo.LErrorMsg;

                result = ApiResultHelper.GetResult<IEnumerable<Stop>>(false, string.Empty, lErrorMsg, stops, 0, 0);

                return result;
            }

            try
            {
                stops = dal.GetStops(reqCxt);

                result = ApiResultHelper.GetResult<IEnumerable<Stop>>(true, string.Empty, string.Empty, stops, 0, 0);
            }
            catch (Exception ex)
            {
                result = ApiResultHelper.GetResult<IEnumerable<Stop>>(false, string.Empty, ex, stops, 0, 0);
            }

            return result;

        }

        /// <summary>
        /// Updates the Stop table set of rows.
        /// </summary>
        /// <param name="objs">List of Stop objects with multiple record instances.</param>
        /// <returns>List of Stop entity objects.</returns>
        public OBTAROApiResult<IEnumerable<Stop>> Update(IEnumerable<Stop> objs)
        {
            OBTAROApiResult<IEnumerable<Stop>> result = null;
            IEnumerable<Stop> stops = null;
            IStopManagementDAL dal = new StopDAL();
            try
            {
                // Update and UpdatePartial pass the list straight to the data layer with no
                // validation, so null or bad IDs surface only as exceptions caught below.
                stops = dal.Update(objs);

                result = ApiResultHelper.GetResult<IEnumerable<Stop>>(true, string.Empty, string.Empty, stops, 0, 0);
            }
            catch (Exception ex)
            {
                result = ApiResultHelper.GetResult<IEnumerable<Stop>>(false, string.Empty, ex, stops, 0, 0);
            }

            return result;
        }

        /// <summary>
        /// Updates the partial.
        /// </summary>
        /// <param name="objs">The objs.</param>
        /// <param name="isFromDynRouting">if set to <c>true</c> [is from dyn routing].</param>
        /// <returns></returns>
        public OBTAROApiResult<IEnumerable<Stop>> UpdatePartial(IEnumerable<Stop> objs, bool isFromDynRouting = false)
        {
            OBTAROApiResult<IEnumerable<Stop>> result = null;
            IEnumerable<Stop> stops = null;
            IStopManagementDAL dal = new StopDAL();
            try
            {
                // The isFromDynRouting flag is passed through unchanged; this layer does not read
                // it.
                stops = dal.UpdatePartial(objs, isFromDynRouting);

                result = ApiResultHelper.GetResult<IEnumerable<Stop>>(true, string.Empty, string.Empty, stops, 0, 0);
            }
            catch (Exception ex)
            {
                result = ApiResultHelper.GetResult<IEnumerable<Stop>>(false, string.Empty, ex, stops, 0, 0);
            }

            return result;
        }

        /// <summary>
        /// Deletes a Stop table row instance.
        /// </summary>
        /// <param name="obj">Primary Key parameter that is to be deleted.</param>
        /// <returns>Number of records that are deleted.</returns>
        public OBTAROApiResult<int> Delete(int obj)
        {
            OBTAROApiResult<int> result = null;
            OBTAROApiResult<int> intermRes = null;
            IList<int> itemIds = null;

            // Validate the arguments.
            if (obj < 0)
            {
                result = ApiResultHelper.GetResult<int>(false, string.Empty, string.Empty, 0, 0, 0);

                return result;
            }

            try
            {
                itemIds = new List<int>();
                itemIds.Add(obj);

                // DeleteMany catches its own exceptions, so a failed delete comes back here as a
                // result object, not as an exception. That result, with its flag and error
                // details, is passed on as it is.
                intermRes = DeleteMany(itemIds);

                result = intermRes;
            }
            catch (Exception ex)
            {
                // intermRes is still null if the list setup throws before DeleteMany returns, so
                // reading its Result here would throw again.
                result = ApiResultHelper.GetResult<int>(false, string.Empty, ex, intermRes.Result, 0, 0);
            }

            return result;
        }

        /// <summary>
        /// Deletes Stop table multiple records.
        /// </summary>
        /// <param name="objs">List of primary keys that are to be deleted.</param>
        /// <returns>Number of records being deleted.</returns>
        public OBTAROApiResult<int> DeleteMany(IEnumerable<int> objs)
        {
            OBTAROApiResult<int> result = null;
            IStopManagementDAL dal = new StopDAL();
            // -1 marks that the data layer never returned a count; it is returned with the failure
            // flag when Delete throws.
            int delRes = -1;

            try
            {
                delRes = dal.Delete(objs);

                result = ApiResultHelper.GetResult<int>(true, string.Empty, string.Empty, delRes, 0, 0);

            }
            catch (Exception ex)
            {
                result = ApiResultHelper.GetResult<int>(false, string.Empty, ex, delRes, 0, 0);
            }

            return result;
        }

        /// <summary>
        /// Validates the input parameter.
        /// </summary>
        /// <param name="reqCxt">Input parameter represents the search filter.</param>
        /// <returns>A detailed meaningful validation information.</returns>
        private ValidationDetailedInfo ValidateInput(RequestContext reqCxt)
        {
            var valInfo = new ValidationDetailedInfo();
            if (reqCxt != null)
            {
                valInfo.Result = true;
                List<string> valBreakInfo = new List<string>();
                if (reqCxt.RequestLevel == null || reqCxt.RequestLevel != "All")
                {
                    if (reqCxt.RouteID == null || reqCxt.RouteID < 0)
                    {
                        valBreakInfo.Add(Resources.BL_InvalidRouteIdTxt);
                    }
                }             

                // The messages gathered here are not copied into LErrorMsg, so callers get the
                // failed flag with whatever LErrorMsg holds by default.
                if (valBreakInfo.Count > 0)
                {
                    valInfo.Result = false;
                }
            }
            return valInfo;
        }

        /// <summary>
        /// Validates the create input.
        /// </summary>
        /// <param name="obj">Entity object.</param>
        /// <returns>A detailed meaningful validation information.</returns>
        private ValidationDetailedInfo ValidateCreateInput(Stop obj)
        {
            var valInfo = new ValidationDetailedInfo();
            if (obj != null)
            {
                valInfo.Result = true;
                List<string> valBreakInfo = new List<string>();
                if (obj.RouteID == null || obj.RouteID < 0)
                {
                    valBreakInfo.Add(Resources.BL_InvalidRouteIdTxt);
                }

                if (obj.StopID == null || obj.StopID < 0)
                {
                    valBreakInfo.Add(Resources.BL_InvalidStopIdTxt);
                }

                if (valBreakInfo.Count > 0)
                {
                    valInfo.Result = false;
                    // Both messages may be present when RouteID and StopID are both bad.
                    valInfo.LErrorMsg = valBreakInfo;
                }
            }

            return valInfo;
        }

        /// <summary>
        /// Validates the create input.
        /// </summary>
        /// <param name="objs">Entity object list.</param>
        /// <returns>A detailed meaningful validation information.</returns>
        private ValidationDetailedInfo ValidateCreateInput(IEnumerable<Stop> objs)
        {
            var valInfo = new ValidationDetailedInfo();
            if (objs != null)
            {
                valInfo.Result = true;
                List<string> valBreakInfo = new List<string>();
                int index = 0;
                foreach (Stop obj in objs)
                {
                    if (obj.RouteID == null || obj.RouteID < 0)
                    {
                        // One message per bad stop. The route check runs first and then continues,
                        // so a stop bad in both fields still adds only one message. Each message
                        // carries the stop's zero-based position, e.g. the third stop gets index
                        // 2.
                        valBreakInfo.Add(Resources.BL_InvalidRtStpAtIdxTxt + index.ToString());
                        index++;
                        continue;
                    }

                    if (obj.StopID == null || obj.StopID < 0)
                    {
                        valBreakInfo.Add(Resources.BL_InvalidRtStpAtIdxTxt + index.ToString());
                        index++;
                        continue;
                    }
                    // The index must rise on every path, including both continue branches above,
                    // or later positions in the messages would shift.
                    index++;
                }

                if (valBreakInfo.Count > 0)
                {
                    valInfo.Result = false;
                    valInfo.LErrorMsg = valBreakInfo;
                }
            }

            return valInfo;
        }
    }
}
