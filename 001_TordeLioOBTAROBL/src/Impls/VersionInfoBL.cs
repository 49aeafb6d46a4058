/*
 * Manages Version records through VersionInfoDAL: Create and Update first check that BuildVersion
 * and DownloadURL are non-blank, while the two lookups and Delete forward straight to the DAL.
 * Each public method builds its own DAL instance and returns an OBTAROApiResult whose success flag
 * is false on a validation failure or an exception. Validation errors travel as a list of messages
 * and exceptions as the exception object; on failure the data is the default the method started
 * with, null for a Version and 0 for Delete.
 */
namespace TordeLio.OBTARO.BL.Impls
{
    using System;
    using System.Collections.Generic;
    using TordeLio.OBTARO.BL.Interfaces;
    using TordeLio.OBTARO.BL.Properties;
    using TordeLio.OBTARO.Common.Responses;
    using TordeLio.OBTARO.Common.Utils;
    using TordeLio.OBTARO.Common.Validation;
    using TordeLio.OBTARO.DAL;
    using TordeLio.OBTARO.DAL.Impls;
    using TordeLio.OBTARO.DAL.Interfaces;
    using TordeLio.OBTARO.DataEntities;
    using Version = TordeLio.OBTARO.DataEntities.Version;
    public class VersionInfoBL : IVersionManagementBL
    {
        /// <summary>
        /// This method takes care of creating version information
        /// </summary>
        /// <param name="obj">VersionInfo object.</param>
        /// <returns>OBTAROApiResult with Version object,status details.</returns>
        public OBTAROApiResult<Version> Create(Version obj)
        {
            OBTAROApiResult<Version> _apiResult = null;
            Version _objectCreateResponse = null;
            IVersionManagementDAL _dal = new VersionInfoDAL();

            try
            {
                // ValidateCreateInput runs inside the try here, so an exception from validation
                // also ends in a failed result, unlike in Update.
                ValidationDetailedInfo info = ValidateCreateInput(obj);
                if (info.Result)
                {
                    _objectCreateResponse = _dal.Create(obj);

                    _apiResult = ApiResultHelper.GetResult<Version>(true, string.Empty,
                                                                    string.Empty, _objectCreateResponse, 0, 1);
                }
                else
                {
                    _apiResult = ApiResultHelper.GetResult<Version>(false, string.Empty,
                                                                    info.LErrorMsg, _objectCreateResponse, 0, 0);
                }
            }
            catch (Exception ex)
            {
                _apiResult = ApiResultHelper.GetResult<Version>(false, ex.Message,
                                                                ex, _objectCreateResponse, 0, 0);
            }

            return _apiResult;
        }

