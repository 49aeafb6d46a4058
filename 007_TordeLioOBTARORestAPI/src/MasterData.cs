/*
 * Downloads metadata definitions (reading types, attributes, picklists, lookups, purchasers,
 * transporters, object types, stop totals, users and teams) from a REST service and writes most of
 * them into local stores through business-layer classes. The constructor turns the relative
 * endpoint paths into full URLs once, adding session, team and culture query parameters. Each
 * getter makes a blocking GET call, parses the JSON body, maps every element of its "Result" array
 * to an entity, and wraps success or failure in an OBTAROApiResult instead of letting the
 * exception escape. RestoreMasterData runs the whole sequence in a fixed order, and it starts only
 * after the reading-type download succeeds. GetUsers and GetTeamList are separate public fetches
 * that store nothing.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using TordeLio.OBTARO.BL.Impls;
using TordeLio.OBTARO.BL.Interfaces;
using TordeLio.OBTARO.Common.Requests;
using TordeLio.OBTARO.Common.Responses;
using TordeLio.OBTARO.Common.Utils;
using TordeLio.OBTARO.DataEntities;
using TordeLio.OBTARO.RestAPI.CommonUtils;
using TordeLio.OBTARO.RestAPI.Properties;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.Linq;
using System.Net.Http;
using TordeLio.OBTARO.Common;
using TordeLio.OBTARO.Infrastructure;

namespace TordeLio.OBTARO.RestAPI
{
    /// <summary>
    /// An instance keeps one set of endpoint URLs built for one session and team, so a different
    /// session or team needs a new instance. VirtualRestPath and UserID are not declared in this
    /// class and are used as inherited members.
    /// </summary>
    public class MasterData: BaseHttpClient
    {
        /// <summary>
        /// Used only while reading types are mapped: when this is true, a reading type whose
        /// EditableDays is 0 gets _gobalEditDateRange instead.
        /// </summary>
        private readonly bool _isGlobalEditRestrictionEnabled;
        /// <summary>
        /// The number of editable days given to reading types that define none, and only when
        /// _isGlobalEditRestrictionEnabled is true.
        /// </summary>
        private readonly int _gobalEditDateRange;

        /// <summary>
        /// Receives the result of storing the downloaded reading types during RestoreMasterData.
        /// </summary>
        private OBTAROApiResult<IEnumerable<ReadingType>> ReadingTypes { get; set; }
        /// <summary>
        /// Each endpoint field starts as a relative path. The constructor overwrites it with the
        /// full URL, so the field values differ before and after construction.
        /// </summary>
        private string entityReadingsURL = "/api/rpc/metadatareadingentity/mapping";
        private string entityAttributesURL = "/api/rpc/metadatareadingentity/attributeinfo";
        private string entityLookup_TransportersURL = "/api/rpc/MetadataLookup/Lookup/Transporters";
        private string entityLookup_PurchasersURL = "/api/rpc/MetadataLookup/Lookup/Purchasers";
        private string entityLookup_ObjectTypeURL = "/api/rpc/MetadataLookup/Lookup/ObjectType";
        /// <summary>
        /// Ends in "?routeIDs=" so that GetLookupSets can append the route ID list directly, with
        /// no separator.
        /// </summary>
        private string entityLookupDataURL = "/api/rpc/MetadataLookup/dynamiclookup?routeIDs=";
        private string entityPickListSetsURL = "/api/rpc/MetadataPicklist/sets";
        private string entityPickListSetsDataURL = "/api/rpc/MetadataPicklist/picklists";
        private string entityStopTotalCaliculationURL = "/api/rpc/MetadataCalculaton/stoptotal";
        /// <summary>
        /// Like the lookup URL, this ends in "?routeIDs=" and GetStopTotalInfo appends the route
        /// list to it as given.
        /// </summary>
        private string entityStopTotalFormulaURL = "/api/rpc/MetadataCalculaton/stoptotalformula?routeIDs=";
        private string entityWellTestPreviewSettingsURL = "/api/rpc/WellTestPreview/settings";
        private string entityUsersListURL = "/api/rpc/PushNotification/contacts";   
        private string entityTeamListURL = "/api/rpc/team/getAllTeams";
        
        private readonly string _commonUserCheck = "common/user/check";
        

        /// <summary>
        /// Passed to the error helpers and to the Messenger payload so that a failure can be tied
        /// to the user.
        /// </summary>
        private string userName = "";
        /// <summary>
        /// Used as the Messenger token for every error sent from this class and passed to HTTPUtils
        /// when a non-success response is formatted.
        /// </summary>
        private string feedbackName = "RestoreAPIError";

        /// <summary>
        /// A resource text appended to each method's own error prefix to build the message for a
        /// failed download.
        /// </summary>
        private string APIErr = Resources.RA_ApiErrTxt;
        /// <summary>
        /// Builds every full URL in a fixed order. Session and team parameters are added only to
        /// some endpoints. Example: with sessionId "abc" and teamId 5, the readings URL becomes
        /// VirtualRestPath + "/api/rpc/metadatareadingentity/mapping?sssid=abc&amp;teamId=5". With
        /// no session it becomes "...mapping?teamId=5". With teamId left at -1 it gets no team
        /// parameter at all.
        /// </summary>
        public MasterData(string sessionId, string uName, long teamId = -1, bool isGlobalEditRestrictionEnabled = false, int gobalEditDateRange = 0)
        {
            userName = uName;
            _isGlobalEditRestrictionEnabled = isGlobalEditRestrictionEnabled;
            _gobalEditDateRange = gobalEditDateRange;
            // Only the attribute, readings and users-list endpoints carry the session id. A null
            // or empty sessionId leaves them with no query string at this point.
            if (string.IsNullOrEmpty(sessionId))
            {
                entityAttributesURL = VirtualRestPath + entityAttributesURL;
                entityReadingsURL = VirtualRestPath + entityReadingsURL;
                entityUsersListURL = VirtualRestPath + entityUsersListURL;
            }
            else
            {
                entityAttributesURL = VirtualRestPath + entityAttributesURL + "?sssid=" + sessionId;
                entityReadingsURL = VirtualRestPath + entityReadingsURL + "?sssid=" + sessionId;
                entityUsersListURL = VirtualRestPath + entityUsersListURL + "?sssid=" + sessionId;
            }
            // These endpoints only get the base path prefixed. They never carry a session or team
            // parameter.
            entityLookup_TransportersURL = VirtualRestPath + entityLookup_TransportersURL;
            entityLookup_PurchasersURL = VirtualRestPath + entityLookup_PurchasersURL;
            entityLookup_ObjectTypeURL = VirtualRestPath + entityLookup_ObjectTypeURL;
            entityPickListSetsURL = VirtualRestPath + entityPickListSetsURL;
            // Only the picklist data URL depends on the user's culture. The culture query value is
            // added for the one culture string that is tested here, and every other URL is the
            // same for all cultures.
            if (UserCultureInfo.GetUserCultureInfo().ToString().Equals("ru-RU"))
                entityPickListSetsDataURL = VirtualRestPath + entityPickListSetsDataURL + "?culture=es";
            else
                entityPickListSetsDataURL = VirtualRestPath + entityPickListSetsDataURL;
            entityStopTotalCaliculationURL = VirtualRestPath + entityStopTotalCaliculationURL;
            entityStopTotalFormulaURL = VirtualRestPath + entityStopTotalFormulaURL;
            entityLookupDataURL = VirtualRestPath + entityLookupDataURL;
            entityTeamListURL = VirtualRestPath + entityTeamListURL;
            // The team filter goes on the readings and attribute URLs only. Checking Contains("?")
            // chooses "&" when the session parameter is already there and "?" when it is not. The
            // users-list URL never receives a team filter.
            if (teamId != -1)
            {
                entityReadingsURL = entityReadingsURL + (entityReadingsURL.Contains("?") ? "&teamId=" : "?teamId=") + teamId;
                entityAttributesURL = entityAttributesURL + (entityAttributesURL.Contains("?") ? "&teamId=" : "?teamId=") + teamId;
            }
        }

        /// <summary>
        /// Passes the inherited UserID and the route ID list unchanged to MetaDataBL.Delete.
        /// RestoreMasterData calls it to clear the existing data before new data is written.
        /// </summary>
        public void DeleteMasterData(string routeIDsList)
        {
            IMetaDataBL metaBL = new MetaDataBL();
            metaBL.Delete(UserID, routeIDsList);
        }

        /// <summary>
        /// Rebuilds local metadata for the given routes. Reading types are downloaded first,
        /// because their failure stops everything before any deletion. After that the steps are:
        /// delete, download attributes and picklists, flag child reading types, then store each set
        /// in turn. Returns true with the restored-metadata message on success, or the reading-type
        /// error message with a null result.
        /// </summary>
        public OBTAROApiResult<Boolean?> RestoreMasterData(string routeIDsList)
        {   
            IReadingTypeManagementBL _readingBL = new ReadingTypeBL();

            // This result is the only one checked before the deletion. The later downloads are
            // read through .Result directly.
            OBTAROApiResult<IEnumerable<ReadingType>> readingTypeApi = GetReadingTypeInfo();
            if (readingTypeApi.Success)
            {
                // The deletion happens here, after the reading types are already in memory, so a
                // failed reading-type download leaves the existing data untouched.
                DeleteMasterData(routeIDsList);

                List<ReadingType> readingTypes = readingTypeApi.Result.ToList();

                // Attributes and picklist options must be downloaded before the reading types are
                // stored, because SetFlagForChildReadingTypes joins all three lists.
                List<AttributeInfo> attributesInfo = GetAttributeInfo().Result.ToList();
                List<MetaData> picklists = GetPickLists().Result.ToList();
                // Sets IsChildViaButton on objects inside readingTypes itself. It must run before
                // the CreateMany call on the next line, or the flags would not be stored.
                SetFlagForChildReadingTypes(attributesInfo, picklists, readingTypes);
                ReadingTypes = _readingBL.CreateMany(readingTypes);

                IReadingAttributeMangementBL _attributeBL = new ReadingAttributeBL();
                _attributeBL.CreateMany(attributesInfo);

                IMetaDataBL _metaBL = new MetaDataBL();
                // Purchasers and transporters are stored one after the other, with no check of
                // their own Success flag.
                _metaBL.CreateMany(GetPurchasers().Result);
                _metaBL.CreateMany(GetTransporters().Result);
                // The stored object types are kept in the static BaseHttpClient.ObjectTypes, so
                // they stay visible to every BaseHttpClient user after this call returns.
                BaseHttpClient.ObjectTypes = _metaBL.CreateMany(GetObjectTypes().Result);

                ILookupBL _lookupBL = new LookupBL();
                // The lookups are written only when the download succeeded and returned at least
                // one item. A failed or empty lookup response leaves the lookups unchanged after
                // the earlier deletion.
                OBTAROApiResult<IEnumerable<Lookup>> lookupsApiResult = GetLookupSets(routeIDsList);
                if (lookupsApiResult.Success && lookupsApiResult.Result != null && lookupsApiResult.Result.Count() > 0)
                    _lookupBL.CreateMany(lookupsApiResult.Result.ToList());

                // The picklist options stored here are the same list that was used earlier for
                // flagging, so they are not downloaded twice. The set headers come from a separate
                // call.
                _metaBL.CreateMany(picklists);
                _metaBL.CreateMany(GetDetailPickListSets().Result);
                // The route-scoped stop totals are used only when the "EnhanceStopTotals" app
                // setting exists and converts to true. Convert.ToBoolean throws FormatException
                // for a value that is not a boolean string.
                if (ConfigurationManager.AppSettings.AllKeys.Contains("EnhanceStopTotals") && (System.Convert.ToBoolean(ConfigurationManager.AppSettings["EnhanceStopTotals"])))
                {
                    _metaBL.CreateMany(GetStopTotalInfo(routeIDsList).Result);
                }
                else
                {
                    _metaBL.CreateMany(GetStopTotalAttributeInfo().Result);
                }
                // These two calls run last, after every set above has been stored.
                _readingBL.SetWellReadingTypeFlag();
                IRouteManagementBL routeBl = new RouteBL();
                routeBl.SetParentRdngTypeInAttrInfo();
                return ApiResultHelper.GetResult<Boolean?>(true, Resources.RA_MetadataRestoredTxt, true);
            }
            else
            {
                // Returns the reading-type error message unchanged with a null result. No store
                // has been changed at this point.
                return ApiResultHelper.GetMessagedResult<Boolean?>(false, readingTypeApi.Message, null);
            }
        }

        /// <summary>
        /// Downloads reading types from the readings URL, which carries any session and team
        /// parameters. The result is returned with Success false in two cases: a non-success HTTP
        /// status gives the message built by HTTPUtils, and any exception during the call or the
        /// mapping gives a message that includes the exception text. The other getters in this
        /// class follow the same pattern.
        /// </summary>
        private OBTAROApiResult<IEnumerable<ReadingType>> GetReadingTypeInfo()
        {
            OBTAROApiResult<IEnumerable<ReadingType>> result = null;
            IEnumerable<ReadingType> readingTypes = null;
            List<string> refs = null;
            string apiErrDetail = string.Empty;
            try
            {
                string urlName = entityReadingsURL;
                var apiCallHelper = new APICallHelper();
                // The response is used right away, so the helper's result is treated as a
                // completed response.
                var response = apiCallHelper.AsyncGetCall(urlName);

                // For a non-success status the body is not parsed. The result carries the
                // formatted error and a null list.
                if (!response.IsSuccessStatusCode)
                {
                    result = ApiResultHelper.GetResult<IEnumerable<ReadingType>>(false, HTTPUtils.GetAPIResponseErrorMessage(response, userName, feedbackName), refs, readingTypes);
                    return result;
                }

                var task = response.Content.ReadAsStringAsync();
                // Blocks on ReadAsStringAsync through .Result. Parsing requires a JSON object, and
                // SelectToken("Result") requires an array-like token. EditableDays is resolved
                // like this: a nonzero JSON value wins; otherwise it is _gobalEditDateRange when
                // the global restriction is on, else 0. Example: JSON 0, restriction on, range 30
                // gives 30. When EditableDays is 0, EditableFromDateAttributeKey becomes
                // "TicketDate" for the entities MeterLACTTicket and TankRunTicket and
                // "ReadingDate" for all others. A null EntityName in that branch throws and is
                // caught below.
                JObject parsedResponse = JObject.Parse(task.Result.ToString());

                // The mapping runs here, so an exception from a missing field is caught below. Most
                // numeric fields fall back to 0 when the JSON value is absent. PK comes from the
                // serializer's "$id" reference number.
                readingTypes = parsedResponse.SelectToken("Result").Select(readingType => new ReadingType
                {
                    PK = JsonStaticHelpers.GetValue<long>(readingType, "$id", 0),
                    ObjectTypeID = JsonStaticHelpers.GetValue<long>(readingType, "ObjectTypeID", 0),
                    ObjectTypeName = JsonStaticHelpers.GetValue<string>(readingType, "ObjectTypeName", null),
                    ObjectSubTypeID = JsonStaticHelpers.GetValue<long>(readingType, "ObjectSubTypeID", 0),                    
                    MethodID = JsonStaticHelpers.GetValue<long>(readingType, "MethodID", 0),
                    ViewObjectSubTypeID = JsonStaticHelpers.GetValue<long>(readingType, "ViewObjectSubTypeID", 0),
                    ViewObjectSubTypeIDs = JsonStaticHelpers.GetValue<string>(readingType, "ViewObjectSubTypeIDs", null),
                    ObjectUniqueID = JsonStaticHelpers.GetValue<long>(readingType, "ObjectSubTypeUniqueID", 0),
                    EntityID = JsonStaticHelpers.GetValue<long>(readingType, "EntityID", 0),
                    EntityRealName = JsonStaticHelpers.GetValue<string>(readingType, "EntityName", null),
                    SchemaName = JsonStaticHelpers.GetValue<string>(readingType, "SchemaName", null),
                    EntityDisplayName = JsonStaticHelpers.GetValue<string>(readingType, "EntityDisplayName", null),
                    EntityDescription = JsonStaticHelpers.GetValue<string>(readingType, "Description", null),
                    IsActive = JsonStaticHelpers.GetValue<long>(readingType, "IsActive", 0),
                    IsCustom = JsonStaticHelpers.GetValue<long>(readingType, "IsCustom", 0),
                    AllowMultipleReadingDisplay = JsonStaticHelpers.GetValue<long>(readingType, "AllowMultipleReadingPerDay", 0),
                    NumOfReadings = JsonStaticHelpers.GetValue<long>(readingType, "LastKnownReadings", 0),                    
                    MinReadingRecurrence = JsonStaticHelpers.GetValue<long>(readingType, "ReadingRecurrenceID", 0),
                    ReadingRecurrenceID = JsonStaticHelpers.GetValue<long>(readingType, "MinReadingRecurrence", 0),
                    EntityViewID = JsonStaticHelpers.GetValue<long>(readingType, "EntityViewID", 0),
                    Sections = readingType["Sections"] == null ? "" : readingType["Sections"].ToString(),
                    SequenceNumber = ((JValue)readingType["Sequence"]) == null ? 0 : JsonStaticHelpers.GetValue<long>(readingType, "Sequence", 0),

                    RecurrenceLimitType = JsonStaticHelpers.GetValue<long>(readingType, "RecurrenceLimitType", 0),
                    RecurrenceLimitValue = JsonStaticHelpers.GetValue<long>(readingType, "RecurrenceLimitValue", 0),
                    IsDeleteDisabled = JsonStaticHelpers.GetValue<long>(readingType, "IsDisableDeleteFromApp", 0),
                    EditableDays = JsonStaticHelpers.GetValue<int>(readingType, "EditableDays", 0) != 0 ? JsonStaticHelpers.GetValue<int>(readingType, "EditableDays", 0) : _isGlobalEditRestrictionEnabled ? _gobalEditDateRange : 0,
                    EditableFromDateAttributeID= JsonStaticHelpers.GetValue<long>(readingType, "EditableFromDateAttributeID", 0),
                    EditableFromDateAttributeKey= JsonStaticHelpers.GetValue<int>(readingType, "EditableDays", 0) != 0 ? JsonStaticHelpers.GetValue<string>(readingType, "EditableFromDateAttributeKey", null) :
                                                    (JsonStaticHelpers.GetValue<string>(readingType, "EntityName", null).Equals("MeterLACTTicket") || JsonStaticHelpers.GetValue<string>(readingType, "EntityName", null).Equals("TankRunTicket")) ? "TicketDate" : "ReadingDate"


                }).ToList();

                // Success carries an empty message. ToList has already run inside the try, so
                // every mapping exception was caught there.
                result = ApiResultHelper.GetResult<IEnumerable<ReadingType>>(true, string.Empty, string.Empty, readingTypes);
            }
            catch (Exception ex)
            {
                // The error is built from the reading-type prefix and APIErr. It is sent through
                // Messenger under feedbackName and returned with the full exception text after
                // ":->".
                apiErrDetail = Resources.RA_ReadingTypeTxt + APIErr;
                Messenger.Default.Send(Tuple.Create(userName, apiErrDetail, ex), feedbackName);
                result = ApiResultHelper.GetResult<IEnumerable<ReadingType>>(false, apiErrDetail + ":->" + ex.ToString(), refs, readingTypes);
                return result;
            }

            return result;
        }

        /// <summary>
        /// Downloads the picklist options, using the culture-dependent URL built in the
        /// constructor. MetaDataList holds each option's PicklistOptionsSetID, which
        /// SetFlagForChildReadingTypes matches against the attributes' set IDs. Code is the value
        /// compared with reading type display names.
        /// </summary>
        private OBTAROApiResult<IEnumerable<MetaData>> GetPickLists()
        {
            OBTAROApiResult<IEnumerable<MetaData>> result = null;
            IEnumerable<MetaData> metaDatas = null;
            JObject parsedResponse = null;
            List<string> refs = null;
            string apiErrDetail = string.Empty;
            try
            {

                var apiCallHelper = new APICallHelper();
                var response = apiCallHelper.AsyncGetCall(entityPickListSetsDataURL);
                if (!response.IsSuccessStatusCode)
                {
                    result = ApiResultHelper.GetResult<IEnumerable<MetaData>>(false, HTTPUtils.GetAPIResponseErrorMessage(response, userName, feedbackName), refs, metaDatas);
                    return result;
                }

                var task = response.Content.ReadAsStringAsync();

                parsedResponse = JObject.Parse(task.Result.ToString());

                // Missing numeric fields fall back to 0 and missing IsActive or Selectable to
                // false. A top-level option therefore gets ParentMetaDataID 0.
                metaDatas = parsedResponse.SelectToken("Result").Select(picklist => new MetaData
                {
                    PK = JsonStaticHelpers.GetValue<long>(picklist, "$id", 0),
                    MetaDataID = JsonStaticHelpers.GetValue<long>(picklist, "ID", 0),
                    MetaDataList = JsonStaticHelpers.GetValue<long>(picklist, "PicklistOptionsSetID", 0),
                    VALUE = JsonStaticHelpers.GetValue<long>(picklist, "Value", 0),
                    Code = JsonStaticHelpers.GetValue<string>(picklist, "Code", null),
                    MetaDataDescription = JsonStaticHelpers.GetValue<string>(picklist, "Description", null),
                    MetaDataName = JsonStaticHelpers.GetValue<string>(picklist, "Name", null),
                    SortOrder= JsonStaticHelpers.GetValue<long>(picklist, "SortOrder", 0),
                    IsActive = JsonStaticHelpers.GetValue<bool>(picklist, "IsActive", false),
                    Selectable = JsonStaticHelpers.GetValue<bool>(picklist, "Selectable", false),
                    ParentMetaDataID = JsonStaticHelpers.GetValue<long>(picklist, "ParentPicklistOptionID", 0)
                }).ToList();

                result = ApiResultHelper.GetResult<IEnumerable<MetaData>>(true, string.Empty, string.Empty, metaDatas);
            }
            catch (Exception ex)
            {
                apiErrDetail = Resources.RA_PicklistSetTxt + APIErr;
                Messenger.Default.Send(Tuple.Create(userName, apiErrDetail, ex), feedbackName);
                result = ApiResultHelper.GetResult<IEnumerable<MetaData>>(false, apiErrDetail + ":-> " + ex.ToString(), refs, metaDatas);
                return result;
            }
            return result;
        }

        /// <summary>
        /// Downloads picklist set headers. Unlike the other mappers, ID, Name and DisplayName are
        /// read directly, so a missing or null field throws instead of falling back to a
        /// default.
        /// </summary>
        private OBTAROApiResult<IEnumerable<MetaDataList>> GetDetailPickListSets()
        {
            OBTAROApiResult<IEnumerable<MetaDataList>> result = null;
            IEnumerable<MetaDataList> metadatasets = null;
            JObject parsedResponse = null;
            List<string> refs = null;
            string apiErrDetail = string.Empty;
            try
            {
                var apiCallHelper = new APICallHelper();
                // This endpoint returns the picklist set headers, not their options.
                // RestoreMasterData stores the result without checking Success.
                var response = apiCallHelper.AsyncGetCall(entityPickListSetsURL);
                if (!response.IsSuccessStatusCode)
                {
                    result = ApiResultHelper.GetResult<IEnumerable<MetaDataList>>(false, HTTPUtils.GetAPIResponseErrorMessage(response, userName, feedbackName), refs, metadatasets);
                    return result;
                }

                var task = response.Content.ReadAsStringAsync();

                parsedResponse = JObject.Parse(task.Result.ToString());

                // The explicit (long) cast and the ToString calls run inside ToList within the
                // try, so a missing field becomes a failed result here and not later.
                metadatasets = parsedResponse.SelectToken("Result").Select(picklistset => new MetaDataList
                {
                    PK = JsonStaticHelpers.GetValue<long>(picklistset, "$id", 0),
                    MetaDataID = (long)picklistset["ID"],
                    MetaDataName = picklistset["Name"].ToString(),
                    DisplayName = picklistset["DisplayName"].ToString(),

                }).ToList();

                result = ApiResultHelper.GetResult<IEnumerable<MetaDataList>>(true, string.Empty, string.Empty, metadatasets);
            }
            catch (Exception ex)
            {
                apiErrDetail = Resources.RA_PicklistDetailsTxt + APIErr;
                Messenger.Default.Send(Tuple.Create(userName, apiErrDetail, ex), feedbackName);
                result = ApiResultHelper.GetResult<IEnumerable<MetaDataList>>(false, apiErrDetail + ":-> " + ex.ToString(), refs, metadatasets);
                return result;
            }
            return result;
        }

        /// <summary>
        /// Downloads the lookup values for the given routes. routeIDsString is appended as given to
        /// a URL that already ends in "routeIDs=", so an empty string sends the parameter with no
        /// value.
        /// </summary>
        private OBTAROApiResult<IEnumerable<Lookup>> GetLookupSets(string routeIDsString)
        {
            OBTAROApiResult<IEnumerable<Lookup>> result = null;
            IEnumerable<Lookup> lookupSets = null;
            JObject parsedResponse = null;
            List<string> refs = null;
            string apiErrDetail = string.Empty;
            try
            {
                // The route list is not encoded, so it must already be in the form the server
                // expects, such as comma-separated IDs.
                string urlName = entityLookupDataURL + routeIDsString;
                var apiCallHelper = new APICallHelper();
                var response = apiCallHelper.AsyncGetCall(urlName);

                if (!response.IsSuccessStatusCode)
                {
                    result = ApiResultHelper.GetResult<IEnumerable<Lookup>>(false, HTTPUtils.GetAPIResponseErrorMessage(response, userName, feedbackName), refs, lookupSets);
                    return result;
                }

                var task = response.Content.ReadAsStringAsync();

                parsedResponse = JObject.Parse(task.Result.ToString());

                // IsCurrentFilter is read only when the property exists. Otherwise it is set to 0,
                // and the other fields fall back to 0 or null.
                lookupSets = parsedResponse.SelectToken("Result").Select(lookupSet => new Lookup
                {
                    PK = JsonStaticHelpers.GetValue<long>(lookupSet, "$id", 0),
                    CurrentFilterID = JsonStaticHelpers.GetValue<long>(lookupSet, "CurrentFilterID", 0),
                    CurrentFilterType = JsonStaticHelpers.GetValue<string>(lookupSet, "CurrentFilterType", null),
                    IsCurrentFilter = lookupSet["IsCurrentFilter"] == null ? 0 : JsonStaticHelpers.GetValue<long>(lookupSet, "IsCurrentFilter", 0),
                    LookupID = JsonStaticHelpers.GetValue<long>(lookupSet, "ID", 0),
                    LookupSetID = JsonStaticHelpers.GetValue<long>(lookupSet, "LookUpSetID", 0),
                    LookupSetName = JsonStaticHelpers.GetValue<string>(lookupSet, "LookUpSetName", null),
                    LookupName = JsonStaticHelpers.GetValue<string>(lookupSet, "Name", null)
                }).ToList();

                result = ApiResultHelper.GetResult<IEnumerable<Lookup>>(true, string.Empty, string.Empty, lookupSets);
            }
            catch (Exception ex)
            {
                apiErrDetail = Resources.RA_LookupSetDetailsTxt + APIErr;
                Messenger.Default.Send(Tuple.Create(userName, apiErrDetail, ex), feedbackName);
                result = ApiResultHelper.GetResult<IEnumerable<Lookup>>(false, apiErrDetail + ":-> " + ex.ToString(), refs, lookupSets);
                return result;
            }
            return result;
        }

        /// <summary>
        /// Downloads attribute definitions, using the attribute URL with any session and team
        /// parameters. ReadingTypeID is taken from each attribute's EntityID, which ties the
        /// attribute to its reading type. PicklistOptionSetID is what SetFlagForChildReadingTypes
        /// uses in its join.
        /// </summary>
        private OBTAROApiResult<IEnumerable<AttributeInfo>> GetAttributeInfo()
        {
            OBTAROApiResult<IEnumerable<AttributeInfo>> result = null;
            IEnumerable<AttributeInfo> attributes = null;
            JObject parsedResponse = null;
            List<string> refs = null;
            string apiErrDetail = string.Empty;
            try
            {
                var apiCallHelper = new APICallHelper();
                // Like the readings call, this endpoint can carry the session id and team filter
                // that the constructor added.
                var response = apiCallHelper.AsyncGetCall(entityAttributesURL);

                if (!response.IsSuccessStatusCode)
                {
                    result = ApiResultHelper.GetResult<IEnumerable<AttributeInfo>>(false, HTTPUtils.GetAPIResponseErrorMessage(response, userName, feedbackName), refs, attributes);
                    return result;
                }

                var task = response.Content.ReadAsStringAsync();

                // Several fields get their own defaults. FormattingFormula becomes "" and
                // CarryForwardTypeName becomes "None" when null. MinValue and MaxValue become
                // int.MinValue and int.MaxValue when their JSON value is null, so an unset bound
                // does not restrict. Precision becomes -1 when null. MinValue, MaxValue and
                // Precision are cast to JValue, so a missing key throws and the whole download
                // fails. IsProrata comes from "IsInterpolable" and IsBulkAddEnabled from
                // "AllowBulkEdit".
                parsedResponse = JObject.Parse(task.Result.ToString());

                attributes = parsedResponse.SelectToken("Result").Select(attribute => new AttributeInfo
                {
                    PK = JsonStaticHelpers.GetValue<long>(attribute, "$id", 0),
                    AttributeID = JsonStaticHelpers.GetValue<long>(attribute, "ID", 0),
                    AttributeTypeID = JsonStaticHelpers.GetValue<long>(attribute, "AttributeTypeID", 0),
                    AttributeEntityName = JsonStaticHelpers.GetValue<string>(attribute, "EntityName", null),
                    AttributeEntityDisplayName = JsonStaticHelpers.GetValue<string>(attribute, "EntityDisplayName", null),
                    DefaultValue = JsonStaticHelpers.GetValue<string>(attribute, "DefaultValue", null),
                    ResetValue = JsonStaticHelpers.GetValue<string>(attribute, "ResetValue", null),
                    AttributeName = JsonStaticHelpers.GetValue<string>(attribute, "AttributeName", null),
                    AttributeTypeName = JsonStaticHelpers.GetValue<string>(attribute, "AttributeTypeName", null),
                    AttributeDataType = JsonStaticHelpers.GetValue<string>(attribute, "AttributeDataType", null),
                    AttributeDisplayName = JsonStaticHelpers.GetValue<string>(attribute, "AttributeDisplayName", null),
                    AttributeDescription = JsonStaticHelpers.GetValue<string>(attribute, "AttributeDescription", null),
                    IsCustom = JsonStaticHelpers.GetValue<long>(attribute, "IsCustom", 0),
                    IsProrata = attribute["IsInterpolable"] == null ? 0 : JsonStaticHelpers.GetValue<long>(attribute, "IsInterpolable", 0),
                    IsSparkline = attribute["IsSparkline"] == null ? 0 : JsonStaticHelpers.GetValue<long>(attribute, "IsSparkline", 0),
                    IsCalculated = JsonStaticHelpers.GetValue<long>(attribute, "IsCalculated", 0),
                    UnitOfMeasure = JsonStaticHelpers.GetValue<string>(attribute, "UnitOfMeasure", null),
                    CustomValidationFormula = JsonStaticHelpers.GetValue<string>(attribute, "CustomValidationFormula", null),
                    CalculationFormula = JsonStaticHelpers.GetValue<string>(attribute, "CalculationFormula", null),
                    FormattingFormula = JsonStaticHelpers.GetValue<string>(attribute, "FormattingFormula", null) == null ? string.Empty : JsonStaticHelpers.GetValue<string>(attribute, "FormattingFormula", null),
                    CarryForwardFormula = JsonStaticHelpers.GetValue<string>(attribute, "CarryForwardFormula", null),
                    CarryForwardType = JsonStaticHelpers.GetValue<long>(attribute, "CarryForwardType", 0),
                    CarryForwardTypeName = JsonStaticHelpers.GetValue<string>(attribute, "CarryForwardTypeName", null) == null ? "None" : JsonStaticHelpers.GetValue<string>(attribute, "CarryForwardTypeName", null),
                    IsSelected = JsonStaticHelpers.GetValue<long>(attribute, "IsSelected", 0),
                    IsDisabled = JsonStaticHelpers.GetValue<long>(attribute, "IsDisabled", 0),
                    Sequence = JsonStaticHelpers.GetValue<long>(attribute, "Sequence", 0),
                    ModifiedOn = JsonStaticHelpers.GetValue<DateTime>(attribute, "ModifiedOn", default(DateTime)),
                    IsRequired = JsonStaticHelpers.GetValue<long>(attribute, "IsRequired", 0),
                    IsSearchable = JsonStaticHelpers.GetValue<long>(attribute, "IsSearchable", 0),
                    MinLength = JsonStaticHelpers.GetValue<long>(attribute, "MinLength", 0),
                    MaxLength = JsonStaticHelpers.GetValue<long>(attribute, "MaxLength", 0),
                    MinValue = ((JValue)attribute["MinValue"]).Value == null ? int.MinValue : JsonStaticHelpers.GetValue<long>(attribute, "MinValue", 0),
                    MaxValue = ((JValue)attribute["MaxValue"]).Value == null ? int.MaxValue : JsonStaticHelpers.GetValue<long>(attribute, "MaxValue", 0),
                    PicklistOptionSetID = JsonStaticHelpers.GetValue<long>(attribute, "PicklistOptionsSetID", 0),
                    LookupSetID = JsonStaticHelpers.GetValue<long>(attribute, "LookUpSetID", 0),
                    Precision = ((JValue)attribute["Precision"]).Value == null ? -1 : JsonStaticHelpers.GetValue<long>(attribute, "Precision", 0),
                    ReadingTypeID = JsonStaticHelpers.GetValue<long>(attribute, "EntityID", 0),
                    DisplayFormat = JsonStaticHelpers.GetValue<string>(attribute, "DisplayFormat", null),
                    ParentID = JsonStaticHelpers.GetValue<long>(attribute, "ParentID", 0),
                    EntityViewID = JsonStaticHelpers.GetValue<long>(attribute, "EntityViewID", 0),
                    IsHidden = attribute["IsHidden"] == null ? 0 : JsonStaticHelpers.GetValue<long>(attribute, "IsHidden", 0),
                    IsForGrid = attribute["IsForGrid"] == null ? 0 : JsonStaticHelpers.GetValue<long>(attribute, "IsForGrid", 0),
                    IsForChart = attribute["IsForChart"] == null ? 0 : JsonStaticHelpers.GetValue<long>(attribute, "IsForChart", 0),
                    IsForSort = attribute["IsForSort"] == null ? 0 : JsonStaticHelpers.GetValue<long>(attribute, "IsForSort", 0),
                    IsBulkAddEnabled = attribute["AllowBulkEdit"] == null ? 0 : JsonStaticHelpers.GetValue<long>(attribute, "AllowBulkEdit", 0),
                    IsAverageBackEnabled= attribute["IsAverageBackEnabled"] == null ? 0 : JsonStaticHelpers.GetValue<long>(attribute, "IsAverageBackEnabled", 0)
                }).ToList();

                // A successful result holds the materialized list, and RestoreMasterData passes it
                // to the attribute store as a List.
                result = ApiResultHelper.GetResult<IEnumerable<AttributeInfo>>(true, string.Empty, string.Empty, attributes);
            }
            catch (Exception ex)
            {
                apiErrDetail = Resources.RA_AttrDetailsTxt + APIErr;
                Messenger.Default.Send(Tuple.Create(userName, apiErrDetail, ex), feedbackName);
                result = ApiResultHelper.GetResult<IEnumerable<AttributeInfo>>(false, apiErrDetail + ":-> " + ex.ToString(), refs, attributes);
                return result;
            }
            return result;
        }

        /// <summary>
        /// Downloads object types as ID and Name pairs. The local list is named purchasers but
        /// holds ObjectType items, and its stored form ends up in the static
        /// BaseHttpClient.ObjectTypes.
        /// </summary>
        private OBTAROApiResult<IEnumerable<ObjectType>> GetObjectTypes()
        {
            OBTAROApiResult<IEnumerable<ObjectType>> result = null;
            IEnumerable<ObjectType> purchasers = null;
            JObject parsedResponse = null;
            List<string> refs = null;
            string apiErrDetail = string.Empty;
            try
            {

                var apiCallHelper = new APICallHelper();
                var response = apiCallHelper.AsyncGetCall(entityLookup_ObjectTypeURL);

                if (!response.IsSuccessStatusCode)
                {
                    result = ApiResultHelper.GetResult<IEnumerable<ObjectType>>(false, HTTPUtils.GetAPIResponseErrorMessage(response, userName, feedbackName), refs, purchasers);
                    return result;
                }

                var task = response.Content.ReadAsStringAsync();

                parsedResponse = JObject.Parse(task.Result.ToString());

                // The JSON "ID" becomes ObjectTypeID, and PK comes from the "$id" reference
                // number, as in the other mappers.
                purchasers = parsedResponse.SelectToken("Result").Select(objtype => new ObjectType
                {
                    PK = JsonStaticHelpers.GetValue<long>(objtype, "$id", 0),
                    ObjectTypeID = JsonStaticHelpers.GetValue<long>(objtype, "ID", 0),
                    Name = JsonStaticHelpers.GetValue<string>(objtype, "Name", null),
                }).ToList();

                result = ApiResultHelper.GetResult<IEnumerable<ObjectType>>(true, string.Empty, string.Empty, purchasers);
            }
            catch (Exception ex)
            {
                apiErrDetail = Resources.RA_ObjectTypesTxt + APIErr;
                Messenger.Default.Send(Tuple.Create(userName, apiErrDetail, ex), feedbackName);
                result = ApiResultHelper.GetResult<IEnumerable<ObjectType>>(false, apiErrDetail + ":-> " + ex.ToString(), refs, purchasers);
                return result;
            }
            return result;
        }

        /// <summary>
        /// Downloads ticket transporters. PurchaserID links each transporter to a purchaser, and
        /// IsActive, IsForOil and IsForWater default to false when absent, so an incomplete record
        /// counts as unusable for both oil and water.
        /// </summary>
        private OBTAROApiResult<IEnumerable<TicketTransporter>> GetTransporters()
        {
            OBTAROApiResult<IEnumerable<TicketTransporter>> result = null;
            IEnumerable<TicketTransporter> transporters = null;
            JObject parsedResponse = null;
            List<string> refs = null;
            string apiErrDetail = string.Empty;
            try
            {

                var apiCallHelper = new APICallHelper();
                var response = apiCallHelper.AsyncGetCall(entityLookup_TransportersURL);

                if (!response.IsSuccessStatusCode)
                {
                    result = ApiResultHelper.GetResult<IEnumerable<TicketTransporter>>(false, HTTPUtils.GetAPIResponseErrorMessage(response, userName, feedbackName), refs, transporters);
                    return result;
                }

                var task = response.Content.ReadAsStringAsync();

                parsedResponse = JObject.Parse(task.Result.ToString());

                // The JSON "ID" is mapped to TransporterID, and "Name" to TransporterName.
                transporters = parsedResponse.SelectToken("Result").Select(transporter => new TicketTransporter
                {
                    PK = JsonStaticHelpers.GetValue<long>(transporter, "$id", 0),
                    PurchaserID = JsonStaticHelpers.GetValue<long>(transporter, "PurchaserID", 0),
                    TransporterID = JsonStaticHelpers.GetValue<long>(transporter, "ID", 0),
                    TransporterName = JsonStaticHelpers.GetValue<string>(transporter, "Name", null),
                    IsActive = JsonStaticHelpers.GetValue<bool>(transporter, "IsActive", false),
                    IsForOil = JsonStaticHelpers.GetValue<bool>(transporter, "IsForOil", false),
                    IsForWater = JsonStaticHelpers.GetValue<bool>(transporter, "IsForWater", false)
                }).ToList();

                result = ApiResultHelper.GetResult<IEnumerable<TicketTransporter>>(true, string.Empty, string.Empty, transporters);
            }
            catch (Exception ex)
            {
                apiErrDetail = Resources.RA_TransporterTxt + APIErr;
                Messenger.Default.Send(Tuple.Create(userName, apiErrDetail, ex), feedbackName);
                result = ApiResultHelper.GetResult<IEnumerable<TicketTransporter>>(false, apiErrDetail + ":-> " + ex.ToString(), refs, transporters);
                return result;
            }
            return result;
        }

        /// <summary>
        /// Downloads ticket purchasers. The JSON "ID" becomes PurchaserID, the same value that
        /// transporters reference through their own PurchaserID.
        /// </summary>
        private OBTAROApiResult<IEnumerable<TicketPurchaser>> GetPurchasers()
        {
            OBTAROApiResult<IEnumerable<TicketPurchaser>> result = null;
            IEnumerable<TicketPurchaser> purchasers = null;
            JObject parsedResponse = null;
            List<string> refs = null;
            string apiErrDetail = string.Empty;
            try
            {                
                var apiCallHelper = new APICallHelper();
                var response = apiCallHelper.AsyncGetCall(entityLookup_PurchasersURL);

                if (!response.IsSuccessStatusCode)
                {
                    result = ApiResultHelper.GetResult<IEnumerable<TicketPurchaser>>(false, HTTPUtils.GetAPIResponseErrorMessage(response, userName, feedbackName), refs, purchasers);
                    return result;
                }

                var task = response.Content.ReadAsStringAsync();

                parsedResponse = JObject.Parse(task.Result.ToString());

                // PurchaserSourceID falls back to 0 and PurchaserName to null when those fields
                // are absent.
                purchasers = parsedResponse.SelectToken("Result").Select(purchase => new TicketPurchaser
                {
                    PK = JsonStaticHelpers.GetValue<long>(purchase, "$id", 0),
                    PurchaserID = JsonStaticHelpers.GetValue<long>(purchase, "ID", 0),
                    PurchaserSourceID = JsonStaticHelpers.GetValue<long>(purchase, "PurchaserSourceID", 0),
                    PurchaserName = JsonStaticHelpers.GetValue<string>(purchase, "Name", null),
                }).ToList();

                result = ApiResultHelper.GetResult<IEnumerable<TicketPurchaser>>(true, string.Empty, string.Empty, purchasers);
            }
            catch (Exception ex)
            {
                apiErrDetail = Resources.RA_PurchasersTxt + APIErr;
                Messenger.Default.Send(Tuple.Create(userName, apiErrDetail, ex), feedbackName);
                result = ApiResultHelper.GetResult<IEnumerable<TicketPurchaser>>(false, apiErrDetail + ":-> " + ex.ToString(), refs, purchasers);                
                return result;
            }
            return result;
        }

        /// <summary>
        /// Downloads stop-total attribute definitions from the calculation endpoint.
        /// RestoreMasterData uses this only when the EnhanceStopTotals setting is not true.
        /// </summary>
        private OBTAROApiResult<IEnumerable<StopTotalAttributeInfo>> GetStopTotalAttributeInfo()
        {
            OBTAROApiResult<IEnumerable<StopTotalAttributeInfo>> result = null;
            IEnumerable<StopTotalAttributeInfo> stopTotalAttributeInfo = null;
            JObject parsedResponse = null;
            List<string> refs = null;
            string apiErrDetail = string.Empty;
            try
            {           
                var apiCallHelper = new APICallHelper();
                var response = apiCallHelper.AsyncGetCall(entityStopTotalCaliculationURL);

                if (!response.IsSuccessStatusCode)
                {
                    result = ApiResultHelper.GetResult<IEnumerable<StopTotalAttributeInfo>>(false, HTTPUtils.GetAPIResponseErrorMessage(response, userName, feedbackName), refs, stopTotalAttributeInfo);
                    return result;
                }

                var task = response.Content.ReadAsStringAsync();

                parsedResponse = JObject.Parse(task.Result.ToString());

                // ID is cast directly, so a missing or null ID throws. The foreach below
                // enumerates the sequence inside the try, so that exception is caught here.
                stopTotalAttributeInfo = parsedResponse.SelectToken("Result").Select(st => new StopTotalAttributeInfo
                {
                    PK = st["$id"].HasValues ? (long)(st["$id"]) : 0,
                    StopTotalAttributeID = (long)st["ID"],
                    CalculationFormula = JsonStaticHelpers.GetValue<string>(st, "CalculationFormula", null),
                    StopTotalDISPLAYName = JsonStaticHelpers.GetValue<string>(st, "DisplayName", null),
                    StopTotalName = JsonStaticHelpers.GetValue<string>(st, "Name", null),
                });

                foreach (StopTotalAttributeInfo item in stopTotalAttributeInfo)
                {
                    if (!string.IsNullOrWhiteSpace(item.CalculationFormula))
                        item.CalculationFormula = item.CalculationFormula.Replace("\n", "");
                }

                result = ApiResultHelper.GetResult<IEnumerable<StopTotalAttributeInfo>>(true, string.Empty, string.Empty, stopTotalAttributeInfo);
            }
            catch (Exception ex)
            {
                apiErrDetail = Resources.RA_StopTotalsTxt+ APIErr;
                Messenger.Default.Send(Tuple.Create(userName, apiErrDetail, ex), feedbackName);
                result = ApiResultHelper.GetResult<IEnumerable<StopTotalAttributeInfo>>(false, apiErrDetail + ":-> " + ex.ToString(), refs, stopTotalAttributeInfo);              
                return result;
            }
            return result;
        }

        /// <summary>
        /// Downloads stop totals for the given routes. The route list is appended unencoded after
        /// "routeIDs=". RestoreMasterData uses this only when EnhanceStopTotals is true.
        /// </summary>
        private OBTAROApiResult<IEnumerable<StopTotalInfo>> GetStopTotalInfo(string routesCSV)
        {
            OBTAROApiResult<IEnumerable<StopTotalInfo>> result = null;
            IEnumerable<StopTotalInfo> stopTotalInfo = null;
            JObject parsedResponse = null;
            List<string> refs = null;
            string apiErrDetail = string.Empty;
            try
            {
                string urlName = entityStopTotalFormulaURL + routesCSV;
                var apiCallHelper = new APICallHelper();
                var response = apiCallHelper.AsyncGetCall(urlName);

                if (!response.IsSuccessStatusCode)
                {
                    result = ApiResultHelper.GetResult<IEnumerable<StopTotalInfo>>(false, HTTPUtils.GetAPIResponseErrorMessage(response, userName, feedbackName), refs, stopTotalInfo);
                    return result;
                }

                var task = response.Content.ReadAsStringAsync();
                parsedResponse = JObject.Parse(task.Result.ToString());
                // bool.TryParse leaves the value false when the setting is missing or not a
                // boolean, so the "$id"-based mapping is the default. Under Cognito authentication
                // PK is read from the record's "ID" instead.
                bool cognitoAUTH = false;
                bool.TryParse(ConfigurationManager.AppSettings["CognitoAuthEnabled"], out cognitoAUTH);
                if(cognitoAUTH)
                {
                    stopTotalInfo = parsedResponse.SelectToken("Result").Select(st => new StopTotalInfo
                    {
                        PK = (st["ID"].HasValues) ? (long)st["ID"] : 0,
                        StopTotalID = JsonStaticHelpers.GetValue<long>(st, "StopTotalID", 0),
                        StopID = JsonStaticHelpers.GetValue<long>(st, "StopID", 0),
                        ShowInEOR = JsonStaticHelpers.GetValue<long>(st, "ShowInEOR", 0),
                        Formula = JsonStaticHelpers.GetValue<string>(st, "Formula", null),
                        DisplayName = JsonStaticHelpers.GetValue<string>(st, "DisplayName", null),
                        Name = JsonStaticHelpers.GetValue<string>(st, "Name", null),
                    });
                }
                else
                {
                    stopTotalInfo = parsedResponse.SelectToken("Result").Select(st => new StopTotalInfo
                {
                    PK = st["$id"].HasValues ? (long)(st["$id"]) : 0,
                    StopTotalID = JsonStaticHelpers.GetValue<long>(st, "StopTotalID", 0),
                    StopID = JsonStaticHelpers.GetValue<long>(st, "StopID", 0),
                    ShowInEOR = JsonStaticHelpers.GetValue<long>(st, "ShowInEOR", 0),
                    Formula = JsonStaticHelpers.GetValue<string>(st, "Formula", null),
                    DisplayName = JsonStaticHelpers.GetValue<string>(st, "DisplayName", null),
                    Name = JsonStaticHelpers.GetValue<string>(st, "Name", null),
                });
                }
                

                // Each formula that is not blank has its "\n" characters replaced with nothing.
                // Carriage returns are left as they are.
                foreach (StopTotalInfo item in stopTotalInfo)
                {
                    if (!string.IsNullOrWhiteSpace(item.Formula))
                        item.Formula = item.Formula.Replace("\n", "");
                }

                result = ApiResultHelper.GetResult<IEnumerable<StopTotalInfo>>(true, string.Empty, string.Empty, stopTotalInfo);
            }
            catch (Exception ex)
            {
                apiErrDetail = Resources.RA_StopTotalsTxt + APIErr;
                Messenger.Default.Send(Tuple.Create(userName, apiErrDetail, ex), feedbackName);
                result = ApiResultHelper.GetResult<IEnumerable<StopTotalInfo>>(false, apiErrDetail + ":-> " + ex.ToString(), refs, stopTotalInfo);
                return result;
            }
            return result;
        }
        /// <summary>
        /// Sets IsChildViaButton to 1 on each reading type whose EntityDisplayName equals the Code
        /// of a picklist option in a set used by some attribute. Example: an attribute with
        /// PicklistOptionSetID 7 and an option in set 7 with Code "Chemicals" flag the reading type
        /// displayed as "Chemicals". A type matched more than once is just set to 1 again.
        /// ReadingType must be a class for the assignment in the foreach to compile, so the flags
        /// land in the caller's list.
        /// </summary>
        private void SetFlagForChildReadingTypes(List<AttributeInfo> attributeInfo, List<MetaData> picklistSets, List<ReadingType> readingTypes)
        {
            // The first join keeps only option codes, and the second join maps those codes back to
            // the reading type objects.
            var items = attributeInfo.Join(picklistSets, x => x.PicklistOptionSetID, y => y.MetaDataList, (x, y) => y.Code)
                        .Join(readingTypes, x => x, y => y.EntityDisplayName, (x, y) => y);

            if (items.Count() > 0)
            {
                foreach (ReadingType row in items)
                {
                    row.IsChildViaButton = 1;
                }
            }
        }
        /// <summary>
        /// Returns users as pairs of user ID and user name from the users-list URL, which carries
        /// the session id when one was given. Nothing is stored locally.
        /// </summary>
        public OBTAROApiResult<List<KeyValuePair<int, string>>> GetUsers()
        {
            OBTAROApiResult<List<KeyValuePair<int, string>>> result = null;
            // Starts as an empty list so that both failure paths can call users.ToList() and
            // return an empty list instead of null.
            IEnumerable<KeyValuePair<int, string>> users = new List<KeyValuePair<int, string>>();
            JObject parsedResponse = null;
            List<string> refs = null;
            string apiErrDetail = string.Empty;
            try
            {                
            // Logs the full request URL at Information level before the call.
            Logger.Log(entityUsersListURL, EventLogEntryType.Information);
            var apiCallHelper = new APICallHelper();
            var response = apiCallHelper.AsyncGetCall(entityUsersListURL);

                if (!response.IsSuccessStatusCode)
                {
                    result = ApiResultHelper.GetResult<List<KeyValuePair<int, string>>>(false, HTTPUtils.GetAPIResponseErrorMessage(response, userName, feedbackName), users.ToList());
                    return result;
                }

                var task = response.Content.ReadAsStringAsync();

                parsedResponse = JObject.Parse(task.Result.ToString());

                // UserId is cast to int and UserName is read directly, so a missing field throws.
                // That happens during ToList on the next statement, inside the try, and is caught.
                users = parsedResponse.SelectToken("Result").Select(user => new KeyValuePair<int, string>(
                    (int)user["UserId"],
                    user["UserName"].ToString()
                ));

                result = ApiResultHelper.GetResult<List<KeyValuePair<int, string>>>(true, string.Empty, string.Empty, users.ToList());
            }
            catch (Exception ex)
            {
                apiErrDetail = Resources.RA_UserListTxt + APIErr;
                Messenger.Default.Send(Tuple.Create(userName, apiErrDetail, ex), feedbackName);
                result = ApiResultHelper.GetResult<List<KeyValuePair<int, string>>>(false, apiErrDetail + ":-> " + ex.ToString(), users.ToList());                
                return result;
            }
            return result;
        }
        /// <summary>
        /// Returns the team list for the caller. It is not stored. Unlike the other getters, a
        /// failure returns a null list.
        /// </summary>
        public OBTAROApiResult<IEnumerable<Teams>> GetTeamList()
        {
            OBTAROApiResult<IEnumerable<Teams>> result = null;
            IEnumerable<Teams> teams = null;
            JObject parsedResponse = null;
            List<string> refs = null;
            string apiErrDetail = string.Empty;
            try
            {
                Logger.Log(entityTeamListURL, EventLogEntryType.Information);
                var apiCallHelper = new APICallHelper();
                var response = apiCallHelper.AsyncGetCall(entityTeamListURL);
                
                if (!response.IsSuccessStatusCode)
                {
                    result = ApiResultHelper.GetResult<IEnumerable<Teams>>(false, HTTPUtils.GetAPIResponseErrorMessage(response, userName, feedbackName), teams);
                    return result;
                }

                var task = response.Content.ReadAsStringAsync();

                parsedResponse = JObject.Parse(task.Result.ToString());

                // PK and TeamID both come from the JSON "id". DisplayName comes from "d" and Name
                // from "n". A missing id gives 0 for both.
                teams = parsedResponse.SelectToken("Result").Select(team => new Teams
                {
                    PK = JsonStaticHelpers.GetValue<long>(team, "id", 0),
                    TeamID = JsonStaticHelpers.GetValue<long>(team, "id", 0),
                    DisplayName = JsonStaticHelpers.GetValue<string>(team, "d", null),
                    Name = JsonStaticHelpers.GetValue<string>(team, "n", null)
                }).ToList();

                result = ApiResultHelper.GetResult<IEnumerable<Teams>>(true, string.Empty, string.Empty, teams);
            }
            catch (Exception ex)
            {
                apiErrDetail = Resources.RA_UserListTxt + APIErr;
                Messenger.Default.Send(Tuple.Create(userName, apiErrDetail, ex), feedbackName);
                result = ApiResultHelper.GetResult<IEnumerable<Teams>>(false, apiErrDetail + ":-> " + ex.ToString(), teams);
                return result;
            }
            return result;
        }
    }
}
