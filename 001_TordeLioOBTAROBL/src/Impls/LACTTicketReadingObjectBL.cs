/*
 * Business-logic layer for LACT meter tickets, built like the readings layer. Each public method
 * makes its own MeterLACTTicketReadingDAL, runs any checks, calls the DAL, and wraps data or
 * errors in an OBTAROApiResult through ApiResultHelper. The batch paths renumber tickets whose
 * ReadingNumber is zero or less, then validate MeterID and TicketDate on each entry; a failure on
 * any entry stops the whole batch. CreateMany starts renumbering only when a ticket that is not
 * marked deleted needs a number. Delete returns the DAL's count in a result object, and
 * GetPrevTicket forwards a meter id and date to the DAL's previous-ticket lookup.
 */
#region Using Directives


using TordeLio.OBTARO.BL.Interfaces;
using TordeLio.OBTARO.Common.Responses;
using TordeLio.OBTARO.Common.Utils;
using TordeLio.OBTARO.Common.Validation;
using TordeLio.OBTARO.Common.Requests;
using TordeLio.OBTARO.DAL.Impls;
using TordeLio.OBTARO.DAL.Interfaces;
using TordeLio.OBTARO.DataEntities;
using System;
using System.Collections.Generic;
using System.Linq;
using TordeLio.OBTARO.BL.Properties;

#endregion

namespace TordeLio.OBTARO.BL.Impls
{
    /// <summary>
    /// Represents Meter LACT Ticket Object BL Class 
    /// </summary>
    public class LACTTicketReadingObjectBL : IMeter_LactTicketReadingBL
    {
        /// <summary>
        /// This method is used to update many lact meter ticket readings. 
        /// </summary>
        /// <param name="objs"></param>
        /// <returns></returns>
        public OBTAROApiResult<bool> UpdateMany(IEnumerable<MeterLactTicket> objs)
        {
            OBTAROApiResult<bool> lsResult = null;
            // A new DAL instance is made on every call; the class keeps no state between calls.
            IMeter_LactTicketReadingDAL lactTicketReadingDAL = new MeterLACTTicketReadingDAL();
            try
            {
                // Numbering starts at 1 and advances once per ticket. It skips numbers held by any
                // ticket, including numbers given earlier in this loop. With {3, 0, 0} the result
                // is {3, 2, 4}: the second ticket gets 2, and the third finds 3 taken and gets 4.
                int lnCount = 1;
                List<MeterLactTicket> lReadings = new List<MeterLactTicket>();
                //perform backend validation 
                if (objs.Where(x => x.ReadingNumber <= 0).ToList().Count > 0)
                {
                    // Tickets are changed in place, so the caller's objects carry the new numbers
                    // afterwards, even if validation fails.
                    foreach (MeterLactTicket lReading in objs)
                    {
                        if (lReading.ReadingNumber <= 0)
                        {
                            while (objs.Any(x => x.ReadingNumber == lnCount)) lnCount++;
                            lReading.ReadingNumber = lnCount;
                        }
                        lReadings.Add(lReading);
                        lnCount++;
                    }
                    // Later steps use this list instead of enumerating the caller's sequence
                    // again.
                    objs = lReadings.AsEnumerable();
                }

                // One failing ticket blocks the whole batch, so the DAL receives either every
                // ticket or none.
                ValidationDetailedInfo lstInterventionStatusesValidationInfo = ValidateCreateInput(objs);
                if (lstInterventionStatusesValidationInfo.Result)
                {
                    // Nothing returned by the DAL call is read; only an exception turns the result
                    // into a failure.
                    lactTicketReadingDAL.UpdateMany(objs);
                    lsResult = ApiResultHelper.GetResult<bool>(true, string.Empty, string.Empty, true, 0, 1);
                }
                else
                {
                    // The validation messages are returned, with false as the data.
                    lsResult = ApiResultHelper.GetResult<bool>(false, string.Empty, lstInterventionStatusesValidationInfo.LErrorMsg, false, 0, 0);
                }

            }
            catch (Exception lex)
            {
                // This catches exceptions from the renumbering, validation and the DAL, including
                // ArgumentNullException when objs is null.
                lsResult = ApiResultHelper.GetResult<bool>(false, lex.Message, lex, false, 0, 0);
            }
            return lsResult;
        }

