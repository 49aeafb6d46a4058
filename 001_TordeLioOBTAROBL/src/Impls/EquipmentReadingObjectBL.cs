using System;
using System.Collections.Generic;
using System.Linq;
using TordeLio.OBTARO.BL.Interfaces;
using TordeLio.OBTARO.Common.Requests;
using TordeLio.OBTARO.Common.Responses;
using TordeLio.OBTARO.Common.Utils;
using TordeLio.OBTARO.Common.Validation;
using TordeLio.OBTARO.DataEntities;
using TordeLio.OBTARO.DAL.Impls;
using TordeLio.OBTARO.DAL.Interfaces;
using System.Data;


namespace TordeLio.OBTARO.BL.Impls
{
    /// <summary>
    /// Business layer for equipment readings: fills in missing reading numbers, checks equipment
    /// IDs, then calls the DAL.
    /// </summary>
    public class EquipmentReadingObjectBL : IEquipmentReadingBL
    {
        /// <summary>
        /// Update multiple 
        /// </summary>
        /// <param name="objs">The objects.</param>
        /// <returns></returns>
        public OBTAROApiResult<bool> UpdateMany(IEnumerable<EquipmentReading> objs)
        {
            OBTAROApiResult<bool> objApiResult = null;
            

            //Create an instance of the DAL Class
            IEquipmentReadingManagementDAL equipmentReadingDAL = new EquipmentReadingObjectDAL();

            try
            {
                // The counter rises for every reading, numbered or not, so a gap-filled reading
                // gets its position in the input: for readings numbered 0, 5, 0 the result is 1,
                // 5, 3.
                int ixx = 1;
                //Assign reading numbers to readings that have none
                List<EquipmentReading> lobjsTemp = new List<EquipmentReading>();
                // Numbering runs only when at least one reading has a number of zero or less;
                // otherwise the input goes through untouched.
                if (objs.Where(x => x.ReadingNumber <= 0).ToList().Count > 0)
                {
                    foreach (EquipmentReading obj in objs)
                    {
                        if (obj.ReadingNumber <= 0)
                        {
                            // This changes the caller's objects in place, not copies of them.
                            while (objs.Any(x => x.ReadingNumber == ixx)) ixx++;
                            obj.ReadingNumber = ixx;
                        }

                        lobjsTemp.Add(obj);

                        ixx++;
                    }

                    // The list was filled once, so the DAL and the validator see the same objects
                    // and a lazy input is not enumerated again.
                    objs = lobjsTemp.AsEnumerable();
                }

                //Check the validity of the input
                ValidationDetailedInfo objValidationResult = ValidateCreateInput(objs);
                //If the Validation is true, call to the CRUD Method to update the records
                if (objValidationResult.Result)
                {
                    equipmentReadingDAL.UpdateMany(objs);
                    objApiResult = ApiResultHelper.GetResult<bool>(true, string.Empty, string.Empty, true, 0, 1);
                }
                else
                {
                    objApiResult = ApiResultHelper.GetResult<bool>(false, string.Empty, objValidationResult.LErrorMsg, false, 0, 0);
                }
            }
            catch (Exception ex)
            {
                objApiResult = ApiResultHelper.GetResult<bool>(false, ex.Message, ex, false, 0, 0);
            }

            return objApiResult;
			
        }

