/*
 * Turns the dynamic routing API's JSON into a RouteDetails tree of routes, stops, stop objects and
 * their events, and offers helpers that persist such models. GetDynamicRouteDetails walks the
 * nested Result, stp and stpobj arrays, appending each model at the current route and stop index
 * and summing non-archived event counts upward from stop object to stop to route. Each Update and
 * Create helper maps a model list to data entities with AutoMapper, passes the whole list to one
 * business-layer bulk call, and rewraps that call's Result in a new OBTAROApiResult with zero
 * counts. Failures are caught and returned as results rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AutoMapper;
using Newtonsoft.Json.Linq;
using TordeLio.OBTARO.BL.Interfaces;
using TordeLio.OBTARO.Common.Responses;
using TordeLio.OBTARO.Common.Utils;
using TordeLio.OBTARO.Common.Requests;
using TordeLio.OBTARO.DataEntities;
using TordeLio.OBTARO.Model.ModelExt;
using TordeLio.OBTARO.Common.Constants;
using TordeLio.OBTARO.BL;
using System.Net.Http.Headers;
using TordeLio.OBTARO.Model;
using System.Diagnostics;
using TordeLio.OBTARO.DAL;

namespace TordeLio.OBTARO.RestAPI
{
    public class DynamicRouteHelper : BaseHttpClient, IDynamicRouteHelper
    {
        /// <summary>
        /// Gets the routes assigned to the user for the requested date, with their stops, stop objects and events,
        /// from the dynamic routing API.
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public OBTAROApiResult<RouteDetails> GetDynamicRouteDetails(DynamicRouteRequest request)
        {
            OBTAROApiResult<RouteDetails> result = null;
            JObject jResult = null;
            // Created before the try so that the catch can return whatever routes were parsed
            // before a failure.
            var routeDetails = new RouteDetails();

            List<string> routeDescList = null;
            // k is the index of the route being filled, and j is the index of the stop within it.
            // Because each model is appended just before its children, Routes[k] and StopsList[j]
            // point at the items added last, as long as both lists start empty. stopObjectsPerStop
            // sums event counts, not objects.
            int k = 0, j = 0, stopCount = 0, eventsCountOnRoute = 0, eventsCountOnStop = 0, stopObjectsPerStop = 0;
            var events = new List<Model.ModelExt.StopObjectEvent>();

            try
            {
                // A teamId of -1 leaves the teamId parameter out of the query string; any other
                // value, such as 3, appends &teamId=3.
                var teamId = request.teamId == -1 ? string.Empty : $"&teamId={ request.teamId }";
                // The date is formatted as yyyy-MM-dd, and the route IDs are inserted as the
                // caller's comma-separated text.
                string requestUri = $"{VirtualRestPath}/api/rpc/DynamicRouting/?id={request.UserID}&fromDate={request.DynamicRouteForDate.ToString("yyyy-MM-dd")}&routeIDs={request.RouteIDsCSV}{teamId}";
                var getDRouteAPICallHelper = new APICallHelper();
                var apiCallResponse = getDRouteAPICallHelper.AsyncGetCall(requestUri);
                // A non-success status returns a failed result carrying the still-empty
                // routeDetails, and the body is never read.
                if (!apiCallResponse.IsSuccessStatusCode)
                {
                    result = ApiResultHelper.GetResult<RouteDetails>(false, string.Empty, routeDescList, routeDetails, 0, 0);
                    return result;
                }

                var responseContent = apiCallResponse.Content.ReadAsStringAsync();
                jResult = JObject.Parse(responseContent.Result.ToString());

                // Each route needs n, id and stp. Each stop needs rutid, DynamicRouteIndex, id, n,
                // lat, lng, nobj, Priority and stpobj. Each stop object needs stpid, objid, obtid
                // and an Events array. A missing one makes ToString, Convert or the enumeration
                // throw, and the catch turns that into a failed result. Fields read through
                // JsonStaticHelpers.GetValue fall back to the given default instead.
                foreach (var route in jResult.SelectToken("Result"))
                {
                    // A missing LastRunDate leaves LastModifiedOn at default(DateTime).
                    var routeModel = new Model.ModelExt.Route
                    {
                        RouteName = route["n"].ToString(),
                        RouteID = Convert.ToInt64(route["id"].ToString()),
                        LastModifiedOn = JsonStaticHelpers.GetValue<DateTime>(route, "LastRunDate", default(DateTime))
                    };
                    routeDetails.Routes.Add(routeModel);

                    // The stop index and the route's event total restart for each route.
                    j = 0;
                    eventsCountOnRoute = 0;

                    foreach (var stp in route.SelectToken("stp"))
                    {
                        // Distance, duration and score default to 0 when absent. The stop's
                        // RouteID comes from its own rutid field, not from the enclosing route.
                        var stopModel = new Model.ModelExt.Stop
                        {
                            RouteID = Convert.ToInt64(stp["rutid"].ToString()),
                            DynRouteSequence = Convert.ToInt64(stp["DynamicRouteIndex"].ToString()),
                            StopID = Convert.ToInt64(stp["id"].ToString()),
                            StopName = stp["n"].ToString(),
                            Latitude = Convert.ToDecimal(stp["lat"].ToString()),
                            Longitude = Convert.ToDecimal(stp["lng"].ToString()),
                            NoOfObjects = Convert.ToInt64(stp["nobj"].ToString()),
                            Priority = stp["Priority"].ToString(),
                            StopDistance = JsonStaticHelpers.GetValue<decimal>(stp, "StopDistance", 0),
                            TotalDuration = JsonStaticHelpers.GetValue<decimal>(stp, "TotalDuration", 0),
                            TotalScore = JsonStaticHelpers.GetValue<long>(stp, "TotalScore", 0)
                        };
                        routeDetails.Routes[k].StopsList.Add(stopModel);
                        // The per-stop totals restart for each stop.
                        stopCount = 0;
                        stopObjectsPerStop = 0;

                        foreach (var stpObj in stp.SelectToken("stpobj"))
                        {
                            // Each event records the route and stop it was read under, while its
                            // object ID and type come from the event's own ObjectID and
                            // ObjectTypeID fields.
                            events = stpObj.SelectToken("Events").Select(currEvent => new Model.ModelExt.StopObjectEvent()
                            {
                                EventID = JsonStaticHelpers.GetValue<long>(currEvent, "ID", 0),
                                EventRuleID = JsonStaticHelpers.GetValue<long>(currEvent, "EventRuleID", 0),                                
                                RouteID = routeModel.RouteID,
                                StopID = stopModel.StopID,
                                StopObjectID = JsonStaticHelpers.GetValue<long>(currEvent, "ObjectID", 0),
                                StopObjectTypeID = JsonStaticHelpers.GetValue<long>(currEvent, "ObjectTypeID", 0),
                                Score = JsonStaticHelpers.GetValue<long>(currEvent, "Score", 0),
                                Duration = JsonStaticHelpers.GetValue<decimal>(currEvent, "Duration", 0),
                                EventDescription = JsonStaticHelpers.GetValue<string>(currEvent, "EventDescription", null),
                                Status = JsonStaticHelpers.GetValue<string>(currEvent, "Status", null),
                                Priority = JsonStaticHelpers.GetValue<string>(currEvent, "Priority", null),
                                EventStartDate = JsonStaticHelpers.GetValue<DateTime>(currEvent, "EventStartDate", default(DateTime)),
                                EventEndDate = JsonStaticHelpers.GetValue<DateTime>(currEvent, "EventEndDate", default(DateTime)),
                                ModifiedOn = JsonStaticHelpers.GetValue<DateTime>(currEvent, "ModifiedOn", default(DateTime)),
                                CreatedOn = JsonStaticHelpers.GetValue<DateTime>(currEvent, "CreatedOn", default(DateTime))
                            }).ToList();
                            // Archived events are excluded from the counts, though they are still
                            // stored in EventList. An event without a Status counts as not archived.
                            eventsCountOnStop = events.Where(x => !"archived".Equals(x.Status?.ToLower())).ToList().Count;
                            Model.ModelExt.StopObject stopObj = new Model.ModelExt.StopObject
                            {
                                StopID = Convert.ToInt64(stpObj["stpid"].ToString()),
                                StopObjectID = Convert.ToInt64(stpObj["objid"].ToString()),
                                StopObjectTypeID = Convert.ToInt64(stpObj["obtid"].ToString()),
                                EventsCount = eventsCountOnStop,
                                EventList = events
                            };
                            // The object goes under the stop at index j of route k, which is the
                            // stop created just above.
                            routeDetails.Routes[k].StopsList[j].StopObjectList.Add(stopObj);
                            // Example: a stop whose two objects hold 3 and 2 non-archived events
                            // gets an EventsCount of 5. If the route's only other stop totals 4,
                            // the route's EventsCount becomes 9.
                            stopObjectsPerStop += eventsCountOnStop;
                            stopCount++;
                        }
                        // Updating stop model and route model with events count
                        routeDetails.Routes[k].StopsList[j].EventsCount = stopObjectsPerStop;
                        eventsCountOnRoute = eventsCountOnRoute + stopObjectsPerStop;
                        j++;
                    }
                    routeDetails.Routes[k].EventsCount = eventsCountOnRoute;
                    k++;
                }
                // Routes.Count is passed alongside the filled routeDetails.
                result = ApiResultHelper.GetResult(true, string.Empty, string.Empty, routeDetails, 0, routeDetails.Routes.Count);
            }
            catch (Exception ex)
            {
                Logger.Log($"Error getting route details during restore", EventLogEntryType.Error, ex);

                // The partly built routeDetails goes back with the failure, so callers may receive
                // some routes even when the flag is false.
                result = ApiResultHelper.GetResult<RouteDetails>(false, "Error getting stops/stopobjects", ex, routeDetails, 0, 0);
                return result;
            }
            return result;

        }

        /// <summary>
        /// Common routine to update Route entities
        /// 
        /// Usage: Dynamic routing API
        /// </summary>
        /// <param name="routeModels"></param>
        /// <returns></returns>
        public OBTAROApiResult<IEnumerable<DataEntities.Route>> UpdateRoutes(List<Model.ModelExt.Route> routeModels, IRouteManagementBL routeBL)
        {
            // Stays null until UpdatePartial returns, so the catch's null-conditional gives null
            // data when the mapping or the bulk call throws.
            OBTAROApiResult<IEnumerable<DataEntities.Route>> routeApiResult = null;

            try
            {
                List<DataEntities.Route> routeDataList = new List<DataEntities.Route>();

                // Mapping Model to data entities
                foreach (var routeModel in routeModels)
                {
                    // Creating route entity
                    DataEntities.Route updatedRouteEntity = Mapper.Map<Model.ModelExt.Route, DataEntities.Route>(routeModel);

                    // Adding route information into collection for Sql Bulk Inert
                    routeDataList.Add(updatedRouteEntity);
                }

                // Updating routes in bulk
                routeApiResult = routeBL.UpdatePartial(routeDataList);
                // Only the Result data of the business-layer call is kept; its own flags and
                // messages are replaced.
                routeApiResult = ApiResultHelper.GetResult(true, string.Empty, string.Empty, routeApiResult.Result, 0, 0);
            }
            catch (Exception e)
            {
                // The exception message fills both message arguments.
                routeApiResult = ApiResultHelper.GetResult(true, e.Message, e.Message, routeApiResult?.Result, 0, 0);
            }

            return routeApiResult;
        }

        /// <summary>
        /// Common routine to update Stop entities
        /// 
        /// Usage: Dynamic routing API
        /// </summary>
        /// <param name="stopModels"></param>
        /// <returns></returns>
        public OBTAROApiResult<IEnumerable<DataEntities.Stop>> UpdateStops(List<Model.ModelExt.Stop> stopModels, IStopManagementBL stopBL)
        {
            // This follows the same flow as UpdateRoutes, with the stop list passed to
            // UpdatePartial together with a true argument.
            OBTAROApiResult<IEnumerable<DataEntities.Stop>> stopApiResult = null;

            try
            {
                List<DataEntities.Stop> stopDataList = new List<DataEntities.Stop>();

                // Mapping Model to data entities
                foreach (var stopModel in stopModels)
                {
                    // Creating stop entity
                    DataEntities.Stop updatedStopEntity = Mapper.Map<Model.ModelExt.Stop, DataEntities.Stop>(stopModel);

                    // Adding stop information into collection for Sql Bulk Inert
                    stopDataList.Add(updatedStopEntity);
                }

                // Updating stops in bulk
                stopApiResult = stopBL.UpdatePartial(stopDataList, true);
                // Only the Result data is carried over into a fresh success result.
                stopApiResult = ApiResultHelper.GetResult(true, string.Empty, string.Empty, stopApiResult.Result, 0, 0);
            }
            catch (Exception e)
            {
                // The success flag is false on an exception; the message carries the
                // error.
                stopApiResult = ApiResultHelper.GetResult(false, e.Message, e.Message, stopApiResult?.Result, 0, 0);
            }

            return stopApiResult;
        }

        /// <summary>
        /// Common routine to update StopObject entities
        /// 
        /// Usage: Dynamic routing API
        /// </summary>
        /// <param name="stopObjectModels"></param>
        /// <returns></returns>
        public OBTAROApiResult<IEnumerable<DataEntities.StopObject>> UpdateStopObjects(List<Model.ModelExt.StopObject> stopObjectModels, IStopObjectManagementBL stopObjectBL)
        {
            // This follows the same flow for stop objects. If the mapping or UpdatePartial throws,
            // this stays null and the failure carries no data.
            OBTAROApiResult<IEnumerable<DataEntities.StopObject>> stopObjectApiResult = null;

            try
            {
                List<DataEntities.StopObject> stopObjectDataList = new List<DataEntities.StopObject>();

                // Mapping Model to data entities
                foreach (var stopObjectModel in stopObjectModels)
                {
                    // Creating stop object entity
                    DataEntities.StopObject updatedStopObjectEntity = Mapper.Map<Model.ModelExt.StopObject, DataEntities.StopObject>(stopObjectModel);

                    // Adding stop object information into collection for Sql Bulk Inert
                    stopObjectDataList.Add(updatedStopObjectEntity);
                }

                // Updating stop objects in bulk
                stopObjectApiResult = stopObjectBL.UpdatePartial(stopObjectDataList);
                stopObjectApiResult = ApiResultHelper.GetResult(true, string.Empty, string.Empty, stopObjectApiResult.Result, 0, 0);
            }
            catch (Exception e)
            {
                // The success flag is false on an exception; the message carries the
                // error.
                stopObjectApiResult = ApiResultHelper.GetResult(false, e.Message, e.Message, stopObjectApiResult?.Result, 0, 0);
            }

            return stopObjectApiResult;
        }

        /// <summary>
        /// Common routine to Create many StopObjectEvent entity
        /// Usage: Dynamic routing API
        /// </summary>
        /// <param name="stopObjectEventModels"></param>
        /// <returns></returns>
        public OBTAROApiResult<IEnumerable<DataEntities.StopObjectEvent>> CreateStopObjectEvents(List<Model.ModelExt.StopObjectEvent> stopObjectEventModels, IStopObjectEventManagementBL stopObjectEventBL)
        {
            // This uses the same mapping flow, but the entities are created through CreateMany,
            // and each entity's IsActive and IsCompleted are set from its Status first.
            OBTAROApiResult<IEnumerable<DataEntities.StopObjectEvent>> stopObjectEventApiResult = null;

            try
            {
                List<DataEntities.StopObjectEvent> stopObjectEventDataList = new List<DataEntities.StopObjectEvent>();

                // Mapping Model to data entities
                foreach (var stopObjectEventModel in stopObjectEventModels)
                {
                    // Creating stop object event entity
                    DataEntities.StopObjectEvent updatedStopObjectEventEntity = Mapper.Map<Model.ModelExt.StopObjectEvent, DataEntities.StopObjectEvent>(stopObjectEventModel);

                    // Events that are not archived are restored as active
                    if (!"archived".Equals(updatedStopObjectEventEntity.Status?.ToLower()))
                    {
                        // Status is compared lower-cased, so "Archived" counts as archived and a
                        // null Status counts as not archived. Example: a null Status gives
                        // IsActive 1 and IsCompleted 0, while "Archived" leaves IsActive as mapped
                        // and sets IsCompleted to 1.
                        updatedStopObjectEventEntity.IsActive = 1;

                    }
                    // Archived events are restored as completed
                    updatedStopObjectEventEntity.IsCompleted = "archived".Equals(updatedStopObjectEventEntity.Status?.ToLower()) ? 1 : 0;

                    // Adding stop object event information into collection for Sql Bulk Inert
                    stopObjectEventDataList.Add(updatedStopObjectEventEntity);
                }

              
                // Creating stop object events in bulk
                stopObjectEventApiResult = stopObjectEventBL.CreateMany(stopObjectEventDataList);
                // Only the entities in CreateMany's Result are carried into the returned success
                // result.
                stopObjectEventApiResult = ApiResultHelper.GetResult(true, string.Empty, string.Empty, stopObjectEventApiResult.Result, 0, 0);
            }
            catch (Exception e)
            {
                // The success flag is false on an exception.
                stopObjectEventApiResult = ApiResultHelper.GetResult(false, e.Message, e.Message, stopObjectEventApiResult?.Result, 0, 0);
            }

            return stopObjectEventApiResult;
        }
    }
}
