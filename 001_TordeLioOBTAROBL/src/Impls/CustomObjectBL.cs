/*
 * Business-layer wrapper over the custom-reading data layer. Each public method creates its own
 * CustomReadingObjectDAL, calls one data-layer method and wraps the outcome, or any caught
 * exception, in an OBTAROApiResult via ApiResultHelper.GetResult. Before a batch is written,
 * UpdateMany and CreateMany fill in missing reading numbers by changing the passed reading
 * objects. They then run the batch validator and reach the data layer only if it passes.
 * CreateMany numbers per calendar day, continuing after the readings already stored for the first
 * reading's stop, stop object, object type and reading entity, so it reads from the data layer
 * before writing. Create validates a single reading, and the remaining methods pass straight
 * through.
 */
using TordeLio.OBTARO.BL.Interfaces;
using TordeLio.OBTARO.BL.Properties;
using TordeLio.OBTARO.Common.Requests;
using TordeLio.OBTARO.Common.Responses;
using TordeLio.OBTARO.Common.Utils;
using TordeLio.OBTARO.Common.Validation;
using TordeLio.OBTARO.DAL.Impls;
using TordeLio.OBTARO.DAL.Interfaces;
using TordeLio.OBTARO.DataEntities;
using System;
using System.Collections.Generic;
using System.Linq;

namespace TordeLio.OBTARO.BL.Impls
{
    /// <summary>
    ///   <para>Represents the CustomObjectBL class.</para>
    /// </summary>
    public class CustomObjectBL : ICustomReadingsManagementBL
    {

        /// <summary>
        /// Numbers are given only to readings whose ReadingNumber is &lt;= 0, walking them in the
        /// caller's order; unlike CreateMany, there is no null test and no grouping by date.
        /// Example: numbers [0, 0, 1] become [2, 3, 1]. Counter 1 is held by the third reading, so
        /// the first reading skips to 2; counter then moves to 3, which the second reading takes.
        /// </summary>
        public OBTAROApiResult<bool> UpdateMany(IEnumerable<CustomReading> objs)
        {
            OBTAROApiResult<bool> LResult = null;
            ICustomReadingsManagementDAL LCustomObjectDAL = new CustomReadingObjectDAL();
            try
            {
                int counter = 1;
                List<CustomReading> objCustReadingsRn = new List<CustomReading>();
                if (objs.Where(x => x.ReadingNumber <= 0).ToList().Count > 0)
                {

                    foreach (CustomReading obj in objs)
                    {
                        if (obj.ReadingNumber <= 0)
                        {
                            while (objs.Any(x => x.ReadingNumber == counter)) counter++;
                            // This changes the caller's reading object itself, since CustomReading
                            // is modified through the foreach variable and so must be a reference
                            // type.
                            obj.ReadingNumber = counter;
                        }
                        objCustReadingsRn.Add(obj);
                        // The counter advances for every reading, numbered or not, so assigned
                        // numbers follow positions, moved past numbers already present.
                        counter++;
                    }
                    // From here objs is the built list, so validation and the update both see the
                    // numbered readings in the same order.
                    objs = objCustReadingsRn.AsEnumerable<CustomReading>();
                }

                ValidationDetailedInfo validationResult = ValidateCreateInput(objs);
                if (validationResult.Result)
                {
                    // The data layer's return value is ignored; success is reported as true
                    // whenever UpdateMany completes without throwing.
                    LCustomObjectDAL.UpdateMany(objs);

                    LResult = ApiResultHelper.GetResult<bool>(true, string.Empty, string.Empty, true, 0, 1);

                }
                else
                {
                    LResult = ApiResultHelper.GetResult<bool>(false, string.Empty, validationResult.LErrorMsg, false, 0, 0);
                }
            }
            catch (Exception e)
            {
                LResult = ApiResultHelper.GetResult<bool>(false, e.Message, e, false, 0, 0);
            }

            return LResult;
        }

