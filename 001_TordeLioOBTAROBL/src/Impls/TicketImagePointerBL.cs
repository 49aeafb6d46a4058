namespace TordeLio.OBTARO.BL.Impls
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using TordeLio.OBTARO.DataEntities;
    using TordeLio.OBTARO.DAL;
    using TordeLio.OBTARO.DAL.Impls;
    using TordeLio.OBTARO.DAL.Interfaces;
    using TordeLio.OBTARO.Common.Responses;
    using TordeLio.OBTARO.Common.Requests;
    using TordeLio.OBTARO.Common.Utils;
    using TordeLio.OBTARO.Common.Validation;
    using TordeLio.OBTARO.BL.Properties;

    /// <summary>
    /// This class implements ITicketImagePointerBL
    /// </summary>
    public class TicketImagePointerBL : Interfaces.ITicketImagePointerBL
    {
        /// <summary>
		/// This method takes care of creating ticketimagepointer information
		/// </summary>
		/// <param name="obj">TicketImagePointer object.</param>
		/// <returns>OBTAROApiResult with TicketImagePointer object,status details.</returns>
		public OBTAROApiResult<TicketImagePointer> Create(TicketImagePointer obj)
        {
            // Every call builds its own data-layer object, so nothing is shared between calls or
            // threads through this class.
            OBTAROApiResult<TicketImagePointer> _apiResult = null;
            TicketImagePointer _objectCreateResponse = null;
            ITicketImagePointerDAL _dal = new TicketImagePointerDAL();

            try
            {
                // Validation runs inside the try, so an exception from the validator is logged and
                // returned like a data-layer failure.
                ValidationDetailedInfo info = ValidateCreateInput(obj);
                if (info.Result)
                {
                    // The record reaches the data layer only after validation passes; an invalid
                    // record leaves the response null.
                    _objectCreateResponse = _dal.Create(obj);
                 
                    _apiResult = ApiResultHelper.GetResult<TicketImagePointer>(true, string.Empty,
                                                                     string.Empty, _objectCreateResponse, 0, 1);
                }
                else
                {
                    // A null record fails here with no error messages, because validation sets
                    // neither Result nor LErrorMsg when the input is null.
                    _apiResult = ApiResultHelper.GetResult<TicketImagePointer>(false, string.Empty,
                                                                     info.LErrorMsg, _objectCreateResponse, 0, 0);
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged at Information level, not Error, and are never rethrown;
                // the caller sees only the failed result.
                Logger.Log(ex.ToString(), System.Diagnostics.EventLogEntryType.Information);
                _apiResult = ApiResultHelper.GetResult<TicketImagePointer>(false, ex.Message,
                                                                    ex, _objectCreateResponse, 0, 0);
            }

            return _apiResult;
        }

        /// <summary>
        /// This method takes care of creating multiple ticketimagepointer information in the database
        /// </summary>
        /// <param name="objs">Collection of ticketimagepointer objects to be persisted in the database.</param>
		/// <param name="isFromRestore">if it comes from restore then true</param>
		/// <param name="isFromSync">if it comes from sync then true</param>
		/// <returns>
		/// OBTARO Response with number of TicketImagePointer rows that were inserted with status details.
        /// </returns>
        public OBTAROApiResult<IEnumerable<TicketImagePointer>> CreateMany(IEnumerable<TicketImagePointer> objs,
                                                                        bool isFromRestore = false, bool isFromSync = false)
        {
            OBTAROApiResult<IEnumerable<TicketImagePointer>> _apiResult = null;
            IEnumerable<TicketImagePointer> _objectCreateResponse = null;
            ITicketImagePointerDAL _dal = new TicketImagePointerDAL();

            try
            {
                // Every record is checked before any is written, so the batch is saved whole or
                // not at all as far as validation goes.
                bool RowValidation = true;
                List<string> validationInfo = new List<string>();
                // An empty collection passes validation and still goes to the data layer; a null
                // collection throws and is caught below.
                foreach (TicketImagePointer obj in objs)
                {
                    ValidationDetailedInfo info = ValidateCreateInput(obj);
                    // The loop goes on after the first invalid record, so the caller gets the
                    // messages for every bad row together.
                    RowValidation = RowValidation && info.Result;
                    if (!info.Result)
                    {
                        // The same message text can appear once per failing record; messages are
                        // not de-duplicated.
                        validationInfo.AddRange(info.LErrorMsg);
                    }
                }
                if (RowValidation)
                {
                    // The restore and sync flags are passed to the data layer unchanged and play
                    // no part in validation.
                    _objectCreateResponse = _dal.CreateMany(objs, isFromRestore, isFromSync);
                    _apiResult = ApiResultHelper.GetResult<IEnumerable<TicketImagePointer>>(true, string.Empty,
                                                                string.Empty, _objectCreateResponse, 0, 1);
                }
                else
                {
                    _apiResult = ApiResultHelper.GetResult<IEnumerable<TicketImagePointer>>(false, string.Empty,
                                                    validationInfo, _objectCreateResponse, 0, 0);
                }
            }
            catch (Exception ex)
            {
                Logger.Log(ex.ToString(), System.Diagnostics.EventLogEntryType.Information);
				_apiResult = ApiResultHelper.GetResult<IEnumerable<TicketImagePointer>>(false, ex.Message,
                                                                     ex, _objectCreateResponse, 0, 0);
            }

            return _apiResult;
        }

        /// <summary>
        /// This method takes care of retrieving TicketImagePointer information.
        /// </summary>
        /// <param name="reqCxt">Refer TicketImagePointerAddonContext & RequestContext for definition.</param>
        /// <returns>OBTAROApiResult with Response object & status details.</returns>
        public OBTAROApiResult<TicketImagePointer> Get(RequestContext reqCxt)
        {
			OBTAROApiResult<TicketImagePointer> _apiResult = null;
			TicketImagePointer _response = null;


            // Unlike Create, validation here runs outside the try, so an exception from it reaches
            // the caller instead of a failed result.
            ValidationDetailedInfo info = ValidateInput(reqCxt);
            List<string> errorCodes = null;

            ITicketImagePointerDAL _dal = new TicketImagePointerDAL();

            // A null context is also rejected here, since validation leaves Result false for null
            // input.
            if (!info.Result)
            {
                errorCodes = info.LErrorMsg;
                _apiResult = ApiResultHelper.GetResult<TicketImagePointer>(false, string.Empty,
                                                           errorCodes, _response, 0, 0);
                return _apiResult;
            }

            try
            {
               _response = _dal.Get(reqCxt);
                _apiResult = ApiResultHelper.GetResult<TicketImagePointer>(true, string.Empty,
                                                             string.Empty, _response, 0, 0);
            }
            catch (Exception ex)
            {
                Logger.Log(ex.ToString(), System.Diagnostics.EventLogEntryType.Information);
				// The message argument stays empty on failure here, unlike Create, which passes
				// ex.Message.
				_apiResult = ApiResultHelper.GetResult<TicketImagePointer>(false, string.Empty,
                                                                    ex, _response, 0, 0);
            }

            return _apiResult;
        }

        /// <summary>
        /// This method takes care of retrieving ticketimagepointer information.
        /// </summary>
        /// 
        /// <param name="rctx">RequestContext</param>
        /// <returns>OBTAROApiResult of collection of TicketImagePointer objects from database</returns>
        public OBTAROApiResult<IEnumerable<TicketImagePointer>> GetMany(RequestContext rctx)
        {
            OBTAROApiResult<IEnumerable<TicketImagePointer>> _apiResult = null;
            IEnumerable<TicketImagePointer> _objs = null;

            ITicketImagePointerDAL _dal = new TicketImagePointerDAL();

            try
            {
                // No validation is done here; whatever the context holds goes straight to the data
                // layer.
                _objs = _dal.GetMany(rctx);

                
                _apiResult = ApiResultHelper.GetResult<IEnumerable<TicketImagePointer>>(true, string.Empty,
                                                              string.Empty, _objs, 0, 0);
            }
            catch (Exception ex)
            {
                Logger.Log(ex.ToString(), System.Diagnostics.EventLogEntryType.Information);
				_apiResult = ApiResultHelper.GetResult<IEnumerable<TicketImagePointer>>(false, string.Empty,
                                                                     ex, _objs, 0, 0);
            }

            return _apiResult;
        }
        /// <summary>
        /// This method has been added to say the ticketId for a particular ticketobject has been successfully
        /// created in the server as it was first crated locally with temptiketid.
        /// </summary>
        /// <param name="ticketId">Ticket ID created in the server</param>
        /// <param name="ticketTypeID">Ticket Type ID which helps to delete the data with tempticketid</param>
        /// <returns>Number of records affected</returns>
        public OBTAROApiResult<long> Delete(long ticketId, long ticketTypeID)
        {
            OBTAROApiResult<long> _apiResult = null;
            // -1 is the value returned when the data layer throws before assigning a row count.
            long rowID = -1;

            ITicketImagePointerDAL _dal = new TicketImagePointerDAL();

            try
            {
                // A negative or zero ticket ID is not checked here, unlike Get.
                rowID = _dal.Delete(ticketId, ticketTypeID);


                _apiResult = ApiResultHelper.GetResult<long>(true, string.Empty,
                                                              string.Empty, rowID, 0, 0);
            }
            catch (Exception ex)
            {
                Logger.Log(ex.ToString(), System.Diagnostics.EventLogEntryType.Information);
                _apiResult = ApiResultHelper.GetResult<long>(false, string.Empty,
                                                                     ex, rowID, 0, 0);
            }
            return _apiResult;
        }


        /// <summary>
        /// This method ensures that the base conditions for a valid ticketimagepointer create request are met.
        /// </summary>
        /// <param name="obj">Contains TicketImagePointer object to be created.</param>
        /// <returns></returns>
        private ValidationDetailedInfo ValidateCreateInput(TicketImagePointer obj)
        {
            // Result stays at its default when the record is null, which callers treat as invalid
            // with no message list.
            ValidationDetailedInfo info = new ValidationDetailedInfo();

            if (obj != null)
            {
                info.Result = true;
                List<string> lerrorList = new List<string>();

                // Zero is accepted as a ticket ID; only a missing or negative value fails.
                if (!obj.TicketID.HasValue || obj.TicketID < 0)
                {
                    lerrorList.Add(Resources.BL_InvalidTktIDTxt);
                }
                // An image URL made only of whitespace counts as missing because it is trimmed
                // before the empty check.
                if (obj.ImageURL == null || string.IsNullOrEmpty(obj.ImageURL.Trim()))
                {
                    lerrorList.Add(Resources.BL_InvalidImgUrlTxt);
                }
                if (lerrorList.Count > 0)
                {
                    info.Result = false;
                    info.LErrorMsg = lerrorList;
                }
            }
            return info;
        }
        /// <summary>
        /// This method ensures that the base conditions for a valid ticketimagepointer request are met.
        /// </summary>
        /// <param name="reqCxt">TicketImagePointer details.</param>
        /// <returns></returns>
        private ValidationDetailedInfo ValidateInput(RequestContext reqCxt)
        {
            ValidationDetailedInfo info = new ValidationDetailedInfo();

            if (reqCxt != null)
            {
                info.Result = true;
                List<string> lerrorList = new List<string>();

                // The ticket ID and the ticket type ID share one message, so the caller cannot
                // tell which of the two was invalid.
                if (!reqCxt.TicketID.HasValue || reqCxt.TicketID < 0 ||
                    !reqCxt.TicketTypeID.HasValue || reqCxt.TicketTypeID < 0)
                {
                    lerrorList.Add(Resources.BL_InvalidTktIDTxt);
                }
                if (lerrorList.Count > 0)
                {
                    info.Result = false;
                    info.LErrorMsg = lerrorList;
                }
            }
            return info;
        }
    }
}
