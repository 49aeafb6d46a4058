// Stand-in for the company server that the RestAPI (007) talks to: the in-memory store behind it, seeded from the
// JSON files in data/ (users, teams, routes with stops and objects, tank strapping, metadata, messages, app
// versions), holding sessions, uploaded readings and ticket images for as long as the process runs.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;

namespace OBTAROServer
{
    public class TicketImage
    {
        public long RouteID, StopID, ObjectID, TicketID, TicketTypeID;
        public string ObjectType, TicketNumber, FileName;
        public DateTime TicketDate, CreatedOn, ModifiedOn;
        public byte[] Bytes;
    }

    public class StoredReading
    {
        public string Table;
        public long RouteID;
        public JsonObject Data;
    }

    public class Store
    {
        // Reading tables as the client uploads them: key of the object id, entity name in the metadata, and the key the
        // bulk-add answer uses for the same table.
        public static readonly (string Table, string IdKey, string Entity, string BulkKey)[] Tables =
        {
            ("LWellReading", "WellID", "WellReading", "LWellReading"),
            ("LWellTestReading", "WellID", "WellTestReading", "LWellTestReading"),
            ("LDowntimeEvent", "WellID", "DowntimeEvent", "LDownTimeEvent"),
            ("LSinglePhaseOilTankReading", "SinglePhaseTankID", "SinglePhaseOilTankReading", "LSinglePhaseOilTankReading"),
            ("LSinglePhaseWaterTankReading", "SinglePhaseTankID", "SinglePhaseWaterTankReading", "LSinglePhaseWaterTankReading"),
            ("LDualPhaseOilWaterTankReading", "DualPhaseTankID", "DualPhaseOilWaterTankReading", "LDualPhaseOilWaterTankReading"),
            ("LTankRunTicket", "TankID", "TankRunTicket", "LTankRunTicket"),
            ("LEquipmentReading", "EquipmentID", "EquipmentReading", "LEquipmentReading"),
            ("LDigitalMeterGASReading", "DigitalMeterID", "DigitalMeterGasReading", "LDigitalMeterGASReading"),
            ("LDigitalMeterOilWaterReading", "DigitalMeterID", "DigitalMeterOilWaterReading", "LDigitalMeterOilWaterReading"),
            ("LLACTMeterReading", "LACTMeterID", "LACTMeterReading", "LLACTMeterReading"),
            ("LMeterLACTTicket", "MeterID", "MeterLactTicket", "LMeterLactTicket"),
            ("LOdometerMeterReading", "MeterID", "OdometerMeterReading", "LOdometerMeterReading"),
            ("LCustomEntity", "ObjectID", null, "LCustomEntity"),
        };
        public static readonly string[] CustomKinds = { "decs", "txts", "ints", "strs", "dts", "bits" };

        public readonly object Sync = new object();
        public JsonArray Users, Teams, Routes, Strappings, Messages, AppVersions;
        public JsonObject Meta;
        public readonly Dictionary<string, JsonObject> Sessions = new Dictionary<string, JsonObject>();
        public readonly List<StoredReading> Readings = new List<StoredReading>();
        public readonly List<(string Kind, JsonObject Data)> CustomValues = new List<(string, JsonObject)>();
        public readonly List<TicketImage> Images = new List<TicketImage>();
        public readonly List<TicketImage> ObjectImages = new List<TicketImage>();
        long nextId = 100000;

        public Store(string dataFolder)
        {
            JsonNode Load(string name) => JsonNode.Parse(File.ReadAllText(Path.Combine(dataFolder, name)));
            Users = (JsonArray)Load("users.json");
            Teams = (JsonArray)Load("teams.json");
            Routes = (JsonArray)Load("routes.json");
            Strappings = (JsonArray)Load("strappings.json");
            Messages = (JsonArray)Load("messages.json");
            AppVersions = (JsonArray)Load("appversions.json");
            Meta = (JsonObject)Load("metadata.json");
            // The client takes each metadata row's and each object's local key from "$id": give every one a unique number.
            long refId = 1;
            foreach (var list in new[] { "ObjectTypes", "ReadingTypes", "Attributes", "PicklistSets", "Picklists", "Purchasers", "Transporters", "Lookups", "StopTotals" })
                foreach (var item in Meta[list].AsArray()) item["$id"] = refId++;
            foreach (var (_, _, so) in StopObjects()) so["Object"]["$id"] = refId++;
            var now = Iso(DateTime.UtcNow);
            foreach (var m in Messages) { m["cron"] = now; m["rcon"] = now; m["mdon"] = now; }
        }

        public long NextId() => ++nextId;