        /// <summary>
        /// This method is used to create lact meter ticket readings. 
        /// </summary>
        /// <param name="objs"></param>
        /// <returns></returns>
        public OBTAROApiResult<IEnumerable<MeterLactTicket>> CreateMany(IEnumerable<MeterLactTicket> objs, bool isFromRestore = false, bool isFromSync = false)
        {
            OBTAROApiResult<IEnumerable<MeterLactTicket>> lsResult = null;
            IEnumerable<MeterLactTicket> lObjNew = null;
            IMeter_LactTicketReadingDAL lactTicketReadingDAL = new MeterLACTTicketReadingDAL();
            try
            {
                // The numbering rule is the same as in UpdateMany.
                int lnCount = 1;
                //get all records that are new
                List<MeterLactTicket> lReadings = new List<MeterLactTicket>();
                // The trigger counts only tickets not marked deleted (IsDeleted null or not 1).
                // Once triggered, though, the loop renumbers every ticket numbered zero or less,
                // deleted ones included. For {0 deleted, 0 deleted} nothing changes; for {0
                // deleted, 0 live} they become 1 and 2.
                if (objs.Where(x => x.ReadingNumber <= 0 && (x.IsDeleted == null || x.IsDeleted != 1)).ToList().Count > 0)
                {
                    //perform backend validation
                    foreach (MeterLactTicket lReading in objs)
                    {
                        if (lReading.ReadingNumber <= 0)
                        {
                            while (objs.Any(x => x.ReadingNumber == lnCount)) lnCount++;
                            lReading.ReadingNumber = lnCount;
                        }
                        lReadings.Add(lReading);
                        lnCount++;
                    }
                    objs = lReadings.AsEnumerable();
                }

                ValidationDetailedInfo lstInterventionStatusesValidationInfo = ValidateCreateInput(objs);
                if (lstInterventionStatusesValidationInfo.Result)
                {
                    // isFromRestore and isFromSync are passed through to the DAL unchanged, and
                    // the tickets the DAL returns become the result data.
                    lObjNew = lactTicketReadingDAL.CreateMany(objs, isFromRestore, isFromSync);
                    lsResult = ApiResultHelper.GetResult<IEnumerable<MeterLactTicket>>(true, string.Empty, string.Empty, lObjNew, 0, 1);
                }
                else
                {
                    // On validation failure lObjNew is still null, so no tickets are returned.
                    lsResult = ApiResultHelper.GetResult<IEnumerable<MeterLactTicket>>(false, string.Empty, lstInterventionStatusesValidationInfo.LErrorMsg, lObjNew, 0, 0);
                }

            }
            catch (Exception lex)
            {
                // If the DAL threw, lObjNew was never assigned and the result carries null data.
                lsResult = ApiResultHelper.GetResult<IEnumerable<MeterLactTicket>>(false, lex.Message, lex, lObjNew, 0, 0);
            }
            return lsResult;
        }


        /// <summary>
        /// This method is used to create lact meter ticket readings. 
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public OBTAROApiResult<MeterLactTicket> Create(MeterLactTicket obj)
        {
            OBTAROApiResult<MeterLactTicket> lsResult = null;
            MeterLactTicket lMeterLact = null;
            IMeter_LactTicketReadingDAL lactTicketReadingDAL = new MeterLACTTicketReadingDAL();
            try
            {

                // The single-ticket validator checks only MeterID; TicketDate is not checked here,
                // unlike the batch paths.
                ValidationDetailedInfo lstInterventionStatusesValidationInfo = ValidateCreateInput(obj);
                if (lstInterventionStatusesValidationInfo.Result)
                {
                    // The ticket returned by the DAL, not the input object, becomes the result
                    // data.
                    lMeterLact = lactTicketReadingDAL.Create(obj);
                    lsResult = ApiResultHelper.GetResult<MeterLactTicket>(true, string.Empty, string.Empty, lMeterLact, 0, 1);
                }
                else
                {
                    lsResult = ApiResultHelper.GetResult<MeterLactTicket>(false, string.Empty, lstInterventionStatusesValidationInfo.LErrorMsg, lMeterLact, 0, 0);
                }

            }
            catch (Exception lex)
            {
                lsResult = ApiResultHelper.GetResult<MeterLactTicket>(false, lex.Message, lex, lMeterLact, 0, 0);
            }
            return lsResult;
        }


        /// <summary>
        /// Method to return list of lact meter ticket readings
        /// </summary>
        /// <param name="rctx"></param>
        /// <returns></returns>
        public OBTAROApiResult<IEnumerable<MeterLactTicket>> GetMany(RequestContext rctx)
        {
            OBTAROApiResult<IEnumerable<MeterLactTicket>> lsResult = null;
            IEnumerable<MeterLactTicket> lMeterLact = null;
            IMeter_LactTicketReadingDAL lactTicketReadingDAL = new MeterLACTTicketReadingDAL();

            try
            {
                // The request context goes to the DAL unchanged.
                lMeterLact = lactTicketReadingDAL.GetMany(rctx);
                lsResult = ApiResultHelper.GetResult<IEnumerable<MeterLactTicket>>(true, string.Empty, string.Empty, lMeterLact, 0, 0);
            }
            catch (Exception lex)
            {
                // The message argument is empty here; only the exception object is passed on.
                lsResult = ApiResultHelper.GetResult<IEnumerable<MeterLactTicket>>(false, string.Empty, lex, lMeterLact, 0, 0);
            }
            return lsResult;
        }


        /// <summary>
        /// Rejects a negative MeterID; zero passes. A null ticket skips the check, and Result is
        /// not set by this method.
        /// </summary>
        private ValidationDetailedInfo ValidateCreateInput(MeterLactTicket reqCxt)
        {
            ValidationDetailedInfo lvResInfo = new ValidationDetailedInfo();

            if (reqCxt != null)
            {
                lvResInfo.Result = true;
                List<string> lErrorMsg = new List<string>();
                // Backend validation for meter id
                if (reqCxt.MeterID < 0)
                {
                    lErrorMsg.Add(Resources.BL_InvalidMeterIdTxt);
                }

                if (lErrorMsg.Count > 0)
                {
                    lvResInfo.Result = false;
                    lvResInfo.LErrorMsg = lErrorMsg;
                }
            }
            return lvResInfo;
        }

