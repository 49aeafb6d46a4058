using System;
using System.Collections.Generic;
using TordeLio.OBTARO.BL.Interfaces;
using TordeLio.OBTARO.Common.Requests;
using TordeLio.OBTARO.Common.Responses;
using TordeLio.OBTARO.Common.Utils;
using TordeLio.OBTARO.Common.Validation;
using TordeLio.OBTARO.DataEntities;
using TordeLio.OBTARO.DAL.Impls;
using TordeLio.OBTARO.DAL.Interfaces;


namespace TordeLio.OBTARO.BL.Impls
{
    /// <summary>
    /// Business layer for equipment: checks IDs before handing work to the DAL and wraps every
    /// outcome, success, validation failure or exception, in an OBTAROApiResult instead of throwing.
    /// </summary>
    public class EquipmentObjectBL : IEquipmentBL
    {
        /// <summary>
        /// Creates many objects.
        /// </summary>
        /// <param name="objs">The objects.</param>
        /// <returns></returns>
        public OBTAROApiResult<IEnumerable<Equipment>> CreateMany(IEnumerable<Equipment> objs)
        {
            // Stays null until the DAL returns, so a validation failure or an exception reports a
            // null payload.
            OBTAROApiResult<IEnumerable<Equipment>> objApiResult = null;
            IEnumerable<Equipment> lobjs = null;

            //Create an instance of the DAL Class
            IEquipmentManagementDAL equipmentDAL = new EquipmentObjectDAL();

            // Any exception from validation or the DAL is caught below and turned into a failed
            // result, so callers never see it thrown.
            try
            {
                //Check the validity of the input
                ValidationDetailedInfo objValidationResult = ValidateCreateInput(objs);
                //If the Validation is true, call to the CRUD Method to create a new record
                if (objValidationResult.Result)
                {
                    // Reached only when every item has a non-null, non-negative EquipmentID.
                    lobjs = equipmentDAL.CreateMany(objs);
                    objApiResult = ApiResultHelper.GetResult<IEnumerable<Equipment>>(true, string.Empty, string.Empty, lobjs, 0, 1);
                }
                else
                {
                    // The per-index error messages from the list validator travel back in the
                    // result.
                    objApiResult = ApiResultHelper.GetResult<IEnumerable<Equipment>>(false, string.Empty, objValidationResult.LErrorMsg, lobjs, 0, 0);
                }
            }
            catch (Exception ex)
            {
                objApiResult = ApiResultHelper.GetResult<IEnumerable<Equipment>>(false, ex.Message, ex, lobjs, 0, 0);

            }

            return objApiResult; 
			
        }

        /// <summary>
        /// Creates a new object of type Equipment.
        /// </summary>
        /// <param name="obj">The Equipment class instance.</param>
        /// <returns>Returns the result with the Equipment class.</returns>
        public OBTAROApiResult<Equipment> Create(Equipment obj)
        {
            OBTAROApiResult<Equipment> objApiResult = null;
            Equipment lobj = null;
            
			//Create an instance of the DAL Class
            IEquipmentManagementDAL equipmentDAL = new EquipmentObjectDAL();

            try
            {
                //Check the validity of the input
                ValidationDetailedInfo objValidationResult = ValidateCreateInput(obj);
                //If the Validation is true, call to the CRUD Method to create a new record
                if (objValidationResult.Result)
                {
                    lobj = equipmentDAL.Create(obj);                    
                    objApiResult = ApiResultHelper.GetResult<Equipment>(true, string.Empty, string.Empty, lobj, 0, 1);
                }
                else
                {
                    // As in CreateMany, a failed check here passes false as the first
                    // argument; the error text sits next to a null payload.
                    objApiResult = ApiResultHelper.GetResult<Equipment>(false, string.Empty, objValidationResult.LErrorMsg, lobj, 0, 0);
                }
            }
            catch (Exception ex)
            {
                objApiResult = ApiResultHelper.GetResult<Equipment>(false, ex.Message, ex, lobj, 0, 0);

            }

            return objApiResult;
        }

        /// <summary>
        /// Gets all Equipment belonging to the RequestContext class.
        /// </summary>
        /// <param name="rctx">The RequestContext class instance.</param>
        /// <returns>Returns the Equipments.</returns>
        public OBTAROApiResult<IEnumerable<Equipment>> GetMany(RequestContext rctx)
        {
            OBTAROApiResult<IEnumerable<Equipment>> objApiResult = null;
            IEnumerable<Equipment> lobjs = null;
           
			//Create an instance of the DAL Class
            IEquipmentManagementDAL equipmentDAL = new EquipmentObjectDAL();

            try
            {
                lobjs = equipmentDAL.GetMany(rctx);
                // An empty list from the DAL is still a success.
                objApiResult = ApiResultHelper.GetResult<IEnumerable<Equipment>>(true, string.Empty, string.Empty, lobjs, 0, 0);
            }
            catch (Exception ex)
            {
                objApiResult = ApiResultHelper.GetResult<IEnumerable<Equipment>>(false, string.Empty, ex, lobjs, 0, 0);
            }
            return objApiResult;
        }

        #region Private Methods
        /// <summary>
        /// Does the validation for single Equipment class.
        /// </summary>
        /// <param name="reqCxt">The post req CXT.</param>
        /// <returns>Returns the validation detailed info.</returns>
        private ValidationDetailedInfo ValidateCreateInput(Equipment reqCxt)
        {
            // A null input leaves Result at the new object's default and skips every check.
            ValidationDetailedInfo objValidationInfo = new ValidationDetailedInfo();
            if (null != reqCxt)
            {
                objValidationInfo.Result = true;
                List<string> lErrorMsg = new List<string>();
                // A null ID is rejected as well as a negative one; zero passes.
                if (null == reqCxt.EquipmentID || reqCxt.EquipmentID < 0)
                {
                    lErrorMsg.Add(Properties.Resources.BL_InvalidEquipmentIdTxt);
                }



                // The single-item check sets only Result, so its message list never reaches the
                // caller.
                if (lErrorMsg.Count > 0)
                {
                    objValidationInfo.Result = false;
                }
            }

            return objValidationInfo;
        }

        /// <summary>
        /// Does the validation for multiple Equipment class.
        /// </summary>
        /// <param name="objs">The objects.</param>
        /// <returns>Returns the validation detailed info.</returns>
        private ValidationDetailedInfo ValidateCreateInput(IEnumerable<Equipment> objs)
        {
            // A null list skips all checks; an empty list passes with Result true.
            ValidationDetailedInfo objValidationInfo = new ValidationDetailedInfo();
            if (null != objs)
            {
                objValidationInfo.Result = true;
                List<string> lErrorMsg = new List<string>();
                int i = 0;
                // A null element in the list would throw here, and the caller's catch turns that
                // into a failed result.
                foreach (Equipment obj in objs)
                {
                    if (null == obj.EquipmentID || obj.EquipmentID < 0)
                    {
                        // The zero-based position is appended to the message, e.g. the third item
                        // gives the text followed by "2".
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

    }//End of class EquipmentObjectBL

}