        #region Public Methods
        /// <summary>
        /// isFromRestore and isFromSync are passed straight to the data layer. Numbering runs only
        /// when at least one reading has a missing or non-positive number. The lookup context is
        /// taken from the first reading alone, so the whole batch is treated as belonging to that
        /// reading's stop, stop object, object type and reading entity.
        /// </summary>
        public OBTAROApiResult<IEnumerable<CustomReading>> CreateMany(IEnumerable<CustomReading> objs, bool isFromRestore = false, bool isFromSync = false)
        {
            OBTAROApiResult<IEnumerable<CustomReading>> LResult = null;
            IEnumerable<CustomReading> LObj = null;
            ICustomReadingsManagementDAL LCustomObjectDAL = new CustomReadingObjectDAL();
            try
            {
                int counter = 1;
                DateTime currentDate = DateTime.MinValue;
                List<CustomReading> objCustReadingsRn = new List<CustomReading>();
                if (objs.Where(x => x.ReadingNumber <= 0 || x.ReadingNumber == null).ToList().Count > 0)
                {
                    var customReading = new RequestContext()
                    {
                        ReadingTypeID = (objs.FirstOrDefault().ReadingEntityID),
                        StopID = (objs.FirstOrDefault().StopID),
                        StopObjectID = (objs.FirstOrDefault().StopObjectID),
                        StopObjectTypeID = (objs.FirstOrDefault().ObjectTypeID),
                    };

                    // get holds the stored readings for that context; on each day, numbering
                    // starts after the count of stored readings with the same date.
                    var get = LCustomObjectDAL.GetMany(customReading);

                    // Readings are visited in ReadingDate order and added to the list in that
                    // order, so the batch passed to validation and the data layer is date-sorted
                    // rather than in the caller's order. Example: with two stored readings on day
                    // D and batch readings A (unnumbered, 08:00), B (number 3, 09:00) and C
                    // (unnumbered, 10:00), counter resets to 3. A skips 3 because B holds it and
                    // gets 4, B moves counter on to 6, and C gets 6.
                    foreach (CustomReading obj in objs.OrderBy(x => x.ReadingDate))
                    {
                        // currentDate starts at DateTime.MinValue, so the first reading triggers a
                        // reset unless its own date falls on that minimum day, in which case
                        // counter stays at 1.
                        if (DateTime.Compare(currentDate, obj.ReadingDate.Date) != 0)
                        {
                            currentDate = obj.ReadingDate.Date;
                            counter = ((get.Where(x => x.ReadingDate.Date.Equals(currentDate))).Count()) + 1;
                        }
                        // For an unnumbered reading, the skip loop below moves counter past any
                        // number that another batch reading on the same day already holds.
                        if ((obj.ReadingNumber <= 0) || (obj.ReadingNumber == null))
                        {
                            while (objs.Any(x => x.ReadingDate.Date == currentDate && x.ReadingNumber == counter)) counter++;
                            obj.ReadingNumber = counter;
                        }
                        objCustReadingsRn.Add(obj);
                        counter++;
                    }
                    objs = objCustReadingsRn.AsEnumerable<CustomReading>();
                }

                // Row indexes in the validator's messages count positions in this possibly
                // date-sorted sequence, not in the caller's original order.
                ValidationDetailedInfo validationResult = ValidateCreateInput(objs);
                if (validationResult.Result)
                {
                    LObj = LCustomObjectDAL.CreateMany(objs, isFromRestore, isFromSync);
                    LResult = ApiResultHelper.GetResult<IEnumerable<CustomReading>>(true, string.Empty, string.Empty, LObj, 0, 1);

                }
                else
                {
                    LResult = ApiResultHelper.GetResult<IEnumerable<CustomReading>>(false, string.Empty, validationResult.LErrorMsg, LObj, 0, 0);
                }
            }
            catch (Exception e)
            {
                LResult = ApiResultHelper.GetResult<IEnumerable<CustomReading>>(false, e.Message, e, LObj, 0, 0);
            }

            return LResult;
        }

        /// <summary>
        ///   <para>Executes   create operation.</para>
        /// </summary>
        /// <returns>
        ///   The API result holding the created custom reading.
        /// </returns>
        /// <param name="obj">The CustomReading instance.</param>
        public OBTAROApiResult<CustomReading> Create(CustomReading obj)
        {
            OBTAROApiResult<CustomReading> LResult = null;
            CustomReading LObj = null;
            ICustomReadingsManagementDAL LCustomObjectDAL = new CustomReadingObjectDAL();
            try
            {
                // Validation needs a present, non-negative StopID and a non-negative StopObjectID;
                // no reading number is assigned on this path.
                ValidationDetailedInfo validationResult = ValidateCreateInput(obj);
                if (validationResult.Result)
                {
                    LObj = LCustomObjectDAL.Create(obj);
                    LResult = ApiResultHelper.GetResult<CustomReading>(true, string.Empty, string.Empty, LObj, 0, 1);
                }
                else
                {
                    LResult = ApiResultHelper.GetResult<CustomReading>(false, string.Empty, validationResult.LErrorMsg, LObj, 0, 0);
                }
            }
            catch (Exception e)
            {
                LResult = ApiResultHelper.GetResult<CustomReading>(false, e.Message, e, LObj, 0, 0);
            }

            return LResult;
        }

