/*
 * Business-layer methods for reading types and reading attributes that return an OBTAROApiResult
 * instead of throwing. Each public method creates its own data-access object, calls one DAL
 * method, and wraps the return value or the caught exception with ApiResultHelper.GetResult. The
 * class has no fields, so calls share no state and can be made in any order. Only the reading-type
 * Update checks its input first, through ValidateCreateInput. The attribute methods pass their
 * arguments straight to the DAL and rely on the try/catch to turn DAL failures into a result with
 * success false.
 */
namespace TordeLio.OBTARO.BL.Impls
{
    #region using statements
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using TordeLio.OBTARO.BL.Interfaces;
    using TordeLio.OBTARO.Common.Requests;
    using TordeLio.OBTARO.Common.Responses;
    using TordeLio.OBTARO.Common.Utils;
    using TordeLio.OBTARO.Common.Validation;
    using TordeLio.OBTARO.DAL.Impls;
    using TordeLio.OBTARO.DAL.Interfaces;
    using TordeLio.OBTARO.DataEntities;
    using TordeLio.OBTARO.Model.Model;
    using TordeLio.OBTARO.Model.ModelExt;
    using TordeLio.OBTARO.BL.Properties;
    #endregion

    public class ReadingAttributeBL : IReadingAttributeMangementBL
    {

        /// <summary>
        /// Update Reding Types
        /// </summary>
        /// <param name="objs">ReadingTypes</param>
        /// <returns>API Result</returns>
        public OBTAROApiResult<IEnumerable<ReadingType>> Update(IEnumerable<ReadingType> objs)
        {
            OBTAROApiResult<IEnumerable<ReadingType>> obtaroApiResult = null;
            IEnumerable<ReadingType> objAttrs = null;
            // A new ReadingTypeDAL is built for every call, so nothing from the data layer is kept
            // between calls.
            IReadingTypeManagementDAL objAttrDataAccess = new ReadingTypeDAL();
            // Validation runs before the try block, so anything it throws reaches the caller
            // instead of becoming a failed result.
            ValidationDetailedInfo output = ValidateCreateInput(objs);
            List<string> LError = null;

            // If any record is rejected, nothing is sent to the DAL. The result carries success
            // false, the collected messages and a null payload, because objAttrs is still null at
            // this point.
            if (!(output.Result))
            {
                LError = output.LErrorMsg;
                obtaroApiResult = ApiResultHelper.GetResult<IEnumerable<ReadingType>>(false, string.Empty, LError, objAttrs);
                return obtaroApiResult;
            }

            try
            {
                // The DAL receives the whole list only after every record has passed validation.
                objAttrs = objAttrDataAccess.Update(objs);
                obtaroApiResult = ApiResultHelper.GetResult<IEnumerable<ReadingType>>(true, string.Empty, string.Empty, objAttrs);
            }
            catch (Exception exception)
            {
                // The payload is whatever objAttrs held when the exception was thrown, which is
                // null because the assignment from Update did not complete.
                obtaroApiResult = ApiResultHelper.GetResult<IEnumerable<ReadingType>>(false, string.Empty, exception, objAttrs);
            }
            return obtaroApiResult;
        }

        /// <summary>
        /// Gets attributes for an objetc (Route/ Terminal/ BOL) instance
        /// </summary>
        /// <param name="reqCxt">RequestContext</param>
        public OBTAROApiResult<ReadingInfo> GetSelectedObjectReadings(RequestContext reqCxt, List<AttributeInfo> attrs = null)
        {
            OBTAROApiResult<ReadingInfo> obtaroApiResult = null;
            ReadingInfo reading = null;
            IReadingAttributeManagementDAL objReadingDataAccess = new ReadingAttributeDAL();
            try
            {
                // attrs defaults to null and is passed to the DAL unchanged, so any filtering by
                // attribute happens below this layer.
                reading = objReadingDataAccess.GetSelectedObjectReadings(reqCxt, attrs);
                obtaroApiResult = ApiResultHelper.GetResult<ReadingInfo>(true, string.Empty, string.Empty, reading, 0, 0);
            }
            catch (Exception exception)
            {
                // The exception is logged as an Information entry before it is wrapped. Update,
                // CreateMany, Create and DeleteMany only wrap it without logging.
                Logger.Log(exception.ToString(), EventLogEntryType.Information);
                obtaroApiResult = ApiResultHelper.GetResult<ReadingInfo>(false, string.Empty, exception,  reading, 0, 0);
            }
            return obtaroApiResult;
        }

