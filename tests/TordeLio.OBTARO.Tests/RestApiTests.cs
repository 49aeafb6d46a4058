/*
 * Runs the client's sign-in, restore, sync, messaging, image, dynamic-routing and version calls
 * end to end against an HTTP server started in this process, each test on a new SQLite database
 * from the shared fixture. Most tests first sign in as pumper1 and restore routes 101 and 102
 * through SignInAndRestore. They then read back what landed in the local tables, either through
 * mainEntities or through a session built by Session. The static constructor fixes the server
 * address for the whole run, while the instance constructor gives every test its own database
 * folder.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using TordeLio.OBTARO.BL.AppLevelData;
using TordeLio.OBTARO.BL.Impls;
using TordeLio.OBTARO.Common.Requests;
using TordeLio.OBTARO.DAL.Impls;
using TordeLio.OBTARO.DataEntities;
using TordeLio.OBTARO.Model.Model;
using TordeLio.OBTARO.Model.ModelExt;
using TordeLio.OBTARO.RestAPI;
using TordeLio.OBTARO.RestAPI.CommonUtils;
using Unity;
using Xunit;

namespace TordeLio.OBTARO.Tests
{
    /// <summary>
    /// The RestAPI (007) against the stand-in server (stubs/OBTAROServer), started once in this process on a
    /// free 127.0.0.1 port, with a fresh SQLite database per test. The RestAPI reads its base URLs once, so they
    /// are written into the settings (the rest come from App.config) before its first call.
    /// </summary>
    [Trait("Category", "SQLite")]
    [Collection("SQLite")]
    public class RestApiTests
    {
        /// <summary>
        /// Base address with a trailing slash, shared by every test; the version check expects its
        /// download URL to begin with it.
        /// </summary>
        private static readonly string ServerUrl;
        /// <summary>
        /// This test's database folder, also the place where the image to upload is written.
        /// </summary>
        private readonly string folder;

        static RestApiTests()
        {
            // Binding to port 0 lets the operating system pick a free loopback port, which is read
            // back and released so the server can bind to it.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            ServerUrl = "http://127.0.0.1:" + port + "/";
            // The server gets the address without its trailing slash, while the two settings below
            // keep it.
            OBTAROServer.Program.Start(ServerUrl.TrimEnd('/'));
            // A static constructor runs once, before the class is first used, so these settings
            // are in place before any RestAPI call reads them.
            ConfigurationManager.AppSettings["RestAPIBaseURL"] = ServerUrl;
            ConfigurationManager.AppSettings["CommonUserAPIBaseURL"] = ServerUrl;
        }

        public RestApiTests(DatabaseFixture db)
        {
            // xUnit builds a new instance for each test, so every test gets its own freshly
            // created database.
            folder = db.CreateDatabase();
        }

        /// <summary>Signs in as the login view does: login, install-wide settings, then book-keeping.</summary>
        private static LoginInfo SignIn(string user = "pumper1", string password = "pass1")
        {
            var auth = new LoginAuth();
            var login = auth.Login(new LoginSession { un = user, pwd = password, IsRemembered = 1, devicet = "Windows", CultureInfo = "en-US" });
            // The login message becomes the failure text, so a refused sign-in shows the server's
            // reason.
            Assert.True(login.Success, login.Message);
            // The install-wide check values must come back with IsTicketGaugeCopyAllowed set, or
            // the sign-in helper fails the test.
            Assert.True(auth.GetCommonUserCheckValues().Result.IsTicketGaugeCopyAllowed);
            // Book-keeping runs last, on the result of the successful login.
            auth.BookKeep(login.Result);
            return login.Result;
        }

        /// <summary>
        /// Signs in, then restores the two routes of pumper1 as the routes view does: route list, master data,
        /// route details saved as routes, stops and stop objects, then the tank strappings. Returns the routes.
        /// </summary>
        private static (LoginInfo Info, RouteDetails Details) SignInAndRestore()
        {
            LoginInfo info = SignIn();
            var api = new ServerInteractionAPI();
            // UserID is 1 both in the context and in the second argument; the date comes from the
            // local clock, formatted yyyy/MM/dd.
            var assigned = api.GetAllRoutes(new RequestContext { ForDate = DateTime.Now.ToString("yyyy/MM/dd"), sssid = info.SessionID, UserID = 1 }, 1);
            Assert.True(assigned.Success, assigned.Message);
            // Each route becomes name:category:stop count and the strings are sorted, so the
            // server's order does not matter; 3 stops plus 2 match the five stops the restore test
            // finds stored.
            Assert.Equal(new[] { "North Loop:primary:3", "South Loop:secondary:2" }, assigned.Result.Select(r => r.RouteName + ":" + r.RouteCategory + ":" + r.NoOfStops).OrderBy(s => s));

            // Master data for both routes, passed as the comma-separated IDs, is restored before
            // any route details are fetched.
            var master = new MasterData(info.SessionID, info.Username).RestoreMasterData("101,102");
            Assert.True(master.Success, master.Message);
            // The user name is set on this API object before GetRouteDetails is called on it.
            api.SetUserName(info.Username);
            var details = api.GetRouteDetails(new List<int> { 101, 102 }, -1);
            Assert.True(details.Success, details.Message);
            foreach (Model.ModelExt.Route route in details.Result.Routes)
            {
                route.LastReaderID = 1;
                route.ReadingDisplayCount = 7;
                route.LatestReadingDisplayDate = DateTime.Now.Date;
                // SaveRoute must succeed before the route's stops and stop objects are saved after
                // it.
                Assert.True(api.SaveRoute(route, new RouteBL()).Success);
                // The objects are flattened from every stop of the route and saved together with
                // the route's ID.
                api.SaveStops(route.StopsList.ToList(), new StopBL());
                new StopObjects().SaveStopObjects(route.StopsList.SelectMany(s => s.StopObjectList).ToList(), new StopObjectBL(), route.RouteID.Value);
                // Strappings are fetched per route and stored with CreateMany; the restore test
                // expects 5 in total.
                var strappings = new TankObjects().GetTankStrappingDetails(route.RouteID.Value, 0);
                Assert.True(strappings.Success, strappings.Message);
                new TankStrappingObjectBL().CreateMany(strappings.Result, true);
            }
            // The route details are returned along with the sign-in, so a test can reuse a route's
            // stops without fetching them again.
            return (info, details.Result);
        }

        /// <summary>The session's data as the routes view fills it after a restore: users, the signed-in user, local entities.</summary>
        private static IFDGData Session(LoginInfo info)
        {
            // Each session object is backed by a new Unity container.
            IFDGData data = new OBTAROData(new UnityContainer(), info);
            // The users are read from the local user table the sign-in filled and turned into
            // ID/name pairs.
            data.ObjReadings.UsersList = new UserInfoManagementDAL().GetMany().Select(u => new KeyValuePair<int, string>((int)u.UserID, u.UserName)).ToList();
            data.ObjReadings.UserName = info.Username;
            // FillLocalEntites comes last, after the users and the user name have been set.
            data.FillLocalEntites();
            return data;
        }

        [Fact]
        public void SignInOnlineAndOfflineWithRightAndWrongPasswordStoresUsersAndTeams()
        {
            // This call passes no IsRemembered, and the wrong password must be refused with the
            // exact message asserted next.
            var wrong = new LoginAuth().Login(new LoginSession { un = "pumper1", pwd = "nope", devicet = "Windows", CultureInfo = "en-US" });
            Assert.False(wrong.Success);
            Assert.Equal("Incorrect username and/or password.", wrong.Message);

            LoginInfo info = SignIn();
            // The sign-in result carries the user's names, team 1 and authority level 201.
            Assert.Equal(("Pat", "Pumper", "1", 201L), (info.Firstname, info.Lastname, info.TeamID, info.AuthorityLevelID.Value));
            Assert.False(string.IsNullOrEmpty(info.SessionID));
            // Signing in writes NoOfEditableReadingDays into the app settings; this 3 later sizes
            // the blank readings made after a sync.
            Assert.Equal("3", ConfigurationManager.AppSettings["NoOfEditableReadingDays"]);
            // Both users and both teams are stored locally by one sign-in, not only the user who
            // signs in.
            Assert.Equal(new[] { "pumper1", "pumper2" }, new UserInfoManagementDAL().GetMany().Select(u => u.UserName).OrderBy(n => n));
            Assert.Equal(new[] { "North Team", "South Team" }, new TeamManagementDAL().GetMany().Select(t => t.DisplayName).OrderBy(n => n));

            // Offline, the stored sign-in is checked instead.
            Assert.Equal(info.SessionID, new LoginAuth().OfflineLogin(new LoginSession { un = "pumper1", pwd = "pass1" }).Result.SessionID);
            // A wrong offline password gets this message, with the user name appended directly to
            // the text.
            Assert.Equal("No prior login information available. Please login manuallypumper1", new LoginAuth().OfflineLogin(new LoginSession { un = "pumper1", pwd = "nope" }).Message);
        }

        [Fact]
        public void RestoreStoresMasterDataAndTheAssignedRoutesWithStopsAndObjects()
        {
            var (info, _) = SignInAndRestore();
            using (var ctx = new mainEntities())
            {
                // Four object types come back from the master data, compared in sorted order.
                Assert.Equal(new[] { "Equipment", "Meter", "Tank", "Well" }, ctx.ObjectType.Select(o => o.Name).OrderBy(n => n).ToArray());
                Assert.Contains(ctx.ReadingType.ToList(), r => r.EntityRealName == "WellReading" && r.ObjectTypeID == 1);
                // Exactly 29 attribute rows must be restored.
                Assert.Equal(29, ctx.AttributeInfo.Count());
                Assert.True(ctx.MetaData.Count() > 0);
                Assert.Equal(new[] { "North Loop", "South Loop" }, ctx.Route.Select(r => r.RouteName).OrderBy(n => n).ToArray());
                // The five stop IDs match the 3 + 2 stop counts from the route list.
                Assert.Equal(new long?[] { 1001, 1002, 1003, 2001, 2002 }, ctx.Stop.Select(s => s.StopID).OrderBy(i => i).ToArray());
                Assert.Equal(9, ctx.StopObject.Count());
                // The tuple is built after AsEnumerable because a C# expression tree cannot
                // contain a tuple literal, so the query first projects into an anonymous type.
                Assert.Equal(("Well", 1001L), ctx.StopObject.Where(o => o.StopObjectID == 5001).Select(o => new { o.StopObjectType, o.StopID }).AsEnumerable().Select(o => (o.StopObjectType, o.StopID.Value)).Single());
                Assert.Equal(new[] { "Brown 2", "Creek 1", "Smith 1H" }, ctx.Well.Select(w => w.WellName).OrderBy(n => n).ToArray());
                // Four counts checked at once: 3 tanks, 2 meters, a single equipment named Jones
                // Compressor, and the 5 strappings from the per-route strapping step.
                Assert.Equal((3, 2, "Jones Compressor", 5), (ctx.Tank.Count(), ctx.Meter.Count(), ctx.Equipment.Single().EquipmentName, ctx.TankStrapping.Count()));
                // The workspace's pick lists read these types; "Add ticket" finds each tank's sub-type and product sub-type and
                // tells oil from water by their names.
                var metaBL = new MetaDataBL();
                // The type name is passed as the failure message so a failing type is named;
                // ?.Any() == true treats a null Result as empty.
                foreach (var type in new[] { "TankType", "ProductSubType", "ProductType", "EquipmentType", "TicketType", "RunTicketType", "DownTimeSubReason", "Disposition", "WellType", "ProducingMethod" })
                    Assert.True(metaBL.GetMetadaForAType(type).Result?.Any() == true, type);
                foreach (var tank in ctx.StopObject.Where(o => o.StopObjectType == "Tank").ToList())
                {
                    // A tank whose name contains Oil is checked as oil and any other as water;
                    // both its sub-type and product sub-type names must contain that word once
                    // lowercased.
                    string kind = tank.StopObjectName.Contains("Oil") ? "oil" : "water";
                    Assert.Contains(kind, metaBL.GetMetadaForAType("TankType").Result.First(m => m.MetaDataID == tank.ObjectSubTypeID).MetaDataName.ToLower());
                    Assert.Contains(kind, metaBL.GetMetadaForAType("ProductSubType").Result.First(m => m.MetaDataID == tank.ProductSubTypeID).MetaDataName.ToLower());
                }
                // The well reading's Events button names "Well Event" (its pick-list option's Code): that type is opened by
                // the button only, not listed among the well's own reading types.
                Assert.Equal(new long?[] { 1 }, ctx.ReadingType.Where(r => r.EntityDisplayName == "Well Event").Select(r => r.IsChildViaButton).ToArray());
                // Reading types are looked up through a session, so the well's type and sub-type
                // come from the local stop objects.
                IFDGData data = Session(info);
                DataEntities.StopObject well = data.LocalStopObjects.Single(o => o.StopObjectID == 5001);
                var types = StopObjectUtils.GetAllReadingTypesForObject(5001, well.StopObjectType, well.StopObjectTypeID.Value, well.ObjectSubTypeID.Value, data);
                // The order of the four types is asserted, not only the set.
                Assert.Equal(new[] { "Well Reading", "Well Test", "Downtime", "Chemical Check" }, types.Select(t => t.EntityDisplayName).ToArray());
            }
            // An object sent without its details is stored too, and the save reports success.
            var bare = new StopObjects().SaveStopObjects(new List<Model.ModelExt.StopObject> { new Model.ModelExt.StopObject { StopID = 1001, StopObjectUniqueID = 99, StopObjectID = 5099, StopObjectTypeID = 1, StopObjectType = "Well", StopObjectName = "Bare 1" } }, new StopObjectBL(), 101);
            Assert.True(bare.Success);
            // A new context reads the row back from the database instead of from the save's own
            // tracking.
            using (var ctx = new mainEntities())
                Assert.Equal("Bare 1", ctx.StopObject.Single(o => o.StopObjectID == 5099).StopObjectName);
        }

        [Fact]
        public void AMassCarryForwardFillsTheNextBlankWellReadingFromTheLastManualOneWithTheRestoredInputMethods()
        {
            var (info, _) = SignInAndRestore();
            IFDGData data = Session(info);
            // As the Workspace's carry-forward panel calls it: the restored well reading type and its selected attributes
            // (casing pressure "Standard", tubing pressure "Auto"), from the last manual reading to the next day's blank one.
            ReadingType wellType = data.ReadingTypes.Single(t => t.EntityRealName == "WellReading");
            // Only attributes of the well type's own entity and view, and only those with
            // IsSelected 1, are handed to the carry-forward.
            var attrs = data.AllAttrs.Where(x => x.ReadingTypeID == wellType.EntityID && x.EntityViewID == wellType.EntityViewID && x.IsSelected == 1).ToList();
            // Both readings use the Manual input method and the System calculation type, each
            // looked up by name in the session's lists.
            long? manual = data.DataInpMethods.Single(m => m.MetaDataName == "Manual").MetaDataID, system = data.CalculationTypes.Single(m => m.MetaDataName == "System").MetaDataID;
            // Source reading: yesterday at 08:00, marked for sync, casing 100 and tubing 50.
            var source = new WellReading { WellID = 5002, ReadingDate = DateTime.Now.Date.AddDays(-1), ReadingTime = "08:00:00", ShouldSync = 1, DataInputMethodID = manual, CalculationTypeID = system, CasingPressure = 100m, TubingPressure = 50m };
            // Target reading: today at 08:00 with no pressures, ShouldSync -1 and an empty
            // color-code dictionary.
            var target = new WellReading { WellID = 5002, ReadingDate = DateTime.Now.Date, ReadingTime = "08:00:00", ShouldSync = -1, DataInputMethodID = manual, CalculationTypeID = system, ColorCodeDict = new Dictionary<string, byte>() };

            // overrideExisting and isMassCF are both true, as for a mass carry-forward, and the
            // call must report true.
            Assert.True(data.FIBL.CarryForward(source, target, wellType, data, new ReadingInfo(), overrideExisting: true, isMassCF: true, allAttrs: attrs));
            // The server names the input method "CarryForward".
            Assert.Equal((100m, 50m, "CarryForward"), (target.CasingPressure.Value, target.TubingPressure.Value, data.DataInpMethods.Single(m => m.MetaDataID == target.DataInputMethodID).MetaDataName));
        }

        [Fact]
        public void EveryRestoredRouteStaysLoadedWhenTheSessionReloadsItsEntities()
        {
            var (info, _) = SignInAndRestore();
            IFDGData data = Session(info);
            // Session already loaded the entities once; this second load must keep both routes.
            data.FillLocalEntites();
            Assert.Equal(new long?[] { 101, 102 }, data.LocalRoutes.Select(r => r.RouteID).OrderBy(i => i));
            // 5 stops and 9 objects, the same totals the restore stored.
            Assert.Equal((5, 9), (data.LocalStops.Count, data.LocalStopObjects.Count));
        }

        [Fact]
        public void AWorkspaceObjectLoadsItsSavedTankAndMeterReadings()
        {
            var (info, _) = SignInAndRestore();
            DateTime day = DateTime.Now.Date;
            // One oil reading of 55 for tank 6003 and one gas reading of 310.5 for meter 8002,
            // both at stop 2002 and saved through their BLs before the session is built.
            new SinglePhaseOilTankObjectBL().CreateMany(new[] { new SinglePhaseOilTankReading { UUID = "oil-2", TankID = 6003, StopID = 2002, ReadingNumber = 1, ReadingDate = day, ReadingTime = "08:00:00", OilProduction = 55m, CreatedBy = 1, CreatedOn = day } });
            new DigitalMeterGasReadingReadingObjectBL().CreateMany(new[] { new DigitalMeterGasReading { UUID = "gas-1", DigitalMeterID = 8002, StopID = 2002, ReadingNumber = 1, ReadingDate = day, ReadingTime = "08:00:00", Volume = 310.5m, CreatedBy = 1, CreatedOn = day } });
            IFDGData data = Session(info);
            // Finds one stop object in the session, gets all its reading types, then loads
            // readings for a list holding only that object.
            ReadingInfo Load(long objectID)
            {
                DataEntities.StopObject so = data.LocalStopObjects.Single(o => o.StopObjectID == objectID);
                var types = StopObjectUtils.GetAllReadingTypesForObject(objectID, so.StopObjectType, so.StopObjectTypeID.Value, so.ObjectSubTypeID.Value, data);
                return StopObjectUtils.GetAllReadingsForObjects(new List<DataEntities.StopObject> { so }, types.ToList());
            }
            // Each load must return exactly one reading of its kind.
            Assert.Equal(55m, Load(6003).TankLists.SinglePhaseOilTankReadings.Single().OilProduction);
            Assert.Equal(310.5m, Load(8002).MeterLists.DigitalMeterGasReadings.Single().Volume);
            // A custom reading is loaded for its own object only.
            using (var ctx = new mainEntities())
            {
                // Wells 5001 and 5002 each get a custom reading whose UUID is c- plus the well ID,
                // with the same entity and view.
                foreach (long well in new long[] { 5001, 5002 })
                    ctx.CustomReading.Add(new CustomReading { UUID = "c-" + well, ReadingID = well, StopObjectID = well, ObjectTypeID = 1, ReadingEntityID = 50, ReadingEntityViewID = 150, ReadingNumber = 1, ReadingDate = day, CreatedBy = 1, CreatedOn = day });
                ctx.SaveChanges();
            }
            // Loading 5002 returns only c-5002, never c-5001.
            Assert.Equal("c-5002", Load(5002).CustomReadings.CustomReadings.Single().UUID);
        }

        [Fact]
        public void SyncedDayComesBackInTheRestoreWithStopTotalsAndBlankReadingsAndAnUnknownSessionIsRefused()
        {
            var (info, details) = SignInAndRestore();
            DateTime day = DateTime.Now.Date;
            using (var ctx = new mainEntities())
            {
                // Casing pressure 3500.5 is above the 3000 limit the server reports as an error
                // further down; the reading is finalized and marked for sync.
                ctx.WellReadings.Add(new WellReading
                {
                    UUID = "wr-1", WellID = 5001, StopID = 1001, ReadingNumber = 1, ReadingDate = day.AddHours(8), ReadingTime = "08:00:00",
                    CasingPressure = 3500.5m, ShouldSync = 1, IsFinalized = 1, CreatedBy = 1, CreatedOn = DateTime.UtcNow, ModifiedOn = DateTime.UtcNow
                });
                // Oil 120.4 at stop 1001, later totalled as that stop's oil for the day.
                ctx.SinglePhaseOilTankReading.Add(new SinglePhaseOilTankReading
                {
                    UUID = "oil-1", TankID = 6001, StopID = 1001, ReadingNumber = 1, ReadingDate = day.AddHours(9), ReadingTime = "09:00:00", OilProduction = 120.4m, ShouldSync = 1,
                    CreatedBy = 1, CreatedOn = DateTime.UtcNow, ModifiedOn = DateTime.UtcNow
                });
                // Custom reading 9001 on well 5001, dated two hours after the well reading.
                ctx.CustomReading.Add(new CustomReading
                {
                    UUID = "c-1", ReadingID = 9001, StopObjectID = 5001, StopID = 1001, ObjectTypeID = 1, ReadingEntityID = 50, ReadingEntityViewID = 150, ReadingNumber = 1,
                    ReadingDate = day.AddHours(10), ShouldSync = 1, CreatedBy = 1, CreatedOn = DateTime.UtcNow, ModifiedOn = DateTime.UtcNow
                });
                // Its one decimal value, 3.25 under attribute 700, is tied to the reading through
                // both ReadingID and CustomReading.
                ctx.DecimalReading.Add(new DecimalReading { AttributeID = 700, ReadingID = 9001, CustomReading = 9001, Value = 3.25 });
                ctx.SaveChanges();
            }
            // Every reading BL is passed to the upload, which runs in sync mode for route 101.
            var upload = new UploadData(new UploadRequest
            {
                ctx = new RequestContext { Mode = "Sync", RouteID = 101 }, wellBL = new WellObjectBL(), wellReadingBL = new WellReadingObjectBL(),
                wellTestBL = new WellTestObjectBL(), downtimeBL = new DownTimeEventBL(), tankBL = new TankObjectBL(), tankSPOTBL = new SinglePhaseOilTankObjectBL(),
                tankSPWTBL = new SinglePhaseWaterTankObjectBL(), tankDPWTBL = new DualPhaseOilWaterTankReadingBL(), tankRunTicketBL = new RunTicketObjectBL(),
                tankStrappingBL = new TankStrappingObjectBL(), equipmentBL = new EquipmentObjectBL(), equipmentReadingBL = new EquipmentReadingObjectBL(),
                meterBL = new MeterObjectBL(), meterDMGRBL = new DigitalMeterGasReadingReadingObjectBL(), meterLACTBL = new LACTReadingObjectBL(),
                meteromBL = new OdoMeterReadingObjectBL(), custBL = new CustomObjectBL(), custIntegerBL = new CustomIntegerObjectBL(),
                custDecimalBL = new CustomDecimalObjectBL(), custDateBL = new CustomDateObjectBL(), custBitBL = new CustomBitObjectBL(),
                custStringBL = new CustomStringObjectBL(), custTextBL = new CustomTextObjectBL(), meterDMOWBL = new DigitalMeterOilWaterReadingObjectBL(),
                meterLactTicketBL = new LACTTicketReadingObjectBL()
            });
            // One entry per day for route 101, over a 7-day display window ending today.
            var days = upload.GetReadingsCollectionData(new DataEntities.Route { RouteID = 101, ReadingDisplayCount = 7, LatestReadingDisplayDate = day });
            // Only today's payload is longer than 10 characters; Single fails if no day or more
            // than one day qualifies.
            var today = days.Single(d => d.PerDayUploadResponse.SyncData.Length > 10);
            // Start and end are the same day, formatted with the en-US culture.
            var request = new SyncDataRequest
            {
                sssid = info.SessionID, UserName = info.Username, RouteID = 101, UserID = -1, SyncData = today.PerDayUploadResponse.SyncData,
                StartDate = today.ReadingDate.ToString(new System.Globalization.CultureInfo("en-US")), EndDate = today.ReadingDate.ToString(new System.Globalization.CultureInfo("en-US"))
            };
            var sync = new SyncServerAPI();
            // The returned tuple is compared as a value tuple of success flag and message.
            Assert.Equal((true, "Successfully Synced Readings"), sync.SyncData(request).ToValueTuple());
            // Once the server accepts the day, its objects are marked as synced locally.
            upload.SyncObjects(today.PerDayUploadResponse);
            // The well reading is now synced (1) and no longer flagged for sync (null).
            using (var ctx = new mainEntities())
                Assert.Equal((1L, (long?)null), ctx.WellReadings.Where(w => w.UUID == "wr-1").AsEnumerable().Select(w => (w.IsSyncedToServer.Value, w.ShouldSync)).Single());

            // The server's stop totals (the day's oil of stop 1001) and its error readings (casing pressure above 3000).
            var totals = new StopTotalValueHelper().GetStopTotals(new RequestContext { RouteID = 101, FromDate = day, ToDate = day, Mode = info.Username });
            // The server gives stop 1001 attribute 1 a total of 120 for the day, while the local
            // computation below keeps 120.4.
            Assert.Equal((1001L, 1L, 120m, day), totals.Result.Select(v => (v.StopID, v.AttributeID, v.Value.Value, v.StopTotalDate.Value)).Single());
            // Errors are asked for route 101 over 7 days from now, and only the casing pressure
            // reading comes back.
            var errors = new ErrorReadingsHelper().GetErrorRecords(new RequestContext { RouteIDsString = "101", FromDate = DateTime.Now, NumDays = 7, Mode = info.Username });
            Assert.Equal((5001L, "Casing Pressure", "Above maximum"), errors.Result.Select(e => (e.StopObjectID.Value, e.AttributeName, e.ExceptionName)).Single());
            // Stored as the restore stores them, they are what the error items list.
            var errorsBL = new ErrorReadingsBL();
            // The route's error rows are deleted before the new ones are stored; && skips
            // CreateMany if the delete fails.
            Assert.True(errorsBL.DeleteAll("101").Success && errorsBL.CreateMany(errors.Result, false).Success);
            // An empty request context returns the stored record with route 101 filled in.
            Assert.Equal((101L, 5001L, "Casing Pressure"), errorsBL.GetErrorReadings(new RequestContext()).Result.Select(e => (e.RouteID.Value, e.StopObjectID.Value, e.AttributeName)).Single());

            request.sssid = "unknown";
            // The same request with an unknown session ID is refused with Session invalid.
            Assert.Equal((false, "Session invalid"), sync.SyncData(request).ToValueTuple());

            // The restore after a sync: the route's readings are replaced by those the server holds.
            new RouteBL().DeleteReadingsForRoute(101);
            // The restore reads readings over today and the seven days before it.
            var readings = new ReadingsData(101, day.AddDays(-7), day, info.Username).GetAllReadingTypes();
            Assert.True(readings.Success, readings.Message);
            // The server returns the synced well reading, and the value 3.25 of custom reading
            // 9001.
            Assert.Equal((5001L, 3500.5m), readings.Result.WellReadings.Select(w => (w.WellID, w.CasingPressure.Value)).Single());
            Assert.Equal((9001L, 700L, 3.25), readings.Result.DecimalReadings.Select(v => (v.ReadingID, v.AttributeID, v.Value.Value)).Single());
            Model.ModelExt.Route north = details.Routes.Single(r => r.RouteID == 101);
            // North's stops from SignInAndRestore are passed along with the readings as they are
            // written to the database.
            new ReadingsData(101).ParallelRWReadingsToDB(readings, north.StopsList);
            using (var ctx = new mainEntities())
            {
                // The written well reading keeps its UUID and the 08:00 offset inside ReadingDate.
                Assert.Equal(("wr-1", 3500.5m, day.AddHours(8)), ctx.WellReadings.AsEnumerable().Select(w => (w.UUID, w.CasingPressure.Value, w.ReadingDate.Value)).Single());
                Assert.Equal(("c-1", 3.25), (ctx.CustomReading.Single().UUID, ctx.DecimalReading.Single().Value.Value));
            }

            // The restore's stop-total step: the day's oil of stop 1001, from the restored reading.
            var computed = new StopTotalValueBL().ComputeStopTotals(day.AddDays(-7), day, null, null, null, false, null, -1);
            Assert.True(computed.Success, computed.Message);
            // The computed totals are stored, then read back for stop 1001.
            new StopTotalValueBL().CreateMany(computed.Result, false);
            // Attribute 1 for today holds 120.4, the exact value of the oil reading.
            Assert.Equal(120.4m, new StopTotalValueBL().GetStopTotals(new RequestContext { StopID = 1001 }).Result.Single(v => v.StopTotalDate == day && v.AttributeID == 1).Value);

            // Then blank readings for the editable days (3, from the sign-in) without one, as the restore makes them.
            IFDGData data = Session(info);
            // Blank readings start from today, with no last-known readings and user 1 as the
            // signed-in user.
            data.ReadingsStartDate = day;
            data.LastKnownReading = new Dictionary<Tuple<long, long, long>, IEnumerable<Tuple<DateTime, long>>>();
            data.LoggedInUser = 1;
            // Blanks are filled from the restored readings for North, then written to the
            // database.
            ReadingInfo blanks = RouteUtils.FillLastKnownReadingsData(readings.Result, north, data);
            new ReadingsData(101).ParallelRWMissingReadingsToDB(blanks);
            // With 3 editable days the offsets run from -2 to 0; well 5001 already has today's
            // reading wr-1, so it gets only -2 and -1, while well 5002 gets all three, 5 blanks in
            // all.
            var expected = new[] { (5001L, -2), (5001L, -1), (5002L, -2), (5002L, -1), (5002L, 0) };
            Assert.Equal(expected, blanks.WellLists.Wells.Select(w => (w.WellID.Value, (int)(w.ReadingDate.Value.Date - day).TotalDays)).OrderBy(w => w));
            // 3 gas meter, 3 equipment and 2 oil tank blanks are made over the same days.
            Assert.Equal((3, 3, 2), (blanks.MeterLists.DigitalMeterGasReadings.Count, blanks.EquipmentLists.EquipmentReadings.Count, blanks.TankLists.SinglePhaseOilTankReadings.Count));
            // The 5 blanks plus the restored wr-1 give 6 well readings.
            using (var ctx = new mainEntities())
                Assert.Equal(6, ctx.WellReadings.Count());

            // A custom reading dated the day before the 7-day window goes up with the older entries.
            using (var ctx = new mainEntities())
            {
                // c-2 is dated seven days back, with no hour offset.
                ctx.CustomReading.Add(new CustomReading
                {
                    UUID = "c-2", ReadingID = 9002, StopObjectID = 5001, StopID = 1001, ObjectTypeID = 1, ReadingEntityID = 50, ReadingEntityViewID = 150, ReadingNumber = 1,
                    ReadingDate = day.AddDays(-7), ShouldSync = 1, CreatedBy = 1, CreatedOn = DateTime.UtcNow, ModifiedOn = DateTime.UtcNow
                });
                ctx.SaveChanges();
            }
            // At least one day's entry must carry c-2 among its custom readings; ?.Any() == true
            // counts a missing list as no match.
            Assert.Contains(upload.GetReadingsCollectionData(new DataEntities.Route { RouteID = 101, ReadingDisplayCount = 7, LatestReadingDisplayDate = day }),
                d => d.PerDayUploadResponse.CustomReadings?.Any(c => c.UUID == "c-2") == true);
        }

        [Fact]
        public void AfterLogoutTheOldSessionIsRefusedAndAnotherUserGetsOwnRoutes()
        {
            LoginInfo first = SignIn();
            var noSequence = new List<CustomStopSequence>();
            // An empty sequence list succeeds while the session is live, so the call serves as a
            // check of the session alone.
            Assert.True(new SyncServerAPI().SyncCustomStopSequence(noSequence).Item1);

            // After logout the same empty call is refused, and the offline sign-in with the right
            // password fails too.
            Assert.True(new LoginAuth().Logout(first).Success);
            Assert.Equal((false, "Session invalid"), new SyncServerAPI().SyncCustomStopSequence(noSequence).ToValueTuple());
            Assert.False(new LoginAuth().OfflineLogin(new LoginSession { un = "pumper1", pwd = "pass1" }).Success);

            LoginInfo second = SignIn("pumper2", "pass2");
            // pumper2 asks with UserID 2 in both places and gets the same two routes under other
            // categories.
            var routes = new ServerInteractionAPI().GetAllRoutes(new RequestContext { ForDate = DateTime.Now.ToString("yyyy/MM/dd"), sssid = second.SessionID, UserID = 2 }, 2);
            Assert.True(routes.Success, routes.Message);
            Assert.Equal(new[] { "North Loop:alternate", "South Loop:primary" }, routes.Result.Select(r => r.RouteName + ":" + r.RouteCategory).OrderBy(n => n));
        }

        [Fact]
        public void MessagesAreListedOneIsDismissedAndStaysDismissed()
        {
            SignIn();
            var helper = new PushMessagesHelper();
            // The messages for route 1 are 1, 2 and 4, compared sorted by ID.
            List<UserNotification> messages = helper.GetNotificationsForRoutes(1).Result.ToList();
            Assert.Equal(new long?[] { 1, 2, 4 }, messages.Select(m => m.MessageID).OrderBy(i => i));
            UserNotification first = messages.Single(m => m.MessageID == 1);
            // Message 1 starts undismissed (0).
            Assert.Equal(("Casing pressure above limit on Smith 1H", 0L), (first.Message, first.IsDismissed.Value));

            first.IsDismissed = 1;
            // Posting the dismissed message returns the IDs the server took, here only 1.
            Assert.Equal(new List<long> { 1 }, helper.PostNotifications(new[] { first }).Result);
            messages = helper.GetNotificationsForRoutes(1).Result.ToList();
            // Read again and ordered by ID, only message 1 is dismissed; 2 and 4 stay 0.
            Assert.Equal(new long?[] { 1, 0, 0 }, messages.OrderBy(m => m.MessageID).Select(m => m.IsDismissed));
        }

        [Fact]
        public void TicketAndObjectImagesAreUploadedListedAndDownloaded()
        {
            LoginInfo info = SignIn();
            DateTime day = DateTime.Now.Date;
            // The image is written into this test's database folder, which the fixture deletes
            // when the collection ends.
            string file = System.IO.Path.Combine(folder, "run-ticket.jpg");
            // Eight fixed bytes that each download must return unchanged.
            byte[] bytes = { 0xFF, 0xD8, 0xFF, 0xE0, 1, 2, 3, 4 };
            System.IO.File.WriteAllBytes(file, bytes);
            var tickets = new TicketImageHelperAPI();
            var objects = new ObjectImageHelperAPI();
            // The same file goes up as a ticket image for tank 6001 and as an object image for
            // meter 8001, and both report the message the server uses for readings.
            Assert.Equal((true, "Successfully Uploaded Readings"), tickets.UploadImage(new TicketImagePointer { StopObjectID = 6001, TicketType = "1", TicketNumber = "RT 77", TicketDate = day, ImageURL = file, CreatedBy = 1 }).ToValueTuple());
            Assert.Equal((true, "Successfully Uploaded Readings"), objects.UploadImage(new ObjectImagePointer { StopObjectID = 8001, StopObjectTypeID = 2, ImageURL = file, CreatedBy = 1 }).ToValueTuple());

            // Images of route 101 from yesterday to today, exactly one of each kind.
            TicketImagePointer ticket = tickets.GetImageList(101, day.AddDays(-1), day, info.Username).Result.Single();
            // The listed ticket comes back with stop 1001 and object type Tank filled in, and it
            // keeps the uploaded file name.
            Assert.Equal((1001L, 6001L, "Tank", day, "run-ticket.jpg"), (ticket.StopID.Value, ticket.StopObjectID.Value, ticket.StopObjectType, ticket.TicketDate.Value, System.IO.Path.GetFileName(ticket.ImageURL)));
            ObjectImagePointer picture = objects.GetImageList(101, day.AddDays(-1), day, info.Username).Result.Single();
            // The meter picture comes back under stop 1002 as type 2, Meter.
            Assert.Equal((1002L, 8001L, 2L, "Meter"), (picture.StopID.Value, picture.StopObjectID.Value, picture.StopObjectTypeID.Value, picture.StopObjectType));
            try
            {
                // DownloadImage writes the file at the pointer's ImageURL, which is then compared
                // byte for byte.
                Assert.True(tickets.DownloadImage(ticket).Result);
                Assert.Equal(bytes, System.IO.File.ReadAllBytes(ticket.ImageURL));
                // The ticket file is removed before the object download.
                System.IO.File.Delete(ticket.ImageURL);
                Assert.True(objects.DownloadImage(picture).Result);
                Assert.Equal(bytes, System.IO.File.ReadAllBytes(picture.ImageURL));
            }
            finally
            {
                // File.Delete does not throw for a missing file, so this repeat does nothing once
                // the earlier delete ran, and it removes the file if an assertion failed first.
                System.IO.File.Delete(ticket.ImageURL);
            }
        }

        [Fact]
        public void DynamicRoutingRanksTheStopsByOpenEventsStoresThemAndArchivesOne()
        {
            var (info, _) = SignInAndRestore();
            var helper = new DynamicRouteHelper();
            // Dynamic route for user 1 on route 101 today, with teamId -1.
            var result = helper.GetDynamicRouteDetails(new DynamicRouteRequest { UserID = 1, DynamicRouteForDate = DateTime.Now, RouteIDsCSV = "101", teamId = -1 });
            Assert.True(result.Success, result.Message);
            Model.ModelExt.Route route = result.Result.Routes.Single();
            // North Loop has one open event.
            Assert.Equal(("North Loop", 1L), (route.RouteName, route.EventsCount.Value));
            Model.ModelExt.Stop first = route.StopsList.Single(s => s.DynRouteSequence == 1);
            // The stop ranked first is 1001, with High priority and a score of 80.
            Assert.Equal((1001L, "High", 80L), (first.StopID.Value, first.Priority, first.TotalScore.Value));

            // Stops, objects and the objects' events are stored locally in that order, as the
            // dynamic route returned them.
            helper.UpdateStops(route.StopsList.ToList(), new StopBL());
            var objects = route.StopsList.SelectMany(s => s.StopObjectList).ToList();
            helper.UpdateStopObjects(objects, new StopObjectBL());
            helper.CreateStopObjectEvents(objects.SelectMany(o => o.EventList).ToList(), new StopObjectEventBL());
            using (var ctx = new mainEntities())
            {
                // Events 3001 and 3003 are stored.
                Assert.Equal(new long?[] { 3001, 3003 }, ctx.StopObjectEvent.Select(e => e.EventID).OrderBy(i => i).ToArray());
                // Stop 1001 keeps its rank of 1.
                Assert.Equal(1L, ctx.Stop.Single(s => s.StopID == 1001).DynRouteSequence);
            }

            // The event marked done in the popup is stored through the BL when it closes; the next sync sends the
            // route's inactive events as their status, and the stop has no open event left.
            var done = Session(info).LocalStopObjectEvents.Values.Single(e => e.EventID == 3001);
            (done.IsCompleted, done.IsActive, done.Status) = (1, 0, "Archived");
            // The archived event, marked completed and inactive, is written back through the BL.
            new StopObjectEventBL().Update(new[] { done });
            // In sync mode for route 101, only the archived event comes back.
            var syncable = new StopObjectEventBL().GetMany(new RequestContext { Mode = "Sync", RouteID = 101, RequestLevel = "All" }).Result;
            Assert.Equal((3001L, "Archived"), syncable.Select(e => (e.EventID.Value, e.Status)).Single());
            // Its status is sent as a DynamicRoutingStatus of event ID and status text.
            Assert.True(new SyncServerAPI().SyncDynamicRoutingEventsStatus(syncable.Select(e => new DynamicRoutingStatus { ID = e.EventID, Status = e.Status }).ToList()).Item1);
            route = helper.GetDynamicRouteDetails(new DynamicRouteRequest { UserID = 1, DynamicRouteForDate = DateTime.Now, RouteIDsCSV = "101", teamId = -1 }).Result.Routes.Single();
            // After that, the route has no open events and stop 1001 scores 0.
            Assert.Equal((0L, 0L), (route.EventsCount.Value, route.StopsList.Single(s => s.StopID == 1001).TotalScore.Value));

            // A status is sent as written, and an event without one is stored as open.
            Assert.True(new SyncServerAPI().SyncDynamicRoutingEventsStatus(new List<DynamicRoutingStatus> { new DynamicRoutingStatus { ID = 3002, Status = "Returned" } }).Item1);
            // Route 102's single event now reads Returned, the status sent for 3002.
            route = helper.GetDynamicRouteDetails(new DynamicRouteRequest { UserID = 1, DynamicRouteForDate = DateTime.Now, RouteIDsCSV = "102", teamId = -1 }).Result.Routes.Single();
            Assert.Equal("Returned", route.StopsList.SelectMany(s => s.StopObjectList).SelectMany(o => o.EventList).Single().Status);
            // Event 3009 is given without IsActive, IsCompleted or Status.
            Assert.True(helper.CreateStopObjectEvents(new List<Model.ModelExt.StopObjectEvent> { new Model.ModelExt.StopObjectEvent { EventID = 3009, RouteID = 101, StopID = 1001, EventRuleID = 1, StopObjectID = 5001, StopObjectTypeID = 1 } }, new StopObjectEventBL()).Success);
            // It is stored as active (1) and not completed (0).
            using (var ctx = new mainEntities())
                Assert.Equal((1L, 0L), ctx.StopObjectEvent.Where(e => e.EventID == 3009).AsEnumerable().Select(e => (e.IsActive.Value, e.IsCompleted.Value)).Single());
        }

        [Fact]
        public void CustomStopSequenceIsSavedAndComesBackWithTheRoute()
        {
            SignInAndRestore();
            // Route 102's stops are sent in reverse, 2002 first and 2001 second; the message
            // becomes the failure text.
            var saved = new SyncServerAPI().SyncCustomStopSequence(new List<CustomStopSequence> { new CustomStopSequence { id = 2002, cseqn = 1 }, new CustomStopSequence { id = 2001, cseqn = 2 } });
            Assert.True(saved.Item1, saved.Item2);
            var details = new ServerInteractionAPI().GetRouteDetails(new List<int> { 102 }, -1);
            // Fetched again and ordered by UserSequence, the stops come back in the saved order.
            Assert.Equal(new long?[] { 2002, 2001 }, details.Result.Routes.Single().StopsList.OrderBy(s => s.UserSequence).Select(s => s.StopID));
        }

        [Fact]
        public void AppVersionCheckGivesTheLatestVersion()
        {
            // The latest version details come back as a dictionary with version, url and
            // isMajorRelease keys.
            IDictionary<string, object> latest = new AppVersionCheck().GetLatestVersionDetails();
            Assert.Equal("1.2.0.0", latest["version"]);
            // The download URL is the test server's base address followed by downloads/, the
            // version and OBTARO.zip.
            Assert.Equal(ServerUrl + "downloads/1.2.0.0/OBTARO.zip", latest["url"]);
            Assert.Equal(true, latest["isMajorRelease"]);
            // The build is served at that URL, as the zip the update unpacks.
            using (var zip = new System.IO.Compression.ZipArchive(new System.Net.Http.HttpClient().GetStreamAsync((string)latest["url"]).Result))
                Assert.Equal("OBTARO/version.json", zip.Entries.Single().FullName);
        }
    }
}