        /// <summary>
        ///   <para>Executes   GetMany operation.</para>
        /// </summary>
        /// <returns>
        ///   The API result holding the matching custom readings.
        /// </returns>
        /// <param name="rctx">The RequestContext instance.</param>
        public OBTAROApiResult<IEnumerable<CustomReading>> GetMany(RequestContext rctx)
        {
            OBTAROApiResult<IEnumerable<CustomReading>> LResult = null;
            IEnumerable<CustomReading> LObjs = null;
            ICustomReadingsManagementDAL LCustomObjectDAL = new CustomReadingObjectDAL();
            try
            {
                // On failure, the message argument stays empty and only the exception is passed,
                // unlike the create paths.
                LObjs = LCustomObjectDAL.GetMany(rctx);
                LResult = ApiResultHelper.GetResult<IEnumerable<CustomReading>>(true, string.Empty, string.Empty, LObjs, 0, 0);
            }
            catch (Exception e)
            {
                LResult = ApiResultHelper.GetResult<IEnumerable<CustomReading>>(false, string.Empty, e, LObjs, 0, 0);
            }

            return LResult;
        }


        public OBTAROApiResult<IEnumerable<CustomReading>> GetAll()
        {
            OBTAROApiResult<IEnumerable<CustomReading>> LResult = null;
            IEnumerable<CustomReading> LObjs = null;
            ICustomReadingsManagementDAL LCustomObjectDAL = new CustomReadingObjectDAL();
            try
            {
                // Same pass-through shape as GetMany, but with no filter context.
                LObjs = LCustomObjectDAL.GetAll();
                LResult = ApiResultHelper.GetResult<IEnumerable<CustomReading>>(true, string.Empty, string.Empty, LObjs, 0, 0);
            }
            catch (Exception e)
            {
                LResult = ApiResultHelper.GetResult<IEnumerable<CustomReading>>(false, string.Empty, e, LObjs, 0, 0);
            }

            return LResult;
        }

        public OBTAROApiResult<IEnumerable<CustomReading>> GetAllWellReadings()
        {
            OBTAROApiResult<IEnumerable<CustomReading>> LResult = null;
            IEnumerable<CustomReading> LObjs = null;
            ICustomReadingsManagementDAL LCustomObjectDAL = new CustomReadingObjectDAL();
            try
            {
                // Delegates to the data layer's GetAllWellReadings, which decides which readings
                // are included.
                LObjs = LCustomObjectDAL.GetAllWellReadings();
                LResult = ApiResultHelper.GetResult<IEnumerable<CustomReading>>(true, string.Empty, string.Empty, LObjs, 0, 0);
            }
            catch (Exception e)
            {
                LResult = ApiResultHelper.GetResult<IEnumerable<CustomReading>>(false, string.Empty, e, LObjs, 0, 0);
            }

            return LResult;
        }

        #endregion Public Methods

        #region Private Methods

        /// <summary>
        /// Result stays as constructed when reqCxt is null. Otherwise a StopID of 0 passes while a
        /// null or negative one fails, and StopObjectID is only checked for being negative.
        /// </summary>
        private ValidationDetailedInfo ValidateCreateInput(CustomReading reqCxt)
        {
            ValidationDetailedInfo LResult = new ValidationDetailedInfo();
            if (reqCxt != null)
            {
                LResult.Result = true;
                List<string> lstError = new List<string>();
                if (reqCxt.StopID == null || reqCxt.StopID < 0)
                    lstError.Add("Invalid/Missing Stop ID");
                if (reqCxt.StopObjectID < 0)
                    lstError.Add("Invalid/Missing StopObject ID");
                if (lstError.Count > 0)
                    LResult.Result = false;
               
            }
            return LResult;
        }