        /// <summary>
        /// Collects every failure with the ticket's zero-based position appended, so a ticket
        /// without TicketDate at position 0 adds BL_InvalidDateTxt + "0". ReadingNumber, creator
        /// fields and deletion state are not checked. A null sequence leaves Result unset by this
        /// method.
        /// </summary>
        private ValidationDetailedInfo ValidateCreateInput(IEnumerable<MeterLactTicket> objs)
        {
            ValidationDetailedInfo lvResInfo = new ValidationDetailedInfo();

            if (objs != null)
            {
                lvResInfo.Result = true;
                List<string> lErrorMsg = new List<string>();
                int lIndex = 0;
                foreach (MeterLactTicket obj in objs)
                {

                    // Backend validation for meter id
                    if (obj.MeterID < 0)
                    {
                        lErrorMsg.Add(Resources.BL_InvalidMeterIDAtIdxTxt + lIndex.ToString());
                    }

                    if (!(obj.TicketDate.HasValue))
                    {
                        lErrorMsg.Add(Resources.BL_InvalidDateTxt + lIndex.ToString());
                    }

                    // lIndex advances for every ticket, valid or not, so message indexes match
                    // positions in the sequence.
                    lIndex++;
                }
                if (lErrorMsg.Count > 0)
                {
                    lvResInfo.Result = false;
                    lvResInfo.LErrorMsg = lErrorMsg;
                }
            }
            return lvResInfo;
        }

        /// <summary>
        /// Method to Delete LACT Ticket Reading
        /// </summary>
        /// <param name="obj">LACT Ticket Reading to Delete</param>
        /// <returns>count of records deleted</returns>
        public OBTAROApiResult<int> Delete(MeterLactTicket obj)
        {
            OBTAROApiResult<int> lsResult = null;
            int lnCount = 0;
            IMeter_LactTicketReadingDAL lactTicketReadingDAL = new MeterLACTTicketReadingDAL();
            try
            {
                // The count is whatever the DAL reports. If the DAL throws, lnCount stays 0 in the
                // failure result.
                lnCount = lactTicketReadingDAL.Delete(obj);
                lsResult = ApiResultHelper.GetResult<int>(true, string.Empty, string.Empty, lnCount, 0, 1);
            }
            catch (Exception lex)
            {
                lsResult = ApiResultHelper.GetResult<int>(false, lex.Message, lex, lnCount, 0, 0);
            }

            return lsResult;
        }

        /// <summary>
        /// Method to get the existing entity data from DB
        /// </summary>
        /// <param name="obj">Entity to check in the DB</param>
        /// <returns>API result with entity</returns>
        public OBTAROApiResult<MeterLactTicket> GetEntityFromDB(MeterLactTicket obj)
        {
            OBTAROApiResult<MeterLactTicket> lsResult = null;
            MeterLactTicket lMeterLact = null;
            IMeter_LactTicketReadingDAL lactTicketReadingDAL = new MeterLACTTicketReadingDAL();
            try
            {
                // Whatever ticket the DAL finds for the given entity is wrapped as success; only
                // an exception gives a failure.
                lMeterLact = lactTicketReadingDAL.GetEntityFromDB(obj);
                lsResult = ApiResultHelper.GetResult<MeterLactTicket>(true, string.Empty, string.Empty, lMeterLact, 0, 1);
            }
            catch (Exception lex)
            {
                lsResult = ApiResultHelper.GetResult<MeterLactTicket>(false, lex.Message, lex, lMeterLact, 0, 0);
            }
            return lsResult;
        }

        /// <summary>
        /// Method to return the previous ticket based on meter id and ticket date
        /// </summary>
        /// <param name="meterID"></param>
        /// <param name="ticketDate"></param>        
        /// <returns>API Result with meter lact ticket object</returns>
        public OBTAROApiResult<MeterLactTicket> GetPrevTicket(long meterID, DateTime ticketDate)
        {
            OBTAROApiResult<MeterLactTicket> lsResult = null;
            MeterLactTicket lMeterLactTicket = null;
            IMeter_LactTicketReadingDAL lactTicketReadingDAL = new MeterLACTTicketReadingDAL();
            try
            {
                // The lookup itself is in the DAL. This method only forwards meterID and
                // ticketDate and wraps what comes back; an exception yields a failure result
                // carrying its message.
                lMeterLactTicket = lactTicketReadingDAL.GetPreviousTicket(meterID, ticketDate);
                lsResult = ApiResultHelper.GetResult<MeterLactTicket>(true, string.Empty, string.Empty, lMeterLactTicket, 0, 1);
            }
            catch (Exception lex)
            {
                lsResult = ApiResultHelper.GetResult<MeterLactTicket>(false, lex.Message, lex, lMeterLactTicket, 0, 0);
            }
            return lsResult;
        }
    }
}