        /// <summary>
        /// Creates many objects.
        /// </summary>
        /// <param name="objs">The objects.</param>
        /// <returns></returns>
        public OBTAROApiResult<IEnumerable<EquipmentReading>> CreateMany(IEnumerable<EquipmentReading> objs, bool isFromRestore = false, bool isFromSync = false)
        {
            OBTAROApiResult<IEnumerable<EquipmentReading>> objApiResult = null;
            IEnumerable<EquipmentReading> lobjs = null;

            //Create an instance of the DAL Class
            IEquipmentReadingManagementDAL equipmentReadingDAL = new EquipmentReadingObjectDAL();

            try
            {
                int ixx = 1;
                // MinValue never equals a real reading date, so the first reading always starts a
                // new day.
                DateTime currentDate = DateTime.MinValue;

                //Assign reading numbers per day to readings that have none
                List<EquipmentReading> lobjsTemp = new List<EquipmentReading>();
                if (objs.Where(x => x.ReadingNumber <= 0).ToList().Count > 0)
                {
                    // Existing readings are looked up by the first reading's EquipmentID, so
                    // numbering assumes every reading in the batch shares that ID.
                    RequestContext nReqCtx = new RequestContext();
                    // FirstOrDefault cannot return null here, because the Where check above found
                    // at least one reading.
                    nReqCtx.StopObjectID = objs.FirstOrDefault().EquipmentID;
                    IEnumerable<EquipmentReading> lReadingObj = equipmentReadingDAL.GetMany(nReqCtx);

                    
                    // Readings are grouped by day through date order, so each day's numbers run on
                    // without a break.
                    foreach (EquipmentReading obj in objs.OrderBy(x => x.ReadingDate))
                    {
                        if (DateTime.Compare(currentDate, obj.ReadingDate.Date) != 0)
                        {
                            currentDate = obj.ReadingDate.Date;
                            // Numbering for a day continues after readings already stored: with 2
                            // on that day, new ones get 3, 4 and so on.
                            ixx = lReadingObj.Where(x => x.ReadingDate.Date.Equals(currentDate)).Count() + 1;
                        }

                        // A reading that already has a number keeps it but still moves the counter
                        // on, so the next gap-filled one skips that slot.
                        if (obj.ReadingNumber <= 0)
                        {
                            while (objs.Any(x => x.ReadingDate.Date.Equals(currentDate) && x.ReadingNumber == ixx)) ixx++;
                            obj.ReadingNumber = ixx;
                        }

                        lobjsTemp.Add(obj);

                        ixx++;
                    }

                    // Readings now come out in date order, not the caller's order.
                    objs = lobjsTemp.AsEnumerable();
                }


                //Check the validity of the input
                ValidationDetailedInfo objValidationResult = ValidateCreateInput(objs);
                //If the Validation is true, call to the CRUD Method to create a new record
                if (objValidationResult.Result)
                {
                    // The restore and sync flags go to the DAL as given.
                    lobjs = equipmentReadingDAL.CreateMany(objs, isFromRestore, isFromSync);
                    objApiResult = ApiResultHelper.GetResult<IEnumerable<EquipmentReading>>(true, string.Empty, string.Empty, lobjs, 0, 1);
                }
                else
                {
                    objApiResult = ApiResultHelper.GetResult<IEnumerable<EquipmentReading>>(false, string.Empty, objValidationResult.LErrorMsg, lobjs, 0, 0);
                }
            }
            catch (Exception ex)
            {
                objApiResult = ApiResultHelper.GetResult<IEnumerable<EquipmentReading>>(false, ex.Message, ex, lobjs, 0, 0);

            }

            return objApiResult; 
			
        }

        /// <summary>
        /// Creates a new object of type EquipmentReading.
        /// </summary>
        /// <param name="obj">The EquipmentReading class instance.</param>
        /// <returns>Returns the result with the EquipmentReading class.</returns>
        public OBTAROApiResult<EquipmentReading> Create(EquipmentReading obj)
        {
            OBTAROApiResult<EquipmentReading> objApiResult = null;
            EquipmentReading lobj = null;
            
            //Create an instance of the DAL Class
            IEquipmentReadingManagementDAL equipmentReadingDAL = new EquipmentReadingObjectDAL();

            try
            {
                //Check the validity of the input
                ValidationDetailedInfo objValidationResult = ValidateCreateInput(obj);
                //If the Validation is true, call to the CRUD Method to create a new record
                if (objValidationResult.Result)
                {
                    lobj = equipmentReadingDAL.Create(obj);                    
                    objApiResult = ApiResultHelper.GetResult<EquipmentReading>(true, string.Empty, string.Empty, lobj, 0, 1);
                }
                else
                {
                    // A failed check passes false here.
                    objApiResult = ApiResultHelper.GetResult<EquipmentReading>(false, string.Empty, objValidationResult.LErrorMsg, lobj, 0, 0);
                }
            }
            catch (Exception ex)
            {
                objApiResult = ApiResultHelper.GetResult<EquipmentReading>(false, ex.Message, ex, lobj, 0, 0);

            }

            return objApiResult;
        }

        /// <summary>
        /// Gets all EquipmentReading belonging to the RequestContext class.
        /// </summary>
        /// <param name="rctx">The RequestContext class instance.</param>
        /// <returns>Returns the EquipmentReadings.</returns>
        public OBTAROApiResult<IEnumerable<EquipmentReading>> GetMany(RequestContext rctx)
        {
            OBTAROApiResult<IEnumerable<EquipmentReading>> objApiResult = null;
            IEnumerable<EquipmentReading> lobjs = null;

            //Create an instance of the DAL Class
            IEquipmentReadingManagementDAL equipmentReadingDAL = new EquipmentReadingObjectDAL();

            try
            {
                lobjs = equipmentReadingDAL.GetMany(rctx);
                objApiResult = ApiResultHelper.GetResult<IEnumerable<EquipmentReading>>(true, string.Empty, string.Empty, lobjs, 0, 0);
            }
            catch (Exception ex)
            {
                objApiResult = ApiResultHelper.GetResult<IEnumerable<EquipmentReading>>(false, string.Empty, ex, lobjs, 0, 0);
            }
            return objApiResult;
        }