        public static string AsString(JsonNode n) => n == null ? null : n is JsonValue v && v.TryGetValue(out string s) ? s : n.ToJsonString();
        public static long AsLong(JsonNode n) => long.TryParse(AsString(n), NumberStyles.Any, CultureInfo.InvariantCulture, out var l) ? l
            : decimal.TryParse(AsString(n), NumberStyles.Any, CultureInfo.InvariantCulture, out var d) ? (long)d : 0;
        public static decimal? Dec(JsonNode n) => decimal.TryParse(AsString(n), NumberStyles.Any, CultureInfo.InvariantCulture, out var d) ? d : null;
        public static string Iso(DateTime d) => d.ToString("yyyy-MM-ddTHH:mm:ss" + (d.Kind == DateTimeKind.Utc ? "Z" : ""), CultureInfo.InvariantCulture);

        public static DateTime? Date(JsonNode n) =>
            DateTime.TryParse(AsString(n), CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out var d) ? d : null;

        /// <summary>Parses a date sent in a query whatever the client's date separator: order "ymd" or "mdy".</summary>
        public static DateTime? QueryDate(string text, string order = "ymd")
        {
            var parts = (text ?? "").Split(new[] { '/', '-', '.', ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length < 3 || !parts.Take(3).All(p => int.TryParse(p, out _))) return DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.None, out var d) ? d.Date : null;
            var n = parts.Take(3).Select(int.Parse).ToArray();
            try { return order == "ymd" ? new DateTime(n[0], n[1], n[2]) : new DateTime(n[2], n[0], n[1]); } catch { return null; }
        }

        /// <summary>The date a reading belongs to.</summary>
        public static DateTime? ReadingDay(JsonObject r) =>
            new[] { "ReadingDate", "RecordDate", "TicketDate", "ProductionDate", "DownTimeStartDate", "CreatedOn" }.Select(k => Date(r[k])).FirstOrDefault(d => d.HasValue)?.Date;

        public IEnumerable<(JsonObject Route, JsonObject Stop, JsonObject StopObject)> StopObjects(long routeId = 0) =>
            from route in Routes.Select(r => r.AsObject()) where routeId == 0 || AsLong(route["RouteID"]) == routeId
            from stop in route["Stops"].AsArray().Select(s => s.AsObject())
            from so in stop["StopObjects"].AsArray().Select(o => o.AsObject())
            select (route, stop, so);

        public JsonObject Route(long routeId) => Routes.Select(r => r.AsObject()).FirstOrDefault(r => AsLong(r["RouteID"]) == routeId);

        public long ObjectTypeId(string name) =>
            AsLong(Meta["ObjectTypes"].AsArray().FirstOrDefault(t => string.Equals(AsString(t["Name"]), name, StringComparison.OrdinalIgnoreCase))?["ID"] ?? 1);

        public long EntityId(string entity) =>
            AsLong(Meta["ReadingTypes"].AsArray().FirstOrDefault(t => string.Equals(AsString(t["EntityName"]), entity, StringComparison.OrdinalIgnoreCase))?["EntityID"]);

        /// <summary>The stop object a stored reading is taken on (null when it is on no route).</summary>
        public (JsonObject Route, JsonObject Stop, JsonObject StopObject) ObjectOf(StoredReading r, long routeId = 0)
        {
            var idKey = Tables.First(t => t.Table == r.Table).IdKey;
            return StopObjects(routeId).FirstOrDefault(x => AsLong(x.StopObject["StopObjectID"]) == AsLong(r.Data[idKey]));
        }

        public IEnumerable<StoredReading> ReadingsOf(long routeId, DateTime from, DateTime to) =>
            Readings.Where(r => (r.RouteID == routeId || ObjectOf(r, routeId).Route != null)
                                && ReadingDay(r.Data) is DateTime d && d >= from.Date && d <= to.Date);

        /// <summary>
        /// Keeps one uploaded reading. The client writes every null as "" (numbers too), so those keys are dropped;
        /// a re-upload of the same UUID replaces the earlier copy; tickets and custom readings get a server id when
        /// they have none, and every reading carries CreatedOn/ModifiedOn.
        /// </summary>
        public JsonObject AddReading(string table, long routeId, JsonObject data)
        {
            foreach (var key in data.Where(p => p.Value is JsonValue v && v.TryGetValue(out string s) && s == "").Select(p => p.Key).ToList())
                data.Remove(key);
            var idKey = table == "LCustomEntity" ? "ID" : table is "LTankRunTicket" or "LMeterLACTTicket" ? "TicketID" : null;
            if (idKey != null && AsLong(data[idKey]) <= 0) data[idKey] = NextId();
            var now = Iso(DateTime.UtcNow);
            data["CreatedOn"] ??= now;
            data["ModifiedOn"] ??= now;
            var uuid = AsString(data["UUID"]);
            if (!string.IsNullOrEmpty(uuid)) Readings.RemoveAll(r => r.Table == table && AsString(r.Data["UUID"]) == uuid);
            Readings.Add(new StoredReading { Table = table, RouteID = routeId, Data = data });
            return data;
        }

