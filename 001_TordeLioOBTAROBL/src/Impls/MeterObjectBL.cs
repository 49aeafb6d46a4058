/*
 * Create and CreateMany both run a private ValidateCreateInput overload first and call
 * MeterObjectDAL only when it reports Result as true; the single overload lists each failed check,
 * while the collection overload reports one message per offending element tagged with its
 * position. Validation failures return the error list in place of the DAL value, and exceptions
 * from validation or the DAL are caught and returned with their message. A new DAL instance is
 * built per call and the class has no fields.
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
    /// <summary>
    /// Validates meters before handing them to MeterObjectDAL. Validation errors and exceptions are
    /// both reported inside the OBTAROApiResult, never thrown.
    /// </summary>
    public class MeterObjectBL : IMeter_MeterReadingBL
    {
        public OBTAROApiResult<IEnumerable<Meter>> CreateMany(IEnumerable<Meter> objs)
        {
            OBTAROApiResult<IEnumerable<Meter>> rslt = null;
            IEnumerable<Meter> objsCreated = null;
            IMeter_MeterReadingDAL meterPointDAL = new MeterObjectDAL();
            try
            {
                // Validation runs inside the try, so a null element in objs, whose MeterID access
                // throws NullReferenceException, ends in the catch rather than escaping.
                var ValidationInfo = ValidateCreateInput(objs);

                if (ValidationInfo.Result)
                {
                    // objs is enumerated once by validation and again by the DAL, so it must
                    // produce the same items both times.
                    objsCreated = meterPointDAL.CreateMany(objs);
                    rslt = ApiResultHelper.GetResult(true
                                                     , string.Empty
                                                     , string.Empty
                                                     , objsCreated
                                                     , 0
                                                     , 1);
                }
                else
                {
                    // The error list from validation goes in the position that holds string.Empty
                    // on success, and objsCreated is still null because the DAL was not called.
                    rslt = ApiResultHelper.GetResult(true
                                                     , string.Empty
                                                     , ValidationInfo.LErrorMsg
                                                     , objsCreated
                                                     , 0
                                                     , 0);

                }

            }
            catch (Exception ex)
            {
                rslt = ApiResultHelper.GetResult(false
                                                 , ex.Message
                                                 , ex
                                                 , objsCreated
                                                 , 0
                                                 , 0);
            }

            return rslt;
        }


        public OBTAROApiResult<Meter> Create(Meter obj)
        {
            OBTAROApiResult<Meter> rslt = null;
            Meter objsCreated = null;
            IMeter_MeterReadingDAL meterPointDAL = new MeterObjectDAL();
            try
            {
                var ValidationInfo = ValidateCreateInput(obj);

                if (ValidationInfo.Result)
                {
                    objsCreated = meterPointDAL.Create(obj);
                    rslt = ApiResultHelper.GetResult(true
                                                     , string.Empty
                                                     , string.Empty
                                                     , objsCreated
                                                     , 0
                                                     , 1);

                }
                else
                {
                    rslt = ApiResultHelper.GetResult(true
                                                     , string.Empty
                                                     , ValidationInfo.LErrorMsg
                                                     , objsCreated
                                                     , 0
                                                     , 0);
                }

            }
            catch (Exception ex)
            {
                rslt = ApiResultHelper.GetResult(false
                                                 , ex.Message
                                                 , ex
                                                 , objsCreated
                                                 , 0
                                                 , 0);
            }

            return rslt;
        }

        private ValidationDetailedInfo ValidateCreateInput(Meter reqCxt)
        {
            ValidationDetailedInfo rslt = new ValidationDetailedInfo();

            // A null meter skips every check, so Result keeps the value the new
            // ValidationDetailedInfo starts with and LErrorMsg is left unset.
            if (reqCxt != null)
            {
                rslt.Result = true;
                List<string> errorList = new List<string>();

                // Zero is accepted and only null or negative IDs fail: MeterID 0 passes, MeterID
                // -1 adds the resource message.
                if ((reqCxt.MeterID == null) || (reqCxt.MeterID < 0))
                {
                    errorList.Add(Properties.Resources.BL_InvalidMeterIdTxt);
                }

                if ((reqCxt.MeterTypeID == null) || (reqCxt.MeterTypeID < 0))
                {
                    errorList.Add("Invalid/Missing MeterTypeID");
                }


                // Result is switched to false only when at least one check failed, so an empty
                // list means the meter is valid.
                if (errorList.Count > 0)
                {
                    rslt.Result = false;
                    rslt.LErrorMsg = errorList;
                }
            }

            return rslt;
        }

        private ValidationDetailedInfo ValidateCreateInput(IEnumerable<Meter> objs)
        {
            ValidationDetailedInfo rslt = new ValidationDetailedInfo();

            // A null collection is not enumerated and gets no messages; an empty one sets Result
            // true with no errors.
            if (objs != null)
            {
                rslt.Result = true;
                List<string> errorList = new List<string>();
                int i = 0;
                foreach (var reqCxt in objs)
                {
                    // All four conditions share one message per element, so the caller learns
                    // which item is bad but not which field.
                    if ((reqCxt.MeterID == null) || (reqCxt.MeterID < 0) || (reqCxt.MeterTypeID == null) || (reqCxt.MeterTypeID < 0))
                    {
                        // The index is appended to the resource text; with three meters where only
                        // the third has MeterTypeID -2, the list holds one entry ending in 2.
                        errorList.Add(Properties.Resources.BL_InvalidWellObjTypeIdIdxTxt + i.ToString());
                    }

                    // i advances for every element, valid or not, so it always equals the
                    // element's zero-based position.
                    i++;
                }


                if (errorList.Count > 0)
                {
                    rslt.LErrorMsg = errorList;
                    rslt.Result = false;
                }
            }

            return rslt;
        }

    }
}
