/*
 * Business-layer operations on reading types: each call is passed to the reading-type data access
 * layer and the outcome is wrapped in an OBTAROApiResult. Every public method creates its own
 * ReadingTypeDAL, so nothing is shared between calls and no call order is required. Creating,
 * updating and the type-filtered query check their input first; if the check fails, they return a
 * failure result holding its messages and never call the DAL. Otherwise the DAL call runs inside
 * try/catch, and any exception becomes a failure result instead of being thrown to the caller. The
 * two flag-setting methods return nothing and discard any exception.
 */
using TordeLio.OBTARO.BL.Interfaces;
using TordeLio.OBTARO.DAL.Impls;
using TordeLio.OBTARO.DAL.Interfaces;
using TordeLio.OBTARO.DataEntities;
using TordeLio.OBTARO.Model.Model;
using TordeLio.OBTARO.Common.Requests;
using TordeLio.OBTARO.Common.Responses;
using TordeLio.OBTARO.Common.Utils;
using TordeLio.OBTARO.Common.Validation;
using System.Collections.Generic;
using System.Linq;
using System;

namespace TordeLio.OBTARO.BL.Impls
{
    public class ReadingTypeBL : IReadingTypeManagementBL 
    {

        #region IReadingTypeManagementBL Members

        /// <summary>
        /// Creates a batch of reading types. The data that comes back is whatever the DAL Create
        /// call returns, not the input list.
        /// </summary>
        public OBTAROApiResult<IEnumerable<ReadingType>> CreateMany(IEnumerable<ReadingType> objs)
        {
            OBTAROApiResult<IEnumerable<ReadingType>> result = null;
            IEnumerable<ReadingType> lResult = null;
            IReadingTypeManagementDAL dal = new ReadingTypeDAL();
            // Validation runs over the whole batch before any DAL call, so one bad item blocks the
            // entire batch from being written.
            ValidationDetailedInfo  validateResult = ValidateCreateInput (objs);
            List<string> lErrorrs = null;
            if (validateResult.Result == false)
            {    //Validation Error
                lErrorrs = validateResult.LErrorMsg;
                // On a validation failure the result's data stays null and the per-item messages
                // are passed as the error list.
                result = ApiResultHelper.GetResult<IEnumerable<ReadingType>>(false, string.Empty, lErrorrs, lResult, 0, 0);
                return result;
            }
            try
            {
                lResult = dal.Create(objs);
                result = ApiResultHelper.GetResult<IEnumerable<ReadingType>>(true, string.Empty, string.Empty, lResult, 0, 0);
            }
            catch (Exception ex)
            {
                // The exception object itself goes to the helper; lResult is still null here
                // because the DAL call threw before assigning it.
                result = ApiResultHelper.GetResult<IEnumerable<ReadingType>>(false, string.Empty, ex, lResult, 0, 0);
            }
            
            return result;
        }

        /// <summary>
        /// Update applies the same per-item type and subtype checks as create, then passes the
        /// batch to the DAL Update call.
        /// </summary>
        public OBTAROApiResult<IEnumerable<ReadingType>> Update(IEnumerable<ReadingType> objs)
        {
            OBTAROApiResult<IEnumerable<ReadingType>> result = null;
            IEnumerable<ReadingType> lResult = null;
            IReadingTypeManagementDAL dal = new ReadingTypeDAL();
            ValidationDetailedInfo validateResult = ValidateCreateInput(objs);
            List<string> lErrorrs = null;
            if (validateResult.Result == false)
            {    //Validation Error
                lErrorrs = validateResult.LErrorMsg;
                result = ApiResultHelper.GetResult<IEnumerable<ReadingType>>(false, string.Empty, lErrorrs, lResult, 0, 0);
                return result;
            }
            try
            {
                lResult = dal.Update(objs);
                result = ApiResultHelper.GetResult<IEnumerable<ReadingType>>(true, string.Empty, string.Empty, lResult, 0, 0);
            }
            catch (Exception ex)
            {
                result = ApiResultHelper.GetResult<IEnumerable<ReadingType>>(false, string.Empty, ex, lResult, 0, 0);
            }

            return result;
        }