        public void AddCustomValue(string kind, JsonObject data)
        {
            foreach (var key in data.Where(p => p.Key != "v" && p.Value is JsonValue v && v.TryGetValue(out string s) && s == "").Select(p => p.Key).ToList())
                data.Remove(key);
            CustomValues.RemoveAll(c => c.Kind == kind && AsLong(c.Data["ReadingID"]) == AsLong(data["ReadingID"]) && AsLong(c.Data["attid"]) == AsLong(data["attid"]));
            CustomValues.Add((kind, data));
        }

        /// <summary>Stores the reading sections of an upload body ("Lxxx": [...] and "LCustomEntity": {...}).</summary>
        public List<(string Table, JsonObject Data)> AddUpload(JsonObject body)
        {
            var added = new List<(string, JsonObject)>();
            var routeId = AsLong(body["RouteID"]);
            foreach (var t in Tables.Where(t => t.Table != "LCustomEntity"))
                if (body[t.Table] is JsonArray list)
                    foreach (var item in list.OfType<JsonObject>().ToList())
                        added.Add((t.Table, AddReading(t.Table, routeId, (JsonObject)item.DeepClone())));
            if (body["LCustomEntity"] is JsonObject custom)
            {
                foreach (var item in (custom["Readings"] as JsonArray ?? new JsonArray()).OfType<JsonObject>().ToList())
                    added.Add(("LCustomEntity", AddReading("LCustomEntity", routeId, (JsonObject)item.DeepClone())));
                foreach (var kind in CustomKinds)
                    foreach (var item in (custom["custo"]?[kind] as JsonArray ?? new JsonArray()).OfType<JsonObject>().ToList())
                        AddCustomValue(kind, (JsonObject)item.DeepClone());
            }
            return added;
        }

        /// <summary>
        /// Builds the readings answer: one member per table, {"EntityID":..,"Readings":[..]}, with the keys renamed
        /// where the download model names them differently from the upload; custom readings carry their values in "custo".
        /// </summary>
        public JsonObject ReadingsResult(IEnumerable<(string Table, JsonObject Data)> readings, bool bulkKeys)
        {
            var result = new JsonObject();
            var all = readings.ToList();
            foreach (var t in Tables.Where(t => t.Table != "LCustomEntity"))
            {
                var items = all.Where(r => r.Table == t.Table).Select(r => (JsonObject)r.Data.DeepClone()).ToList();
                if (items.Count == 0) continue;
                foreach (var item in items)
                {
                    if (t.Table == "LOdometerMeterReading") Rename(item, "MeterID", "OdometerMeterID");
                    if (t.Table is "LTankRunTicket" or "LMeterLACTTicket") Rename(item, "TicketID", "ID");
                }
                result[bulkKeys ? t.BulkKey : t.Table] = new JsonObject { ["EntityID"] = EntityId(t.Entity), ["Readings"] = new JsonArray(items.ToArray<JsonNode>()) };
            }
            var customs = all.Where(r => r.Table == "LCustomEntity").Select(r => (JsonObject)r.Data.DeepClone()).ToList();
            if (customs.Count > 0)
            {
                var ids = customs.Select(c => AsLong(c["ID"])).ToHashSet();
                var custo = new JsonObject();
                foreach (var kind in CustomKinds)
                    custo[kind] = new JsonArray(CustomValues.Where(c => c.Kind == kind && ids.Contains(AsLong(c.Data["ReadingID"])))
                        .Select(c => { var v = (JsonObject)c.Data.DeepClone(); if (kind == "txts") Rename(v, "v", "Value"); return (JsonNode)v; }).ToArray());
                result["LCustomEntity"] = new JsonObject { ["EntityID"] = AsLong(customs[0]["ReadingEntityID"]), ["Readings"] = new JsonArray(customs.ToArray<JsonNode>()), ["custo"] = custo };
            }
            return result;
        }

        static void Rename(JsonObject o, string from, string to)
        {
            if (!o.ContainsKey(from)) return;
            var v = o[from];
            o.Remove(from);
            o.Remove(to);
            o[to] = v;
        }
    }
}
