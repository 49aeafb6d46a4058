/*
 * Business-layer service for well readings that sits between callers and the data layer. Every
 * public method creates its own WellReadingObjectDAL, so no state is kept between calls. Each
 * method makes one DAL call inside try/catch and turns the outcome into an OBTAROApiResult through
 * ApiResultHelper, except Delete, which returns a bool. Before validating a batch, CreateMany and
 * UpdateMany give a reading number to each reading that lacks one. A batch that fails validation
 * returns its error list and writes nothing.
 */
using System.Linq;
using TordeLio.OBTARO.BL.Interfaces;
using TordeLio.OBTARO.Common.Requests;
using TordeLio.OBTARO.Common.Responses;
using TordeLio.OBTARO.Common.Utils;
using TordeLio.OBTARO.Common.Validation;
using TordeLio.OBTARO.DAL.Interfaces;
using TordeLio.OBTARO.DataEntities;
using System;
using System.Collections.Generic;
using TordeLio.OBTARO.DAL.Impls;

namespace TordeLio.OBTARO.BL.Impls
{
    public class WellReadingObjectBL : IWell_WellReadingBL
    {
        /// <summary>
        /// Updates the WellReading Object Reading Set
        /// </summary>
        /// <param name="objs">objs</param>        
        public OBTAROApiResult<bool> UpdateMany(IEnumerable<WellReading> objs)
        {
            OBTAROApiResult<bool> res = null;            
            IWell_WellReadingDAL wellReadingDAL = new WellReadingObjectDAL();
            // A null objs makes the LINQ Where call throw ArgumentNullException, and the catch
            // turns that into a failed result. An empty batch skips numbering, passes validation
            // and still reaches the DAL.
            try
            {
                int readingNum = 1;
                var readingList = new List<WellReading>();

                // Unlike CreateMany, this numbering ignores dates and stored readings. It counts
                // from 1 across the batch in the given order, and each item's position sets its
                // number, skipping numbers kept by another item. Example: 0, 5, 0 become 1, 5, 3.
                if (objs.Where(x => x.ReadingNumber <= 0).ToList().Count > 0)
                {
                    foreach (var item in objs)
                    {
                        // If ReadingNumber is null, the lifted <= 0 test is false, so this method
                        // leaves it null and validation rejects it. The while test scans the whole
                        // batch, including numbers given earlier in this loop, so no number is
                        // handed out twice.
                        if (item.ReadingNumber <= 0)
                        {
                            while (objs.Any(x => x.ReadingNumber == readingNum)) readingNum++;
                            item.ReadingNumber = readingNum;
                        }
                        readingList.Add(item);
                        // The counter rises for every item, including those that keep their own
                        // number, so given numbers grow with batch position and are never reused.
                        readingNum++;
                    }
                    // The DAL receives this list in the caller's original order.
                    objs = readingList.AsEnumerable<WellReading>();
                }
                // Validation runs after numbering, so items sent with zero or a negative number
                // pass the ReadingNumber check.
                ValidationDetailedInfo validationInfo = ValidateCreateInput(objs);
                if (validationInfo.Result)
                {                    
                    wellReadingDAL.UpdateMany(objs);

                    // Build the response message
                    res = ApiResultHelper.GetResult<bool>(true, string.Empty, string.Empty, true, 0, 1);
                }
                else
                {
                    res = ApiResultHelper.GetResult<bool>(false, string.Empty, validationInfo.LErrorMsg, false, 0, 0);
                }
            }
            catch (Exception exp)
            {
                // Build the response message
                res = ApiResultHelper.GetResult<bool>(false, exp.Message, exp, false, 0, 0);
            }

            return res;
        }