        public OBTAROApiResult<Version> GetEntityFromDB(string versionNumber)
        {
            OBTAROApiResult<Version> _apiResult = null;
            Version _objectGetResponse = null;
            IVersionManagementDAL _dal = new VersionInfoDAL();

            try
            {
                    // Whatever the DAL returns, including null, becomes the data of a successful
                    // result; only an exception yields failure.
                    _objectGetResponse = _dal.GetEntityFromDB(versionNumber);

                    _apiResult = ApiResultHelper.GetResult<Version>(true, string.Empty,
                                                                    string.Empty, _objectGetResponse, 0, 1);
                
            }
            catch (Exception ex)
            {
                _apiResult = ApiResultHelper.GetResult<Version>(false, ex.Message,
                                                                ex, _objectGetResponse, 0, 0);
            }

            return _apiResult;
        }
        public OBTAROApiResult<Version> GetEntityFromDB()
        {
            OBTAROApiResult<Version> _apiResult = null;
            Version _objectGetResponse = null;
            IVersionManagementDAL _dal = new VersionInfoDAL();

            try
            {
                // The parameterless overload leaves the choice of record entirely to the DAL; this
                // layer adds only the exception handling.
                _objectGetResponse = _dal.GetEntityFromDB();

                _apiResult = ApiResultHelper.GetResult<Version>(true, string.Empty,
                                                                string.Empty, _objectGetResponse, 0, 1);

            }
            catch (Exception ex)
            {
                _apiResult = ApiResultHelper.GetResult<Version>(false, ex.Message,
                                                                ex, _objectGetResponse, 0, 0);
            }

            return _apiResult;
        }
        public OBTAROApiResult<Version> Update(Version obj)
        {
            OBTAROApiResult<Version> _apiResult = null;
            Version _response = null;

            IVersionManagementDAL _dal = new VersionInfoDAL();

            // Update reuses the create rules, so an update also needs a non-blank BuildVersion and
            // DownloadURL. Validation runs before the try, and a failure returns early without
            // touching the DAL.
            ValidationDetailedInfo info = ValidateCreateInput(obj);
            List<string> errorCodes = null;
            if (!info.Result)
            {
                errorCodes = info.LErrorMsg;

                _apiResult = ApiResultHelper.GetResult<Version>(false, string.Empty,
                                                           errorCodes, _response, 0, 0);
                // Returning here skips the DAL call, so _response stays null in the failed result.
                return _apiResult;
            }

            try
            {
                // The Version returned by the DAL, not the input object, becomes the result's
                // data.
                _response = _dal.Update(obj);
                _apiResult = ApiResultHelper.GetResult<Version>(true, string.Empty,
                                                             string.Empty, _response, 0, 0);
            }
            catch (Exception ex)
            {
                _apiResult = ApiResultHelper.GetResult<Version>(false, string.Empty,
                                                                    ex, _response, 0, 0);
            }

            return _apiResult;
        }

        /// <summary>
        /// deletes the provided version
        /// </summary>
        /// <param name="obj">Version to be deleted</param>
        /// <returns>OBTAROApiResult with deletion status details.</returns>
        public OBTAROApiResult<int> Delete(Version obj)
        {
            OBTAROApiResult<int> _apiResult = null;
            // rowId starts at 0, so a failed delete reports 0 as its data alongside the exception.
            int rowId = 0;
            IVersionManagementDAL _dal = new VersionInfoDAL();

            try
            {
                    // The version is deleted without validation; a null or incomplete object goes
                    // to the DAL as is.
                    rowId = _dal.Delete(obj);
                    _apiResult = ApiResultHelper.GetResult<int>(true, string.Empty,
                                                                    string.Empty, rowId, 0, 1);
            }
            catch (Exception ex)
            {
                _apiResult = ApiResultHelper.GetResult<int>(false, ex.Message,
                                                                ex, rowId, 0, 0);
            }

            return _apiResult;
        }

        /// <summary>
        /// This method ensures that the base conditions for a valid version request are met.
        /// </summary>
        /// <param name="reqCxt">Contains version object to be validated.</param>
        /// <returns></returns>
        private ValidationDetailedInfo ValidateCreateInput(Version reqCxt)
        {
            // For a null version the ValidationDetailedInfo keeps its initial state: this method
            // never sets Result to true and attaches no error list.
            ValidationDetailedInfo info = new ValidationDetailedInfo();

            if (reqCxt != null)
            {
                // Result starts true for a non-null version and is flipped to false only when at
                // least one check below adds a message.
                info.Result = true;
                List<string> lerrorList = new List<string>();

                // IsNullOrWhiteSpace rejects null, empty and blank text; for example a
                // BuildVersion of "   " adds an error, while " 1 " passes untrimmed.
                if (string.IsNullOrWhiteSpace(reqCxt.BuildVersion))
                {
                    lerrorList.Add("BL_InvalidBuildVersionTxt");
                }

                if (string.IsNullOrWhiteSpace(reqCxt.DownloadURL))
                {
                    lerrorList.Add(Resources.BL_InvalidDownloadURLTxt);
                }

                // Both checks run for any non-null version, so one with blank BuildVersion and
                // DownloadURL reports two messages, the build one first.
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
