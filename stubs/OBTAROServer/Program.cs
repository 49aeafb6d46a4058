// Stand-in for the company server that the RestAPI (007) talks to: an ASP.NET Core minimal API answering the
// endpoints the RestAPI calls with the shapes the client reads ({"success":true,"message":"","Result":...}).
// Start it with `dotnet run --project stubs/OBTAROServer -- --urls http://127.0.0.1:5080`, or from a test with
// Program.Start(url). Not rebuilt: the SignalR hub, the ADFS and the Cognito sign-in services.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using static OBTAROServer.Store;

namespace OBTAROServer
{
    public static class Program
    {
        static readonly JsonSerializerOptions JsonOut = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

        public static void Main(string[] args) => Build(args).Run();

        /// <summary>Builds and starts the server on the given URL (e.g. http://127.0.0.1:5080) and returns it running.</summary>
        public static WebApplication Start(string url, string dataFolder = null)
        {
            var app = Build(new[] { "--urls", url }, dataFolder);
            app.Start();
            return app;
        }

        public static WebApplication Build(string[] args, string dataFolder = null)
        {
            var builder = WebApplication.CreateBuilder(args);
            builder.Logging.SetMinimumLevel(LogLevel.Warning);
            var app = builder.Build();
            Map(app, new Store(dataFolder ?? Path.Combine(AppContext.BaseDirectory, "data")));
            return app;
        }

        static IResult Ok(JsonNode result, string message = "") =>
            Results.Text(new JsonObject { ["success"] = true, ["message"] = message, ["Result"] = result }.ToJsonString(JsonOut), "application/json");

        static IResult Fail(string message) =>
            Results.Text(new JsonObject { ["success"] = false, ["message"] = message, ["Result"] = null }.ToJsonString(JsonOut), "application/json");

        static JsonArray Array(IEnumerable<JsonNode> items) => new JsonArray(items.Select(i => i?.DeepClone()).ToArray());

        static async Task<string> Body(HttpRequest req)
        {
            using var reader = new StreamReader(req.Body);
            return await reader.ReadToEndAsync();
        }

        static string QueryValue(HttpRequest req, string key) => req.Query[key].ToString();

        /// <summary>
        /// The user of the session(s) a request presents: the last value of the sssid header (a second login appends
        /// one), the sssid query and the sssid of a JSON body. Null when none is presented or any one is unknown.
        /// </summary>
        static JsonObject SessionUser(Store store, HttpRequest req, JsonNode body = null)
        {
            var ids = new List<string>();
            var header = req.Headers["sssid"].ToString();
            if (header.Length > 0) ids.Add(header.Split(',').Last().Trim());
            if (QueryValue(req, "sssid").Length > 0) ids.Add(QueryValue(req, "sssid"));
            if (body is JsonObject o && !string.IsNullOrEmpty(AsString(o["sssid"]))) ids.Add(AsString(o["sssid"]));
            if (ids.Count == 0 || ids.Any(id => !store.Sessions.ContainsKey(id))) return null;
            return store.Sessions[ids[0]];
        }

        static readonly IResult SessionInvalid = Results.StatusCode(StatusCodes.Status412PreconditionFailed);