        /// <summary>
        /// Validates the Create Input.
        /// </summary>
        private ValidationDetailedInfo ValidateCreateInput(IEnumerable<ReadingType> reqCxt)
        {
            // Result is set to true only for non-null input. For a null list no messages are added
            // and Result keeps the initial value of a new ValidationDetailedInfo.
            ValidationDetailedInfo validationOutput = new ValidationDetailedInfo();

            if (reqCxt != null)
            {
                validationOutput.Result = true;
                List<string> LError = new List<string>();
                // idxRdng is the zero-based position of the current record and is appended to each
                // message so the caller can find the bad record. For example, a third record with
                // a negative subtype id adds BL_InvalidObjSubTypeTxt followed by "2".
                int idxRdng = 0;
                foreach (ReadingType rdngRec in reqCxt)
                {
                    // The null test comes first, so Convert.ToInt64 is reached only when there is
                    // a value. The type check and the subtype check are independent, so one record
                    // can add two messages; a value of zero passes.
                    if (rdngRec.ObjectTypeID == null || Convert.ToInt64(rdngRec.ObjectTypeID) < 0) { LError.Add(Resources.BL_InvalidObjTypeTxt + idxRdng.ToString()); }
                    if (rdngRec.ObjectSubTypeID == null || Convert.ToInt64(rdngRec.ObjectSubTypeID) < 0) { LError.Add(Resources.BL_InvalidObjSubTypeTxt + idxRdng.ToString()); }
                    idxRdng++; 
                }
                // LErrorMsg is assigned only when at least one message exists, so an all-valid
                // list leaves it unset with Result true.
                if ((LError.Count > 0)) { validationOutput.LErrorMsg = LError;  validationOutput.Result = false; }
            }
            return validationOutput;
        }

        /// <summary>
        /// Validates the Input.
        /// </summary>
        private ValidationDetailedInfo ValidateInput(RequestContext reqCxt)
        {
            ValidationDetailedInfo validationOutput = new ValidationDetailedInfo();

            if (reqCxt != null)
            {
                validationOutput.Result = true;
                List<string> LError = new List<string>();

                if (reqCxt.RouteID == null || reqCxt.RouteID < 0) { LError.Add(Resources.BL_InvalidRouteIdTxt); }

                if ((LError.Count > 0)) { validationOutput.Result = false; validationOutput.LErrorMsg = LError; }
            }
            return validationOutput;
        }

        /// <summary>
        /// Validates the Input.
        /// </summary>
        private ValidationDetailedInfo ValidateInput(string ReadingTypeName)
        {
            ValidationDetailedInfo validationOutput = new ValidationDetailedInfo();
            
                validationOutput.Result = true;
                List<string> LError = new List<string>();

                if (string.IsNullOrEmpty(ReadingTypeName)) { LError.Add(Resources.BL_InvalidRdngTypeNameTxt); }

                if ((LError.Count > 0)) { validationOutput.Result = false; validationOutput.LErrorMsg = LError; }
            
            return validationOutput;
        }
        private ValidationDetailedInfo ValidateInput(int  objTypeID, int objSubTypeID)
        {
            ValidationDetailedInfo validationOutput = new ValidationDetailedInfo();

            validationOutput.Result = true;
            List<string> LError = new List<string>();

            if (objTypeID < 0) { LError.Add(Resources.BL_InvalidObjTypeIdTxt); }
            if (objSubTypeID < 0) { LError.Add(Resources.BL_InvalidObjTypeIdTxt); }

            if ((LError.Count > 0)) { validationOutput.Result = false; validationOutput.LErrorMsg = LError; }

            return validationOutput;
        }


        /// <summary>
        /// Create AttributeInfo
        /// </summary>
        /// <param name="objs">List of AttributeInfo</param>
        /// <returns>List of AttributeInfo</returns>
        public OBTAROApiResult<IEnumerable<AttributeInfo>> CreateMany(IEnumerable<AttributeInfo> objs)
        {
            OBTAROApiResult<IEnumerable<AttributeInfo>> obtaroApiResult = null;
            IEnumerable<AttributeInfo> objAttrs = null;
            // No validation happens here: objs goes to the DAL as given, and a DAL exception
            // produces a failed result with a null payload.
            IReadingAttributeManagementDAL objAttrDataAccess = new ReadingAttributeDAL();

            try
            {
                objAttrs = objAttrDataAccess.Create(objs);
                obtaroApiResult = ApiResultHelper.GetResult<IEnumerable<AttributeInfo>>(true, string.Empty, string.Empty, objAttrs);
            }
            catch (Exception exception)
            {
                obtaroApiResult = ApiResultHelper.GetResult<IEnumerable<AttributeInfo>>(false, string.Empty, exception, objAttrs);
            }
            return obtaroApiResult;
        }