        /// <summary>
        /// Returns the reading types whose object type and subtype match those of the given object.
        /// </summary>
        public OBTAROApiResult<IEnumerable<ReadingType>> GetReadingTypes(OBTAROBaseObject obj)
        {
            OBTAROApiResult<IEnumerable<ReadingType>> result = null;
            IEnumerable<ReadingType> lResult = null;
            IReadingTypeManagementDAL dal = new ReadingTypeDAL();
            // Only a stop object carries an object type and subtype; any other object gives -1
            // for both and fails the check below.
            var stopObj = obj as Model.ModelExt.StopObject;
            int objTypeID = (int)(stopObj != null && stopObj.StopObjectTypeID.HasValue ? stopObj.StopObjectTypeID.Value : -1);
            int objSubTypeID = (int)(stopObj != null && stopObj.ObjectSubTypeID.HasValue ? stopObj.ObjectSubTypeID.Value : -1);
            // Both IDs must be zero or greater to pass. A failure returns the validation result's
            // message list as the errors.
            ValidationDetailedInfo validateResult = ValidateInput(objTypeID, objSubTypeID);
            if (validateResult.Result == false)
            {
                result = ApiResultHelper.GetResult<IEnumerable<ReadingType>>(false, string.Empty, validateResult.LErrorMsg, lResult, 0, 0);
                return result;
            }
            try
            {
                // The type filter runs in memory after every reading type is loaded from the DAL.
                // For a stop object with type 3 and subtype 5, only rows whose ObjectTypeID is 3
                // and ObjectSubTypeID is 5 are kept. ToList materializes the matches before the
                // result is built.
                lResult = dal.GetAllReadingTypes().Where(x => x.ObjectTypeID == objTypeID && x.ObjectSubTypeID == objSubTypeID).ToList();
                result = ApiResultHelper.GetResult<IEnumerable<ReadingType>>(true, string.Empty, string.Empty, lResult, 0, 0);
            }
            catch (Exception ex)
            {
                result = ApiResultHelper.GetResult<IEnumerable<ReadingType>>(false, string.Empty, ex, lResult, 0, 0);
            }
            return result;
        }

        /// <summary>
        /// Unfiltered list of every reading type the DAL returns, with no input checks.
        /// </summary>
        public OBTAROApiResult<IEnumerable<ReadingType>> GetAllReadingTypes()
        {
            OBTAROApiResult<IEnumerable<ReadingType>> result = null;
            IEnumerable<ReadingType> lResult = null;
            IReadingTypeManagementDAL dal = new ReadingTypeDAL();

            try
            {
                lResult = dal.GetAllReadingTypes();
                result = ApiResultHelper.GetResult<IEnumerable<ReadingType>>(true, string.Empty , string .Empty, lResult, 0, 0);
            }
            catch (Exception ex)
            {
                result = ApiResultHelper.GetResult<IEnumerable<ReadingType>>(false, string.Empty, ex, lResult, 0, 0);
            }
            return result;
        }

        public OBTAROApiResult<object> GetUnSyncedRecordCount(RequestContext ctx)
        {
            // The count starts as a new plain object, so a failure result carries that object
            // rather than null.
            object lRecordCount = new object();
            OBTAROApiResult<object> result = null;
            try
            {
                IReadingTypeManagementDAL dal = new ReadingTypeDAL ();
                // The count comes back untyped as object and is passed through unchanged.
                lRecordCount = dal.GetUnSyncedRecordCount(ctx);
                result = ApiResultHelper.GetResult<object>(true, string.Empty, string.Empty, lRecordCount, 0, 0);

            }
            catch (Exception ex)
            {
                result = ApiResultHelper.GetResult<object>(false, string.Empty, ex, lRecordCount, 0, 0);
            }

            return result;
        }