        /// <summary>
        /// Creates the WellReading Object
        /// </summary>
        /// <param name="objs">objs</param>        
        public OBTAROApiResult<IEnumerable<WellReading>> CreateMany(IEnumerable<WellReading> objs, bool isFromRestore = false, bool isFromSync = false)
        {
            OBTAROApiResult<IEnumerable<WellReading>> res = null;
            IEnumerable<WellReading> resLst = null;
            IWell_WellReadingDAL wellReadingDAL = new WellReadingObjectDAL();
            
            try
            {
                int readingNum = 1;
                // MinValue makes the first item open a new day, unless that item's reading date
                // falls on DateTime.MinValue's day, in which case the counter simply starts at 1.
                DateTime currentDate = DateTime.MinValue;
                var readingList = new List<WellReading>();

                // Renumbering happens only when at least one reading lacks a positive number.
                // Otherwise the batch is passed through untouched and stored numbers are not
                // consulted. A null ReadingNumber also counts as lacking a number.
                if (objs.Where(x => x.ReadingNumber <= 0 || x.ReadingNumber == null).ToList().Count > 0)
                {
                    // The batch has at least one unnumbered item here, so FirstOrDefault is never
                    // null. Only that first item's WellID is copied into StopObjectID, so stored
                    // readings are fetched by that single value for the whole batch.
                    RequestContext rCtx = new RequestContext
                    {
                        StopObjectID = objs.FirstOrDefault().WellID,
                    };

                    var wellReadingEntities = wellReadingDAL.GetMany(rCtx);
                    // Sorting uses ReadingDate.Value, so a reading with no date throws here. The
                    // catch then returns the exception instead of the validation message for that
                    // date.
                    foreach (var item in objs.OrderBy(x => x.ReadingDate.Value))
                    {
                        // Days are compared by Date alone, ignoring time. Example: two stored
                        // readings on day D and three unnumbered batch readings on D get 3, 4 and
                        // 5.
                        if (DateTime.Compare(currentDate, item.ReadingDate.Value.Date) != 0)
                        {
                            currentDate = item.ReadingDate.Value.Date;
                            // The Reading Number should relate to the reading date instance
                            readingNum = wellReadingEntities.Where(x => x.ReadingDate.Value.Date.Equals(currentDate)).Count() + 1;
                        }

                        // The while test looks only at batch items on the same day. Stored
                        // readings count toward the start value, but their actual numbers are not
                        // checked.
                        if (item.ReadingNumber <= 0 || item.ReadingNumber == null)
                        {
                            while (objs.Any(x => x.ReadingDate.Value.Date == currentDate && x.ReadingNumber == readingNum)) readingNum++;
                            item.ReadingNumber = readingNum;
                        }
                        readingList.Add(item);
                        readingNum++;
                    }
                    // From here on objs is in date order, so the validation indexes and the DAL
                    // see readings sorted by date rather than in the order the caller gave them.
                    objs = readingList.AsEnumerable<WellReading>();
                }

                ValidationDetailedInfo validationInfo = ValidateCreateInput(objs);
                if (validationInfo.Result)
                {
                    // isFromRestore and isFromSync go to the DAL unchanged. resLst is whatever the
                    // DAL returns.
                    resLst = wellReadingDAL.CreateMany(objs, isFromRestore, isFromSync);

                    // Build the response message
                    res = ApiResultHelper.GetResult<IEnumerable<WellReading>>(true, string.Empty, string.Empty, resLst, 0, 1);
                }
                else
                {
                    // resLst is still null here, so a rejected batch returns no readings.
                    res = ApiResultHelper.GetResult<IEnumerable<WellReading>>(false, string.Empty, validationInfo.LErrorMsg, resLst, 0, 0);
                }
            }
            catch (Exception exp)
            {
                // Build the response message
                res = ApiResultHelper.GetResult<IEnumerable<WellReading>>(false, exp.Message, exp, resLst, 0, 0);
            }

            return res;
        }


        /// <summary>
        /// Creates the WellReading Object
        /// </summary>
        public OBTAROApiResult<WellReading> Create(WellReading obj)
        {
            OBTAROApiResult<WellReading> res = null;
            WellReading resObj = null;
            IWell_WellReadingDAL wellReadingDAL = new WellReadingObjectDAL();
            try
            {
                // The single-item overload checks only WellID. Nothing is numbered, and
                // ReadingNumber, dates and creator fields are not checked.
                ValidationDetailedInfo validationInfo = ValidateCreateInput(obj);
                if (validationInfo.Result)
                {
                    resObj = wellReadingDAL.Create(obj);

                    // Build the response message
                    res = ApiResultHelper.GetResult<WellReading>(true, string.Empty, string.Empty, resObj, 0, 1);
                }
                else
                {
                    res = ApiResultHelper.GetResult<WellReading>(false, string.Empty, validationInfo.LErrorMsg, resObj, 0, 0);
                }
            }
            catch (Exception exp)
            {
                // Build the response message
                res = ApiResultHelper.GetResult<WellReading>(false, exp.Message, exp, resObj, 0, 0);
            }

            return res;
        }
        
        /// <summary>
        /// Gets the TW_WellReading Object
        /// </summary>
        public OBTAROApiResult<IEnumerable<WellReading>> GetMany(RequestContext rctx)
        {

            OBTAROApiResult<IEnumerable<WellReading>> res = null;
            IEnumerable<WellReading> resLst = null;
            IWell_WellReadingDAL WellReadingDAL = new WellReadingObjectDAL();
            try
            {                
                // rctx is passed on as given, and any filtering happens in the DAL.
                resLst = WellReadingDAL.GetMany(rctx);

                // Build the response message
                res = ApiResultHelper.GetResult<IEnumerable<WellReading>>(true, string.Empty, string.Empty, resLst, 0, 0);
            }
            catch (Exception exp)
            {
                // Unlike the write methods, the read methods pass an empty message text and hand
                // over only the exception object.
                res = ApiResultHelper.GetResult<IEnumerable<WellReading>>(false, string.Empty, exp, resLst, 0, 0);
            }

            return res;
        }
        
