/*
 * Downloads the reading data recorded at one route's stops from a REST service and copies it into
 * the local database. A caller builds an instance with the route, the date window, the user and an
 * optional team, which fixes the request URL. GetAllReadingTypes fetches the JSON, splits its
 * Result object by table name and deserializes each reading into a list on a ReadingType
 * container. ParallelRWReadingsToDB writes that container table by table in parallel.
 * ReadAndWriteReadingTypesToDatabase writes it sequentially. ParallelRWMissingReadingsToDB writes
 * the ready-made entity lists of a ReadingInfo in parallel.
 */
namespace TordeLio.OBTARO.RestAPI
{
    using BL.Impls;
    using BL.Interfaces;
    using BL.Utils;
    using CommonUtils;
    using DataEntities;
    using Model.ModelExt;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using TordeLio.OBTARO.Common.Responses;
    using TordeLio.OBTARO.Common.Utils;
    using static TordeLio.OBTARO.Common.Utils.Enumerations;
    using System;
    using System.Collections.Generic;
    using System.Configuration;
    using System.Diagnostics;
    using System.Linq;
    using System.Net.Http;
    using System.Threading.Tasks;
    using RestModels;
    using Json;
    using AutoMapper;
    using Infrastructure;
    using ReadingType = RestModels.ReadingType;
    using Stop = Model.ModelExt.Stop;

    /// <summary>
    /// The instance holds only request settings and the table-name list. Every write method creates
    /// its own business-layer objects and lists on each call. Between a fetch and a write, nothing
    /// passes through the instance except what the caller hands back in.
    /// </summary>
    public class ReadingsData : BaseHttpClient
    {
        #region Member Variables

        private DateTime _lastSyncDate;
        /// <summary>
        /// Relative path of the route-stop reading endpoint. The full constructor prefixes it with
        /// VirtualRestPath and appends the query string.
        /// </summary>
        private string readingsURL = "/api/rpc/readingdata/routestop";
        /// <summary>
        /// Complete request URL, set only by the constructor that takes dates. The other two
        /// constructors leave it empty, and GetAllReadingTypes passes it unchanged to AsyncGetCall.
        /// It is also appended to the message sent when parsing fails.
        /// </summary>
        private string fullReadingsURL = string.Empty;
        private long RouteID = 0;
        /// <summary>
        /// User name given to the full constructor. It is passed along with every error report the
        /// fetch produces, both the Messenger tuple and the HTTPUtils call.
        /// </summary>
        string userName = "";
        /// <summary>
        /// The same string serves two purposes. It is the Messenger token under which parse
        /// failures are sent, and it is the feedback name handed to HTTPUtils for HTTP failures.
        /// </summary>
        string feedbackName = "RestoreAPIError";

        /// <summary>
        /// Table names that drive the two parallel write methods. Parallel.ForEach hands each entry
        /// to SaveReadingsToDB or SaveMissingReadingsToDB, which compare it with Equals against
        /// LogTableNames.ToString() to choose a branch. A new reading table needs both an entry
        /// here and a matching branch, because a name that matches no branch writes nothing. All 20
        /// entries have a branch in SaveReadingsToDB. SaveMissingReadingsToDB has none for
        /// LWellTestReading, LDowntimeEvent, LTankRunTicket or LMeterLACTTicket.
        /// </summary>
        private string[] currReadings = new string[] {        
            LogTableNames.LEquipmentReading.ToString(),
            LogTableNames.LDigitalMeterGASReading.ToString(),
            LogTableNames.LDigitalMeterOilWaterReading.ToString(),
            LogTableNames.LLACTMeterReading.ToString(),
            LogTableNames.LOdometerMeterReading.ToString(),
            LogTableNames.LSinglePhaseOilTankReading.ToString(),
            LogTableNames.LSinglePhaseWaterTankReading.ToString(),
            LogTableNames.LDualPhaseOilWaterTankReading.ToString(),
            LogTableNames.LWellReading.ToString(),
            LogTableNames.LWellTestReading.ToString(),
            LogTableNames.LMeterLACTTicket.ToString(),
            LogTableNames.LTankRunTicket.ToString(),
            LogTableNames.LCustomEntity.ToString(),
            LogTableNames.LDowntimeEvent.ToString(),
            LogTableNames.LDecimalReading.ToString(),                //  New entity mapping
            LogTableNames.LIntegerReading.ToString(),
            LogTableNames.LTextReading.ToString(),
            LogTableNames.LBitReading.ToString(),
            LogTableNames.LStringReading.ToString(),
            LogTableNames.LDateReading.ToString() };

        #endregion

        #region Constructor

        /// <summary>
        /// Keeps only the route ID and leaves fullReadingsURL empty. The write methods read no
        /// per-instance setting besides currReadings, so this constructor is enough for them.
        /// </summary>
        public ReadingsData(long routeID)
        {
            RouteID = routeID;
        }

        /// <summary>
        /// Constructor to initialize Readings URL
        /// </summary>
        /// <param name="routeID">Route ID</param>
        /// <param name="lastSyncDate">date of last sync</param>
        /// <param name="uName">User Name</param>        
        public ReadingsData(long routeID, DateTime lastSyncDate, DateTime toDate, string uName, long teamId = -1)
        {
            this._lastSyncDate = lastSyncDate;
            bool timeModeEnabled = false;
            bool.TryParse(ConfigurationManager.AppSettings["CognitoAuthEnabled"], out timeModeEnabled);
            // The team filter is optional. The default of -1 adds nothing, while any other value
            // appends a teamId parameter; for example, teamId 7 gives "&teamId=7".
            string teamStr = teamId != -1 ? "&teamId=" + teamId : "";
            userName = uName;
            // Builds the request from ten pieces in the order of placeholders {0} to {9}. With
            // routeID 42 and teamId 7 the query becomes
            // ?routeID=42&lastsyncdate=...&toDate=...&filterByReadingDate=true&teamId=7. Both
            // dates are formatted as yyyy-MM-dd, so their time of day is dropped and only whole
            // days reach the server. Adding a parameter means adding both a placeholder and an
            // argument.
            this.fullReadingsURL = string.Format("{0}{1}{2}{3}{4}{5}{6}{7}{8}{9}",

                                                                                    VirtualRestPath,
                                                                                   readingsURL,
                                                                                   "?routeID=",
                                                                                   routeID,
                                                                                   "&lastsyncdate=",
                                                                                   lastSyncDate.ToString("yyyy-MM-dd"),
                                                                                   "&toDate=",
                                                                                   toDate.ToString("yyyy-MM-dd"),
                                                                                   "&filterByReadingDate=true",
                                                                                   teamStr
                                                                                   );
            this.RouteID = routeID;
        }