        public OBTAROApiResult<object> GetUnSyncedImageCount(RequestContext ctx)
        {
            object lRecordCount = new object();
            OBTAROApiResult<object> result = null;
            try
            {
                IReadingTypeManagementDAL dal = new ReadingTypeDAL();
                lRecordCount = dal.GetUnSyncedImageCount(ctx);
                result = ApiResultHelper.GetResult<object>(true, string.Empty, string.Empty, lRecordCount, 0, 0);

            }
            catch (Exception ex)
            {
                // Only this count method writes the exception to the log, at Information level,
                // before wrapping it in the failure result.
                Logger.Log(ex.ToString(), System.Diagnostics.EventLogEntryType.Information);
                result = ApiResultHelper.GetResult<object>(false, string.Empty, ex, lRecordCount, 0, 0);
            }

            return result;
       }


        /// <summary>
        /// Checks every item in a batch for a type ID and a subtype ID that are present and not
        /// negative. Each failing item adds one or two messages, each with the item's zero-based
        /// position appended.
        /// </summary>
        private ValidationDetailedInfo ValidateCreateInput(IEnumerable<ReadingType > reqCxt)
        {
            var vi = new ValidationDetailedInfo();

            // A null batch returns before Result is set to true, so the result keeps whatever a
            // new ValidationDetailedInfo holds.
            if (reqCxt == null)
            {
                return vi;
            }
            vi.Result = true;
            List<string> lErrors = new List<string>();
            int index = 0;

            foreach (var  obj in reqCxt)
            {
                // The null test is needed because comparing a null nullable int with < 0 yields
                // false, which would let a missing ID pass.
                if ((obj.ObjectTypeID == null) || (obj.ObjectTypeID < 0))
                {
                    // Example: if the second item has no ObjectTypeID, the invalid-type resource
                    // text is added with "1" appended.
                    lErrors.Add(BL.Properties.Resources.BL_InvalidObjTypeTxt + index.ToString());
                }
                if ((obj.ObjectSubTypeID == null) || (obj.ObjectSubTypeID < 0))
                {
                    lErrors.Add(BL.Properties.Resources.BL_InvalidObjSubTypeTxt + index.ToString());
                }          
                ++index;
            }
            // Result becomes false and the list is attached only when at least one message was
            // collected. An empty batch passes.
            if (lErrors.Count > 0)
            {
                vi.Result = false;
                vi.LErrorMsg = lErrors;
            }
            return vi;
         }
        /// <summary>
        /// Checks the stop object type and subtype IDs carried on a request context. Each must be
        /// present and not negative.
        /// </summary>
        private ValidationDetailedInfo ValidateInput (RequestContext reqCxt)
        {
            var vi = new ValidationDetailedInfo();

            if (reqCxt == null)
            {
                return vi;
            }
            vi.Result = true;
            List<string> lErrors = new List<string>();
            if ((reqCxt.StopObjectSubTypeID == null) || (reqCxt.StopObjectSubTypeID < 0))
            {
                lErrors.Add("Invalid/Missing ObjectTypeID");
            }
            if ((reqCxt.StopObjectTypeID == null) || (reqCxt.StopObjectTypeID < 0))
            {
                lErrors.Add("Invalid/Missing ObjectSubTypeID ");
            }
            if (lErrors.Count > 0)
            {
                vi.Result = false;
                vi.LErrorMsg = lErrors;
            }
            return vi;
        }
        /// <summary>
        /// A reading type name that is null or empty sets Result to false.
        /// </summary>
        private ValidationDetailedInfo ValidateInput(string ReadingTypeName)
        {
            var vi = new ValidationDetailedInfo();
            vi.Result = true;
            List<string> lErrors = new List<string>();
            if (string.IsNullOrEmpty(ReadingTypeName))
            {
                lErrors.Add(BL.Properties.Resources.BL_InvalidRdngTypeNameTxt);
            }
            if (lErrors.Count > 0)
            {
                vi.Result = false;
            }
            return vi;
        }
        /// <summary>
        /// Any negative ID sets Result to false. The message list is built but not attached to the
        /// returned object.
        /// </summary>
        private ValidationDetailedInfo ValidateInput(int objTypeID, int objSubTypeID)
        {
            var vi = new ValidationDetailedInfo();
            vi.Result = true;
            List<string> lErrors = new List<string>();
            if (objTypeID < 0)
            {
                lErrors.Add(BL.Properties.Resources.BL_InvalidObjTypeIdTxt);
            }
            if (objSubTypeID < 0)
            {
                lErrors.Add(BL.Properties.Resources.BL_InvalidObjTypeIdTxt);
            }
            if (lErrors.Count > 0)
            {
                vi.Result = false;
            }
            return vi;
        }