        /// <summary>
        /// Gets all TW_WellReading Objects
        /// </summary>
        public OBTAROApiResult<IEnumerable<WellReading>> GetAll()
        {
            OBTAROApiResult<IEnumerable<WellReading>> res = null;
            IEnumerable<WellReading> resLst = null;
            IWell_WellReadingDAL WellReadingDAL = new WellReadingObjectDAL();
            try
            {                
                // Every stored reading is returned in one result, with no paging at this layer.
                resLst = WellReadingDAL.GetAll();                

                // Build the response message
                res = ApiResultHelper.GetResult<IEnumerable<WellReading>>(true, string.Empty, string.Empty, resLst, 0, 0);
            }
            catch (Exception exp)
            {
                res = ApiResultHelper.GetResult<IEnumerable<WellReading>>(false, string.Empty, exp, resLst, 0, 0);
            }

            return res;
        }

        /// <summary>
        /// Validate input for creating TW_WellReading Object
        /// </summary>
        /// <param name="reqCxt">reqCxt</param>
        private ValidationDetailedInfo ValidateCreateInput(WellReading reqCxt)
        {
            ValidationDetailedInfo validationInfo = new ValidationDetailedInfo();
            // Result is set to true only for non-null input. A null argument gets back the object
            // exactly as constructed.
            if (reqCxt != null)
            {
                validationInfo.Result = true;
                List<string> validateResult = new List<string>();
                // A WellID of zero passes. Only a negative or null WellID is rejected.
                if (reqCxt.WellID < 0 || reqCxt.WellID == null)
                {
                    validateResult.Add(Properties.Resources.BL_InvalidWellIdTxt);
                }                

                if (validateResult.Count > 0)
                {
                    validationInfo.Result = false;
                }
            }

            return validationInfo;
        }

        /// <summary>
        /// Validate input for creating TW_WellReading Object
        /// </summary>
        /// <param name="objs">objs</param>
        private ValidationDetailedInfo ValidateCreateInput(IEnumerable<WellReading> objs)
        {
            ValidationDetailedInfo validationInfo = new ValidationDetailedInfo();
            if (objs != null)
            {
                validationInfo.Result = true;
                List<string> validateResult = new List<string>();
                // idx counts enumeration order, so in CreateMany, after renumbering, it points
                // into the date-sorted list rather than the caller's original order.
                int idx = 0;
                foreach (var obj in objs)
                {
                    if (obj.WellID < 0 || obj.WellID == null)
                    {
                        validateResult.Add(Properties.Resources.BL_InvalidWellIdIdxTxt + idx.ToString());
                    }

                    // Zero passes here, which lets UpdateMany and CreateMany numbering settle zero
                    // values before this check.
                    if (obj.ReadingNumber < 0 || obj.ReadingNumber == null)
                    {
                        validateResult.Add(Properties.Resources.BL_InvalidRdngNumTxt + idx.ToString());
                    }

                    if (!obj.ReadingDate.HasValue)
                    {
                        validateResult.Add(Properties.Resources.BL_InvalidDateTxt + idx.ToString());
                    }

                    // ReadingTime and CreatedOn are checked only for null, not for range.
                    if (obj.ReadingTime == null)
                    {
                        validateResult.Add(Properties.Resources.BL_InvalidRdngTimeTxt + idx.ToString());
                    }

                    if (obj.CreatedBy == null || obj.CreatedBy < 0)
                    {
                        validateResult.Add(Properties.Resources.BL_InvalidCrByTxt + idx.ToString());
                    }

                    if (obj.CreatedOn == null)
                    {
                        validateResult.Add(Properties.Resources.BL_InvalidCrOnTxt + idx.ToString());
                    }

                    idx++;
                }

                // All failures for all items are collected before Result is cleared, so the caller
                // sees every problem at once.
                if (validateResult.Count > 0)
                {
                    validationInfo.Result = false;
                    validationInfo.LErrorMsg = validateResult;
                }
            }

            return validationInfo;
        }

        /// <summary>
        /// No validation comes before the lookup. obj goes straight to the DAL, and whatever it
        /// returns, null included, is reported as success.
        /// </summary>
        public OBTAROApiResult<WellReading> GetEntityFromDB(WellReading obj)
        {
            OBTAROApiResult<WellReading> res = null;
            WellReading resObj = null;
            IWell_WellReadingDAL wellReadingDAL = new WellReadingObjectDAL();
            try
            {
                resObj = wellReadingDAL.GetEntityFromDB(obj);

                // Build the response message
                res = ApiResultHelper.GetResult<WellReading>(true, string.Empty, string.Empty, resObj, 0, 1);
            }
            catch (Exception exp)
            {
                // Build the response message
                res = ApiResultHelper.GetResult<WellReading>(false, exp.Message, exp, resObj, 0, 0);
            }

            return res;
        }

        /// <summary>
        /// Delete WellReading
        /// </summary>
        /// <param name="obj">obj</param>
        public bool Delete(WellReading obj)
        {
            // Only success or failure reaches the caller. Any exception from the DAL is swallowed
            // and its details are lost.
            IWell_WellReadingDAL WellReadingDAL = new WellReadingObjectDAL();
            try
            {
                WellReadingDAL.Delete(obj);
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }
    }
}