        /// <summary>
        /// Leaves every field at its initializer. None of the write methods read the URL, the user
        /// or the route, so they work on an instance built this way.
        /// </summary>
        public ReadingsData()
        {

        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Gets all the reading types
        /// </summary>
        /// <returns>returns the list reading types</returns>
        public OBTAROApiResult<ReadingType> GetAllReadingTypes()
        {
            // Assigned in each of the three outcomes (parsed, parse failure, HTTP failure), so a
            // normal return never yields null.
            OBTAROApiResult<ReadingType> list = null;
            // Container filled table by table below and returned in every outcome. It is empty
            // after an HTTP failure and may be partly filled when parsing stops on an exception.
            var targetList = new ReadingType();
            JObject jsonData = null;
            List<string> warnings = null;
            var apiManager = new APICallHelper();
            // Sends the GET to the URL built in the constructor. The call yields an
            // HttpResponseMessage rather than a task, so the code below runs with the response
            // already in hand.
            HttpResponseMessage httpResponse = apiManager.AsyncGetCall(this.fullReadingsURL);
            // Only a 2xx status leads to parsing. Any other status goes to the else branch, which
            // builds a failure result from the response through HTTPUtils.
            if (httpResponse.IsSuccessStatusCode)
            {
                // The body is read asynchronously, but the .Result access below blocks the calling
                // thread until the whole body is available.
                Task<string> responseContent = httpResponse.Content.ReadAsStringAsync();
                // The body must be a JSON object. Parse runs before the try, so a body that is not
                // valid JSON throws out of this method instead of producing a failure result.
                jsonData = JObject.Parse(responseContent.Result.ToString());
                try
                {
                    // Iterates the properties of the top-level Result object. Each property is one
                    // table, with a path such as Result.LWellReading, and the checks below choose
                    // a branch by the path's ending. If Result is absent, SelectToken returns
                    // null, the foreach throws, and the catch turns that into a failure result.
                    foreach (var token in jsonData.SelectToken("Result"))
                    {

                        // The table checks below are separate ifs rather than else-ifs. No table
                        // name in them is a suffix of another (LWellReading and LWellTestReading,
                        // for instance, end differently), so each path enters at most one branch.
                        if (token.Path != null)
                        {
                            // Every table branch has the same shape. The property's value must be
                            // an object with an EntityID and a Readings array. Each array element
                            // is turned back into text with ToString, deserialized into the
                            // table's REST model through a JsonSpecsConvertor set to that table's
                            // ReadingObjectType, and appended to the matching list on targetList.
                            if (token.Path.EndsWith(LogTableNames.LWellReading.ToString()))
                            {
                                // The children of a JProperty are its single value, so this array
                                // holds one element, and SingleOrDefault below returns that value
                                // object.
                                var children = token.Children().ToArray();

                                // HasValues is false for an empty object or array, so a table sent
                                // with no content is skipped and its list stays as it was.
                                if (children != null && children.First().HasValues)
                                {
                                    // The cast to long requires EntityID to be present and
                                    // numeric. Otherwise it throws, and the catch marks the whole
                                    // fetch as failed.
                                    var entityId = (long)children.SingleOrDefault()["EntityID"];

                                    // Readings keep the server's array order within each list. An
                                    // element the converter cannot read throws and ends parsing
                                    // for every remaining table, not just this one.
                                    children.SingleOrDefault()["Readings"].ToList().ForEach(item =>
                                    {
                                        // A converter is created per element with the table's
                                        // ReadingObjectType. In each branch, the model type, the
                                        // ReadingObjectType and the target list all name the same
                                        // table.
                                        RestModels.WellReading wellReading = JsonConvert
                                            .DeserializeObject<RestModels.WellReading>(item.ToString(),
                                            new JsonSpecsConvertor(ReadingObjectType.LWellReading));
                                        targetList.WellReadings.Add(wellReading);
                                    });
                                }
                            }

                            // The downtime table name is matched ignoring case, so any
                            // capitalisation of LDowntimeEvent at the end of the path is accepted.
                            // The other checks use the default EndsWith, which is case-sensitive.
                            if (token.Path.EndsWith(LogTableNames.LDowntimeEvent.ToString(), StringComparison.CurrentCultureIgnoreCase))
                            {
                                var children = token.Children().ToArray();

                                if (children != null && children.First().HasValues)
                                {
                                    var entityId = (long)children.SingleOrDefault()["EntityID"];

                                    children.SingleOrDefault()["Readings"].ToList().ForEach(item =>
                                    {
                                        RestModels.DownTimeEvent downtimeEvent = JsonConvert
                                            .DeserializeObject<RestModels.DownTimeEvent>(item.ToString(),
                                            new JsonSpecsConvertor(ReadingObjectType.LDowntimeEvent));
                                        targetList.DownTimeEvents.Add(downtimeEvent);
                                    });
                                }
                            }

                            if (token.Path.EndsWith(LogTableNames.LWellTestReading.ToString()))
                            {
                                var children = token.Children().ToArray();

                                if (children != null && children.First().HasValues)
                                {
                                    var entityId = (long)children.SingleOrDefault()["EntityID"];
                                    children.SingleOrDefault()["Readings"].ToList().ForEach(item =>
                                    {
                                        WellTestReading wellTestReading = JsonConvert
                                            .DeserializeObject<WellTestReading>(item.ToString(),
                                            new JsonSpecsConvertor(ReadingObjectType.LWellTestReading));
                                        // Only well tests, tank run tickets, LACT tickets and
                                        // custom readings are flagged IsSyncedToServer = 1 while
                                        // parsing. The other reading types keep whatever value the
                                        // converter produced.
                                        wellTestReading.IsSyncedToServer = 1;
                                        targetList.WellTestReadings.Add(wellTestReading);
                                    });
                                }
                            }

                            // The single-phase oil, single-phase water and dual-phase oil/water
                            // tank tables each fill their own list with the same pattern. Only the
                            // model type, the converter's ReadingObjectType and the target list
                            // differ.
                            if (token.Path.EndsWith(LogTableNames.LSinglePhaseOilTankReading.ToString()))
                            {
                                var children = token.Children().ToArray();

                                if (children != null && children.First().HasValues)
                                {
                                    var entityId = (long)children
                                        .SingleOrDefault()["EntityID"];
                                    children.SingleOrDefault()["Readings"]
                                        .ToList().ForEach(item =>
                                        {
                                            RestModels.SinglePhaseOilTankReading
                                            singlePhaseOilTank = JsonConvert
                                                        .DeserializeObject<RestModels.SinglePhaseOilTankReading>
                                                        (item.ToString(),
                                                        new JsonSpecsConvertor(
                                                        ReadingObjectType.LSinglePhaseOilTankReading));
                                            targetList.SinglePhaseOilTankReadings
                                            .Add(singlePhaseOilTank);
                                        });
                                }
                            }

                            if (token.Path.EndsWith(LogTableNames.LSinglePhaseWaterTankReading.ToString()))
                            {
                                var children = token.Children().ToArray();

                                if (children != null && children.First().HasValues)
                                {
                                    var entityId = (long)children
                                        .SingleOrDefault()["EntityID"];
                                    children.SingleOrDefault()["Readings"]
                                        .ToList().ForEach(item =>
                                        {
                                            RestModels.SinglePhaseWaterTankReading
                                            singlePhaseWaterTankReading
                                            = JsonConvert
                                            .DeserializeObject<RestModels.SinglePhaseWaterTankReading>(item.ToString(),
                                                                new JsonSpecsConvertor
                                                                (ReadingObjectType.LSinglePhaseWaterTankReading));
                                            targetList
                                            .SinglePhaseWaterTankReadings
                                            .Add(singlePhaseWaterTankReading);
                                        });
                                }
                            }

                            if (token.Path.EndsWith(LogTableNames.LDualPhaseOilWaterTankReading.ToString()))
                            {
                                var children = token.Children().ToArray();

                                if (children != null && children.First().HasValues)
                                {
                                    var entityId = (long)children
                                        .SingleOrDefault()["EntityID"];
                                    children.SingleOrDefault()["Readings"]
                                        .ToList().ForEach(item =>
                                        {
                                            RestModels.DualPhaseOilWaterTankReading
                                            dualPhaseOilWaterTankReading = JsonConvert
                                            .DeserializeObject<RestModels.DualPhaseOilWaterTankReading>(
item.ToString(),
                                            new JsonSpecsConvertor
                                            (ReadingObjectType.LDualPhaseOilWaterTankReading));
                                            targetList.DualPhaseOilWaterTankReadings
                                            .Add(dualPhaseOilWaterTankReading);
                                        });
                                }
                            }

                            if (token.Path.EndsWith(LogTableNames.LTankRunTicket.ToString()))
                            {
                                var children = token.Children().ToArray();

                                if (children != null && children.First().HasValues)
                                {
                                    var entityId = (long)children
                                        .SingleOrDefault()["EntityID"];
                                    children.SingleOrDefault()["Readings"]
                                        .ToList().ForEach(item =>
                                        {
                                            RestModels.TankRunTicket
                                            tankRunTicketReading = JsonConvert
                                            .DeserializeObject<RestModels.TankRunTicket>(item.ToString(),
                                            new JsonSpecsConvertor(ReadingObjectType.LTankRunTicket));

                                            tankRunTicketReading
                                            .IsSyncedToServer = 1;

                                            if (ConfigurationManager.AppSettings
                                                .AllKeys.Contains("FillSealForTicket") &&
                                                ConfigurationManager.AppSettings
                                                ["FillSealForTicket"]
                                                .Equals("True",
                                                StringComparison
                                                .CurrentCultureIgnoreCase))
                                            {
                                                targetList
                                                .TankRunTickets
                                                .Add(tankRunTicketReading);
                                            }
                                            else
                                            {
                                                targetList
                                                .TankRunTickets
                                                .Add(tankRunTicketReading);
                                            }
                                        });
                                }
                            }

                            // The equipment and meter tables (equipment, digital gas, digital
                            // oil/water, LACT meter, LACT ticket, odometer) follow the same
                            // pattern. Of these, only LACT tickets are marked as synced.
                            if (token.Path.EndsWith(LogTableNames.LEquipmentReading.ToString()))
                            {
                                var children = token.Children().ToArray();

                                if (children != null && children.First().HasValues)
                                {
                                    var entityId = (long)children
                                        .SingleOrDefault()["EntityID"];
                                    children.SingleOrDefault()["Readings"]
                                        .ToList().ForEach(item =>
                                        {
                                            RestModels.EquipmentReading
                                            equipmentReading = JsonConvert
                                            .DeserializeObject<RestModels.EquipmentReading>
                                            (item.ToString(),
                                            new JsonSpecsConvertor
                                           (ReadingObjectType.LEquipmentReading));
                                            targetList.EquipmentReadings
                                            .Add(equipmentReading);
                                        });
                                }
                            }

                            if (token.Path.EndsWith(LogTableNames.LDigitalMeterGASReading.ToString()))
                            {
                                var children = token.Children().ToArray();

                                if (children != null && children.First().HasValues)
                                {
                                    var entityId = (long)children
                                        .SingleOrDefault()["EntityID"];
                                    children.SingleOrDefault()["Readings"]
                                        .ToList().ForEach(item =>
                                        {
                                            DigitalMeterGASReading
                                            digitalMeterGASReading = JsonConvert
                                            .DeserializeObject
                                            <DigitalMeterGASReading>(item.ToString(),
                                            new JsonSpecsConvertor
                                            (ReadingObjectType.LDigitalMeterGASReading));
                                            targetList
                                            .DigitalMeterGasReadings
                                            .Add(digitalMeterGASReading);
                                        });
                                }
                            }

                            if (token.Path.EndsWith(LogTableNames.LDigitalMeterOilWaterReading.ToString()))
                            {
                                var children = token.Children().ToArray();

                                if (children != null && children.First().HasValues)
                                {
                                    var entityId = (long)children
                                        .SingleOrDefault()["EntityID"];
                                    children.SingleOrDefault()["Readings"]
                                        .ToList().ForEach(item =>
                                        {
                                            RestModels.DigitalMeterOilWaterReading
                                            digitalMeterOilWaterReading = JsonConvert
                                            .DeserializeObject
                                            <RestModels.DigitalMeterOilWaterReading>(item.ToString(),
                                            new JsonSpecsConvertor(
                                            ReadingObjectType.LDigitalMeterOilWaterReading));
                                            targetList
                                            .DigitalMeterOilWaterReadings
                                            .Add(digitalMeterOilWaterReading);
                                        });
                                }
                            }

                            if (token.Path.EndsWith(LogTableNames.LLACTMeterReading.ToString()))
                            {
                                var children = token.Children().ToArray();

                                if (children != null && children.First().HasValues)
                                {
                                    var entityId = (long)children
                                        .SingleOrDefault()["EntityID"];
                                    children.SingleOrDefault()["Readings"]
                                        .ToList().ForEach(item =>
                                        {
                                            LACTMeterReading lactMeterReading = JsonConvert
                                            .DeserializeObject
                                            <LACTMeterReading>
                                            (item.ToString(),
                                            new JsonSpecsConvertor(
                                            ReadingObjectType.LLACTMeterReading));
                                            targetList.LACTMeterReadings
                                            .Add(lactMeterReading);
                                        });
                                }
                            }

                            if (token.Path.EndsWith(LogTableNames.LMeterLACTTicket.ToString()))
                            {
                                var children = token.Children().ToArray();

                                if (children != null && children.First().HasValues)
                                {
                                    var entityId = (long)children
                                        .SingleOrDefault()["EntityID"];
                                    children.SingleOrDefault()["Readings"]
                                        .ToList().ForEach(item =>
                                        {
                                            RestModels.MeterLactTicket meterLactTicket = JsonConvert
                                            .DeserializeObject
                                            <RestModels.MeterLactTicket>
                                            (item.ToString(),
                                            new JsonSpecsConvertor(
                                            ReadingObjectType.LMeterLACTTicket));
                                            meterLactTicket.IsSyncedToServer = 1;
                                            targetList.MeterLactTickets
                                            .Add(meterLactTicket);
                                        });
                                }
                            }

                            if (token.Path.EndsWith(LogTableNames.LOdometerMeterReading.ToString()))
                            {
                                var children = token.Children().ToArray();

                                if (children != null && children.First().HasValues)
                                {
                                    var entityId = (long)children
                                        .SingleOrDefault()["EntityID"];
                                    children.SingleOrDefault()["Readings"]
                                        .ToList().ForEach(item =>
                                        {
                                            OdometerMeterReading
                                            odometerMeterReading = JsonConvert.DeserializeObject<OdometerMeterReading>(item.ToString(),
                                            new JsonSpecsConvertor(
                                            ReadingObjectType.LOdometerMeterReading));
                                            targetList.OdometerMeterReadings
                                            .Add(odometerMeterReading);
                                        });
                                }
                            }

                            // The custom entity table is matched by a literal name rather than
                            // through LogTableNames, and no EntityID is read for it. Its object
                            // holds a Readings array of custom readings plus a custo object with
                            // six value arrays: decs, txts, bits, ints, strs and dts. The readings
                            // must be parsed first, because each value below is kept only if its
                            // ReadingID equals the ID of a custom reading already in targetList.
                            if (token.Path.EndsWith("LCustomEntity"))
                            {
                                var children = token.Children().ToArray();
                                if (children != null && children.First().HasValues)
                                {
                                    // Custom readings are deserialized with
                                    // ReadingObjectType.LOCustomEntity and flagged as synced
                                    // before being added.
                                    children.SingleOrDefault()["Readings"]
                                        .ToList().ForEach(item =>
                                        {
                                            RestModels.CustomReading
                                            customReading =
                                            JsonConvert
                                            .DeserializeObject<RestModels.CustomReading>
                                            (item.ToString(),
                                            new JsonSpecsConvertor(
                                            ReadingObjectType.LOCustomEntity));
                                            customReading.
                                            IsSyncedToServer = 1;
                                            targetList.CustomReadings
                                            .Add(customReading);
                                        });

                                    // A decimal value whose ReadingID matches no custom reading
                                    // from this response is dropped without notice. Example: with
                                    // readings of ID 10 and 11, decimal values with ReadingID 10,
                                    // 10 and 12 keep the two values for 10 and drop the one for
                                    // 12.
                                    children.SingleOrDefault()["custo"]["decs"].ToList().ForEach(item =>
                                    {
                                        ReadingDecimal dc = JsonConvert.DeserializeObject<ReadingDecimal>(item.ToString(),
                                            new JsonSpecsConvertor(ReadingObjectType.LDecimalReading));
                                        // Exists reads ID.Value on each custom reading, so a
                                        // custom reading without an ID throws here and the parse
                                        // fails.
                                        if (targetList.CustomReadings.Exists(a => a.ID.Value.Equals(dc.ReadingID)))
                                            targetList.DecimalReadings.Add(dc);
                                    });

                                    // Text values go through the same ReadingID filter as the
                                    // decimals.
                                    children.SingleOrDefault()["custo"]["txts"].ToList().ForEach(item =>
                                    {
                                        ReadingText dc = JsonConvert.DeserializeObject<ReadingText>(item.ToString(),
                                            new JsonSpecsConvertor(ReadingObjectType.LTextReading));
                                        if (targetList.CustomReadings.Exists(a => a.ID.Value.Equals(dc.ReadingID)))
                                            targetList.TextReadings.Add(dc);
                                    });

                                    // The bits array may be absent from custo. In that case the
                                    // indexer returns null, the block is skipped and BitReadings
                                    // receives nothing from this table.
                                    if (children.SingleOrDefault()["custo"]["bits"] != null)
                                    {
                                        children.SingleOrDefault()["custo"]["bits"].ToList().ForEach(item =>
                                        {
                                            ReadingBit dc = JsonConvert.DeserializeObject<ReadingBit>(item.ToString(),
                                                new JsonSpecsConvertor(ReadingObjectType.LBitReading));
                                            if (targetList.CustomReadings.Exists(a => a.ID.Value.Equals(dc.ReadingID)))
                                                targetList.BitReadings.Add(dc);
                                        });
                                    }

                                    // Integer values, and the string and date values below, are
                                    // filtered the same way. Each list keeps the server order of
                                    // the values that pass.
                                    children.SingleOrDefault()["custo"]["ints"].ToList().ForEach(item =>
                                    {
                                        ReadingInteger dc = JsonConvert.DeserializeObject<ReadingInteger>(item.ToString(),
                                            new JsonSpecsConvertor(ReadingObjectType.LIntegerReading));
                                        if (targetList.CustomReadings.Exists(a => a.ID.Value.Equals(dc.ReadingID)))
                                            targetList.IntegerReadings.Add(dc);
                                    });

                                    children.SingleOrDefault()["custo"]["strs"].ToList().ForEach(item =>
                                    {
                                        ReadingString dc = JsonConvert.DeserializeObject<ReadingString>(item.ToString(),
                                            new JsonSpecsConvertor(ReadingObjectType.LStringReading));
                                        if (targetList.CustomReadings.Exists(a => a.ID.Value.Equals(dc.ReadingID)))
                                            targetList.StringReadings.Add(dc);
                                    });

                                    children.SingleOrDefault()["custo"]["dts"].ToList().ForEach(item =>
                                    {
                                        ReadingDatetime dc = JsonConvert.DeserializeObject<ReadingDatetime>(item.ToString(),
                                            new JsonSpecsConvertor(ReadingObjectType.LDateReading));
                                        if (targetList.CustomReadings.Exists(a => a.ID.Value.Equals(dc.ReadingID)))
                                            targetList.DateTimeReadings.Add(dc);
                                    });
                                }
                            }

                        }
                    }

                    // Success is reported only when every table under Result was read without an
                    // exception.
                    list = ApiResultHelper.GetResult
                        (
                        true,
                        string.Empty,
                        string.Empty,
                        targetList
                        );
                }
                catch (Exception ex)
                {
                    // On any parse exception the resource text is reported three ways. It goes
                    // through Messenger together with the user name, the request URL and the
                    // exception; it is written to the log; and it becomes the failure message. The
                    // failure result carries whatever targetList gathered before the exception.
                    string invalidJson = Properties.Resources.RA_ExcRestoreRdngTxt;
                    Messenger.Default.Send(Tuple.Create(userName, invalidJson + fullReadingsURL, ex), feedbackName);
                    Logger.Log(invalidJson, EventLogEntryType.Error, ex);
                    list = ApiResultHelper.GetResult
                        (
                        false,
                        invalidJson,
                        warnings,
                        targetList
                        );
                }
            }
            else
            {
                // For a non-success status the message comes from HTTPUtils, which receives the
                // response, the user and the feedback name. targetList is returned empty because
                // nothing was parsed.
                list = ApiResultHelper.GetResult
                    (
                    false,
                    HTTPUtils.GetAPIResponseErrorMessage(httpResponse, userName, feedbackName),
                    warnings,
                    targetList

                    );
            }

            // Callers need to check the success flag before writing, because a failure result may
            // still hold a partly filled ReadingType.
            return list;
        }

        /// <summary>
        /// Read and write the missing readings(which are there in delta table only ) to corresponding tables 
        /// </summary>
        /// <param name="readings">missing readings</param>
        public void ParallelRWMissingReadingsToDB(ReadingInfo readings)
        {
            // Runs SaveMissingReadingsToDB once per name in currReadings, possibly several at the
            // same time on different threads. Tables are written in no fixed order. An exception
            // in any branch surfaces from this call as an AggregateException.
            Parallel.ForEach(currReadings, (readingType) => SaveMissingReadingsToDB(readingType, readings));
        }

        /// <summary>
        /// serialize readings info and save it corresponding tables 
        /// </summary>
        /// <param name="readings">all readings</param>
        public void ParallelRWReadingsToDB(
            OBTAROApiResult<ReadingType> readings, List<Stop> stopObjects)
        {

            // The same parallel fan-out over currReadings, with isFromRestore true for every
            // branch. Because tables are written concurrently, custom value rows (decimal,
            // integer, text, string, bit, date) may reach the database before or after the custom
            // readings they refer to. The custom-reading branch only reads stopObjects and never
            // changes it.
            Parallel.ForEach(currReadings, (readingType) => SaveReadingsToDB(readingType, readings, stopObjects, true));
        }

        /// <summary>
        /// Writes lists that are already data entities, so no mapping happens here. Each branch
        /// checks that its list has items and calls CreateMany on a new business-layer object.
        /// Entity tables pass (list, true, false), and the custom value tables pass (list, true).
        /// </summary>
        private void SaveMissingReadingsToDB(string readingType, ReadingInfo readings)
        {
            if (readingType.Equals(LogTableNames.LWellReading.ToString()))
            {
                // An empty list skips the business-layer call entirely. Reaching a null WellLists
                // or Wells throws, and under Parallel.ForEach that exception is gathered into the
                // AggregateException.
                if (readings.WellLists.Wells.Count > 0)
                {
                    IWell_WellReadingBL
                        wellReadingBL = new WellReadingObjectBL();

                    wellReadingBL.CreateMany
                        (readings.WellLists.Wells, true, false);
                }
            }
            else if (readingType.Equals
                (LogTableNames.LSinglePhaseOilTankReading
                .ToString()))
            {
                if (readings.TankLists.SinglePhaseOilTankReadings.Count > 0)
                {

                    ITank_SinglePhaseOilTankReadingBL
                    singlePhaseOilTank = new SinglePhaseOilTankObjectBL();

                    singlePhaseOilTank.CreateMany
                        (readings.TankLists.SinglePhaseOilTankReadings, true, false);
                }
            }
            else if (readingType.Equals
                (LogTableNames.LSinglePhaseWaterTankReading
                .ToString()))
            {
                if (readings.TankLists.SinglePhaseWaterTankReadings.Count > 0)
                {
                    ITank_SinglePhaseWaterTankReadingBL
                    singlePhaseWatertank = new SinglePhaseWaterTankObjectBL();

                    singlePhaseWatertank.CreateMany
                        (readings.TankLists.SinglePhaseWaterTankReadings, true, false);
                }
            }
            else if (readingType.Equals
                (LogTableNames.LDualPhaseOilWaterTankReading
                .ToString()))
            {
                if (readings.TankLists.DualPhaseOilWaterTankReadings.Count > 0)
                {
                    ITank_DualPhaseOilWaterTankReadingBL
                    dualPhaseTank = new DualPhaseOilWaterTankReadingBL();

                    dualPhaseTank.CreateMany
                        (readings.TankLists.DualPhaseOilWaterTankReadings, true, false);
                }
            }
            else if (readingType.Equals
                (LogTableNames.LEquipmentReading
                .ToString()))
            {
                if (readings.EquipmentLists.EquipmentReadings.Count > 0)
                {
                    IEquipmentReadingBL
                    equipmentReading = new EquipmentReadingObjectBL();

                    equipmentReading.CreateMany
                        (readings.EquipmentLists.EquipmentReadings, true, false);
                }
            }
            else if (readingType.Equals
                (LogTableNames.LDigitalMeterGASReading
                .ToString()))
            {
                if (readings.MeterLists.DigitalMeterGasReadings.Count > 0)
                {
                    IMeter_DigitalMeterGasReadingBL
                    digitalMeterGasReading =
                    new DigitalMeterGasReadingReadingObjectBL();

                    digitalMeterGasReading.CreateMany
                        (readings.MeterLists.DigitalMeterGasReadings, true, false);
                }
            }
            else if (readingType.Equals
                (LogTableNames.LDigitalMeterOilWaterReading
                .ToString()))
            {
                if (readings.MeterLists.DigitalMeterOilWaterReadings.Count > 0)
                {
                    IMeter_DigitalMeterOilWaterReadingBL
                    digitalMeterOilWaterReading =
                    new DigitalMeterOilWaterReadingObjectBL();

                    digitalMeterOilWaterReading.
                    CreateMany(readings.MeterLists.DigitalMeterOilWaterReadings, true, false);
                }
            }
            else if (readingType.Equals
                (LogTableNames.LLACTMeterReading
                .ToString()))
            {
                if (readings.MeterLists.LACTMeters.Count > 0)
                {
                    IMeter_LactMeterReadingBL
                    lactMeterReading = new LACTReadingObjectBL();

                    lactMeterReading.CreateMany
                        (readings.MeterLists.LACTMeters, true, false);
                }
            }
            else if (readingType.Equals
                (LogTableNames.LOdometerMeterReading
                .ToString()))
            {
                if (readings.MeterLists.OdoMeterReadings.Count > 0)
                {
                    IMeter_OdoMeterReadingBL
                    odoMeterReading
                    = new OdoMeterReadingObjectBL();

                    odoMeterReading.CreateMany
                        (readings.MeterLists.OdoMeterReadings, true, false);
                }
            }
            else if (readingType.Equals
                (LogTableNames.LCustomEntity
                .ToString()))
            {
                // The parent custom readings are written in their own parallel branch, independent
                // of the value branches that follow.
                if (readings.CustomReadings.CustomReadings.Count > 0)
                {
                    ICustomReadingsManagementBL
                    readingManager = new CustomObjectBL();
                    readingManager.CreateMany(readings.CustomReadings.CustomReadings, true, false);
                }
            }
            else if (readingType.Equals
            (LogTableNames.LDecimalReading
            .ToString()))
            {
                // Custom value lists use the two-argument CreateMany, whereas the entity tables
                // above also pass false as a third argument.
                if (readings.CustomReadings.DecimalReadings.Count > 0)
                {
                    ICustomDecimalReadingsManagementBL
                    readingManager = new CustomDecimalObjectBL();
                    readingManager.CreateMany(readings.CustomReadings.DecimalReadings, true);
                }
            }
            else if (readingType.Equals
                (LogTableNames.LIntegerReading
                .ToString()))
            {
                if (readings.CustomReadings.IntegerReadings.Count > 0)
                {
                    ICustomIntegerReadingsManagementBL
                    readingManager =
                    new CustomIntegerObjectBL();
                    readingManager.CreateMany(readings.CustomReadings.IntegerReadings, true);
                }
            }
            else if (readingType.Equals
            (LogTableNames.LTextReading
            .ToString()))
            {
                if (readings.CustomReadings.TextReadings.Count > 0)
                {
                    ICustomTextReadingsManagementBL
                    readingManager = new CustomTextObjectBL();
                    readingManager.CreateMany(readings.CustomReadings.TextReadings, true);
                }
            }
            else if (readingType.Equals
            (LogTableNames.LStringReading
            .ToString()))
            {
                if (readings.CustomReadings.StringReadings.Count > 0)
                {
                    ICustomStringReadingsManagementBL
                    readingManager = new CustomStringObjectBL();
                    readingManager.CreateMany(readings.CustomReadings.StringReadings, true);
                }
            }
            else if (readingType.Equals
            (LogTableNames.LBitReading
            .ToString()))
            {
                if (readings.CustomReadings.BitReadings.Count > 0)
                {
                    ICustomBitReadingsManagementBL
                    readingManager = new CustomBitObjectBL();
                    readingManager.CreateMany(readings.CustomReadings.BitReadings, true);
                }
            }
            else if (readingType.Equals
            (LogTableNames.LDateReading
            .ToString()))
            {
                if (readings.CustomReadings.DateReadings.Count > 0)
                {
                    ICustomDateTimeReadingsManagementBL
                    readingManager = new CustomDateObjectBL();
                    readingManager.CreateMany(readings.CustomReadings.DateReadings, true);
                }
            }
        }

        /// <summary>
        /// Converts one table's REST models into data entities and writes them with one CreateMany
        /// call carrying isFromRestore. Each branch copies its list to an array, maps each element
        /// with AutoMapper.Mapper.Map and collects the results. Well readings, well tests and
        /// downtime events also get a PK numbered from 1 in list order. Custom readings get a
        /// StopID looked up in stopObjects. Custom values get a colour code and a CustomReading
        /// reference taken from their parent.
        /// </summary>
        private void SaveReadingsToDB(string readingType, OBTAROApiResult<
            ReadingType> readingTypes, List<Stop> stopObjects, bool isFromRestore = false)
        {

            if (readingType.Equals
                (LogTableNames.LWellReading.ToString()))
            {
                if (readingTypes.Result.WellReadings.Count > 0)
                {
                    IWell_WellReadingBL
                        wellReadingBL = new WellReadingObjectBL();

                    RestModels.WellReading[] wellReadingObjects = readingTypes.Result.WellReadings
                        .ToArray();

                    List<DataEntities.WellReading> wellReadings = new List<DataEntities.WellReading>();
                    for (long i = 0; i < (long)wellReadingObjects
                        .LongLength; i++)
                    {
                        var wellReading = AutoMapper.Mapper.Map<RestModels.WellReading, DataEntities.WellReading>(wellReadingObjects[i]);
                        // PK is the 1-based position in this batch, not a server ID. Three well
                        // readings get PK 1, 2 and 3, and the next call starts again at 1.
                        wellReading.PK = i + 1;
                        wellReadings.Add(wellReading);
                    }
                    wellReadingBL.CreateMany
                        (wellReadings, isFromRestore);
                }
            }
            else if (readingType.Equals
                (LogTableNames.LWellTestReading.ToString()))
            {
                if (readingTypes.Result.WellTestReadings.Count > 0)
                {
                    IWell_WellTestReadingBL
                    well_WellTestReadingBL = new
                    WellTestObjectBL();

                    WellTestReading[] wellTestReadings
                    = readingTypes.Result.WellTestReadings
                    .ToArray();

                    List<WellTest> wellTests = new List<WellTest>();

                    for (long i = 0; i < (long)wellTestReadings
                        .LongLength; i++)
                    {
                        var wellTestReading = AutoMapper.Mapper.Map<RestModels.WellTestReading, WellTest>(wellTestReadings[i]);
                        wellTestReading.PK = i + 1;

                        // RecordDate and WellTestID are copied from ReadingDate and id after
                        // mapping. They therefore always hold the REST values, whatever the
                        // mapping did with those members.
                        wellTestReading.RecordDate
                        = wellTestReadings[i].ReadingDate;
                        wellTestReading.WellTestID
                        = wellTestReadings[i].id;
                        wellTests.Add(wellTestReading);
                    }
                    well_WellTestReadingBL.CreateMany
                        (wellTests, isFromRestore);
                }
            }
            else if (readingType.Equals
                (LogTableNames.LDowntimeEvent.ToString()))
            {
                if (readingTypes.Result.DownTimeEvents.Count > 0)
                {
                    IWell_DownTimeEventBL
                    well_DownTimeEventBL = new
                    DownTimeEventBL();

                    RestModels.DownTimeEvent[] downtimeEvents
                    = readingTypes.Result.DownTimeEvents
                    .ToArray();

                    List<DataEntities.DownTimeEvent> downTimeEventList
                        = new List<DataEntities.DownTimeEvent>();

                    for (long i = 0; i < (long)downtimeEvents
                        .LongLength; i++)
                    {
                        var downTimeEvent = AutoMapper.Mapper.Map< RestModels.DownTimeEvent, DataEntities.DownTimeEvent>(downtimeEvents[i]);
                        downTimeEvent.PK = i + 1;

                        // DownTimeEventCode and DownTimeEventID are likewise assigned after
                        // mapping, so both always come straight from the REST model.
                        downTimeEvent
                        .DownTimeEventCode =
                        downtimeEvents[i].DownTimeEventCode;
                        downTimeEvent.DownTimeEventID =
                        downtimeEvents[i].DownTimeEventID;
                        downTimeEventList.Add(downTimeEvent);
                    }
                    well_DownTimeEventBL.CreateMany
                        (downTimeEventList, isFromRestore);
                }
            }
            else if (readingType.Equals
                (LogTableNames.LSinglePhaseOilTankReading
                .ToString()))
            {
                if (readingTypes.Result.
                    SinglePhaseOilTankReadings.Count > 0)
                {

                    ITank_SinglePhaseOilTankReadingBL
                    singlePhaseOilTank =
                    new SinglePhaseOilTankObjectBL();

                    var singlePhaseOilTankReadings = readingTypes.Result.SinglePhaseOilTankReadings
                        .ToArray();

                    List<DataEntities.SinglePhaseOilTankReading> singlePhaseOilReadings = new List<DataEntities.SinglePhaseOilTankReading>();

                    for (long i = 0; i < (long)singlePhaseOilTankReadings
                        .LongLength; i++)
                    {
                        var singleOilPhase = AutoMapper.Mapper.Map< RestModels.SinglePhaseOilTankReading, DataEntities.SinglePhaseOilTankReading> (singlePhaseOilTankReadings[i]);
                        // The tank, equipment and meter branches change no field after mapping and
                        // assign no PK, so their entities are exactly what the mapping produces.
                        singlePhaseOilReadings.Add(singleOilPhase);
                    }

                    singlePhaseOilTank.CreateMany(singlePhaseOilReadings,isFromRestore);
                }
            }
            else if (readingType.Equals
                (LogTableNames.LSinglePhaseWaterTankReading
                .ToString()))
            {
                if (readingTypes.Result.
                    SinglePhaseWaterTankReadings.Count > 0)
                {
                    ITank_SinglePhaseWaterTankReadingBL
                    singlePhaseWaterTank =
                    new SinglePhaseWaterTankObjectBL();

                    var singlePhaseWaterTankReadings
                    = readingTypes.Result.SinglePhaseWaterTankReadings
                    .ToArray();

                    List<DataEntities.SinglePhaseWaterTankReading> singlePhaseWaterReadings = new List<DataEntities.SinglePhaseWaterTankReading>();

                    for (long i = 0; i < (long)
                        singlePhaseWaterTankReadings
                        .LongLength; i++)
                    {
                        var singleWaterPhase = AutoMapper.Mapper.Map<RestModels.SinglePhaseWaterTankReading,DataEntities.SinglePhaseWaterTankReading>(singlePhaseWaterTankReadings[i]);
                        singlePhaseWaterReadings.Add(singleWaterPhase);
                    }

                    singlePhaseWaterTank.CreateMany(singlePhaseWaterReadings, isFromRestore);
                }
            }
            else if (readingType.Equals
                (LogTableNames.LDualPhaseOilWaterTankReading
                .ToString()))
            {
                if (readingTypes.Result.
                    DualPhaseOilWaterTankReadings.Count > 0)
                {
                    ITank_DualPhaseOilWaterTankReadingBL
                    dualPhaseOilWaterTank = new DualPhaseOilWaterTankReadingBL();

                    var dualPhaseOilWaterTankReadings =
                    readingTypes.Result.DualPhaseOilWaterTankReadings
                    .ToArray();

                    List<DataEntities.DualPhaseOilWaterTankReading> dualPhaseOilWaterReadings = new List<DataEntities.DualPhaseOilWaterTankReading>();

                    for (long i = 0; i <
                        (long)dualPhaseOilWaterTankReadings
                        .LongLength; i++)
                    {
                        var dualOilWaterPhase = AutoMapper.Mapper.Map< RestModels.DualPhaseOilWaterTankReading, DataEntities.DualPhaseOilWaterTankReading>(dualPhaseOilWaterTankReadings[i]);
                        dualPhaseOilWaterReadings.Add(dualOilWaterPhase);
                    }

                    dualPhaseOilWaterTank.CreateMany
                        (dualPhaseOilWaterReadings, isFromRestore);

                }
            }
            else if (readingType.Equals
                (LogTableNames.LTankRunTicket
                .ToString()))
            {
                if (readingTypes.Result.TankRunTickets.Count > 0)
                {
                    ITank_RunTicketBL tankRunticket
                    = new RunTicketObjectBL();

                    var tankRunTicketReadings
                    = readingTypes.Result.TankRunTickets
                    .ToArray();

                    List<DataEntities.TankRunTicket> tankRunTickets = new List<DataEntities.TankRunTicket>();
                    for (long i = 0; i < (long)tankRunTicketReadings
                        .LongLength; i++)
                    {
                        var tankRun = AutoMapper.Mapper.Map<RestModels.TankRunTicket,
                            DataEntities.TankRunTicket>(tankRunTicketReadings[i]);
                        tankRunTickets.Add(tankRun);
                    }

                    // Tank run tickets use a three-argument CreateMany, passing false as the last
                    // argument.
                    tankRunticket.CreateMany(tankRunTickets, isFromRestore, false);
                }
            }
            else if (readingType.Equals
                (LogTableNames.LEquipmentReading
                .ToString()))
            {
                if (readingTypes.Result.EquipmentReadings.Count > 0)
                {
                    IEquipmentReadingBL equipmentReadings
                    = new EquipmentReadingObjectBL();

                    var equipmentReadingObjects
                    = readingTypes.Result.EquipmentReadings
                    .ToArray();

                    List<DataEntities.EquipmentReading> equipReadings = new List<DataEntities.EquipmentReading>();
                    for (long i = 0; i < (long)equipmentReadingObjects.LongLength;
                        i++)
                    {
                        var equipRead = AutoMapper.Mapper.Map<RestModels.EquipmentReading, DataEntities.EquipmentReading>(equipmentReadingObjects[i]);
                        equipReadings.Add(equipRead);
                    }

                    equipmentReadings.CreateMany(equipReadings, isFromRestore);
                }
            }
            else if (readingType.Equals
                (LogTableNames.LDigitalMeterGASReading
                .ToString()))
            {
                if (readingTypes.Result.
                    DigitalMeterGasReadings.Count > 0)
                {
                    IMeter_DigitalMeterGasReadingBL digitalMeterGasRd
                    = new DigitalMeterGasReadingReadingObjectBL();

                    var digitalMeterGasReadingObjects
                    = readingTypes.Result.DigitalMeterGasReadings
                    .ToArray();

                    List<DigitalMeterGasReading> digitalMetReadings = new List<DigitalMeterGasReading>();
                    for (long i = 0; i < (long)digitalMeterGasReadingObjects
                        .LongLength; i++)
                    {
                        // The REST DigitalMeterGASReading maps to the entity
                        // DigitalMeterGasReading; the two type names differ only in letter case.
                        var digitalMeterGasRead = AutoMapper.Mapper.Map<RestModels.DigitalMeterGASReading,
                            DataEntities.DigitalMeterGasReading>(digitalMeterGasReadingObjects[i]);
                        digitalMetReadings.Add(digitalMeterGasRead);
                    }

                    digitalMeterGasRd.CreateMany(digitalMetReadings, isFromRestore);
                }
            }
            else if (readingType.Equals
                (LogTableNames.LDigitalMeterOilWaterReading
                .ToString()))
            {
                if (readingTypes.Result.
                    DigitalMeterOilWaterReadings.Count > 0)
                {
                    IMeter_DigitalMeterOilWaterReadingBL
                    digitalMeterOilWaterRd
                    = new DigitalMeterOilWaterReadingObjectBL();

                    var digitalMeterOilWaterReadingObjects
                    = readingTypes.Result
                    .DigitalMeterOilWaterReadings
                    .ToArray();

                    List<DataEntities.DigitalMeterOilWaterReading> digitalMetOilWaterReadings = new List<DataEntities.DigitalMeterOilWaterReading>();
                    for (long i = 0; i < (long)digitalMeterOilWaterReadingObjects
                        .LongLength; i++)
                    {
                        var digitalMeterOilWaterRead = AutoMapper.Mapper.Map<RestModels.DigitalMeterOilWaterReading,
                            DataEntities.DigitalMeterOilWaterReading>(digitalMeterOilWaterReadingObjects[i]);
                        digitalMetOilWaterReadings.Add(digitalMeterOilWaterRead);
                    }

                    digitalMeterOilWaterRd.CreateMany(digitalMetOilWaterReadings, isFromRestore);
                }
            }
            else if (readingType.Equals
                (LogTableNames.LLACTMeterReading
                .ToString()))
            {
                if (readingTypes.Result.LACTMeterReadings.Count > 0)
                {
                    IMeter_LactMeterReadingBL
                    lactReading
                    = new LACTReadingObjectBL();

                    var lactMeterReadingObjects = readingTypes.Result.LACTMeterReadings
                        .ToArray();

                    List<LactMeterReading> lactReadings = new List<LactMeterReading>();
                    for (long i = 0; i < (long)lactMeterReadingObjects.LongLength;
                        i++)
                    {
                        var lactRead = AutoMapper.Mapper.Map<RestModels.LACTMeterReading,
                            DataEntities.LactMeterReading>(lactMeterReadingObjects[i]);
                        lactReadings.Add(lactRead);
                    }

                    lactReading.CreateMany(lactReadings, isFromRestore);

                }
            }
            else if (readingType.Equals
                (LogTableNames.LMeterLACTTicket
                .ToString()))
            {
                if (readingTypes.Result.MeterLactTickets.Count > 0)
                {
                    IMeter_LactTicketReadingBL
                    lactTicketReading =
                    new LACTTicketReadingObjectBL();

                    var meterLactTicketObjects = readingTypes.Result.MeterLactTickets
                        .ToArray();

                    List<DataEntities.MeterLactTicket> meterLactTickets = new List<DataEntities.MeterLactTicket>();
                    for (long i = 0; i < (long)meterLactTicketObjects
                        .LongLength; i++)
                    {
                        var meterLactTicket = AutoMapper.Mapper.Map<RestModels.MeterLactTicket,
                            DataEntities.MeterLactTicket>(meterLactTicketObjects[i]);
                        meterLactTickets.Add(meterLactTicket);
                    }

                    lactTicketReading.CreateMany(meterLactTickets, isFromRestore);
                }
            }
            else if (readingType.Equals
                (LogTableNames.LOdometerMeterReading
                .ToString()))
            {
                if (readingTypes.Result.
                    OdometerMeterReadings.Count > 0)
                {
                    IMeter_OdoMeterReadingBL
                    odoReading
                    = new OdoMeterReadingObjectBL();

                    var odoMeterReadingObjects = readingTypes.Result.OdometerMeterReadings
                        .ToArray();

                    List<OdoMeterReading> odoMeterReadings = new List<OdoMeterReading>();
                    for (long i = 0; i < (long)odoMeterReadingObjects.LongLength;
                        i++)
                    {
                        var odoMeterReading = AutoMapper.Mapper.Map<RestModels.OdometerMeterReading,
                            DataEntities.OdoMeterReading>(odoMeterReadingObjects[i]);
                        odoMeterReadings.Add(odoMeterReading);
                    }

                    odoReading.CreateMany(odoMeterReadings, isFromRestore);
                }
            }
            else if (readingType.Equals
                (LogTableNames.LCustomEntity
                .ToString()))
            {
                if (readingTypes.Result.CustomReadings.Count > 0)
                {
                    ICustomReadingsManagementBL
                    customReadingManagementBL = new CustomObjectBL();

                    var customReadingObjects =
                   readingTypes.Result.CustomReadings
                   .ToArray();

                    List<DataEntities.CustomReading> customReadings = new List<DataEntities.CustomReading>();
                    for (long i = 0;
                        i < (long)customReadingObjects.LongLength; i++)
                    {
                        var customReadingModel = AutoMapper.Mapper.Map<RestModels.CustomReading,
                            DataEntities.CustomReading>(customReadingObjects[i]);

                        // The owning stop is the first stop whose StopObjectList contains the
                        // reading's StopObjectID. If no stop contains it, First throws
                        // InvalidOperationException, and the catch logs a moved object and leaves
                        // the reading out while the rest still go ahead. Example: with stop A
                        // holding objects 5 and 6 and stop B holding 7, a reading for object 7
                        // gets B's StopID, and one for object 9 is logged and skipped.
                        try
                        {
                            // A stop object whose StopObjectID has no value also throws
                            // InvalidOperationException here, and the catch logs that as a moved
                            // object too.
                            customReadingModel.StopID = stopObjects.First
                                (a => a.StopObjectList.Exists(b => b.StopObjectID.Value.Equals(customReadingModel.StopObjectID))).StopID;
                            customReadings.Add(customReadingModel);
                        }
                        catch (Exception ex)
                        {
                            // The error entry carries the StopObjectID and the exception, then the
                            // loop moves on to the next reading.
                            Logger.Log("Custom reading for a moved object with ID " + customReadingModel.StopObjectID,
                                EventLogEntryType.Error, ex);
                        }
                    }

                    // CreateMany runs even if every reading was skipped, in which case it receives
                    // an empty list.
                    customReadingManagementBL.CreateMany(customReadings, isFromRestore);
                }
            }
            else if (readingType.Equals(LogTableNames.LDecimalReading
                    .ToString()))
            {
                if (readingTypes.Result.DecimalReadings.Count > 0)
                {
                    ICustomDecimalReadingsManagementBL
                    decimalReadingManagementBL = new CustomDecimalObjectBL();

                    var decimalReadingObjects =
                   readingTypes.Result.DecimalReadings
                   .ToArray();

                    List<DataEntities.DecimalReading> decimalReadings = new List<DataEntities.DecimalReading>();
                    for (long i = 0; i <
                        (long)decimalReadingObjects.LongLength; i++)
                    {
                        var decimalRead = AutoMapper.Mapper.Map<RestModels.ReadingDecimal, DataEntities.DecimalReading>(decimalReadingObjects[i]);

                        // The parent is looked up in this result's REST custom readings, not in
                        // the batch written by the custom branch. A value whose parent was skipped
                        // for a missing stop is therefore still written. FirstOrDefault returns
                        // null when no ID matches, and the next line then throws. Values parsed by
                        // GetAllReadingTypes were kept only when such a match existed.
                        var customReading = readingTypes.Result.CustomReadings.FirstOrDefault(x => x.ID.Value == decimalRead.ReadingID.Value);
                        // The colour comes from the parent's DataInputMethodID through
                        // ColorCodeUtils, so every value of one custom reading shares one colour.
                        decimalRead.ColorCode = ColorCodeUtils.GetColorCodeFromDataInputMethod(customReading.DataInputMethodID);
                        // CustomReading receives the REST value's ID, which replaces whatever the
                        // mapping put in that member.
                        decimalRead.CustomReading = decimalReadingObjects[i].ID;

                        decimalReadings.Add(decimalRead);
                    }

                    decimalReadingManagementBL.CreateMany(decimalReadings, isFromRestore);
                }
            }
            else if (readingType.Equals(LogTableNames.LIntegerReading
                    .ToString()))
            {
                if (readingTypes.Result.IntegerReadings.Count > 0)
                {
                    ICustomIntegerReadingsManagementBL
                    integerReadingManagementBL = new CustomIntegerObjectBL();

                    var integerReadingObjects =
                   readingTypes.Result.IntegerReadings
                   .ToArray();

                    List<DataEntities.IntegerReading> integerReadings = new List<DataEntities.IntegerReading>();
                    for (long i = 0; i <
                        (long)integerReadingObjects.LongLength; i++)
                    {
                        var integerRead = AutoMapper.Mapper.Map<RestModels.ReadingInteger, DataEntities.IntegerReading>(integerReadingObjects[i]);

                        // Integer values follow the decimal pattern: the parent is found by
                        // ReadingID in the REST custom readings, the colour comes from its
                        // DataInputMethodID, and CustomReading comes from the value's ID.
                        var customReading = readingTypes.Result.CustomReadings.FirstOrDefault(x => x.ID.Value == integerRead.ReadingID.Value);
                        integerRead.ColorCode = ColorCodeUtils.GetColorCodeFromDataInputMethod(customReading.DataInputMethodID);
                        integerRead.CustomReading = integerReadingObjects[i].ID;

                        integerReadings.Add(integerRead);
                    }

                    integerReadingManagementBL.CreateMany(integerReadings, isFromRestore);
                }
            }
            else if (readingType.Equals(LogTableNames.LTextReading
                    .ToString()))
            {
                if (readingTypes.Result.TextReadings.Count > 0)
                {
                    ICustomTextReadingsManagementBL
                    textReadingManagementBL =
                    new CustomTextObjectBL();

                    var textReadingObjects = readingTypes.Result.TextReadings
                        .ToArray();

                    List<DataEntities.TextReading> textReadings = new List<DataEntities.TextReading>();
                    for (long i = 0; i <
                        (long)textReadingObjects.LongLength; i++)
                    {
                        var stringRead = AutoMapper.Mapper.Map<RestModels.ReadingText, DataEntities.TextReading>(textReadingObjects[i]);
                        // Text, string, bit and date values repeat this lookup. Each of them
                        // throws on a value whose ReadingID has no parent in CustomReadings.
                        var customReading = readingTypes.Result.CustomReadings.FirstOrDefault(x => x.ID.Value == stringRead.ReadingID.Value);
                        stringRead.ColorCode = ColorCodeUtils.GetColorCodeFromDataInputMethod(customReading.DataInputMethodID);
                        stringRead.CustomReading = textReadingObjects[i].ID;

                        textReadings.Add(stringRead);
                    }

                    textReadingManagementBL.CreateMany(textReadings, isFromRestore);
                }
            }
            else if (readingType.Equals
            (LogTableNames.LStringReading.ToString()))
            {
                if (readingTypes.Result.StringReadings.Count > 0)
                {
                    ICustomStringReadingsManagementBL
                    stringReadingManagementBL =
                    new CustomStringObjectBL();

                    var stringReadingObjects = readingTypes.Result.StringReadings
                        .ToArray();

                    List<DataEntities.StringReading> stringReadings = new List<DataEntities.StringReading>();
                    for (long i = 0; i <
                        (long)stringReadingObjects.LongLength; i++)
                    {
                        var stringRead = AutoMapper.Mapper.Map<RestModels.ReadingString, DataEntities.StringReading>(stringReadingObjects[i]);
                        var customReading = readingTypes.Result.CustomReadings.FirstOrDefault(x => x.ID.Value == stringRead.ReadingID.Value);
                        stringRead.ColorCode = ColorCodeUtils.GetColorCodeFromDataInputMethod(customReading.DataInputMethodID);
                        stringRead.CustomReading = stringReadingObjects[i].ID;

                        stringReadings.Add(stringRead);
                    }

                    stringReadingManagementBL.CreateMany(stringReadings, isFromRestore);
                }
            }
            else if (readingType.Equals
            (LogTableNames.LBitReading
            .ToString()))
            {
                if (readingTypes.Result.BitReadings.Count > 0)
                {
                    ICustomBitReadingsManagementBL
                    bitReadingManagementBL =
                    new CustomBitObjectBL();

                    var bitReadingObjects = readingTypes.Result.BitReadings
                        .ToArray();

                    List<BitReading> bitReadings = new List<BitReading>();
                    for (long i = 0; i <
                        (long)bitReadingObjects.LongLength; i++)
                    {
                        var bitRead = AutoMapper.Mapper.Map<RestModels.ReadingBit, BitReading>(bitReadingObjects[i]);
                        var customReading = readingTypes.Result.CustomReadings.FirstOrDefault(x => x.ID.Value == bitRead.ReadingID.Value);
                        bitRead.ColorCode = ColorCodeUtils.GetColorCodeFromDataInputMethod(customReading.DataInputMethodID);
                        bitRead.CustomReading = bitReadingObjects[i].ID;

                        bitReadings.Add(bitRead);
                    }

                    bitReadingManagementBL.CreateMany(bitReadings, isFromRestore);
                }
            }
            else if (readingType.Equals
            (LogTableNames.LDateReading
            .ToString()))
            {
                if (readingTypes.Result.DateTimeReadings.Count > 0)
                {
                    ICustomDateTimeReadingsManagementBL
                    dateReadingManagementBL = new CustomDateObjectBL();

                    var dateReadingObjects = readingTypes.Result.DateTimeReadings
                        .ToArray();

                    List<DateReading> dateReadings = new List<DateReading>();
                    for (long i = 0;
                        i < (long)dateReadingObjects.LongLength; i++)
                    {
                        var dateRead = AutoMapper.Mapper.Map<RestModels.ReadingDatetime, DateReading>(dateReadingObjects[i]);
                            var customReading = readingTypes.Result.CustomReadings.FirstOrDefault(x => x.ID.Value == dateRead.ReadingID.Value);
                        dateRead.ColorCode = ColorCodeUtils.GetColorCodeFromDataInputMethod(customReading.DataInputMethodID);
                        dateRead.CustomReading = dateReadingObjects[i].ID;

                        dateReadings.Add(dateRead);
                    }

                    dateReadingManagementBL.CreateMany(dateReadings, isFromRestore);
                }
            }
        }

        /// <summary>
        /// serialize readings info and save it corresponding tables 
        /// </summary>
        /// <param name="readingTypes">all readings</param>
        public void ReadAndWriteReadingTypesToDatabase(OBTAROApiResult<ReadingType> readingTypes, List<Stop> stopObjects)
        {
            #region Well Readings

            // Writes each table of a fetched result one after another on the calling thread, in
            // the order of the regions below, without the restore flag. Each section skips an
            // empty list, maps the REST models to data entities and makes one CreateMany call. An
            // exception in any section ends the method, and no later section runs.
            if (readingTypes.Result.WellReadings.Count > 0)
            {
                IWell_WellReadingBL wellReadingBL = new WellReadingObjectBL();

                RestModels.WellReading[] wellReadingObjects = readingTypes.Result.WellReadings.ToArray();

                List<DataEntities.WellReading> wellReadings = new List<DataEntities.WellReading>();
                for (long i = 0; i < (long)wellReadingObjects.LongLength; i++)
                {
                    var wellReading = AutoMapper.Mapper.Map<RestModels.WellReading, DataEntities.WellReading>(wellReadingObjects[i]);
                    // PK numbering restarts at 1 for this batch, the same as in SaveReadingsToDB.
                    wellReading.PK = i + 1;
                    wellReadings.Add(wellReading);
                }
                wellReadingBL.CreateMany(wellReadings, false);
            }

            #endregion

            #region Well Test Readings

            if (readingTypes.Result.WellTestReadings.Count > 0)
            {
                IWell_WellTestReadingBL well_WellTestReadingBL = new WellTestObjectBL();

                WellTestReading[] wellTestReadings = readingTypes.Result.WellTestReadings.ToArray();

                List<DataEntities.WellTest> wellTests = new List<DataEntities.WellTest>();

                for (long i = 0; i < (long)wellTestReadings.LongLength; i++)
                {
                    var wellTestReading = AutoMapper.Mapper.Map<RestModels.WellTestReading, DataEntities.WellTest>(wellTestReadings[i]);
                    wellTestReading.PK = i + 1;
                    // As in the parallel path, RecordDate and WellTestID are copied after mapping.
                    // Here the single-argument CreateMany is used.
                    wellTestReading.RecordDate = wellTestReadings[i].ReadingDate;
                    wellTestReading.WellTestID = wellTestReadings[i].id;
                    wellTests.Add(wellTestReading);
                }
                well_WellTestReadingBL.CreateMany(wellTests);
            }

            #endregion

            #region Downtime Event

            if (readingTypes.Result.DownTimeEvents.Count > 0)
            {
                IWell_DownTimeEventBL well_DownTimeEventBL = new DownTimeEventBL();

                RestModels.DownTimeEvent[] downtimeEvents = readingTypes.Result.DownTimeEvents.ToArray();

                List<DataEntities.DownTimeEvent> downTimeEventList = new List<DataEntities.DownTimeEvent>();

                for (long i = 0; i < (long)downtimeEvents.LongLength; i++)
                {
                    var downTimeEvent = AutoMapper.Mapper.Map<RestModels.DownTimeEvent, DataEntities.DownTimeEvent>(downtimeEvents[i]);
                    downTimeEvent.PK = i + 1;
                    downTimeEvent.DownTimeEventCode = downtimeEvents[i].DownTimeEventCode;
                    downTimeEvent.DownTimeEventID = downtimeEvents[i].DownTimeEventID;
                    downTimeEventList.Add(downTimeEvent);
                }
                well_DownTimeEventBL.CreateMany(downTimeEventList, false);
            }

            #endregion

            #region Single Phase Oil Tank Reading

            if (readingTypes.Result.SinglePhaseOilTankReadings.Count > 0)
            {

                ITank_SinglePhaseOilTankReadingBL singlePhaseOilTank = new SinglePhaseOilTankObjectBL();

                var singlePhaseOilTankReadings = readingTypes.Result.SinglePhaseOilTankReadings.ToArray();

                List<DataEntities.SinglePhaseOilTankReading> singlePhaseOilReadings = new List<DataEntities.SinglePhaseOilTankReading>();

                for (long i = 0; i < (long)singlePhaseOilTankReadings.LongLength; i++)
                {
                    var singleOilPhase = AutoMapper.Mapper.Map<RestModels.SinglePhaseOilTankReading, DataEntities.SinglePhaseOilTankReading>(singlePhaseOilTankReadings[i]);
                    singlePhaseOilReadings.Add(singleOilPhase);
                }

                singlePhaseOilTank.CreateMany(singlePhaseOilReadings);
            }

            #endregion

            #region Single Phase Water Tank Reading

            if (readingTypes.Result.SinglePhaseWaterTankReadings.Count > 0)
            {
                ITank_SinglePhaseWaterTankReadingBL singlePhaseWaterTank = new SinglePhaseWaterTankObjectBL();

                var singlePhaseWaterTankReadings = readingTypes.Result.SinglePhaseWaterTankReadings.ToArray();

                List<DataEntities.SinglePhaseWaterTankReading> singlePhaseWaterReadings = new List<DataEntities.SinglePhaseWaterTankReading>();

                for (long i = 0; i < (long)singlePhaseWaterTankReadings.LongLength; i++)
                {
                    var singleWaterPhase = AutoMapper.Mapper.Map<RestModels.SinglePhaseWaterTankReading, DataEntities.SinglePhaseWaterTankReading>(singlePhaseWaterTankReadings[i]);
                    singlePhaseWaterReadings.Add(singleWaterPhase);
                }

                singlePhaseWaterTank.CreateMany(singlePhaseWaterReadings);
            }

            #endregion

            #region Dual Phase Water Tank Reading

            if (readingTypes.Result.DualPhaseOilWaterTankReadings.Count > 0)
            {
                ITank_DualPhaseOilWaterTankReadingBL dualPhaseOilWaterTank = new DualPhaseOilWaterTankReadingBL();

                var dualPhaseOilWaterTankReadings = readingTypes.Result.DualPhaseOilWaterTankReadings.ToArray();

                List<DataEntities.DualPhaseOilWaterTankReading> dualPhaseOilWaterReadings = new List<DataEntities.DualPhaseOilWaterTankReading>();

                for (long i = 0; i < (long)dualPhaseOilWaterTankReadings.LongLength; i++)
                {
                    var dualOilWaterPhase = AutoMapper.Mapper.Map<RestModels.DualPhaseOilWaterTankReading, DataEntities.DualPhaseOilWaterTankReading>(dualPhaseOilWaterTankReadings[i]);
                    dualPhaseOilWaterReadings.Add(dualOilWaterPhase);
                }

                dualPhaseOilWaterTank.CreateMany(dualPhaseOilWaterReadings);
            }

            #endregion

            #region Tank Run Ticket

            if (readingTypes.Result.TankRunTickets.Count > 0)
            {
                ITank_RunTicketBL tankRunticket = new RunTicketObjectBL();

                var tankRunTicketReadings = readingTypes.Result.TankRunTickets.ToArray();

                List<DataEntities.TankRunTicket> tankRunTickets = new List<DataEntities.TankRunTicket>();
                for (long i = 0; i < (long)tankRunTicketReadings .LongLength; i++)
                {
                    var tankRun = AutoMapper.Mapper.Map<RestModels.TankRunTicket, DataEntities.TankRunTicket>(tankRunTicketReadings[i]);
                    tankRunTickets.Add(tankRun);
                }

                // Tank run tickets here use a four-argument CreateMany with every flag false.
                tankRunticket.CreateMany(tankRunTickets, false, false, false);
            }

            #endregion

            #region Equipment Reading

            if (readingTypes.Result.EquipmentReadings.Count > 0)
            {
                IEquipmentReadingBL equipmentReadings = new EquipmentReadingObjectBL();

                var equipmentReadingObjects = readingTypes.Result.EquipmentReadings.ToArray();

                List<DataEntities.EquipmentReading> equipReadings = new List<DataEntities.EquipmentReading>();
                for (long i = 0; i < (long)equipmentReadingObjects.LongLength; i++)
                {
                    var equipRead = AutoMapper.Mapper.Map<RestModels.EquipmentReading, DataEntities.EquipmentReading>(equipmentReadingObjects[i]);
                    equipReadings.Add(equipRead);
                }

                equipmentReadings.CreateMany(equipReadings);
            }

            #endregion

            #region Digital Meter GAS Reading

            if (readingTypes.Result.DigitalMeterGasReadings.Count > 0)
            {
                IMeter_DigitalMeterGasReadingBL digitalMeterGasRd = new DigitalMeterGasReadingReadingObjectBL();

                var digitalMeterGasReadingObjects = readingTypes.Result.DigitalMeterGasReadings.ToArray();

                List<DataEntities.DigitalMeterGasReading> digitalMetReadings = new List<DataEntities.DigitalMeterGasReading>();
                for (long i = 0; i < (long)digitalMeterGasReadingObjects.LongLength; i++)
                {
                    var digitalMeterGasRead = AutoMapper.Mapper.Map<RestModels.DigitalMeterGASReading, DataEntities.DigitalMeterGasReading>(digitalMeterGasReadingObjects[i]);
                    digitalMetReadings.Add(digitalMeterGasRead);
                }

                digitalMeterGasRd.CreateMany(digitalMetReadings);
            }

            #endregion

            #region Digital Meter Oil Water Reading

            if (readingTypes.Result.DigitalMeterOilWaterReadings.Count > 0)
            {
                IMeter_DigitalMeterOilWaterReadingBL digitalMeterOilWaterRd = new DigitalMeterOilWaterReadingObjectBL();

                var digitalMeterOilWaterReadingObjects = readingTypes.Result.DigitalMeterOilWaterReadings.ToArray();

                List<DataEntities.DigitalMeterOilWaterReading> digitalMetOilWaterReadings = new List<DataEntities.DigitalMeterOilWaterReading>();
                for (long i = 0; i < (long)digitalMeterOilWaterReadingObjects.LongLength; i++)
                {
                    var digitalMeterOilWaterRead = AutoMapper.Mapper.Map<RestModels.DigitalMeterOilWaterReading, DataEntities.DigitalMeterOilWaterReading>(digitalMeterOilWaterReadingObjects[i]);
                    digitalMetOilWaterReadings.Add(digitalMeterOilWaterRead);
                }

                digitalMeterOilWaterRd.CreateMany(digitalMetOilWaterReadings);
            }

            #endregion

            #region LACT Meter Reading

            if (readingTypes.Result.LACTMeterReadings.Count > 0)
            {
                IMeter_LactMeterReadingBL lactReading = new LACTReadingObjectBL();

                var lactMeterReadingObjects = readingTypes.Result.LACTMeterReadings.ToArray();

                List<DataEntities.LactMeterReading> lactReadings = new List<DataEntities.LactMeterReading>();
                for (long i = 0; i < (long)lactMeterReadingObjects.LongLength; i++)
                {
                    var lactRead = AutoMapper.Mapper.Map<RestModels.LACTMeterReading, DataEntities.LactMeterReading>(lactMeterReadingObjects[i]);
                    lactReadings.Add(lactRead);
                }

                lactReading.CreateMany(lactReadings);

            }

            #endregion

            #region LACT Ticket Reading

            if (readingTypes.Result.MeterLactTickets.Count > 0)
            {
                IMeter_LactTicketReadingBL lactTicketReading = new LACTTicketReadingObjectBL();

                var meterLactTicketObjects = readingTypes.Result.MeterLactTickets.ToArray();

                List<DataEntities.MeterLactTicket> meterLactTickets = new List<DataEntities.MeterLactTicket>();
                for (long i = 0; i < (long)meterLactTicketObjects.LongLength; i++)
                {
                    var meterLactTicket = AutoMapper.Mapper.Map<RestModels.MeterLactTicket, DataEntities.MeterLactTicket>(meterLactTicketObjects[i]);
                    meterLactTickets.Add(meterLactTicket);
                }

                lactTicketReading.CreateMany(meterLactTickets);
            }

            #endregion

            #region Odometer Meter Reading

            if (readingTypes.Result.OdometerMeterReadings.Count > 0)
            {
                IMeter_OdoMeterReadingBL odoReading = new OdoMeterReadingObjectBL();

                var odoMeterReadingObjects = readingTypes.Result.OdometerMeterReadings.ToArray();

                List<DataEntities.OdoMeterReading> odoMeterReadings = new List<DataEntities.OdoMeterReading>();
                for (long i = 0; i < (long)odoMeterReadingObjects.LongLength; i++)
                {
                    var odoMeterReading = AutoMapper.Mapper.Map<RestModels.OdometerMeterReading, DataEntities.OdoMeterReading>(odoMeterReadingObjects[i]);
                    odoMeterReadings.Add(odoMeterReading);
                }

                odoReading.CreateMany(odoMeterReadings);
            }

            #endregion

            // Every custom value written by this method gets colour code 1, whereas
            // SaveReadingsToDB derives the colour from each parent reading. CustomReading is not
            // set here either, so it keeps whatever the mapping produced.
            long colorCode = 1;

            #region Custom Reading

            if (readingTypes.Result.CustomReadings.Count > 0)
            {
                ICustomReadingsManagementBL
                    customReadingManagementBL = new CustomObjectBL();

                var customReadingObjects =
               readingTypes.Result.CustomReadings
               .ToArray();

                List<DataEntities.CustomReading> customReadings = new List<DataEntities.CustomReading>();
                for (long i = 0;
                    i < (long)customReadingObjects.LongLength; i++)
                {
                    var customReadingModel = AutoMapper.Mapper.Map<RestModels.CustomReading,
                        DataEntities.CustomReading>(customReadingObjects[i]);

                    // There is no try here. A custom reading whose StopObjectID is in no stop's
                    // StopObjectList makes First throw InvalidOperationException. That ends the
                    // method before the custom readings or any value table are written.
                    customReadingModel.StopID = stopObjects.First
                        (a => a.StopObjectList.Exists(b => b.StopObjectID.Value.Equals(customReadingModel.StopObjectID))).StopID;
                    customReadings.Add(customReadingModel);
                }

                // Because this method runs sequentially, custom readings are written before their
                // decimal, integer, date, string, text and bit values, in that order.
                customReadingManagementBL.CreateMany(customReadings);
            }

            #endregion

            #region Decimal Reading

            if (readingTypes.Result.DecimalReadings.Count > 0)
            {
                ICustomDecimalReadingsManagementBL
                decimalReadingManagementBL = new CustomDecimalObjectBL();

                var decimalReadingObjects =
               readingTypes.Result.DecimalReadings
               .ToArray();

                List<DataEntities.DecimalReading>
                    decimalReadings = new List
                    <DataEntities.DecimalReading>();
                for (long i = 0; i <
                    (long)decimalReadingObjects.LongLength; i++)
                {
                    var decimalReadingModel =
                    AutoMapper.Mapper.Map<RestModels.ReadingDecimal, DataEntities.DecimalReading>
                    (decimalReadingObjects[i]);
                    // No parent lookup happens in this method, so a decimal value is written even
                    // when its ReadingID matches no custom reading.
                    decimalReadingModel.ColorCode = colorCode;
                    decimalReadings.Add(decimalReadingModel);
                }

                decimalReadingManagementBL.CreateMany(decimalReadings);
            }

            #endregion

            #region Integer Reading

            if (readingTypes.Result.IntegerReadings.Count > 0)
            {
                ICustomIntegerReadingsManagementBL
                    integerReadingManagementBL = new CustomIntegerObjectBL();

                var integerReadingObjects =
               readingTypes.Result.IntegerReadings
               .ToArray();

                List<DataEntities.IntegerReading>
                    integerReadings = new List
                    <DataEntities.IntegerReading>();
                for (long i = 0; i <
                    (long)integerReadingObjects.LongLength; i++)
                {
                    var integerReadingModel =
                    AutoMapper.Mapper.Map<RestModels.ReadingInteger, DataEntities.IntegerReading>
                    (integerReadingObjects[i]);
                    integerReadingModel.ColorCode = colorCode;
                    integerReadings.Add(integerReadingModel);
                }

                integerReadingManagementBL.CreateMany(integerReadings);
            }

            #endregion

            #region Date Reading

            if (readingTypes.Result.DateTimeReadings.Count > 0)
            {
                ICustomDateTimeReadingsManagementBL
                    dateReadingManagementBL = new CustomDateObjectBL();

                var dateReadingObjects = readingTypes.Result.DateTimeReadings
                    .ToArray();

                List<DataEntities.DateReading> dateReadings = new List<DataEntities.DateReading>();
                for (long i = 0;
                    i < (long)dateReadingObjects.LongLength; i++)
                {
                    var dateReadingModel =
                     AutoMapper.Mapper.Map<RestModels.ReadingDatetime,
                    DataEntities.DateReading>(dateReadingObjects[i]);
                    dateReadingModel.ColorCode = colorCode;
                    dateReadings.Add(dateReadingModel);
                }

                dateReadingManagementBL.CreateMany(dateReadings);
            }

            #endregion

            #region String Reading

            if (readingTypes.Result.StringReadings.Count > 0)
            {
                ICustomStringReadingsManagementBL
                    stringReadingManagementBL =
                    new CustomStringObjectBL();

                var stringReadingObjects = readingTypes.Result.StringReadings
                    .ToArray();

                List<DataEntities.StringReading>
                    stringReadings = new List
                    <DataEntities.StringReading>();
                for (long i = 0; i <
                    (long)stringReadingObjects.LongLength; i++)
                {
                    var stringReadingModel = AutoMapper.Mapper.Map<RestModels.ReadingString,
                    DataEntities.StringReading>(stringReadingObjects[i]);
                    stringReadingModel.ColorCode = colorCode;
                    stringReadings.Add(stringReadingModel);
                }

                stringReadingManagementBL.CreateMany(stringReadings);
            }

            #endregion

            #region Text Reading

            // Text values are saved with the fixed colour code above.
            if (readingTypes.Result.TextReadings.Count > 0)
            {
                ICustomTextReadingsManagementBL
                    textReadingManagementBL =
                    new CustomTextObjectBL();

                var textReadingObjects = readingTypes.Result.TextReadings
                    .ToArray();

                List<DataEntities.TextReading>
                    textReadings = new List
                    <DataEntities.TextReading>();
                for (long i = 0; i <
                    (long)textReadingObjects.LongLength; i++)
                {
                    var textReadingModel = AutoMapper.Mapper.Map<RestModels.ReadingText,
                    DataEntities.TextReading>(textReadingObjects[i]);
                    textReadingModel.ColorCode = colorCode;
                    textReadings.Add(textReadingModel);
                }

                // Text and bit values use the two-argument overload with false. Decimal, integer,
                // date and string values use the single-argument one.
                textReadingManagementBL.CreateMany(textReadings, false);
            }

            #endregion

            #region Bit Reading

            // Bit values are saved with the fixed colour code above.
            if (readingTypes.Result.BitReadings.Count > 0)
            {
                ICustomBitReadingsManagementBL
                    bitReadingManagementBL =
                    new CustomBitObjectBL();

                var bitReadingObjects = readingTypes.Result.BitReadings
                    .ToArray();

                List<BitReading> bitReadings = new List<BitReading>();
                for (long i = 0; i <
                    (long)bitReadingObjects.LongLength; i++)
                {
                    var bitReadingModel = AutoMapper.Mapper.Map<RestModels.ReadingBit,
                    BitReading>(bitReadingObjects[i]);
                    bitReadingModel.ColorCode = colorCode;
                    bitReadings.Add(bitReadingModel);
                }

                bitReadingManagementBL.CreateMany(bitReadings, false);
            }

            #endregion
        }
        #endregion
    }
}