        /// <summary>
        /// Each reading is checked for a negative ObjectTypeID or ReadingEntityID, with the
        /// zero-based row index appended to each message; an empty batch passes.
        /// </summary>
        private ValidationDetailedInfo ValidateCreateInput(IEnumerable<CustomReading> objs)
        {
            ValidationDetailedInfo LResult = new ValidationDetailedInfo();
            if (objs != null)
            {
                LResult.Result = true;
                List<string> lstError = new List<string>();
                int rowIndex = 0;
                    foreach (var x in objs)
                    {
                        if (x.ObjectTypeID < 0)
                            lstError.Add(Resources.BL_InvalidObjTypeTxt + rowIndex.ToString());
                        if (x.ReadingEntityID < 0)
                            lstError.Add(Resources.BL_InvalidRdngEntityTxt + rowIndex.ToString()); 
                        rowIndex++;
                }
                if (lstError.Count > 0)
                {
                    LResult.Result = false;
                    LResult.LErrorMsg = lstError;
                }
            }
            return LResult;
        }

        /// <summary>
        /// LObj starts at 1, so if Clear throws, the failed result carries 1 rather than a value
        /// from the data layer; on success it holds whatever Clear returns.
        /// </summary>
        public OBTAROApiResult<int> ClearCustReadings(CustomReading obj)
        {
            OBTAROApiResult<int> LResult = null;
            int LObj = 1;
            ICustomReadingsManagementDAL LCustomObjectDAL = new CustomReadingObjectDAL();
            try
            {
                LObj = LCustomObjectDAL.Clear(obj);
                LResult = ApiResultHelper.GetResult<int>(true, string.Empty, string.Empty, LObj, 0, 1);
            }
            catch (Exception e)
            {
                LResult = ApiResultHelper.GetResult<int>(false, e.Message, e, LObj, 0, 0);
            }

            return LResult;
        }

        /// <summary>
        /// Forwards the reading to GetEntityFromDB without validation; a null returned by the data
        /// layer still yields a successful result.
        /// </summary>
        public OBTAROApiResult<CustomReading> GetEntityFromDB(CustomReading objs)
        {
            OBTAROApiResult<CustomReading> LResult = null;
            CustomReading LObj = null;
            ICustomReadingsManagementDAL LCustomObjectDAL = new CustomReadingObjectDAL();
            try
            {
                LObj = LCustomObjectDAL.GetEntityFromDB(objs);
                LResult = ApiResultHelper.GetResult<CustomReading>(true, string.Empty, string.Empty, LObj, 0, 1);
            }
            catch (Exception e)
            {
                LResult = ApiResultHelper.GetResult<CustomReading>(false, e.Message, e, LObj, 0, 0);
            }

            return LResult;
        }

        /// <summary>
        /// On success, the last GetResult argument is the number of readings passed in, counted by
        /// enumerating objs again after the data-layer call, while the value is the data layer's
        /// own return.
        /// </summary>
        public OBTAROApiResult<int> Delete(IEnumerable<CustomReading> objs)
        {
            OBTAROApiResult<int> LResult = null;
            int LObj = 0;
            ICustomReadingsManagementDAL LCustomObjectDAL = new CustomReadingObjectDAL();
            try
            {
                LObj = LCustomObjectDAL.Delete(objs);
                LResult = ApiResultHelper.GetResult<int>(true, string.Empty, string.Empty, LObj, 0, objs.Count());
            }
            catch (Exception e)
            {
                LResult = ApiResultHelper.GetResult<int>(false, e.Message, e, LObj, 0, 0);
            }

            return LResult;
        }

        /// <summary>
        /// Forwards the object, type, date and reading entity unchanged; the data layer decides
        /// which earlier reading is returned.
        /// </summary>
        public OBTAROApiResult<CustomReading> GetPreviousReading(long objectID, long objectTypeID, DateTime curreventDate, long readingEntityID)
        {
            OBTAROApiResult<CustomReading> LResult = null;
            CustomReading LObj = null;
            ICustomReadingsManagementDAL LCustomObjectDAL = new CustomReadingObjectDAL();
            try
            {
                LObj = LCustomObjectDAL.GetPreviousReading(objectID, objectTypeID, curreventDate, readingEntityID);
                LResult = ApiResultHelper.GetResult<CustomReading>(true, string.Empty, string.Empty, LObj, 0, 1);
            }
            catch (Exception e)
            {
                LResult = ApiResultHelper.GetResult<CustomReading>(false, e.Message, e, LObj, 0, 0);
            }

            return LResult;
        }
        #endregion Private Methods
    }
}