        #endregion

        /// <summary>
        /// Returns per-reading detail records from the DAL for readings not yet ready to sync.
        /// </summary>
        public OBTAROApiResult<List<UnsyncedReadingDetails>> GetNotReadyForSyncCount(RequestContext ctx)
        {
            // Starts as an empty list, so a failure result carries an empty list instead of null.
            List<UnsyncedReadingDetails> lRecordCount = new List<UnsyncedReadingDetails>();
            OBTAROApiResult<List<UnsyncedReadingDetails>> result = null;
            try
            {
                IReadingTypeManagementDAL dal = new ReadingTypeDAL();
                lRecordCount = dal.GetNotReadyForSyncRecordCount(ctx);
                result = ApiResultHelper.GetResult<List<UnsyncedReadingDetails>>(true, string.Empty, string.Empty, lRecordCount, 0, 0);

            }
            catch (Exception ex)
            {
                result = ApiResultHelper.GetResult<List<UnsyncedReadingDetails>>(false, string.Empty, ex, lRecordCount, 0, 0);
            }

            return result;
        }

        /// <summary>
        /// Passes the given reading types to the DAL to obtain their parent reading types. Unlike
        /// create and update, this runs no input checks, and a null argument goes straight to the
        /// DAL.
        /// </summary>
        public OBTAROApiResult<IEnumerable<ReadingType>> GetParentReadingTypes(IEnumerable<ReadingType> objs)
        {
            OBTAROApiResult<IEnumerable<ReadingType>> result = null;
            IEnumerable<ReadingType> lResult = null;
            IReadingTypeManagementDAL dal = new ReadingTypeDAL();

            try
            {
                lResult = dal.GetParentReadingTypes(objs);
                result = ApiResultHelper.GetResult<IEnumerable<ReadingType>>(true, string.Empty, string.Empty, lResult, 0, 0);
            }
            catch (Exception ex)
            {
                result = ApiResultHelper.GetResult<IEnumerable<ReadingType>>(false, string.Empty, ex, lResult, 0, 0);
            }
            return result;
        }

        /// <summary>
        /// Has the DAL set the flag on child reading types. Any failure is discarded, so the caller
        /// cannot tell whether the flag was set.
        /// </summary>
        public void SetFlagForChildReadingTypes()
        {
            IReadingTypeManagementDAL dal = new ReadingTypeDAL();
            try
            {
                dal.SetFlagForChildReadingTypes();
            }
            catch (Exception)
            {
                
                // Ignore , No exception should be bubbled out of BL layer
                // ok as no return result to UI
            }

        }

        /// <summary>
        /// Has the DAL set the well reading-type flag. Exceptions are discarded in the same way as
        /// for the child-type flag.
        /// </summary>
        public void SetWellReadingTypeFlag()
        {
            IReadingTypeManagementDAL dal = new ReadingTypeDAL();
            try
            {
                dal.SetWellReadingTypeFlag();
            }
            catch (Exception)
            {

                // Ignore , No exception should be bubbled out of BL layer
                // ok as no return result to UI
            }

        }
    }
}