        /// <summary>
        /// Gets all.
        /// </summary>
        /// <returns>Returns the EquipmentReadings.</returns>
        public OBTAROApiResult<IEnumerable<EquipmentReading>> GetAll()
        {
            OBTAROApiResult<IEnumerable<EquipmentReading>> objApiResult = null;
            IEnumerable<EquipmentReading> lobjs = null;

            //Create an instance of the DAL Class
            IEquipmentReadingManagementDAL equipmentReadingDAL = new EquipmentReadingObjectDAL();

            try
            {
                lobjs = equipmentReadingDAL.GetAll();
                objApiResult = ApiResultHelper.GetResult<IEnumerable<EquipmentReading>>(true, string.Empty, string.Empty, lobjs, 0, 0);
            }
            catch (Exception ex)
            {
                objApiResult = ApiResultHelper.GetResult<IEnumerable<EquipmentReading>>(false, string.Empty, ex, lobjs, 0, 0);
            }
            return objApiResult;
        }


        #region Private Methods
        /// <summary>
        /// Does the validation for single EquipmentReading class.
        /// </summary>
        /// <param name="reqCxt">The post req CXT.</param>
        /// <returns>Returns the validation detailed info.</returns>
        private ValidationDetailedInfo ValidateCreateInput(EquipmentReading reqCxt)
        {
            ValidationDetailedInfo objValidationInfo = new ValidationDetailedInfo();
            if (null != reqCxt)
            {
                objValidationInfo.Result = true;
                List<string> lErrorMsg = new List<string>();
                // Only negative IDs are rejected here; a null one, if the type allows it, is
                // compared as false and passes.
                if (reqCxt.EquipmentID < 0)
                {
                    lErrorMsg.Add(Properties.Resources.BL_InvalidEquipmentIdTxt);
                }



                // Only Result is set; the message list is not attached.
                if (lErrorMsg.Count > 0)
                {
                    objValidationInfo.Result = false;
                }
            }

            return objValidationInfo;
        }

        /// <summary>
        /// Does the validation for multiple EquipmentReading class.
        /// </summary>
        /// <param name="objs">The objects.</param>
        /// <returns>Returns the validation detailed info.</returns>
        private ValidationDetailedInfo ValidateCreateInput(IEnumerable<EquipmentReading> objs)
        {
            ValidationDetailedInfo objValidationInfo = new ValidationDetailedInfo();
            if (null != objs)
            {
                objValidationInfo.Result = true;
                List<string> lErrorMsg = new List<string>();
                int i = 0;
                foreach (EquipmentReading obj in objs)
                {
                    if (obj.EquipmentID < 0)
                    {
                        // The error is tagged with the item's zero-based position.
                        lErrorMsg.Add(Properties.Resources.BL_invalidEquipmentIdIdxTxt + i.ToString());
                    }



                    i++;
                }

                if (lErrorMsg.Count > 0)
                {
                    objValidationInfo.Result = false;
                    objValidationInfo.LErrorMsg = lErrorMsg;
                }
            }

            return objValidationInfo;
        }
        #endregion

        /// <summary>
        /// Gets the Reading from The DB for EquipmentReading belonging to the EquipmentReading class.
        /// </summary>
        /// <param name="objs">The EquipmentReading class instance.</param>
        /// <returns>Returns the EquipmentReading.</returns>
        public OBTAROApiResult<EquipmentReading> GetEntityFromDB(EquipmentReading objs)
        {
            OBTAROApiResult<EquipmentReading> objApiResult = null;
            EquipmentReading lobjs = null;

            //Create an instance of the DAL Class
            IEquipmentReadingManagementDAL equipmentReadingDAL = new EquipmentReadingObjectDAL();

            try
            {
                lobjs = equipmentReadingDAL.GetEntityFromDB(objs);
                objApiResult = ApiResultHelper.GetResult<EquipmentReading>(true, string.Empty, string.Empty, lobjs, 0, 1);
            }
            catch (Exception ex)
            {
                objApiResult = ApiResultHelper.GetResult<EquipmentReading>(false, ex.Message, ex, lobjs, 0, 0);
            }

            return objApiResult;   

        }

        /// <summary>
        /// Gives a plain bool in place of a result wrapper: any exception from the DAL becomes
        /// false and its detail is lost.
        /// </summary>
        public bool Delete(EquipmentReading obj)
        {
            //Create an instance of the DAL Class
            IEquipmentReadingManagementDAL equipmentReadingDAL = new EquipmentReadingObjectDAL();

            try
            {
                equipmentReadingDAL.Delete(obj);
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

    }//End of class EquipmentReadingObjectBL

}