        static void Map(WebApplication app, Store store)
        {
            var rt = store.Meta["ReadingTypes"].AsArray();

            // Sign-in with user name and plain password: the user's details and a new session.
            app.MapPost("/api/rpc/session/login", async (HttpRequest req) =>
            {
                var body = ParseBody(await Body(req));
                if (body == null) return Results.BadRequest();
                lock (store.Sync)
                {
                    var user = store.Users.FirstOrDefault(u => string.Equals(AsString(u["UserName"]), AsString(body["un"]), StringComparison.OrdinalIgnoreCase));
                    if (user == null || AsString(user["Password"]) != AsString(body["pwd"])) return Fail("Either the username or password is incorrect.");
                    if (user["IsActive"]?.GetValue<bool>() == false) return Fail("User is inactive.");
                    var sssid = Guid.NewGuid().ToString("N");
                    store.Sessions[sssid] = user.AsObject();
                    var result = new JsonObject
                    {
                        ["$id"] = store.Sessions.Count.ToString(), ["fn"] = AsString(user["fn"]), ["ln"] = AsString(user["ln"]), ["sssid"] = sssid,
                        ["alid"] = AsLong(user["alid"]), ["tmid"] = AsLong(user["tmid"]), ["CultureInfo"] = AsString(user["CultureInfo"]) ?? AsString(body["CultureInfo"]),
                        ["UserRoleNames"] = user["UserRoleNames"]?.DeepClone()
                    };
                    if (user["ddays"] != null) result["ddays"] = AsLong(user["ddays"]);
                    if (user["edays"] != null) result["edays"] = AsLong(user["edays"]);
                    return Ok(result);
                }
            });

            // Install-wide settings (no envelope, no session).
            app.MapGet("/common/user/check", () => Results.Text(store.Meta["CommonUserCheck"].ToJsonString(JsonOut), "application/json"));

            // App versions: the client takes the last one as the latest.
            app.MapGet("/api/rpc/OBTAROAppVersion/getLatestOBTAROAppVersion", (HttpRequest req) =>
                Ok(Array(store.AppVersions.OrderBy(v => Version.Parse(AsString(v["version"]))).Select(v =>
                {
                    var c = v.DeepClone();
                    if (AsString(c["url"]).StartsWith("/")) c["url"] = $"{req.Scheme}://{req.Host}{AsString(c["url"])}";
                    return c;
                }))));

            // The build of each version, at the URL the version check gives (.../<version>/OBTARO.zip, the file name the
            // client saves and unpacks). There is no real build to give, so the zip holds that version's record under the
            // OBTARO folder the client's update script copies from.
            app.MapGet("/downloads/{version}/OBTARO.zip", (string version) =>
            {
                var record = store.AppVersions.FirstOrDefault(v => AsString(v["version"]) == version);
                if (record == null) return Results.NotFound();
                using var buffer = new MemoryStream();
                using (var zip = new ZipArchive(buffer, ZipArchiveMode.Create, true))
                using (var writer = new StreamWriter(zip.CreateEntry("OBTARO/version.json").Open()))
                    writer.Write(record.ToJsonString(JsonOut));
                return Results.Bytes(buffer.ToArray(), "application/zip", "OBTARO.zip");
            });

            // Metadata: reading types, attributes, picklists and their sets, purchasers, transporters, object types,
            // lookups, stop-total definitions and the stop-total formulas of the routes' stops.
            app.MapGet("/api/rpc/metadatareadingentity/mapping", () => Ok(Array(rt)));
            app.MapGet("/api/rpc/metadatareadingentity/attributeinfo", () => Ok(Array(store.Meta["Attributes"].AsArray())));
            app.MapGet("/api/rpc/MetadataPicklist/picklists", () => Ok(Array(store.Meta["Picklists"].AsArray())));
            app.MapGet("/api/rpc/MetadataPicklist/sets", () => Ok(Array(store.Meta["PicklistSets"].AsArray())));
            app.MapGet("/api/rpc/MetadataLookup/Lookup/Purchasers", () => Ok(Array(store.Meta["Purchasers"].AsArray())));
            app.MapGet("/api/rpc/MetadataLookup/Lookup/Transporters", () => Ok(Array(store.Meta["Transporters"].AsArray())));
            app.MapGet("/api/rpc/MetadataLookup/Lookup/ObjectType", () => Ok(Array(store.Meta["ObjectTypes"].AsArray())));
            app.MapGet("/api/rpc/MetadataLookup/dynamiclookup", (HttpRequest req) =>
            {
                var routeIds = QueryValue(req, "routeIDs").Split(',', StringSplitOptions.RemoveEmptyEntries).Select(r => r.Trim()).ToList();
                return Ok(Array(store.Meta["Lookups"].AsArray().Where(l => l["RouteID"] == null || routeIds.Contains(AsString(l["RouteID"])))));
            });
            app.MapGet("/api/rpc/MetadataCalculaton/stoptotal", () => Ok(Array(store.Meta["StopTotals"].AsArray())));
            app.MapGet("/api/rpc/MetadataCalculaton/stoptotalformula", (HttpRequest req) =>
            {
                // One row per stop of the requested routes and stop-total definition.
                var routeIds = QueryValue(req, "routeIDs").Split(',', StringSplitOptions.RemoveEmptyEntries).Select(r => long.TryParse(r.Trim(), out var id) ? id : -1).ToList();
                var stops = store.Routes.Where(r => routeIds.Contains(AsLong(r["RouteID"]))).SelectMany(r => r["Stops"].AsArray()).Select(s => AsLong(s["StopID"])).Distinct();
                long n = 0;
                return Ok(new JsonArray(stops.SelectMany(stop => store.Meta["StopTotals"].AsArray().Select(st => (JsonNode)new JsonObject
                {
                    ["$id"] = ++n, ["ID"] = n, ["StopTotalID"] = AsLong(st["ID"]), ["StopID"] = stop, ["ShowInEOR"] = 1,
                    ["Formula"] = AsString(st["CalculationFormula"]), ["DisplayName"] = AsString(st["DisplayName"]), ["Name"] = AsString(st["Name"])
                })).ToArray()));
            });

            // Contacts (every active user) and teams.
            app.MapGet("/api/rpc/PushNotification/contacts", () =>
                Ok(new JsonArray(store.Users.Where(u => u["IsActive"]?.GetValue<bool>() != false)
                    .Select(u => (JsonNode)new JsonObject { ["UserId"] = AsLong(u["UserId"]), ["UserName"] = AsString(u["UserName"]) }).ToArray())));
            app.MapGet("/api/rpc/team/getAllTeams", () => Ok(Array(store.Teams)));

            // The routes assigned to the session's user.
            app.MapGet("/api/AssignedRoute", (HttpRequest req) =>
            {
                lock (store.Sync)
                {
                    var user = SessionUser(store, req);
                    if (user == null) return Results.Unauthorized();
                    var forDate = QueryDate(QueryValue(req, "forDate")) ?? DateTime.UtcNow.Date;
                    return Ok(new JsonArray((user["Routes"]?.AsArray() ?? new JsonArray()).Select(a => store.Route(AsLong(a["RouteID"]))).Where(r => r != null).Select(r =>
                    {
                        var routeId = AsLong(r["RouteID"]);
                        var wells = store.StopObjects(routeId).Where(x => AsString(x.StopObject["StopObjectType"]) == "Well").Select(x => AsLong(x.StopObject["StopObjectID"]));
                        // A well test is pending when the well has none in the 30 days up to the date asked for.
                        var tested = store.Readings.Where(x => x.Table == "LWellTestReading" && ReadingDay(x.Data) is DateTime d && d > forDate.AddDays(-30) && d <= forDate)
                            .Select(x => AsLong(x.Data["WellID"])).ToHashSet();
                        return (JsonNode)new JsonObject
                        {
                            ["RouteID"] = routeId, ["RouteName"] = AsString(r["RouteName"]),
                            ["PumperAssignedStatus"] = AsString(user["Routes"].AsArray().First(a => AsLong(a["RouteID"]) == routeId)["PumperAssignedStatus"]),
                            ["NoOfStops"] = r["Stops"].AsArray().Count, ["PendingWellTests"] = wells.Count(w => !tested.Contains(w))
                        };
                    }).ToArray()));
                }
            });

            // One route with its stops and stop objects.
            app.MapGet("/api/RouteDetail/{routeId:long}", (long routeId) =>
            {
                lock (store.Sync)
                {
                    var route = store.Route(routeId);
                    if (route == null) return Results.NotFound();
                    var copy = route.DeepClone().AsObject();
                    foreach (var so in copy["Stops"].AsArray().SelectMany(s => s["StopObjects"].AsArray())) so.AsObject().Remove("Events");
                    return Ok(new JsonArray(copy));
                }
            });

            // Dynamic routing: stops ranked by the score of their open events.
            app.MapGet("/api/rpc/DynamicRouting", (HttpRequest req) =>
            {
                lock (store.Sync)
                {
                    var fromDate = QueryDate(QueryValue(req, "fromDate")) ?? DateTime.UtcNow.Date;
                    var routeIds = QueryValue(req, "routeIDs").Split(',', StringSplitOptions.RemoveEmptyEntries).Select(r => long.TryParse(r.Trim(), out var id) ? id : -1);
                    string[] priorities = { "High", "Medium", "Low" };
                    var result = new JsonArray();
                    foreach (var route in routeIds.Select(store.Route).Where(r => r != null))
                    {
                        var stops = route["Stops"].AsArray().Select(stop =>
                        {
                            var objects = stop["StopObjects"].AsArray().Select(so => new
                            {
                                so,
                                events = (so["Events"]?.AsArray() ?? new JsonArray()).Where(e => (Date(e["EventStartDate"]) ?? DateTime.MinValue).Date <= fromDate
                                                                                                 && (Date(e["EventEndDate"]) ?? DateTime.MaxValue).Date >= fromDate).ToList()
                            }).ToList();
                            var open = objects.SelectMany(o => o.events).Where(e => !string.Equals(AsString(e["Status"]), "archived", StringComparison.OrdinalIgnoreCase)).ToList();
                            return new { stop, objects, open, score = open.Sum(e => AsLong(e["Score"])) };
                        }).OrderByDescending(s => s.score).ThenBy(s => AsLong(s.stop["CustomRouteSequence"]) is long c && c > 0 ? c : AsLong(s.stop["RouteSequence"])).ToList();
                        var stp = new JsonArray();
                        JsonNode previous = null;
                        for (int i = 0; i < stops.Count; i++)
                        {
                            var s = stops[i];
                            stp.Add(new JsonObject
                            {
                                ["rutid"] = AsLong(route["RouteID"]), ["DynamicRouteIndex"] = i + 1, ["id"] = AsLong(s.stop["StopID"]), ["n"] = AsString(s.stop["StopName"]),
                                ["lat"] = s.stop["Latitude"].DeepClone(), ["lng"] = s.stop["Longitude"].DeepClone(), ["nobj"] = s.objects.Count,
                                ["Priority"] = priorities.FirstOrDefault(p => s.open.Any(e => string.Equals(AsString(e["Priority"]), p, StringComparison.OrdinalIgnoreCase))) ?? "Low",
                                ["StopDistance"] = previous == null ? 0 : Math.Round(Distance(previous, s.stop), 2), ["TotalDuration"] = s.open.Sum(e => Dec(e["Duration"]) ?? 0),
                                ["TotalScore"] = s.score,
                                ["stpobj"] = new JsonArray(s.objects.Select(o => (JsonNode)new JsonObject
                                {
                                    ["stpid"] = AsLong(s.stop["StopID"]), ["objid"] = AsLong(o.so["StopObjectID"]), ["obtid"] = store.ObjectTypeId(AsString(o.so["StopObjectType"])),
                                    ["Events"] = Array(o.events)
                                }).ToArray())
                            });
                            previous = s.stop;
                        }
                        result.Add(new JsonObject { ["n"] = AsString(route["RouteName"]), ["id"] = AsLong(route["RouteID"]), ["LastRunDate"] = Iso(DateTime.UtcNow), ["stp"] = stp });
                    }
                    return Ok(result);
                }
            });

            // Readings of a route between two dates, as uploaded.
            app.MapGet("/api/rpc/readingdata/routestop", (HttpRequest req) =>
            {
                lock (store.Sync)
                {
                    var from = QueryDate(QueryValue(req, "lastsyncdate")) ?? DateTime.MinValue;
                    var to = QueryDate(QueryValue(req, "toDate")) ?? DateTime.MaxValue;
                    return Ok(store.ReadingsResult(store.ReadingsOf(AsLong(QueryValue(req, "routeID")), from, to).Select(r => (r.Table, r.Data)), false));
                }
            });

            // Readings whose values lie outside their attribute's range, for the days up to forDate (MM/dd/yyyy).
            app.MapGet("/api/rpc/readingdata/routeExceptions", (HttpRequest req) =>
            {
                lock (store.Sync)
                {
                    var forDate = QueryDate(QueryValue(req, "forDate"), "mdy") ?? DateTime.UtcNow.Date;
                    var days = int.TryParse(QueryValue(req, "forDays"), out var n) ? n : 7;
                    var result = new JsonArray();
                    foreach (var routeId in QueryValue(req, "routeIDs").Split(',', StringSplitOptions.RemoveEmptyEntries).Select(r => long.TryParse(r.Trim(), out var id) ? id : -1))
                        foreach (var r in store.ReadingsOf(routeId, forDate.AddDays(-days), forDate))
                        {
                            var entity = Tables.First(t => t.Table == r.Table).Entity;
                            var (route, stop, so) = store.ObjectOf(r, routeId);
                            if (so == null) continue;
                            var type = rt.FirstOrDefault(t => string.Equals(AsString(t["EntityName"]), entity, StringComparison.OrdinalIgnoreCase));
                            foreach (var attr in store.Meta["Attributes"].AsArray().Where(a => string.Equals(AsString(a["EntityName"]), entity, StringComparison.OrdinalIgnoreCase)))
                            {
                                var value = Dec(r.Data[AsString(attr["AttributeName"])]);
                                var min = Dec(attr["MinValue"]); var max = Dec(attr["MaxValue"]);
                                if (value == null || (value >= (min ?? value) && value <= (max ?? value))) continue;
                                result.Add(new JsonObject
                                {
                                    ["rutid"] = routeId, ["stpid"] = AsLong(stop["StopID"]), ["objid"] = AsLong(so["StopObjectID"]), ["obtid"] = store.ObjectTypeId(AsString(so["StopObjectType"])),
                                    ["eid"] = AsLong(attr["EntityID"]), ["envid"] = AsLong(attr["EntityViewID"]), ["id"] = AsLong(attr["ID"]), ["rutn"] = AsString(route["RouteName"]),
                                    ["n"] = AsString(attr["AttributeDisplayName"]), ["stpn"] = AsString(stop["StopName"]), ["stpobj"] = AsString(so["StopObjectName"]),
                                    ["excpnm"] = value < min ? "Below minimum" : "Above maximum", ["envdn"] = AsString(type?["EntityDisplayName"]),
                                    ["excpcd"] = value < min ? 1 : 2, ["rid"] = AsLong(r.Data["ID"] ?? r.Data["TicketID"] ?? r.Data[r.Table.Substring(1) + "ID"]), ["frd"] = Iso(ReadingDay(r.Data).Value)
                                });
                            }
                        }
                    return Ok(result);
                }
            });

            // Stop totals: per stop and day, the sum of the field each stop-total definition adds up.
            app.MapGet("/api/rpc/stoptotals/get", (HttpRequest req) =>
            {
                lock (store.Sync)
                {
                    var routeId = AsLong(QueryValue(req, "routeID"));
                    var readings = store.ReadingsOf(routeId, QueryDate(QueryValue(req, "startDate")) ?? DateTime.MinValue, QueryDate(QueryValue(req, "endDate")) ?? DateTime.MaxValue)
                        .Select(r => (r, stop: store.ObjectOf(r, routeId).Stop)).Where(x => x.stop != null).ToList();
                    var result = new JsonArray();
                    foreach (var def in store.Meta["StopTotals"].AsArray())
                        foreach (var g in readings.Where(x => Dec(x.r.Data[AsString(def["SumOf"])]) != null).GroupBy(x => (stop: AsLong(x.stop["StopID"]), day: ReadingDay(x.r.Data).Value)))
                            result.Add(new JsonObject
                            {
                                ["StopID"] = g.Key.stop, ["StopTotalCalculationsID"] = AsLong(def["ID"]), ["Value"] = g.Sum(x => Dec(x.r.Data[AsString(def["SumOf"])]).Value), ["Date"] = Iso(g.Key.day)
                            });
                    return Ok(result);
                }
            });

            // Strapping tables of the route's tanks.
            app.MapGet("/api/TankStrappingDetail/{routeId:long}", (long routeId) =>
            {
                var ids = store.StopObjects(routeId).Select(x => AsLong(x.StopObject["TankStrappingID"])).Where(id => id != 0).ToHashSet();
                return Ok(Array(store.Strappings.Where(s => ids.Contains(AsLong(s["TankStrappingID"])))));
            });

            // A user's messages (dismissed ones included, flagged) and setting a message's status.
            app.MapGet("/api/rpc/PushNotification/OBTAROMessages", (HttpRequest req) =>
            {
                lock (store.Sync)
                {
                    var from = QueryDate(QueryValue(req, "fromDate"), "mdy");
                    return Ok(Array(store.Messages.Where(m => AsLong(m["uid"]) == AsLong(QueryValue(req, "id")) && (from == null || Date(m["cron"]).Value.ToLocalTime().Date >= from))));
                }
            });
            app.MapPost("/api/rpc/PushNotification/updateOBTAROMessage", (HttpRequest req) =>
            {
                lock (store.Sync)
                {
                    var user = SessionUser(store, req);
                    if (user == null) return SessionInvalid;
                    var message = store.Messages.FirstOrDefault(m => AsLong(m["AlertHistoryID"]) == AsLong(QueryValue(req, "msgid")) && AsLong(m["uid"]) == AsLong(user["UserId"]));
                    if (message == null) return Results.NotFound();
                    if (!long.TryParse(QueryValue(req, "statusid"), out var status)) return Results.BadRequest();
                    message["IsDismissed"] = status;
                    message["mdon"] = Iso(DateTime.UtcNow);
                    return Ok(message.DeepClone());
                }
            });

            // A day's readings of a route, uploaded at sync.
            app.MapPost("/api/rpc/ReadingDataUpload/routestop", async (HttpRequest req) =>
            {
                var body = ParseBody(await Body(req));
                lock (store.Sync)
                {
                    if (SessionUser(store, req, body) == null) return SessionInvalid;
                    if (body == null) return Results.BadRequest();
                    return Ok(new JsonObject { ["Count"] = store.AddUpload(body).Count });
                }
            });

            // The user's own stop order.
            app.MapPost("/api/rpc/stop/customSequence", async (HttpRequest req) =>
            {
                var body = ParseArray(await Body(req));
                lock (store.Sync)
                {
                    if (SessionUser(store, req) == null) return SessionInvalid;
                    if (body == null) return Results.BadRequest();
                    var changed = 0;
                    foreach (var item in body.Where(i => !string.IsNullOrEmpty(AsString(i["id"]))))
                        foreach (var stop in store.Routes.SelectMany(r => r["Stops"].AsArray()).Where(s => AsLong(s["StopID"]) == AsLong(item["id"])))
                        {
                            stop["CustomRouteSequence"] = string.IsNullOrEmpty(AsString(item["cseqn"])) ? "" : AsLong(item["cseqn"]);
                            changed++;
                        }
                    return Ok(new JsonObject { ["Count"] = changed });
                }
            });

            // Status of dynamic-routing events.
            app.MapPut("/api/rpc/Event/putEvents", async (HttpRequest req) =>
            {
                var body = ParseArray(await Body(req));
                lock (store.Sync)
                {
                    if (SessionUser(store, req) == null) return SessionInvalid;
                    if (body == null) return Results.BadRequest();
                    var events = store.StopObjects().SelectMany(x => x.StopObject["Events"]?.AsArray() ?? new JsonArray()).ToList();
                    var changed = 0;
                    foreach (var item in body)
                        foreach (var e in events.Where(e => AsLong(e["ID"]) == AsLong(item["ID"])))
                        {
                            e["Status"] = AsString(item["Status"]);
                            e["ModifiedOn"] = Iso(DateTime.UtcNow);
                            changed++;
                        }
                    return Ok(new JsonObject { ["Count"] = changed });
                }
            });

            // One reading copied onto several objects; answers the readings it made.
            app.MapPost("/api/rpc/readingdataupload/bulkadd", async (HttpRequest req) =>
            {
                var body = ParseBody(await Body(req));
                lock (store.Sync)
                {
                    if (SessionUser(store, req, body?["Reading"]) == null) return SessionInvalid;
                    if (body?["Reading"] is not JsonObject reading) return Results.BadRequest();
                    var added = new List<(string, JsonObject)>();
                    foreach (var objectId in (body["ObjectIds"] as JsonArray ?? new JsonArray()).Select(AsLong))
                    {
                        var copy = (JsonObject)reading.DeepClone();
                        var customIds = new Dictionary<long, long>();
                        foreach (var t in Tables)
                        {
                            var items = t.Table == "LCustomEntity" ? copy[t.Table]?["Readings"] as JsonArray : copy[t.Table] as JsonArray;
                            foreach (var item in items?.OfType<JsonObject>() ?? Enumerable.Empty<JsonObject>())
                            {
                                item[t.IdKey] = objectId;
                                item["UUID"] = Guid.NewGuid().ToString();
                                if (t.Table == "LCustomEntity") item["ID"] = customIds[AsLong(item["ID"])] = store.NextId();
                            }
                        }
                        foreach (var value in CustomKinds.SelectMany(k => copy["LCustomEntity"]?["custo"]?[k] as JsonArray ?? new JsonArray()).OfType<JsonObject>())
                            if (customIds.TryGetValue(AsLong(value["ReadingID"]), out var newId)) { value["ReadingID"] = newId; value["ID"] = newId; }
                        added.AddRange(store.AddUpload(copy));
                    }
                    return Ok(store.ReadingsResult(added, true));
                }
            });

            // Ticket images: uploaded at sync, listed at restore and downloaded by file name.
            app.MapPost("/api/rpc/TicketImage/UploadImage", async (HttpRequest req) =>
            {
                using var buffer = new MemoryStream();
                await req.Body.CopyToAsync(buffer);
                lock (store.Sync)
                {
                    if (SessionUser(store, req) == null) return SessionInvalid;
                    var objectId = AsLong(QueryValue(req, "id"));
                    var fileName = Path.GetFileName(QueryValue(req, "filename").Replace('\\', '/'));
                    if (fileName.Length == 0 || buffer.Length == 0) return Results.BadRequest();
                    var (route, stop, so) = store.StopObjects().FirstOrDefault(x => AsLong(x.StopObject["StopObjectID"]) == objectId);
                    // The client names the file route_stop_object_objecttype_ticket_tickettype_ticks_WIN.jpg.
                    var parts = Path.GetFileNameWithoutExtension(fileName).Split('_');
                    long ticketId = parts.Length >= 6 ? AsLong(parts[4]) : 0, ticketTypeId = parts.Length >= 6 ? AsLong(parts[5]) : AsLong(QueryValue(req, "type"));
                    var tkNumber = QueryValue(req, "tkNumber");
                    if (ticketId <= 0)
                        ticketId = AsLong(store.Readings.LastOrDefault(r => r.Table is "LTankRunTicket" or "LMeterLACTTicket" && AsString(r.Data["TicketNumber"]) == tkNumber
                                                                       && AsLong(r.Data[r.Table == "LTankRunTicket" ? "TankID" : "MeterID"]) == objectId)?.Data["TicketID"]);
                    if (ticketId <= 0) ticketId = store.NextId();
                    store.Images.RemoveAll(i => i.FileName == fileName);
                    var image = new TicketImage
                    {
                        RouteID = AsLong(route?["RouteID"]), StopID = AsLong(stop?["StopID"]), ObjectID = objectId, ObjectType = AsString(so?["StopObjectType"]), TicketID = ticketId,
                        TicketTypeID = ticketTypeId, TicketNumber = tkNumber, FileName = fileName, TicketDate = QueryDate(QueryValue(req, "readingDate")) ?? DateTime.UtcNow.Date,
                        CreatedOn = DateTime.UtcNow, ModifiedOn = DateTime.UtcNow, Bytes = buffer.ToArray()
                    };
                    store.Images.Add(image);
                    return Ok(new JsonObject { ["TicketID"] = ticketId, ["ImageURL"] = fileName });
                }
            });
            app.MapGet("/api/rpc/ticketImage/ticketImages", (HttpRequest req) =>
            {
                lock (store.Sync)
                {
                    var from = QueryDate(QueryValue(req, "lastsyncdate")) ?? DateTime.MinValue;
                    var to = QueryDate(QueryValue(req, "todate")) ?? DateTime.MaxValue;
                    return Ok(new JsonArray(store.Images.Where(i => i.RouteID == AsLong(QueryValue(req, "routeID")) && i.TicketDate >= from && i.TicketDate <= to).Select(i => (JsonNode)new JsonObject
                    {
                        ["RouteID"] = i.RouteID, ["StopID"] = i.StopID, ["ObjectID"] = i.ObjectID, ["ObjectType"] = i.ObjectType, ["TicketID"] = i.TicketID,
                        ["TicketTypeID"] = i.TicketTypeID, ["TicketDate"] = Iso(i.TicketDate), ["ImageURL"] = i.FileName, ["CreatedOn"] = Iso(i.CreatedOn), ["ModifiedOn"] = Iso(i.ModifiedOn)
                    }).ToArray()));
                }
            });
            app.MapGet("/api/rpc/TicketImage/ticketDownload", (HttpRequest req) =>
            {
                lock (store.Sync)
                {
                    var image = store.Images.LastOrDefault(i => i.TicketID == AsLong(QueryValue(req, "ticketId")) && i.TicketTypeID == AsLong(QueryValue(req, "ticketTypeID")));
                    return image == null ? Results.NotFound() : Results.Bytes(image.Bytes, "application/octet-stream");
                }
            });

            // Pictures of stop objects: uploaded at sync, listed at restore (by upload day) and downloaded by file name.
            app.MapPost("/api/rpc/ObjectImage/UploadImage", async (HttpRequest req) =>
            {
                using var buffer = new MemoryStream();
                await req.Body.CopyToAsync(buffer);
                lock (store.Sync)
                {
                    if (SessionUser(store, req) == null) return SessionInvalid;
                    var objectId = AsLong(QueryValue(req, "id"));
                    var fileName = Path.GetFileName(QueryValue(req, "filename").Replace('\\', '/'));
                    if (fileName.Length == 0 || buffer.Length == 0) return Results.BadRequest();
                    var (route, stop, so) = store.StopObjects().FirstOrDefault(x => AsLong(x.StopObject["StopObjectID"]) == objectId);
                    store.ObjectImages.RemoveAll(i => i.FileName == fileName);
                    store.ObjectImages.Add(new TicketImage
                    {
                        RouteID = AsLong(route?["RouteID"]), StopID = AsLong(stop?["StopID"]), ObjectID = objectId, ObjectType = AsString(so?["StopObjectType"]), TicketTypeID = AsLong(QueryValue(req, "type")),
                        FileName = fileName, CreatedOn = DateTime.UtcNow, ModifiedOn = DateTime.UtcNow, Bytes = buffer.ToArray()
                    });
                    return Ok(new JsonObject { ["ImageURL"] = fileName });
                }
            });
            app.MapGet("/api/rpc/objectImage/objectImages", (HttpRequest req) =>
            {
                lock (store.Sync)
                {
                    var from = QueryDate(QueryValue(req, "lastsyncdate")) ?? DateTime.MinValue;
                    var to = QueryDate(QueryValue(req, "todate")) ?? DateTime.MaxValue;
                    return Ok(new JsonArray(store.ObjectImages.Where(i => i.RouteID == AsLong(QueryValue(req, "routeID")) && i.CreatedOn.ToLocalTime().Date >= from && i.CreatedOn.ToLocalTime().Date <= to).Select(i => (JsonNode)new JsonObject
                    {
                        ["RouteID"] = i.RouteID, ["StopID"] = i.StopID, ["ObjectID"] = i.ObjectID, ["ObjectTypeID"] = store.ObjectTypeId(i.ObjectType), ["ObjectType"] = i.ObjectType,
                        ["ImageURL"] = i.FileName, ["CreatedOn"] = Iso(i.CreatedOn), ["ModifiedOn"] = Iso(i.ModifiedOn)
                    }).ToArray()));
                }
            });
            app.MapGet("/api/rpc/ObjectImage/objectDownload", (HttpRequest req) =>
            {
                lock (store.Sync)
                {
                    var image = store.ObjectImages.LastOrDefault(i => i.ObjectID == AsLong(QueryValue(req, "id")) && i.FileName == QueryValue(req, "filename"));
                    return image == null ? Results.NotFound() : Results.Bytes(image.Bytes, "application/octet-stream");
                }
            });
        }

        static JsonObject ParseBody(string text)
        {
            try { return JsonNode.Parse(text) as JsonObject; } catch (JsonException) { return null; }
        }

        static JsonArray ParseArray(string text)
        {
            try { return JsonNode.Parse(text) as JsonArray; } catch (JsonException) { return null; }
        }

        /// <summary>Great-circle distance in miles between two stops.</summary>
        static double Distance(JsonNode a, JsonNode b)
        {
            double Rad(JsonNode n) => (double)(Dec(n) ?? 0) * Math.PI / 180;
            double dLat = Rad(b["Latitude"]) - Rad(a["Latitude"]), dLng = Rad(b["Longitude"]) - Rad(a["Longitude"]);
            var h = Math.Pow(Math.Sin(dLat / 2), 2) + Math.Cos(Rad(a["Latitude"])) * Math.Cos(Rad(b["Latitude"])) * Math.Pow(Math.Sin(dLng / 2), 2);
            return 3958.8 * 2 * Math.Asin(Math.Sqrt(h));
        }
    }
}
