/*
 * Business layer for image pointers: Create and CreateMany check that each pointer has a
 * non-negative StopObjectID and a non-blank ImageURL before calling ObjectImagePointerDAL, Get
 * checks the request's StopObjectID before reading, and GetMany and Delete forward their arguments
 * unchecked. Every public method builds its own DAL instance, so no state is shared between calls.
 * Exceptions raised inside a method's try block are written to Logger.Log as Information entries
 * and then packaged into the returned OBTAROApiResult instead of being rethrown. CreateMany
 * validates the whole batch before touching the DAL, so a single invalid pointer prevents the DAL
 * call for all of them.
 */
using System;
using System.Collections.Generic;
using TordeLio.OBTARO.BL.Interfaces;
using TordeLio.OBTARO.Common.Responses;
using TordeLio.OBTARO.DataEntities;
using TordeLio.OBTARO.DAL.Impls;
using TordeLio.OBTARO.DAL.Interfaces;
using TordeLio.OBTARO.Common.Utils;
using TordeLio.OBTARO.Model;
using TordeLio.OBTARO.Common.Requests;
using TordeLio.OBTARO.Common.Validation;
using TordeLio.OBTARO.BL.Utils;




namespace TordeLio.OBTARO.BL.Impls
{
    public class ObjectImagePointerBL : IObjectImagePointerBL
    {
        #region IObjectImagePointerBL Members
        /// <summary>
        /// Validation runs first and the DAL is reached only when it passes; a failed check returns
        /// a failure result carrying the error list and a null value.
        /// </summary>
        public OBTAROApiResult<ObjectImagePointer> Create(ObjectImagePointer obj)
        {
            OBTAROApiResult<ObjectImagePointer> rslt = null;
            ObjectImagePointer objsCreated = null;
            IObjectImagePointerDAL objImgPointerDAL = new ObjectImagePointerDAL();

            try
            {
                var ValidationInfo = ValidateCreateInput(obj);

                if (ValidationInfo.Result)
                {
                    objsCreated = objImgPointerDAL.Create(obj);
                    rslt = ApiResultHelper.GetResult(true
                                                     , string.Empty
                                                     , string.Empty
                                                     , objsCreated
                                                     , 0
                                                     , 1);

                }
                else
                {
                    rslt = ApiResultHelper.GetResult(false
                                                     , string.Empty
                                                     , ValidationInfo.LErrorMsg
                                                     , objsCreated
                                                     , 0
                                                     , 0);
                }

            }
            catch (Exception ex)
            {
                // ex.ToString() logs the exception type, message and stack trace, not just the
                // message, before the failure result is built.
                Logger.Log(ex.ToString(), System.Diagnostics.EventLogEntryType.Information);
                // Failure passes ex.Message together with the exception, whereas Get and GetMany
                // pass string.Empty as the message.
                rslt = ApiResultHelper.GetResult(false
                                                 , ex.Message
                                                 , ex
                                                 , objsCreated
                                                 , 0
                                                 , 0);
            }

            return rslt;
        }

        /// <summary>
        /// isFromRestore and isFromSync default to false and are handed to the DAL unchanged; this
        /// layer validates identically whatever their values.
        /// </summary>
        public OBTAROApiResult<IEnumerable<ObjectImagePointer>> CreateMany(IEnumerable<ObjectImagePointer> objs, bool isFromRestore = false, bool isFromSync = false)
        {
            OBTAROApiResult<IEnumerable<ObjectImagePointer>> rslt = null;
            IEnumerable<ObjectImagePointer> objsCreated = null;
            IObjectImagePointerDAL objImgPointerDAL = new ObjectImagePointerDAL();

            try
            {
                bool isValidationSucceded = true;
                List<string> accErr = new List<string>();
                // A null objs makes this foreach throw NullReferenceException, which the catch
                // below logs and returns as a failure.
                foreach (var elem in objs)
                {

                    var ValidationInfo = ValidateCreateInput(elem);
                    // The flag only ever goes from true to false, yet the loop continues so errors
                    // from every element are collected: with two pointers, the first lacking
                    // ImageURL and the second with StopObjectID -1, accErr ends with the URL
                    // message followed by Invalid/Missing Object ID.
                    isValidationSucceded = isValidationSucceded && ValidationInfo.Result;
                    // A null element is returned from validation without any checks and with
                    // LErrorMsg unset, so the null test keeps AddRange from receiving null.
                    if (!(ValidationInfo.Result) && ValidationInfo.LErrorMsg != null)
                    {
                        accErr.AddRange(ValidationInfo.LErrorMsg);
                    }
                }

                if (isValidationSucceded)
                {
                    // Reached only when every element passed, so the DAL receives the batch
                    // intact; objs is enumerated a second time here.
                    objsCreated = objImgPointerDAL.CreateMany(objs, isFromRestore, isFromSync);
                    rslt = ApiResultHelper.GetResult(true
                                                     , string.Empty
                                                     , string.Empty
                                                     , objsCreated
                                                     , 0
                                                     , 1);

                }
                else
                {
                    // accErr, the concatenation of all per-element lists in element order, is
                    // returned with a null value since nothing was created.
                    rslt = ApiResultHelper.GetResult(false
                                                     , string.Empty
                                                     , accErr
                                                     , objsCreated
                                                     , 0
                                                     , 0);

                }

            }
            catch (Exception ex)
            {
                Logger.Log(ex.ToString(), System.Diagnostics.EventLogEntryType.Information);
                rslt = ApiResultHelper.GetResult(false
                                                 , ex.Message
                                                 , ex
                                                 , objsCreated
                                                 , 0
                                                 , 0);
            }

            return rslt;
        }

