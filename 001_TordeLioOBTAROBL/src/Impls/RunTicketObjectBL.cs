/*
 * Wraps the run-ticket data layer for callers that expect result objects instead of exceptions.
 * Each public method creates a fresh RunTicketDAL, makes one data-layer call and packs the value,
 * the validation messages or the caught exception into an OBTAROApiResult through
 * ApiResultHelper.GetResult. The two bulk writers first pass their input through NumberNewTickets
 * and then through the list form of ValidateCreateInput. They call the data layer only when that
 * validation passes, and no state is kept between calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TordeLio.OBTARO.BL.Interfaces;
using TordeLio.OBTARO.Common.Requests;
using TordeLio.OBTARO.Common.Responses;
using TordeLio.OBTARO.Common.Utils;
using TordeLio.OBTARO.Common.Validation;
using TordeLio.OBTARO.DAL.Impls;
using TordeLio.OBTARO.DAL.Interfaces;
using TordeLio.OBTARO.DataEntities;


namespace TordeLio.OBTARO.BL.Impls
{
    /// <summary>
    /// Business-layer service for run tickets. Every public method builds its own RunTicketDAL and
    /// turns any exception into a failed OBTAROApiResult instead of letting it propagate.
    /// </summary>
    public class RunTicketObjectBL : ITank_RunTicketBL
    {
        /// <summary>
        /// Renumbers, validates and bulk-updates tickets. It returns a true result only after the
        /// data layer's UpdateMany returns without throwing, and when validation fails it returns
        /// false with the per-index messages and makes no data-layer call.
        /// </summary>
        public OBTAROApiResult<bool> UpdateMany(IEnumerable<TankRunTicket> objs)
        {
            OBTAROApiResult<bool> rslt = null;
            ITank_RunTicketReadingDAL lrunTicketDAL = new RunTicketDAL();
            try
            {
                // A null objs throws here and comes back as a failed result from the catch.
                objs = NumberNewTickets(objs);

                // Only TankID is checked on the renumbered list. For example, a ticket with TankID
                // -1 at position 2 yields one message ending in 2, and nothing is written.
                ValidationDetailedInfo lInInfo = ValidateCreateInput(objs);
                if (lInInfo.Result)
                {
                    lrunTicketDAL.UpdateMany(objs);
                    rslt = ApiResultHelper.GetResult(true, string.Empty, string.Empty, true, 0, 1);
                }
                else
                {
                    rslt = ApiResultHelper.GetResult(false, string.Empty, lInInfo.LErrorMsg, false, 0, 0);
                }
            }
            catch (Exception ex)
            {
                // Any exception from renumbering, validation or the data layer ends here. Because
                // renumbering changes the objects in place, their new numbers remain on the
                // caller's tickets even when this branch is taken.
                rslt = ApiResultHelper.GetResult(false, ex.Message, ex, false, 0, 0);
            }
            return rslt;
        }

        /// <summary>
        /// Numbers the tickets at zero or below by list position, not by the count of renumbered
        /// items: reading numbers [5, 0, -1] become [5, 2, 3], and a ticket keeps any positive
        /// number it already has. This changes the caller's objects in place, so the new numbers
        /// stay on them even if validation then fails; the materialized list is returned, so
        /// validation and the data layer both see the same renumbered items.
        /// </summary>
        private static List<TankRunTicket> NumberNewTickets(IEnumerable<TankRunTicket> objs)
        {
            // Materializing first means a lazy sequence is enumerated only once here. It also
            // means the index i matches the zero-based position that ValidateCreateInput later
            // reports in its messages.
            List<TankRunTicket> lobjs = objs.ToList();
            for (int i = 0; i < lobjs.Count; i++)
            {
                if (lobjs[i].ReadingNumber <= 0)
                    lobjs[i].ReadingNumber = i + 1;
            }
            return lobjs;
        }

        /// <summary>
        /// Creates many tickets, numbering those at zero or below by list position as UpdateMany
        /// does (every reading query keeps only ReadingNumber > 0). The restore, sync and
        /// destination flags are passed straight through to the data layer.
        /// </summary>
        public OBTAROApiResult<IEnumerable<TankRunTicket>> CreateMany(IEnumerable<TankRunTicket> objs, bool isFromRestore = false, bool isFromSync = false,bool isDestinationTicket = false)
        {
            OBTAROApiResult<IEnumerable<TankRunTicket>> rslt = null;
            IEnumerable<TankRunTicket> objTickets = null;
            ITank_RunTicketReadingDAL lrunTicketDAL = new RunTicketDAL();
            try
            {
                objs = NumberNewTickets(objs);
                ValidationDetailedInfo lInInfo = ValidateCreateInput(objs);
                if (lInInfo.Result)
                {
                    // The sequence returned by the data layer, not the input, becomes the result
                    // value; objTickets stays null on every failure path.
                    objTickets = lrunTicketDAL.CreateMany(objs, isFromRestore, isFromSync,isDestinationTicket);
                    rslt = ApiResultHelper.GetResult(true, string.Empty, string.Empty, objTickets, 0, 1);
                }
                else
                {
                    // On a validation failure the data layer is never called, and the result
                    // carries the message list with a null data value.
                    rslt = ApiResultHelper.GetResult(false, string.Empty, lInInfo.LErrorMsg, objTickets, 0, 0);
                }
            }
            catch (Exception ex)
            {
                rslt = ApiResultHelper.GetResult(false, ex.Message, ex, objTickets, 0, 0);
            }
            return rslt;
        }

        /// <summary>
        /// Validates and creates a single ticket without renumbering, so its ReadingNumber reaches
        /// the data layer exactly as given.
        /// </summary>
        public OBTAROApiResult<TankRunTicket> Create(TankRunTicket obj)
        {
            OBTAROApiResult<TankRunTicket> rslt = null;
            TankRunTicket lObj = null;
            ITank_RunTicketReadingDAL lrunTicketDAL = new RunTicketDAL();
            try
            {
                // This overload checks only TankID. A null ticket skips the check and returns the
                // info as constructed, so whether it passes depends on ValidationDetailedInfo's
                // default Result.
                ValidationDetailedInfo lInInfo = ValidateCreateInput(obj);
                if (lInInfo.Result)
                {
                    lObj = lrunTicketDAL.Create(obj);
                    rslt = ApiResultHelper.GetResult(true, string.Empty, string.Empty, lObj, 0, 1);
                }
                else
                {
                    rslt = ApiResultHelper.GetResult(false, string.Empty, lInInfo.LErrorMsg, lObj, 0, 0);
                }
            }
            catch (Exception ex)
            {
                rslt = ApiResultHelper.GetResult(false, ex.Message, ex, lObj, 0, 0);
            }
            return rslt;
        }

        /// <summary>
        /// Forwards the request context straight to the data layer with no validation. Its catch,
        /// unlike the others, passes an empty message and carries only the exception.
        /// </summary>
        public OBTAROApiResult<IEnumerable<TankRunTicket>> GetMany(RequestContext rctx)
        {
            OBTAROApiResult<IEnumerable<TankRunTicket>> rslt = null;
            IEnumerable<TankRunTicket> lObjs = null;
            ITank_RunTicketReadingDAL lrunTicketDAL = new RunTicketDAL();
            try
            {
                lObjs = lrunTicketDAL.GetMany(rctx);
                rslt = ApiResultHelper.GetResult(true, string.Empty, string.Empty, lObjs, 0, 0);
            }
            catch (Exception ex)
            {
                rslt = ApiResultHelper.GetResult(false, string.Empty, ex, lObjs, 0, 0);
            }
            return rslt;
        }

        /// <summary>
        /// Single-ticket check: a negative TankID adds one message and sets Result to false, while
        /// zero and positive IDs pass.
        /// </summary>
        private ValidationDetailedInfo ValidateCreateInput(TankRunTicket reqCxt)
        {
            ValidationDetailedInfo lInInfo = new ValidationDetailedInfo();
            if (reqCxt != null)
            {
                lInInfo.Result = true;
                List<string> lerrmsg = new List<string>();
                if (reqCxt.TankID < 0)
                {
                    lerrmsg.Add(TordeLio.OBTARO.BL.Properties.Resources.BL_InvalidTankIDTxt);
                }
                if (lerrmsg.Count > 0)
                {
                    lInInfo.Result = false;
                    lInInfo.LErrorMsg = lerrmsg;
                }
            }
            return lInInfo;
        }
        /// <summary>
        /// List check used by both bulk writers. Each item with a negative TankID adds a message
        /// suffixed with its zero-based position, so TankIDs [3, -1, -5] give messages ending in 1
        /// and 2 and a false Result. A null list skips the loop and returns the info as
        /// constructed.
        /// </summary>
        private ValidationDetailedInfo ValidateCreateInput(IEnumerable<TankRunTicket> objs)
        {
            ValidationDetailedInfo lInInfo = new ValidationDetailedInfo();
            if (objs != null)
            {
                lInInfo.Result = true;
                List<string> lerrmsg = new List<string>();
                int lIdx = 0;
                foreach (TankRunTicket lobj in objs)
                {
                    if (lobj.TankID < 0)
                    {
                        lerrmsg.Add(TordeLio.OBTARO.BL.Properties.Resources.BL_InvalidTankIdIdxTxt  + lIdx.ToString());
                    }
                    lIdx++;
                }
                if (lerrmsg.Count > 0)
                {
                    lInInfo.Result = false;
                    lInInfo.LErrorMsg = lerrmsg;
                }
            }
            return lInInfo;
        }

        /// <summary>
        /// The data layer's integer return for the delete becomes the data value. If an exception
        /// is caught it stays 0 and the result is marked failed.
        /// </summary>
        public OBTAROApiResult<int> Delete(TankRunTicket obj)
        {
            OBTAROApiResult<int> rslt = null;
            int releasedObjs = 0;
            ITank_RunTicketReadingDAL lrunTicketDAL = new RunTicketDAL();
            try
            {
                releasedObjs = lrunTicketDAL.Delete(obj);
                rslt = ApiResultHelper.GetResult(true, string.Empty, string.Empty, releasedObjs, 0, 1);
            }
            catch (Exception ex)
            {
                rslt = ApiResultHelper.GetResult(false, ex.Message, ex, releasedObjs, 0, 0);
            }
            return rslt;
        }

        /// <summary>
        /// Looks up the stored counterpart of the given ticket through the data layer; a caught
        /// exception gives a failed result with a null value.
        /// </summary>
        public OBTAROApiResult<TankRunTicket> GetEntityFromDB(TankRunTicket obj)
        {
            OBTAROApiResult<TankRunTicket> rslt = null;
            TankRunTicket lObj = null;
            ITank_RunTicketReadingDAL lrunTicketDAL = new RunTicketDAL();
            try
            {
                lObj = lrunTicketDAL.GetEntityFromDB(obj);
                rslt = ApiResultHelper.GetResult(true, string.Empty, string.Empty, lObj, 0, 1);
            }
            catch (Exception ex)
            {
                rslt = ApiResultHelper.GetResult(false, ex.Message, ex, lObj, 0, 0);
            }
            return rslt;
        }

        /// <summary>
        /// Passes the tank, the date and the oil-ticket flag to GetPreviousOnSeal and returns its
        /// string as the data value, which is null when an exception is caught.
        /// </summary>
        public OBTAROApiResult<string> GetPrevOnSeal(long tankID, DateTime ticketDate,bool isOilTicket)
        {
            OBTAROApiResult<string> rslt = null;
            string lObj = null;
            ITank_RunTicketReadingDAL lrunTicketDAL = new RunTicketDAL();
            try
            {
                lObj = lrunTicketDAL.GetPreviousOnSeal(tankID, ticketDate, isOilTicket);
                rslt = ApiResultHelper.GetResult(true, string.Empty, string.Empty, lObj, 0, 1);
            }
            catch (Exception ex)
            {
                rslt = ApiResultHelper.GetResult(false, ex.Message, ex, lObj, 0, 0);
            }
            return rslt;
        }

        /// <summary>
        /// Same shape as GetPrevOnSeal, but returns the whole previous ticket from
        /// GetPreviousTicket.
        /// </summary>
        public OBTAROApiResult<TankRunTicket> GetPrevTicket(long tankID, DateTime ticketDate, bool isOilTicket)
        {
            OBTAROApiResult<TankRunTicket> rslt = null;
            TankRunTicket lObj = null;
            ITank_RunTicketReadingDAL lrunTicketDAL = new RunTicketDAL();
            try
            {
                lObj = lrunTicketDAL.GetPreviousTicket(tankID, ticketDate, isOilTicket);
                rslt = ApiResultHelper.GetResult(true, string.Empty, string.Empty, lObj, 0, 1);
            }
            catch (Exception ex)
            {
                rslt = ApiResultHelper.GetResult(false, ex.Message, ex, lObj, 0, 0);
            }
            return rslt;
        }
    }
}
