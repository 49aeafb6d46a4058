/*
 * Fetches route data from the server's REST endpoints, parses the JSON replies with Newtonsoft
 * JObject, and turns them into data entities or model objects that are saved through the route and
 * stop business layers. GetAllRoutes produces flat route entities and writes them with RouteBL.
 * GetRouteDetails builds a tree of routes, stops and stop objects, one GET request per route id.
 * The Save methods map model objects to entities with AutoMapper and hand them to the business
 * layer passed in. The constructor must run CustomAutoMapper.init before any Mapper.Map call. The
 * userName and feedbackName fields are shared by every error report these methods send.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using TordeLio.OBTARO.RestAPI;
using TordeLio.OBTARO.Common.Utils;
using TordeLio.OBTARO.Common.Responses;
using TordeLio.OBTARO.RestAPI.CommonUtils;
using TordeLio.OBTARO.DataEntities;
using TordeLio.OBTARO.Model.ModelExt;
using Route = TordeLio.OBTARO.Model.ModelExt.Route;
using Stop = TordeLio.OBTARO.Model.ModelExt.Stop;
using StopObject = TordeLio.OBTARO.Model.ModelExt.StopObject;
using TordeLio.OBTARO.Common.Requests;
using TordeLio.OBTARO.BL.Impls;
using TordeLio.OBTARO.BL.Interfaces;
using TordeLio.OBTARO.RestAPI.Automapper;
using AutoMapper;
using Newtonsoft.Json.Linq;
using TordeLio.OBTARO.Infrastructure;
using TordeLio.OBTARO.RestAPI.Properties;
using TordeLio.OBTARO.RestAPI.Interfaces;
using TordeLio.OBTARO.Common;
namespace TordeLio.OBTARO.RestAPI
{
    /// <summary>
    /// All interactions with server REST api
    /// </summary>
    public class ServerInteractionAPI : BaseHttpClient, IServerInteractionAPI
    {
        /// <summary>
        /// Empty until SetUserName is called. It is put into the error text built from failed
        /// responses and into the tuple sent on the messenger.
        /// </summary>
        private string userName = "";
        /// <summary>
        /// Token that every error tuple from this class is sent under with Messenger.Default.Send.
        /// Listeners must register for this exact string to receive the reports.
        /// </summary>
        private string feedbackName = "RestoreAPIError";
        /// <summary>
        /// Constructor of the  ServerInteractionAPI class
        /// </summary>
        public ServerInteractionAPI()
        {
            // Builds the AutoMapper maps that GetRouteDetails, SaveRoute, SaveStop and SaveStops
            // rely on through Mapper.Map. Creating an instance is what prepares those maps here.
            CustomAutoMapper.init();
        }
        /// <summary>
        /// Call this before the fetch methods if their failure reports should name the user.
        /// Otherwise the reports carry an empty string.
        /// </summary>
        public void SetUserName(string uName)
        {
            userName = uName;
        }
        /// <summary>
        /// Calls the server to get all the routes(assigned, completed, published, and pending ) for a given user
        /// </summary>
        /// <param name="reqCxt">Request context of the pumper</param>
        /// <param name="teamId">Team id</param>
        /// <returns></returns>
        public OBTAROApiResult<IEnumerable<TordeLio.OBTARO.DataEntities.Route>> GetAllRoutes(RequestContext reqCxt, long teamId)
        {
            // Stays null until one of the branches below assigns it. Both exits, the early return
            // and the catch, set it before returning.
            OBTAROApiResult<IEnumerable<TordeLio.OBTARO.DataEntities.Route>> result = null;

            // Still null when the request fails, so a failing result carries no route data.
            IEnumerable<TordeLio.OBTARO.DataEntities.Route> assignedRouteList = null;
            JObject routeResponse = null;
            
            try
            {
                List<string> stringExceptionDetails = null;
                string allRoutesPath = string.Empty;
                // The sssid parameter is appended only when it is non-empty. For example, with
                // sssid "A" the query ends in "?stat=All&forDate=<ForDate>&sssid=A". ForDate is
                // inserted with its own string form and is not escaped.
                if (string.IsNullOrEmpty(reqCxt.sssid))
                {
                    allRoutesPath = string.Format("{0}{1}{2}{3}", VirtualRestPath, "/api/AssignedRoute", "?stat=All&forDate=", reqCxt.ForDate);
                }
                else
                {
                    allRoutesPath = string.Format("{0}{1}{2}{3}{4}{5}", VirtualRestPath, "/api/AssignedRoute", "?stat=All&forDate=", reqCxt.ForDate, "&sssid=", reqCxt.sssid);
                }
                var APIHelper = new APICallHelper();
                // The returned HttpResponseMessage is used directly, so the call completes before
                // the status is checked.
                var response= APIHelper.AsyncGetCall(allRoutesPath);
                
                // On a non-success status, the error text is built from the response itself and
                // the exception-details field is null.
                if (!response.IsSuccessStatusCode)
                {
                    result = ApiResultHelper.GetResult<IEnumerable<TordeLio.OBTARO.DataEntities.Route>>(false, HTTPUtils.GetAPIResponseErrorMessage(response, userName, feedbackName), stringExceptionDetails, assignedRouteList, 0, 0);
                    return result;
                }

                // Reading .Result blocks the calling thread until the whole body has been read.
                Task<string> jsonResponse = response.Content.ReadAsStringAsync();
                routeResponse = JObject.Parse(jsonResponse.Result.ToString());

                // Select runs lazily. No Route objects exist until CreateMany enumerates the
                // sequence. Any later enumeration of the returned result parses the tokens again
                // and builds new Route instances. A missing or non-numeric RouteID, NoOfStops or
                // PendingWellTests makes the (int) cast throw, which the catch below turns into a
                // failure result. PumperAssignedStatus is stored as RouteCategory, and
                // LastReaderID is set to the requesting user.
                assignedRouteList = ((JToken)routeResponse).SelectToken("Result").Select(route =>
                                  new TordeLio.OBTARO.DataEntities.Route
                                  {
                                      RouteName = route["RouteName"].ToString(),
                                      RouteID = (int)route["RouteID"],
                                      RouteCategory = route["PumperAssignedStatus"].ToString(),
                                      NoOfStops = (int)route["NoOfStops"],
                                      PendingWellTest = (int)route["PendingWellTests"],
                                      LastReaderID=reqCxt.UserID
                                  });
                
                IRouteManagementBL routeBL = new RouteBL();
                //Save is required..because routes will be saved with default value for LastReaderId..
                routeBL.CreateMany(assignedRouteList);

                result = ApiResultHelper.GetResult<IEnumerable<TordeLio.OBTARO.DataEntities.Route>>(true, string.Empty, string.Empty, assignedRouteList, 0, 0);
            }
            catch (Exception ex)
            {
                // Logs the fixed resource message with the exception and sends a (userName,
                // message, exception) tuple under feedbackName. It then returns a failure whose
                // details field holds ex.Message.
                var errMessage = Resources.RA_UnableToGetUserRtsTxt;
                Logger.Log(errMessage, System.Diagnostics.EventLogEntryType.Error, ex);
                Messenger.Default.Send<Tuple<string, string, Exception>>(Tuple.Create<string, string, Exception>(userName, errMessage, ex), feedbackName);

                result = ApiResultHelper.GetResult<IEnumerable<TordeLio.OBTARO.DataEntities.Route>>(false, errMessage, ex.Message, assignedRouteList, 0, 0);
            }
            return result;
        }


        /// <summary>
        /// To Delete All The Routes of the team ...
        /// </summary>
        private void DeleteAllRoutes(IRouteManagementBL routeBL, long? UserID)
        {
            // Reads the routes known for the user through the business layer and deletes them by
            // id. Routes whose RouteID is null are skipped. Distinct ensures an id that appears on
            // several entries is passed only once.
            var AllRoutesForTeam = routeBL.GetRoutes(new RequestContext() { UserID = UserID });
            routeBL.DeleteMany(AllRoutesForTeam.Result.Where(x => x.RouteID != null).Select(x => Convert.ToInt32(x.RouteID.Value)).Distinct());

        }

        /// <summary>
        /// Calls the API to get route details for synching with database
        /// </summary>
        /// <param name="routelist">List of routes to sync with the server</param>
        /// <returns></returns>
        public OBTAROApiResult<RouteDetails> GetRouteDetails(List<int> routelist,long teamId)
        {
            // If routelist is empty, the loop never runs and this null is what the method returns.
            OBTAROApiResult<RouteDetails> result = null;
            RouteDetails routeDetails = null;
            JObject routeDetailsResponse = null;
            // Collects every route from every request in routelist. The final result and the
            // result built in the catch both carry it, so a failure still returns what was
            // gathered before the exception.
            var route = new RouteDetails();

            string path= string.Empty;
            // Gets one entry for each named stop object, each a fresh mapping of its stop. A stop
            // with three named objects adds three entries whose NoOfObjects are 1, 2 and 3.
            List<DataEntities.Stop> stopList = new List<DataEntities.Stop>();
            try
            {
                List<string> stringExceptionDetails = null;
                // Position in route.Routes of the route being filled. It is not reset per request
                // because route.Routes keeps growing across the whole routelist.
                int index = 0;

                // A teamId of -1 leaves the parameter out. A teamId of 42 gives "&teamId=42".
                var teamIdPropertyString = teamId == -1 ? string.Empty : "&teamId="+teamId.ToString();
                foreach (int routeitem in routelist)
                {
                    int i = 0;
                    int objIndex = 0;
                    // forDate is the current UTC date. The invariant culture makes the "/"
                    // separators come out as slashes whatever the machine's locale.
                    path = string.Format("{0}{1}{2}{3}{4}{5}", VirtualRestPath, "/api/RouteDetail/", Convert.ToInt32(routeitem),
                        "?forDate=", DateTime.UtcNow.ToString("yyyy/MM/dd", System.Globalization.CultureInfo.InvariantCulture), teamIdPropertyString);
                    var APIHelper = new APICallHelper();
                    var response= APIHelper.AsyncGetCall(path);

                    // A failing status for any route ends the whole call. The routes gathered from
                    // earlier requests are not returned, because routeDetails is still null.
                    if (!response.IsSuccessStatusCode)
                    {
                        result = ApiResultHelper.GetResult<RouteDetails>(false, HTTPUtils.GetAPIResponseErrorMessage(response, userName, feedbackName), stringExceptionDetails, routeDetails, 0, 0);
                        return result;
                    }
                    Task<string> jsonResponse = response.Content.ReadAsStringAsync();

                    routeDetailsResponse = JObject.Parse(jsonResponse.Result.ToString());

                    // Each element of the "Result" array is one route holding its own "Stops"
                    // array.
                    foreach (JToken routeToken in ((JToken)routeDetailsResponse).SelectToken("Result"))
                    {
                        Route routeitemext = new Route
                        {
                            RouteName = routeToken["RouteName"].ToString(),
                            RouteID = Convert.ToInt64(routeToken["RouteID"].ToString()),
                            Action = routeToken["Action"].ToString()
                        };
                        // Added before its stops are read, so route.Routes[index] below refers to
                        // this route.
                        route.Routes.Add((Route)routeitemext);
                        foreach (JToken stopToken in routeToken.SelectToken("Stops"))
                        {
                            // UserSequence falls back to RouteSequence when CustomRouteSequence is
                            // blank. With RouteSequence 4, a CustomRouteSequence of "" gives 4 and
                            // "2" gives 2. The route's Action is copied onto each stop.
                            Stop stopitem = new Stop
                            {
                                RouteID = (long)routeitemext.RouteID,
                                RouteSequence = Convert.ToInt64(stopToken["RouteSequence"].ToString()),
                                UserSequence = string.IsNullOrWhiteSpace(stopToken["CustomRouteSequence"].ToString()) ? Convert.ToInt64(stopToken["RouteSequence"].ToString()) : Convert.ToInt64(stopToken["CustomRouteSequence"].ToString()),
                                StopID = Convert.ToInt64(stopToken["StopID"].ToString()),
                                StopName = stopToken["StopName"].ToString(),
                                Latitude = Convert.ToDecimal(stopToken["Latitude"].ToString()),
                                Longitude = Convert.ToDecimal(stopToken["Longitude"].ToString()),
                                Action = routeToken["Action"].ToString()
                            };

                            route.Routes[index].StopsList.Add(stopitem);
                            StopObject objitem = null;
                            // Stop objects whose StopObjectName is blank are skipped entirely.
                            // They are not added to the stop and produce no entry in stopList.
                            foreach (JToken stopObject in stopToken.SelectToken("StopObjects"))
                            {
                                string stopObjectName = stopObject.SelectToken("StopObjectName").ToString();
                                if (!String.IsNullOrWhiteSpace(stopObjectName))
                                {
                                    // An empty ObjectSubTypeID leaves objectSubTypeID at 0. Any
                                    // other value is cast to long, which throws if it is not
                                    // numeric.
                                    var objectSubType =  stopObject.SelectToken("Object")["ObjectSubTypeID"];
                                    long objectSubTypeID = 0; 
                                    long? productTypeID= 0; 
                                    long productSubTypeID = 0;
                                    if (!String.IsNullOrEmpty(objectSubType.ToString()))
                                    {
                                        objectSubTypeID = (long)objectSubType;
                                    }
                                    // When StopObjectType is present, GetObjectType resolves the
                                    // type id. Wells then take their sub type from WellTypeID,
                                    // replacing ObjectSubTypeID. Tanks take ProductSubTypeID. Both
                                    // comparisons ignore case.
                                    if (stopObject["StopObjectType"] != null)
                                    {
                                        string stopObjectStr = stopObject["StopObjectType"].ToString();
                                        productTypeID = BaseHttpClient.GetObjectType(stopObjectStr);
                                        if (stopObjectStr.Equals("Well", StringComparison.CurrentCultureIgnoreCase))
                                        {
                                            var wellSubType = stopObject.SelectToken("Object")["WellTypeID"];
                                            objectSubTypeID = (long)wellSubType;
                                        }
                                        if (stopObjectStr.Equals("Tank", StringComparison.CurrentCultureIgnoreCase))
                                        {
                                            var productSubType = stopObject.SelectToken("Object")["ProductSubTypeID"];
                                            productSubTypeID = (long)productSubType;
                                        }
                                    }
                                    // A blank SeqNum becomes 12345. DailyReset becomes 1 only when
                                    // it parses as true, so "True" gives 1 while "" or "false"
                                    // gives 0. Latitude and longitude come from the stop, not the
                                    // object. The optional fields fall back to the defaults passed
                                    // to GetValue, and UserFieldValues to an empty string.
                                    objitem = new StopObject
                                    {
                                        StopID = Convert.ToInt64(stopToken["StopID"].ToString()),
                                        StopObjectUniqueID = Convert.ToInt64(stopObject["StopObjectUniqueID"].ToString()),
                                        StopObjectID = Convert.ToInt64(stopObject["StopObjectID"].ToString()),
                                        StopObjectName = stopObject["StopObjectName"].ToString(),
                                        StopObjectType = stopObject["StopObjectType"].ToString(),
                                        SeqNum = string.IsNullOrWhiteSpace(stopObject["SeqNum"].ToString()) ? 12345 : Convert.ToInt64(stopObject["SeqNum"].ToString()),
                                        Latitude = Convert.ToDecimal(stopToken["Latitude"].ToString()),
                                        Longitude = Convert.ToDecimal(stopToken["Longitude"].ToString()),
                                        DailyReset = (string.IsNullOrEmpty(stopObject["DailyReset"].ToString()) || (Convert.ToBoolean(stopObject["DailyReset"].ToString())) == false ? 0 : 1),
                                        Action = routeToken["Action"].ToString(),
                                        ObjectToken = stopObject.SelectToken("Object"),
                                        ObjectSubTypeID = objectSubTypeID,
                                        ProductSubTypeID=productSubTypeID,
                                        StopObjectTypeID=productTypeID,
                                        ProductTypeID= JsonStaticHelpers.GetValue<long>(stopObject, "ProductTypeID", 0),
                                        TankStrappingID= JsonStaticHelpers.GetValue<long>(stopObject, "TankStrappingID", 0),
                                        UserFieldValues = (stopObject["UserFieldValues"] != null ? stopObject["UserFieldValues"].ToString() : string.Empty),
                                        ProducingMethodName = JsonStaticHelpers.GetValue<string>(stopObject, "ProducingMethodName", null),
                                        ProducingStatusName = JsonStaticHelpers.GetValue<string>(stopObject, "ProducingStatusName", null)
                                    };

                                    // Adds the object under the stop at position i of the current
                                    // route.
                                    route.Routes[index].StopsList[i].StopObjectList.Add((StopObject)objitem);
                                    objIndex++;

                                    DataEntities.Stop savestop;

                                    // Maps the model stop to an entity each time an object is
                                    // added, so every stopList entry is a separate entity.
                                    savestop = Mapper.Map<Stop, DataEntities.Stop>(stopitem);
                                    // Counts only the objects added so far to this stop, not its
                                    // final total.
                                    savestop.NoOfObjects = (long)route.Routes[index].StopsList[i].StopObjectList.Count();

                                    stopList.Add(savestop);
                                }
                            }
                            i++;
                        }
                        index++;
                    }
                    // Rebuilt after every request. After the last request it reports success with
                    // the total number of routes gathered across all requests.
                    result = ApiResultHelper.GetResult<RouteDetails>(true, string.Empty, string.Empty, route, 0, route.Routes.Count);
                }
            }
            catch (Exception ex)
            {
                // The request path is appended only to the message sent on the messenger, which
                // identifies the URL being processed. The logged and returned messages leave it
                // out.
                var errMessage = Resources.RA_ErrorGettingRtDetailsTxt;
                Logger.Log(errMessage, System.Diagnostics.EventLogEntryType.Error, ex);
                Messenger.Default.Send<Tuple<string, string, Exception>>(Tuple.Create<string, string, Exception>(userName, errMessage+path, ex), feedbackName);

                result = ApiResultHelper.GetResult<RouteDetails>(false, errMessage, ex, route, 0, 0);
            }
            return result;
        }

        #region ... Update...All... .
        /// <summary>
        /// SaveRoute
        /// </summary>
        /// <param name="routeModel"></param>
        /// <param name="routeBL"></param>
        /// <returns></returns>
        public OBTAROApiResult<DataEntities.Route> SaveRoute(TordeLio.OBTARO.Model.ModelExt.Route routeModel, IRouteManagementBL routeBL)
        {
            // Maps the model to an entity and sets CompletionStatus to 0. It updates the route
            // through routeBL, then wraps the updated entity in a new success result.
            OBTAROApiResult<DataEntities.Route> result = null;
            try
            {
                var savedbItem = Mapper.Map<TordeLio.OBTARO.Model.ModelExt.Route, DataEntities.Route>(routeModel);
                // Set explicitly after mapping, so the saved entity carries the model's value
                // whatever the map does with this field.
                savedbItem.LastReaderID = routeModel.LastReaderID;
                savedbItem.CompletionStatus = 0;
                result = routeBL.Update(savedbItem);
                // The business layer's own success flag and messages are replaced. Only its Result
                // is kept, under a success flag of true.
                result = ApiResultHelper.GetResult<DataEntities.Route>(true, string.Empty, string.Empty, result.Result, 0, 0);
            }
            catch (Exception ex)
            {
                // If Update succeeded before the exception, its Result is still passed back with
                // the failure.
                Logger.Log("Exception updating routedal during restore " + ex.Message, System.Diagnostics.EventLogEntryType.Error, ex);
                result = ApiResultHelper.GetResult<DataEntities.Route>(false, ex.Message, ex.Message, result != null ? result.Result : null, 0, 0);
            }
            return result;

        }

        /// <summary>
        /// SaveStop
        /// </summary>
        /// <param name="stopModel"></param>
        /// <param name="stopBL"></param>
        /// <returns></returns>
        public OBTAROApiResult<TordeLio.OBTARO.DataEntities.Stop> SaveStop(TordeLio.OBTARO.Model.ModelExt.Stop stopModel, IStopManagementBL stopBL)
        {
            // Maps one model stop to an entity and creates it through stopBL. The created entity
            // is returned in a fresh success result.
            OBTAROApiResult<TordeLio.OBTARO.DataEntities.Stop> result = null;
            // save stop in the db

            try
            {
                var savedbStop = Mapper.Map<TordeLio.OBTARO.Model.ModelExt.Stop, TordeLio.OBTARO.DataEntities.Stop>(stopModel);
                result = stopBL.Create(savedbStop);
                // As in SaveRoute, only the Result of the business layer's reply is kept.
                result = ApiResultHelper.GetResult<TordeLio.OBTARO.DataEntities.Stop>(true, string.Empty, string.Empty, result.Result, 0, 0);
            }
            catch (Exception ex)
            {
                // The failure is reported with a success flag of false, and the message
                // fields show the exception.
                result = ApiResultHelper.GetResult<TordeLio.OBTARO.DataEntities.Stop>(false, ex.Message, ex.Message, result != null ? result.Result : null, 0, 0);
            }

            return result;
        }

        /// <summary>
        /// To Save Stops...
        /// </summary>
        /// <param name="stopModels"></param>
        /// <param name="stopBL"></param>
        /// <returns></returns>
        public OBTAROApiResult<IEnumerable<DataEntities.Stop>> SaveStops(List<TordeLio.OBTARO.Model.ModelExt.Stop> stopModels, IStopManagementBL stopBL)
        {
            // Maps every model stop first and then creates them all in a single CreateMany call. A
            // mapping error therefore stops the work before anything is created. A null stopModels
            // throws in the loop and ends in the failure result below.
            OBTAROApiResult<IEnumerable<DataEntities.Stop>> result = null;
            // save stop in the db

            try
            {
                List<TordeLio.OBTARO.DataEntities.Stop> multistops = new List<TordeLio.OBTARO.DataEntities.Stop>();
                foreach (var s in stopModels)
                {
                    var savedbStop = Mapper.Map<TordeLio.OBTARO.Model.ModelExt.Stop, TordeLio.OBTARO.DataEntities.Stop>(s);
                    multistops.Add(savedbStop);

                }
                result = stopBL.CreateMany(multistops);
                
                // Success is reported whenever CreateMany returns, carrying whatever entities its
                // result holds.
                result = ApiResultHelper.GetResult<IEnumerable<DataEntities.Stop>>(true, string.Empty, string.Empty, result.Result, 0, 0);
            }
            catch (Exception ex)
            {
                // The failure keeps the business layer's data only if CreateMany had already
                // returned.
                result = ApiResultHelper.GetResult<IEnumerable<DataEntities.Stop>>(false, ex.Message, ex.Message, result != null ? result.Result : null, 0, 0);
            }

            return result;
        }
        #endregion

    }

    
}