        public OBTAROApiResult<ObjectImagePointer> Get(RequestContext reqCxt)
        {
            OBTAROApiResult<ObjectImagePointer> rslt = null;
            ObjectImagePointer objImg = null;
            // Validation runs before the try block, so an exception from ValidateInput or from the
            // DAL constructor below is neither logged nor caught here.
            var rsltvalidate = ValidateInput(reqCxt);
            List<string> errorMessageList = null;

            IObjectImagePointerDAL objPointerDAL = new ObjectImagePointerDAL();



            // A null reqCxt skips the StopObjectID check, so whether Get stops here depends on the
            // Result value a new ValidationDetailedInfo starts with.
            if (rsltvalidate.Result == false)
            {
                errorMessageList = rsltvalidate.LErrorMsg;

                rslt = ApiResultHelper.GetResult(false
                                                 , string.Empty
                                                 , errorMessageList
                                                 , objImg
                                                 , 0
                                                 , 0);

                // The early return means the DAL is never called with a request that failed
                // validation.
                return rslt;
            }

            try
            {
                // This layer reports success with whatever value the DAL returns, including null,
                // without further checks.
                objImg = objPointerDAL.Get(reqCxt);
                rslt = ApiResultHelper.GetResult(true
                                                 , string.Empty
                                                 , string.Empty
                                                 , objImg
                                                 , 0
                                                 , 0);


            }
            catch (Exception ex)
            {
                Logger.Log(ex.ToString(), System.Diagnostics.EventLogEntryType.Information);
                rslt = ApiResultHelper.GetResult(false
                                                 , string.Empty
                                                 , ex
                                                 , objImg
                                                 , 0
                                                 , 0);

            }

            return rslt;
        }

        public OBTAROApiResult<IEnumerable<ObjectImagePointer>> GetMany(RequestContext rctx)
        {
            OBTAROApiResult<IEnumerable<ObjectImagePointer>> rslt = null;
            IEnumerable<ObjectImagePointer> imagPointers = null;
            IObjectImagePointerDAL objPointerDAL = new ObjectImagePointerDAL();

            try
            {
                // Unlike Get, rctx is passed to the DAL without validation, so the request is used
                // exactly as given.
                imagPointers = objPointerDAL.GetMany(rctx);
                rslt = ApiResultHelper.GetResult(true
                                                        , string.Empty
                                                        , string.Empty
                                                        , imagPointers
                                                        , 0
                                                        , 0);

            }
            catch (Exception ex)
            {
                Logger.Log(ex.ToString(), System.Diagnostics.EventLogEntryType.Information);
                rslt = ApiResultHelper.GetResult(false
                                                , string.Empty
                                                , ex
                                                , imagPointers
                                                , 0
                                                , 0);
            }

            return rslt;
        }

        public OBTAROApiResult<long> Delete(long objectId)
        {
            OBTAROApiResult<long> rslt = null;
            IObjectImagePointerDAL objImgPointDAL = new ObjectImagePointerDAL();
            // response starts at -1 so a failure result reports -1 whenever Delete throws; on
            // success it holds the value the DAL returns.
            var response = -1L;
            try
            {
                // objectId is not range-checked here, unlike the StopObjectID rules applied on
                // create and get.
                response = objImgPointDAL.Delete(objectId);
                rslt = ApiResultHelper.GetResult(true
                                                       , string.Empty
                                                       , string.Empty
                                                       , response
                                                       , 0
                                                       , 0);


            }
            catch (Exception ex)
            {
                Logger.Log(ex.ToString(), System.Diagnostics.EventLogEntryType.Information);
                rslt = ApiResultHelper.GetResult(false
                                                        , string.Empty
                                                        , ex
                                                        , response
                                                        , 0
                                                        , 0);
            }

            return rslt;
        }

        #endregion


        private ValidationDetailedInfo ValidateCreateInput(ObjectImagePointer obj)
        {
            ValidationDetailedInfo rslt = new ValidationDetailedInfo();

            // A null pointer is not examined, so no messages are produced and Result keeps its
            // initial value.
            if (obj != null)
            {
                rslt.Result = true;
                List<string> errorList = new List<string>();

                if ((obj.StopObjectID == null) || (obj.StopObjectID < 0))
                {
                    errorList.Add("Invalid/Missing Object ID");
                }

                // The null test comes before Trim so Trim is never called on null; a URL of only
                // spaces trims to an empty string and fails, while StopObjectID 0 is accepted and
                // -1 is not.
                if ((obj.ImageURL == null) || (string.IsNullOrEmpty(obj.ImageURL.Trim())))
                {
                    errorList.Add(Properties.Resources.BL_InvalidImgUrlTxt);
                }

                if (errorList.Count > 0)
                {
                    rslt.Result = false;
                    rslt.LErrorMsg = errorList;
                }
            }

            return rslt;
        }

        private ValidationDetailedInfo ValidateInput(RequestContext reqCxt)
        {
            ValidationDetailedInfo rslt = new ValidationDetailedInfo();

            if (reqCxt != null)
            {
                rslt.Result = true;
                List<string> errorList = new List<string>();


                // The same non-negative rule as for creation: StopObjectID 0 passes, null or -1
                // fails with Invalid/Missing Object ID.
                if ((reqCxt.StopObjectID == null) || (reqCxt.StopObjectID < 0))
                {
                    errorList.Add("Invalid/Missing Object ID");
                }


                if (errorList.Count > 0)
                {
                    rslt.Result = false;
                    rslt.LErrorMsg = errorList;
                }
            }

            return rslt;
        }

    }
}