        /// <summary>
        /// Create one AttributeInfo
        /// </summary>
        /// <param name="obj">AttributeInfo</param>
        /// <returns>AttributeInfo saved</returns>
        public OBTAROApiResult<AttributeInfo> Create(AttributeInfo obj)
        {
            OBTAROApiResult<AttributeInfo> obtaroApiResult = null;
            AttributeInfo objAttr = null;
            IReadingAttributeManagementDAL objAttrDataAccess = new ReadingAttributeDAL();

            try
            {
                // The single attribute goes through the same bulk create as CreateMany.
                var objAttrs = objAttrDataAccess.Create(new List<AttributeInfo> { obj });
                // A null or empty DAL result gives a null payload, but the result still reports
                // success.
                objAttr = objAttrs == null ? null : objAttrs.FirstOrDefault();
                obtaroApiResult = ApiResultHelper.GetResult<AttributeInfo>(true, string.Empty, string.Empty, objAttr);
            }
            catch (Exception exception)
            {
                obtaroApiResult = ApiResultHelper.GetResult<AttributeInfo>(false, string.Empty, exception, objAttr);
            }
            return obtaroApiResult;
        }

        /// <summary>
        /// Update AttributeInfo
        /// </summary>
        /// <param name="objs">List of AttributeInfo</param>
        /// <returns>List of AttributeInfo updated</returns>
        public OBTAROApiResult<IEnumerable<AttributeInfo>> Update(IEnumerable<AttributeInfo> objs)
        {
            OBTAROApiResult<IEnumerable<AttributeInfo>> obtaroApiResult = null;
            IEnumerable<AttributeInfo> objAttrs = null;
            IReadingAttributeManagementDAL objAttrDataAccess = new ReadingAttributeDAL();

            try
            {
                // As in CreateMany, the list reaches the DAL unchecked, and a DAL exception leaves
                // objAttrs null in the failure result.
                objAttrs = objAttrDataAccess.Update(objs);
                obtaroApiResult = ApiResultHelper.GetResult<IEnumerable<AttributeInfo>>(true, string.Empty, string.Empty, objAttrs);
            }
            catch (Exception exception)
            {
                obtaroApiResult = ApiResultHelper.GetResult<IEnumerable<AttributeInfo>>(false, string.Empty, exception, objAttrs);
            }
            return obtaroApiResult;
        }

        /// <summary>
        /// Delete AttributeInfo by attribute ids
        /// </summary>
        /// <param name="objs">List of attribute ids</param>
        /// <returns>Count of the last deletion saved</returns>
        public OBTAROApiResult<int> DeleteMany(IEnumerable<int> objs)
        {
            OBTAROApiResult<int> obtaroApiResult = null;
            // recCount starts at 0 and keeps that value in the failure result when Delete throws.
            int recCount = 0;
            IReadingAttributeManagementDAL objAttrDataAccess = new ReadingAttributeDAL();

            try
            {
                // The returned count comes straight from the DAL's Delete and is not checked
                // against the number of ids passed in.
                recCount = objAttrDataAccess.Delete(objs);
                obtaroApiResult = ApiResultHelper.GetResult<int>(true, string.Empty, string.Empty, recCount);
            }
            catch (Exception exception)
            {
                obtaroApiResult = ApiResultHelper.GetResult<int>(false, string.Empty, exception, recCount);
            }
            return obtaroApiResult;
        }

        public OBTAROApiResult<IEnumerable<AttributeInfo>> GetAttrsForRdngType(long rdngTypeID, long rdngViewID)
        {
            OBTAROApiResult<IEnumerable<AttributeInfo>> obtaroApiResult = null;
            // attrs starts as an empty list, so a failed lookup returns an empty collection rather
            // than null, unlike the other list methods in this class.
            IEnumerable<AttributeInfo> attrs = new List<AttributeInfo>();
            IReadingAttributeManagementDAL objReadingDataAccess = new ReadingAttributeDAL();
            try
            {
                // Both ids are passed to the DAL unvalidated; this layer does not check their
                // range.
                attrs = objReadingDataAccess.GetAttributesForReading(rdngTypeID, rdngViewID);
                obtaroApiResult = ApiResultHelper.GetResult<IEnumerable<AttributeInfo>>(true, string.Empty, string.Empty, attrs, 0, 0);
            }
            catch (Exception exception)
            {
                // As in GetSelectedObjectReadings, the exception is logged as an Information entry
                // before it is wrapped.
                Logger.Log(exception.ToString(), EventLogEntryType.Information);
                obtaroApiResult = ApiResultHelper.GetResult<IEnumerable<AttributeInfo>>(false, string.Empty, exception, attrs, 0, 0);
            }
            return obtaroApiResult;
        }
    }
}
