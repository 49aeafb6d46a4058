/*
 * Runs the program's business and data layers against a SQLite database that is recreated before
 * each test, and checks what they return or store. Each test first seeds rows, either directly
 * through the Save helper or through a BL or DAL CreateMany. It then calls the code under test and
 * reads the results back through a new mainEntities context or the BL's own getters. The Attr,
 * Well and SessionWithWellReadings helpers build the attributes, well readings and session object
 * that the formula tests share, and those tests rely on the metadata ids SessionWithWellReadings
 * saves. Every test writes to the same database, so the class sits in the SQLite collection, whose
 * tests xUnit does not run in parallel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using TordeLio.OBTARO.BL.AppLevelData;
using TordeLio.OBTARO.BL.Impls;
using TordeLio.OBTARO.BL.StopTotals;
using TordeLio.OBTARO.Common.Requests;
using TordeLio.OBTARO.DAL.Impls;
using TordeLio.OBTARO.DataEntities;
using TordeLio.OBTARO.Model.Model;
using Unity;
using Unity.Injection;
using Unity.Lifetime;
using Xunit;

namespace TordeLio.OBTARO.Tests
{
    /// <summary>
    /// The BL over a fresh SQLite database with data each test writes; the session data is built
    /// by a Unity container as the login module registers it.
    /// </summary>
    [Trait("Category", "SQLite")]
    [Collection("SQLite")]
    public class BlTests
    {
        /// <summary>
        /// A fixed day, so every date derived from it, such as Day1.AddHours(8) or Day1.AddDays(1),
        /// is the same on each run.
        /// </summary>
        private static readonly DateTime Day1 = new DateTime(2021, 3, 5);

        /// <summary>
        /// xUnit builds a new instance for each test, so the database is recreated before every
        /// test and no test sees another's rows.
        /// </summary>
        public BlTests(DatabaseFixture db)
        {
            db.CreateDatabase();
        }

        /// <summary>
        /// Writes rows straight to the table that set picks, with one SaveChanges, so no BL rule
        /// such as numbering or replacing runs on them. The context is disposed on return, so later
        /// reads through a new context see the committed rows.
        /// </summary>
        private static void Save<T>(Func<mainEntities, System.Data.Entity.DbSet<T>> set, params T[] rows) where T : class
        {
            using (var ctx = new mainEntities())
            {
                set(ctx).AddRange(rows);
                ctx.SaveChanges();
            }
        }

        [Fact]
        public void SessionDataLoadsTheRoutesStopsAndStopObjectsOfTheUser()
        {
            DatabaseFixture.SaveRoutes();
            // Registered as the program registers it after login: one OBTAROData per container,
            // built from the container and the login info.
            var container = new UnityContainer();
            container.RegisterType<IFDGData, OBTAROData>(new ContainerControlledLifetimeManager(),
                new InjectionConstructor(container, new LoginInfo { SessionID = "s1", Username = "ann" }));

            IFDGData data = container.Resolve<IFDGData>();
            // Before the users list is known the user is 0, who reads no route.
            Assert.Empty(data.LocalRoutes);

            // The user id is taken from this list by name; "ANN" differs from the listed "ann"
            // only in case, and the expected routes below rest on user 9 being found.
            data.ObjReadings.UsersList = new List<KeyValuePair<int, string>> { new KeyValuePair<int, string>(8, "bob"), new KeyValuePair<int, string>(9, "ann") };
            data.ObjReadings.UserName = "ANN";
            // The lists are filled again now that the user is known; without this call the routes
            // would stay as they were before the user was set.
            data.FillLocalEntites();

            // ContainerControlledLifetimeManager makes every Resolve on this container return the
            // same session object.
            Assert.Same(data, container.Resolve<IFDGData>());
            Assert.Equal("North", data.LocalRoutes.Single().RouteName);
            Assert.Equal(new long?[] { 11, 12 }, data.LocalStops.Select(x => x.StopID).OrderBy(x => x));
            // Wells come before tanks within a stop, then the next stop's objects.
            Assert.Equal(new long?[] { 101, 102, 103 }, data.LocalStopObjects.Select(x => x.StopObjectID));
            // Stop 11's two objects are 101 and 102, the first two in the order asserted above.
            Assert.Equal(2, data.LocalStops.Single(x => x.StopID == 11).NoOfObjects);
        }

        [Fact]
        public void PruningAtRestoreDropsTheReadingsOfTheOlderRouteAndKeepsTheCurrentOnes()
        {
            DatabaseFixture.SaveRoutes();
            // Well 101 belongs to stop 11 and well 201 to stop 21, which the test takes as route
            // 2's stop.
            Save(x => x.Well, new Well { WellID = 101, StopID = 11, WellTypeID = 1 }, new Well { WellID = 201, StopID = 21, WellTypeID = 1 });
            // Route 2 gets two readings: one already synced, with casing 2, and one with
            // ShouldSync 1, with casing 3.
            Save(x => x.WellReadings,
                new WellReading { WellID = 101, ReadingDate = Day1, ReadingNumber = 1, CasingPressure = 1 },
                new WellReading { WellID = 201, ReadingDate = Day1, ReadingNumber = 1, CasingPressure = 2 },
                new WellReading { WellID = 201, ReadingDate = Day1.AddDays(1), ReadingNumber = 1, CasingPressure = 3, ShouldSync = 1 });
            // Custom reading 601 is on route 2's object 201 and 602 on stop 11's object 101; the
            // decimal values below hang on them by ReadingID.
            Save(x => x.CustomReading,
                new CustomReading { ReadingID = 601, ReadingEntityID = 77, ObjectTypeID = 1, StopObjectID = 201, StopID = 21, ReadingDate = Day1, ReadingNumber = 1 },
                new CustomReading { ReadingID = 602, ReadingEntityID = 77, ObjectTypeID = 1, StopObjectID = 101, StopID = 11, ReadingDate = Day1, ReadingNumber = 1 });
            Save(x => x.DecimalReading, new DecimalReading { ReadingID = 601, AttributeID = 5, Value = 4 }, new DecimalReading { ReadingID = 602, AttributeID = 5, Value = 5 });

            // Route 2 was restored before and is not among the routes restored now.
            Assert.True(new RouteBL().PruneSQLiteForOlderRoutes(new List<long> { 2 }).Success);

            // Its reading still waiting to sync stays.
            using (var ctx = new mainEntities())
            {
                // Casing 2 was route 2's synced reading and is gone; 1 is on stop 11, and 3 stays
                // because it still waits to sync.
                Assert.Equal(new decimal?[] { 1, 3 }, ctx.WellReadings.Select(x => x.CasingPressure).OrderBy(x => x).ToArray());
                // The custom reading of route 2 goes, and with it the decimal value that shares
                // its ReadingID.
                Assert.Equal(602, ctx.CustomReading.Single().ReadingID);
                Assert.Equal(602, ctx.DecimalReading.Single().ReadingID);
            }
        }

        [Fact]
        public void StopTotalsOfAStopComeFromItsReadingsByTheOldAndTheNewComputation()
        {
            DatabaseFixture.SaveRoutes();
            Save(x => x.ReadingType, new ReadingType { EntityID = 1, EntityViewID = 1, EntityRealName = "WellReading", ObjectTypeName = "Well", ObjectTypeID = 1, IsCustom = 0, IsActive = 1 });
            // Stored through the DAL, so the rows go in as that layer writes them. The day-two
            // reading of 100 lets the ranges below show which days they include.
            new WellReadingObjectDAL().CreateMany(new[]
            {
                new WellReading { WellID = 101, ReadingDate = Day1.AddHours(8), ReadingTime = "08:00", ReadingNumber = 1, CasingPressure = 10, TubingPressure = 2 },
                new WellReading { WellID = 101, ReadingDate = Day1.AddHours(9), ReadingTime = "09:00", ReadingNumber = 2, CasingPressure = 5 },
                new WellReading { WellID = 201, ReadingDate = Day1.AddHours(8), ReadingTime = "08:00", ReadingNumber = 1, CasingPressure = 7 },
                new WellReading { WellID = 101, ReadingDate = Day1.AddDays(1), ReadingTime = "08:00", ReadingNumber = 1, CasingPressure = 100 }
            });
            const string formula = "[WellReading].[CasingPressure] + [WellReading].[TubingPressure]";
            Save(x => x.StopTotalAttributeInfo, new StopTotalAttributeInfo { StopTotalAttributeID = 3, CalculationFormula = formula, StopTotalName = "Pressure" });
            // A per-stop definition for stop 11 only, whose formula names object 101 directly;
            // only the new computation reads it.
            Save(x => x.StopTotalInfo, new StopTotalInfo { StopTotalID = 5, StopID = 11, Formula = "[101].[WellReading].[CasingPressure] * 2", Name = "Casing" });

            // Old: every stop with readings on the day, from the stop total attributes.
            var old = new StopTotalValueBL().ComputeStopTotals(Day1, Day1);
            Assert.True(old.Success, old.Message);
            // 17 is the casing pressures of well 101 on Day1, 10 and 5, plus its one tubing
            // pressure, 2. The 100 of the next day is outside the Day1 to Day1 range.
            Assert.Equal(17m, old.Result.Single(x => x.StopID == 11).Value);
            // Stop 21 has well 201's casing 7 and no tubing pressure, so its total is 7.
            Assert.Equal(7m, old.Result.Single(x => x.StopID == 21).Value);

            // The same formula passed in directly for stop 11 alone gives the same 17 as the
            // whole-database run.
            var oldForStop = new OldStopTotalComputation().ComputeStopTotals(new OldStopTotalParams
            {
                StartDate = Day1, EndDate = Day1, StopID = 11,
                StpTotalFormulae = new List<Tuple<long, string>> { Tuple.Create(3L, formula) }
            });
            Assert.Equal(17m, oldForStop.Result.Single().Value);

            // New: the stop's own definitions, over the objects the formula names.
            var result = new NewStopTotalComputation().ComputeStopTotals(new NewStopTotalParams { StartDate = Day1, EndDate = Day1.AddDays(1) });
            Assert.True(result.Success, result.Message);
            // The new computation reports under the definition's id 5. On Day1 (10 + 5) × 2 = 30,
            // and on the next day 100 × 2 = 200.
            Assert.Equal(new decimal?[] { 30m, 200m }, result.Result.Where(x => x.StopID == 11 && x.AttributeID == 5).OrderBy(x => x.StopTotalDate).Select(x => x.Value));

            // Bulk, as the restore asks for it: the totals of the given routes' stops, by day.
            var stops = new Dictionary<long, List<long>> { { 1, new List<long> { 11, 12 } } };
            // The result is keyed by day, with each day holding the totals of the listed stops of
            // every route in stpsByRoutes.
            var bulk = new NewStopTotalComputation().ComputeStopTotalsBulk(new RequestContext { FromDate = Day1, ToDate = Day1.AddDays(1), stpsByRoutes = stops });
            Assert.Equal(new decimal?[] { 30m, 200m }, new[] { Day1, Day1.AddDays(1) }.Select(d => bulk[d].Single(x => x.AttributeID == 5).Value));
            stops[1] = new List<long> { 12 };
            // With route 1 listing only stop 12, no stop has a definition, since definition 5 is
            // on stop 11, so nothing is returned for any day.
            Assert.Empty(new NewStopTotalComputation().ComputeStopTotalsBulk(new RequestContext { FromDate = Day1, ToDate = Day1.AddDays(1), stpsByRoutes = stops }));

            // A custom reading type: each stored value counts for its own attribute only, and an integer-only formula works.
            Save(x => x.ReadingType, new ReadingType { EntityID = 77, EntityViewID = 77, EntityRealName = "Chem", ObjectTypeName = "Well", ObjectTypeID = 1, IsCustom = 1, IsActive = 1 });
            // A is a decimal and B an integer attribute of the custom Chem type; their values are
            // stored in separate tables.
            Save(x => x.AttributeInfo, new AttributeInfo { AttributeID = 6, AttributeName = "A", AttributeEntityName = "Chem", AttributeDataType = "decimal" }, new AttributeInfo { AttributeID = 7, AttributeName = "B", AttributeEntityName = "Chem", AttributeDataType = "int" });
            // ReadingID 601 is free again here; this test's earlier rows used no custom readings.
            Save(x => x.CustomReading, new CustomReading { ReadingID = 601, ReadingEntityID = 77, ObjectTypeID = 1, StopObjectID = 101, StopID = 11, ReadingDate = Day1, ReadingNumber = 1 });
            Save(x => x.DecimalReading, new DecimalReading { ReadingID = 601, AttributeID = 6, Value = 4 });
            Save(x => x.IntegerReading, new IntegerReading { ReadingID = 601, AttributeID = 7, Value = 1 });
            Save(x => x.StopTotalAttributeInfo, new StopTotalAttributeInfo { StopTotalAttributeID = 4, CalculationFormula = "[Chem].[A] - [Chem].[B]", StopTotalName = "Chem" });
            // A − B = 4 − 1 = 3. The test expects each stored value to count only for the
            // attribute that carries its AttributeID.
            Assert.Equal(3m, new StopTotalValueBL().ComputeStopTotals(Day1, Day1).Result.Single(x => x.StopID == 11 && x.AttributeID == 4).Value);
            var intOnly = new OldStopTotalComputation().ComputeStopTotals(new OldStopTotalParams { StartDate = Day1, EndDate = Day1, StopID = 11, StpTotalFormulae = new List<Tuple<long, string>> { Tuple.Create(4L, "[Chem].[B] * 2") } });
            // The formula names only the integer attribute B, and 1 × 2 = 2.
            Assert.Equal(2m, intOnly.Result.Single().Value);
        }

        [Fact]
        public void ErrorReadingsAreFilteredByTheRequestContext()
        {
            new ErrorReadingDAL().CreateMany(new[]
            {
                new ErrorReading { RouteID = 1, StopID = 11, StopObjectID = 101, AttributeID = 4, ReadingDate = Day1, IsFixed = 0 },
                new ErrorReading { RouteID = 1, StopID = 11, StopObjectID = 102, AttributeID = 4, ReadingDate = Day1.AddDays(1), IsFixed = 0 },
                new ErrorReading { RouteID = 2, StopID = 21, StopObjectID = 201, AttributeID = 6, ReadingDate = Day1, IsFixed = 1 }
            });
            var bl = new ErrorReadingsBL();

            // A context with no filter set returns all three rows.
            Assert.Equal(3, bl.GetErrorReadings(new RequestContext()).Result.Count());
            Assert.Equal(new long?[] { 101, 102 }, bl.GetErrorReadings(new RequestContext { RouteID = 1 }).Result.Select(x => x.StopObjectID).OrderBy(x => x));
            // FromDate alone picks the reading dated on that calendar day. 101 at Day1 midnight
            // matches a FromDate of Day1 15:00, while 102, dated a day later, does not.
            Assert.Equal(101, bl.GetErrorReadings(new RequestContext { AttributeID = 4, FromDate = Day1.AddHours(15) }).Result.Single().StopObjectID);
            // Only 201 is marked fixed, so an IsFixed of 1 selects it alone.
            Assert.Equal(201, bl.GetErrorReadings(new RequestContext { IsFixed = 1 }).Result.Single().StopObjectID);
        }

        [Fact]
        public void TicketsCountSumsTheCallLogOfTheTicketTypeObjectAndDay()
        {
            var bl = new TicketsCountBL();
            bl.CreateMany(new[]
            {
                new CallLog { ObjectID = 102, TicketName = "RunTicket", ReadingDate = Day1.AddHours(8), TicketsCount = 2 },
                new CallLog { ObjectID = 102, TicketName = "RunTicket", ReadingDate = Day1.AddHours(20), TicketsCount = 1 },
                new CallLog { ObjectID = 102, TicketName = "RunTicket", ReadingDate = Day1.AddDays(1), TicketsCount = 5 },
                new CallLog { ObjectID = 103, TicketName = "LactTicket", ReadingDate = Day1, TicketsCount = 4 }
            });

            // Both RunTicket rows of object 102 on Day1, at 08:00 and 20:00, count: 2 + 1 = 3. The
            // 5 dated a day later does not.
            Assert.Equal(3, bl.GetTicketsCount("RunTicket", 102, Day1).Result);
            // A time of day in the asked date still matches the LactTicket row stored at midnight.
            Assert.Equal(4, bl.GetTicketsCount("LactTicket", 103, Day1.AddHours(12)).Result);
            var none = bl.GetTicketsCount("LactTicket", 102, Day1);
            Assert.True(none.Success);
            // No matching row gives a successful result with a null count, not zero.
            Assert.Null(none.Result);
        }

        /// <summary>
        /// Builds a shown, enabled, decimal WellReading attribute of reading type 1 with two
        /// decimal places. IsCalculated is 1 exactly when a formula is given, and carry-forward
        /// defaults to "None".
        /// </summary>
        private static AttributeInfo Attr(long id, string name, string formula = null, string cf = "None", string validation = null)
        {
            return new AttributeInfo
            {
                AttributeID = id, AttributeName = name, AttributeEntityName = "WellReading", AttributeDataType = "decimal", AttributeTypeName = "decimal",
                ReadingTypeID = 1, EntityViewID = 1, IsSelected = 1, IsHidden = 0, IsDisabled = 0, Precision = 2,
                IsCalculated = formula == null ? 0 : 1, CalculationFormula = formula, CarryForwardTypeName = cf, CustomValidationFormula = validation
            };
        }

        // Session data over a database holding the well reading type and the calculation type and
        // data input method lists, as the program loads them after login.
        private static IFDGData SessionWithWellReadings()
        {
            // Stop 11 and well 101, which the readings below use, come from the saved routes.
            DatabaseFixture.SaveRoutes();
            Save(x => x.ReadingType, new ReadingType { EntityID = 1, EntityViewID = 1, EntityRealName = "WellReading", ObjectTypeName = "Well", ObjectTypeID = 1, IsCustom = 0, IsActive = 1 });
            Save(x => x.MetaDataList, new MetaDataList { MetaDataID = 1, MetaDataName = "CalculationType" }, new MetaDataList { MetaDataID = 2, MetaDataName = "DataInputMethod" });
            // The ids 31 (System) and 32 (Manual) are the calculation types, and 41 to 44 the data
            // input methods. Well, the carry-forward test and the average-back test rely on these
            // ids.
            Save(x => x.MetaData,
                new MetaData { MetaDataID = 31, MetaDataName = "System", MetaDataList = 1, IsActive = true },
                new MetaData { MetaDataID = 32, MetaDataName = "Manual", MetaDataList = 1, IsActive = true },
                new MetaData { MetaDataID = 41, MetaDataName = "manual", MetaDataList = 2, VALUE = 4, IsActive = true },
                new MetaData { MetaDataID = 42, MetaDataName = "scada", MetaDataList = 2, VALUE = 3, IsActive = true },
                new MetaData { MetaDataID = 43, MetaDataName = "carryforward", MetaDataList = 2, VALUE = 2, IsActive = true },
                new MetaData { MetaDataID = 44, MetaDataName = "interpolate", MetaDataList = 2, VALUE = 1, IsActive = true });
            // A new container on each call, so every test gets its own session object.
            var container = new UnityContainer();
            container.RegisterType<IFDGData, OBTAROData>(new ContainerControlledLifetimeManager(),
                new InjectionConstructor(container, new LoginInfo { SessionID = "s1", Username = "ann" }));
            return container.Resolve<IFDGData>();
        }

        private static WellReading Well(DateTime date, long calcType, decimal? casing, decimal? tubing, long input = 41)
        {
            // A manual (41) reading 1 of well 101 at 08:00. The empty colour-code dictionary lets
            // the calls under test add the entries the tests read back.
            return new WellReading { WellID = 101, ReadingDate = date, ReadingTime = "08:00", ReadingNumber = 1, CalculationTypeID = calcType, DataInputMethodID = input, CasingPressure = casing, TubingPressure = tubing, ColorCodeDict = new Dictionary<string, byte>() };
        }

        [Fact]
        public void ASavedReadingChangesItsStopsTotalForThatDay()
        {
            // Stop total 3 doubles the casing pressure, so each saved casing value shows up twice
            // over in the total.
            Save(x => x.StopTotalAttributeInfo, new StopTotalAttributeInfo { StopTotalAttributeID = 3, CalculationFormula = "[WellReading].[CasingPressure] * 2", StopTotalName = "Pressure" });
            Save(x => x.AttributeInfo, Attr(1, "CasingPressure"));
            IFDGData data = SessionWithWellReadings();
            decimal? SaveAndTotal(decimal casing)
            {
                // As the Workspace saves a reading: store it, compute the stop's totals of the shown days, keep them.
                WellReading reading = Well(Day1.AddHours(8), 31, casing, null);
                (reading.CreatedBy, reading.CreatedOn) = (1, Day1);
                new WellReadingObjectBL().CreateMany(new[] { reading });
                // The stop's stored totals are loaded into the session first, so the calculation
                // updates the existing row for the day instead of adding another.
                data.ObjReadings.StopTotals = new StopTotalValueBL().GetStopTotals(new RequestContext { StopID = 11 }).Result.ToList();
                data.FIBL.CalculateStopTotals_Optimized(11, Day1, 3, data.ObjReadings, data.ReadingTypes.ToList(), 1);
                // Writes the session's totals back, including the one just recalculated.
                new StopTotalValueBL().CreateMany(data.ObjReadings.StopTotals, false);
                return new StopTotalValueBL().GetStopTotals(new RequestContext { StopID = 11 }).Result.Single(x => x.StopTotalDate == Day1).Value;
            }
            Assert.Equal(20m, SaveAndTotal(10));
            // 25 × 2 = 50. The second reading has the same well, day and reading number, so the
            // test expects it to take the first one's place in the total instead of adding to it,
            // which would give 70.
            Assert.Equal(50m, SaveAndTotal(25));
        }

        [Fact]
        public void CarriedForwardReadingsOfTwoObjectsSavedPerObjectLeaveOneRowPerObjectAndDay()
        {
            DatabaseFixture.SaveRoutes();
            // Every reading is reading 1 of its well at Day1 08:00, so the later saves fall on the
            // same object, day and number as the first ones.
            WellReading Reading(long well, decimal casing) => new WellReading { WellID = well, ReadingDate = Day1.AddHours(8), ReadingTime = "08:00", ReadingNumber = 1, CasingPressure = casing, CreatedBy = 1, CreatedOn = Day1 };
            new WellReadingObjectBL().CreateMany(new[] { Reading(101, 1) });
            new WellReadingObjectBL().CreateMany(new[] { Reading(201, 2) });
            // The mass carry-forward's readings of both wells, saved as its save path does: one CreateMany per object.
            foreach (var ofObject in new[] { Reading(101, 5), Reading(201, 6) }.GroupBy(x => x.WellID))
                new WellReadingObjectBL().CreateMany(ofObject.ToList());
            // Each well keeps one row, holding the carried value. The first saves' 1 and 2 were
            // replaced, not kept beside the new rows.
            using (var ctx = new mainEntities())
                Assert.Equal(new[] { (101L, 5m), (201L, 6m) }, ctx.WellReadings.AsEnumerable().Select(x => (x.WellID.Value, x.CasingPressure.Value)).OrderBy(x => x));
        }

        [Fact]
        public void FormulaIntegrationCalculatesAnAttributeFromTheOtherReadings()
        {
            // A custom reading type, entity 50 with view 150, which the custom attribute at the
            // end of the test belongs to.
            Save(x => x.ReadingType, new ReadingType { EntityID = 50, EntityViewID = 150, EntityRealName = "Ev", ObjectTypeName = "Well", ObjectTypeID = 1, IsCustom = 1, IsActive = 1 });
            IFDGData data = SessionWithWellReadings();
            var attrs = new List<AttributeInfo> { Attr(1, "CasingPressure"), Attr(2, "TubingPressure"), Attr(3, "FlowlinePressure", "[CasingPressure] - [TubingPressure] / 2"),
                                                  Attr(4, "CasingPressure2", "[FlowlinePressure] * 2") };
            // Casing 10.5 and tubing 3, so FlowlinePressure = 10.5 − 3 / 2 = 10.5 − 1.5 = 9,
            // because the division binds first; then CasingPressure2 = 9 × 2 = 18.
            var reading = Well(Day1, 31, 10.5m, 3m);

            // A change of the casing pressure recalculates the flowline pressure, and that in turn
            // the attribute calculated from it.
            var changed = data.FIBL.CalculateCascadingFormulae(attrs[0], reading, attrs, data, data.ObjReadings, data.ReadingTypes.ToList(), isFromCarryforward: false);

            // Only the changed calculated attributes are returned, each after the attributes it is
            // calculated from.
            Assert.Equal(new[] { "FlowlinePressure", "CasingPressure2" }, changed.Select(x => x.AttributeName));
            Assert.Equal(new decimal?[] { 9m, 18m }, new[] { reading.FlowlinePressure, reading.CasingPressure2 });
            Assert.Equal((byte)Common.Constants.ColorCode.COLOR_INTERPOLATION, reading.ColorCodeDict["FlowlinePressure"]);
            // Two attributes calculated from each other are recalculated once each, not forever.
            var cycle = new List<AttributeInfo> { Attr(5, "UserDecimal1", "[UserDecimal2] + 1"), Attr(6, "UserDecimal2", "[UserDecimal1] + 1") };
            reading.UserDecimal1 = 1m;
            // Run on a task with a 30-second limit, so an endless recalculation fails the test
            // instead of hanging it.
            Assert.True(Task.Run(() => data.FIBL.CalculateCascadingFormulae(cycle[0], reading, cycle, data, data.ObjReadings, data.ReadingTypes.ToList(), isFromCarryforward: false)).Wait(TimeSpan.FromSeconds(30)));
            // From UserDecimal1 = 1: UserDecimal2 = 1 + 1 = 2, then UserDecimal1 = 2 + 1 = 3, and
            // the recalculation stops there.
            Assert.Equal(new decimal?[] { 3m, 2m }, new[] { reading.UserDecimal1, reading.UserDecimal2 });
            // An attribute reached along two paths is recalculated again for the attributes calculated from it.
            var twoPaths = new List<AttributeInfo> { attrs[0], Attr(2, "TubingPressure", "[CasingPressure] * 2"), Attr(3, "FlowlinePressure", "[CasingPressure] + [CasingPressure2]"),
                                                     Attr(4, "CasingPressure2", "[TubingPressure] + 1"), Attr(5, "CasingPressure3", "[FlowlinePressure] * 10") };
            // Every calculated value starts at 0, so any value left over from a recalculation done
            // too early would show in the result.
            var both = Well(Day1, 31, 1m, 0m);
            (both.FlowlinePressure, both.CasingPressure2, both.CasingPressure3) = (0m, 0m, 0m);
            data.FIBL.CalculateCascadingFormulae(attrs[0], both, twoPaths, data, data.ObjReadings, data.ReadingTypes.ToList(), isFromCarryforward: false);
            // With casing 1: tubing 1 × 2 = 2, CasingPressure2 2 + 1 = 3, flowline 1 + 3 = 4,
            // CasingPressure3 4 × 10 = 40. A flowline worked out before CasingPressure2 changed
            // would be 1, and CasingPressure3 would be 10.
            Assert.Equal(new decimal?[] { 2m, 3m, 4m, 40m }, new[] { both.TubingPressure, both.CasingPressure2, both.FlowlinePressure, both.CasingPressure3 });
            // On a manually calculated reading only disabled attributes are recalculated.
            var manual = Well(Day1, 32, 10.5m, 3m);
            // Calculation type 32 is Manual, and every attribute Attr builds is enabled, so
            // nothing is recalculated: the call returns null and the flowline stays empty.
            Assert.Null(data.FIBL.CalculateDependentAttributes(manual, true, attrs[0], data, data.ObjReadings, attrInfos: attrs, allRdngTypes: data.ReadingTypes.ToList()));
            Assert.Null(manual.FlowlinePressure);
            // A custom attribute named with a property reads the stored date value of its reading.
            var header = new CustomReading { ReadingID = 77, StopObjectID = 101, ObjectTypeID = 1, StopID = 11, ReadingEntityID = 50, ReadingEntityViewID = 150, ReadingNumber = 1, ReadingDate = Day1 };
            Save(x => x.CustomReading, header);
            // The stored date value of attribute 9 for reading 77 is Day1 at 06:00.
            Save(x => x.DateReading, new DateReading { AttributeID = 9, ReadingID = 77, CustomReading = 77, Value = Day1.AddHours(6) });
            var custom = new List<AttributeInfo> { new AttributeInfo { AttributeID = 9, AttributeName = "Ev", AttributeDataType = "datetime", ReadingTypeID = 50, EntityViewID = 150, IsSelected = 1 },
                                                   new AttributeInfo { AttributeID = 10, AttributeName = "Copy", AttributeDataType = "datetime", AttributeTypeName = "Date", ReadingTypeID = 50, EntityViewID = 150, IsSelected = 1, CalculationFormula = "[Ev_When]" } };
            // The header must be in the session's custom readings for the lookup to find its
            // stored values.
            data.ObjReadings.CustomReadings.CustomReadings.Add(header);
            // Item2 of the result is the value the formula "[Ev_When]" gives: the date stored for
            // attribute 9.
            Assert.Equal(Day1.AddHours(6), data.FIBL.GetValueForDependentAttribute(header, custom[1], data.ObjReadings, data.ReadingTypes.Single(x => x.EntityID == 50), data, attrInfos: custom).Item2);
        }

        [Fact]
        public void RunTicketGaugeHeightsBecomeVolumesThroughTheTankStrappingTable()
        {
            Save(x => x.ReadingType, new ReadingType { EntityID = 22, EntityViewID = 122, EntityRealName = "TankRunTicket", ObjectTypeName = "Tank", ObjectTypeID = 3, IsCustom = 0, IsActive = 1 });
            IFDGData data = SessionWithWellReadings();
            StopObject tank;
            using (var ctx = new mainEntities())
            {
                tank = ctx.StopObject.Single(x => x.StopObjectID == 102);
                // The tank is pointed at strapping table 7, which the rows below define.
                tank.TankStrappingID = 7;
                ctx.SaveChanges();
            }
            // The tank's table in effect on the ticket date: 1.5 a inch up to 12 inches, 2 a inch above; an
            // older table ended the day before.
            new TankStrappingObjectBL().CreateMany(new[]
            {
                new TankStrapping { RouteID = 1, TankStrappingID = 7, StrappingID = 3, FromHeight = 0, ToHeight = 240, VolumePerInch = 9, EffectiveFrom = Day1.AddYears(-2), EffectiveTo = Day1.AddDays(-1) },
                new TankStrapping { RouteID = 1, TankStrappingID = 7, StrappingID = 1, FromHeight = 0, ToHeight = 12, VolumePerInch = 1.5, EffectiveFrom = Day1.AddYears(-1) },
                new TankStrapping { RouteID = 1, TankStrappingID = 7, StrappingID = 2, FromHeight = 12, ToHeight = 240, VolumePerInch = 2, EffectiveFrom = Day1.AddYears(-1) }
            }, true);
            // Moves an attribute built by Attr onto the TankRunTicket type 22, view 122.
            AttributeInfo Ticket(long id, string name, string formula = null)
            {
                AttributeInfo attr = Attr(id, name, formula);
                (attr.AttributeEntityName, attr.ReadingTypeID, attr.EntityViewID) = ("TankRunTicket", 22, 122);
                return attr;
            }
            var attrs = new List<AttributeInfo> { Ticket(1, "TopOpen"), Ticket(2, "TopOpenVol", "[TankRunTicket].[TopOpen].[TankStrapping]"), Ticket(3, "TopClose"), Ticket(4, "TopCloseVol", "[TankRunTicket].[TopClose].[TankStrapping]") };
            // The ticket is dated Day1 at 09:00, inside the rows that took effect a year earlier
            // and after the 9-a-inch row that ended the day before.
            var ticket = new TankRunTicket { TankID = 102, StopID = 11, TicketDate = Day1.AddHours(9), CalculationTypeID = 31, TopOpen = 18m, TopClose = 6m };

            // As the ticket popup recalculates after a gauge is entered.
            var fbl = new FormulaEngineIntegrationObjectBL();
            // Only TopOpenVol depends on TopOpen, so it alone is returned. Had the expired row
            // been used, 18 inches would give 18 × 9 = 162.
            Assert.Equal(new[] { "TopOpenVol" }, fbl.CalculateDependentAttributes(ticket, true, attrs[0], data, null, false, false, attrs, null, false, false, tank));
            Assert.Equal(new[] { "TopCloseVol" }, fbl.CalculateDependentAttributes(ticket, true, attrs[2], data, null, false, false, attrs, null, false, false, tank));

            // 18 inches: the whole first row (12 x 1.5) and 6 inches of the second (6 x 2); 6 inches: part of the first.
            Assert.Equal((30m, 9m), (ticket.TopOpenVol, ticket.TopCloseVol));
        }

        [Fact]
        public void DeletingARunTicketRemovesItAndItsTransferDestinationAndKeepsTheOthers()
        {
            DatabaseFixture.SaveRoutes();
            // Metadata 9 is the run ticket type that ticket "T1__" below carries.
            Save(x => x.MetaData, new MetaData { MetaDataID = 9, MetaDataName = "Transfer Destination", IsActive = true });
            TankRunTicket Ticket(long id, string number, long? type = null) =>
                new TankRunTicket { TankID = 102, StopID = 11, TicketID = id, TicketNumber = number, RunTicketTypeID = type, ReadingNumber = 1, TicketDate = Day1.AddHours(9) };
            var bl = new RunTicketObjectBL();
            var moved = Ticket(1, "T1");
            // T1 and the ticket numbered "T1__" of type 9 form the transfer pair; T5 has no pair.
            Assert.True(bl.CreateMany(new[] { moved, Ticket(2, "T1__", 9), Ticket(5, "T5") }).Success);

            // As a ticket row's delete button: the ticket goes, and with it the destination ticket of its transfer.
            Assert.Equal(1, bl.Delete(moved).Result);
            // Only T5 is still listed for tank 102.
            Assert.Equal(new[] { "T5" }, bl.GetMany(new RequestContext { StopObjectIDs = new List<long?> { 102 } }).Result.Select(x => x.TicketNumber).ToArray());
        }

        [Fact]
        public void ASavedNewRunTicketIsNumberedAndListedAgainForItsTank()
        {
            DatabaseFixture.SaveRoutes();
            var bl = new RunTicketObjectBL();
            // As the popup's Save & Close stores a ticket added with ReadingNumber -1.
            Assert.True(bl.CreateMany(new List<TankRunTicket> { new TankRunTicket { TankID = 102, StopID = 11, TicketID = 7, TicketNumber = "T7", ReadingNumber = -1, TicketDate = Day1.AddHours(9) } }).Success);

            var stored = bl.GetMany(new RequestContext { StopObjectIDs = new List<long?> { 102 } }).Result.Single();
            // The ticket is listed again with its number, and its ReadingNumber of −1 is stored as
            // 1.
            Assert.Equal(("T7", 1L), (stored.TicketNumber, stored.ReadingNumber.Value));
        }

        [Fact]
        public void ARunTicketWhoseDateChangesIsStoredOnceOnTheNewDate()
        {
            DatabaseFixture.SaveRoutes();
            var bl = new RunTicketObjectBL();
            var ticket = new TankRunTicket { TankID = 102, StopID = 11, TicketID = 7, TicketNumber = "T7", ReadingNumber = 1, TicketDate = Day1.AddHours(9) };
            // Ticket 7 is stored on Day1 first.
            Assert.True(bl.CreateMany(new List<TankRunTicket> { ticket }).Success);

            // As the popup saves its tickets again after the stored ticket's date moved a day back.
            ticket.TicketDate = Day1.AddDays(-1).AddHours(9);
            // The same ticket id saved again with a date a day earlier.
            Assert.True(bl.CreateMany(new List<TankRunTicket> { ticket }).Success);

            var stored = bl.GetMany(new RequestContext { StopObjectIDs = new List<long?> { 102 } }).Result;
            // A single row with the new date; the Day1 row is not left behind.
            Assert.Equal(new[] { Day1.AddDays(-1).AddHours(9) }, stored.Select(x => x.TicketDate.Value).ToArray());
        }

        [Fact]
        public void ValidationFormulaRejectsABadValueAndAcceptsAGoodOne()
        {
            IFDGData data = SessionWithWellReadings();
            // The validation formula is the condition, then a semicolon, then the message returned
            // when the condition fails.
            var casing = Attr(1, "CasingPressure", validation: "[CasingPressure] < [TubingPressure] * 10;Casing pressure too high");
            var attrs = new List<AttributeInfo> { casing, Attr(2, "TubingPressure") };
            // The reading's own casing is empty; the value under test is passed to the call
            // separately, checked against tubing 20 × 10 = 200.
            var reading = Well(Day1, 31, null, 20m);
            string message = null;

            // 250 < 200 is false, so the value is rejected and the text after the semicolon is
            // handed back in message.
            Assert.False(data.FIBL.ValidateAgainstCustomFormula(reading, casing, data, ref message, 101, data.ObjReadings, 250m, false, attrs));
            Assert.Equal("Casing pressure too high", message);
            // 150 < 200 holds, so the value is accepted.
            Assert.True(data.FIBL.ValidateAgainstCustomFormula(reading, casing, data, ref message, 101, data.ObjReadings, 150m, false, attrs));
        }

        [Fact]
        public void CarryForwardFillsTheEmptyValuesOfTheNextReadingsFromTheLastManualOne()
        {
            IFDGData data = SessionWithWellReadings();
            var attrs = new List<AttributeInfo> { Attr(1, "CasingPressure", cf: "Standard"), Attr(2, "TubingPressure", cf: "Standard"), Attr(3, "FlowlinePressure") };
            var wellType = data.ReadingTypes.Single();
            var source = Well(Day1, 31, 12.345m, 4m);
            source.FlowlinePressure = 7m;
            var target = Well(Day1.AddDays(1), 32, null, 6m, 41);

            // Source day 1 and target day 2; the target is calculation type 32 with a manual
            // tubing pressure of 6 and no casing.
            Assert.True(data.FIBL.CarryForward(source, target, wellType, data, data.ObjReadings, allAttrs: attrs, allRdngTypes: data.ReadingTypes.ToList()));

            // The empty casing pressure is carried, rounded to the precision; the entered tubing
            // pressure stays, and an attribute without carry-forward is not copied.
            Assert.Equal(12.35m, target.CasingPressure);
            Assert.Equal(6m, target.TubingPressure);
            Assert.Null(target.FlowlinePressure);
            Assert.Equal(5, target.ColorCodeDict["CasingPressure"]);
            // The target takes the source's calculation type and is marked carried forward.
            Assert.Equal(new long?[] { 31, 43, 1 }, new[] { target.CalculationTypeID, target.DataInputMethodID, target.ShouldSync });

            // Object level: from the last manual reading before the current one, through it, and
            // on to the carried readings after it, up to the next manual one. Day 1 manual 10,
            // day 2 carried, day 3 manual without a value (the current one), day 4 carried, day 5
            // manual 20.
            var days = new[] { Well(Day1, 31, 10m, null), Well(Day1.AddDays(1), 31, null, null, 43), Well(Day1.AddDays(2), 31, null, null),
                               Well(Day1.AddDays(3), 31, null, null, 43), Well(Day1.AddDays(4), 31, 20m, null) };
            // The readings go into the session's well list, which is where the object-level
            // carry-forward looks for the readings around the current one.
            foreach (var day in days)
            {
                day.CreatedOn = Day1;
                data.ObjReadings.WellLists.Wells.Add(day);
            }

            // Only CasingPressure is carried. Days 2 and 4 have input method 43, carried forward,
            // and days 1, 3 and 5 keep the default 41, manual.
            Assert.True(data.FIBL.ObjectLevelCF(days[2], data.ObjReadings, data, wellType, allAttrs: attrs.Take(1).ToList()));

            Assert.Equal(new decimal?[] { 10m, 10m, 10m, 10m, 20m }, days.Select(x => x.CasingPressure));
            // A manual reading found only before the loaded window is carried as well.
            var (window, before, current) = (new Model.ModelExt.ReadingInfo(), new Model.ModelExt.ReadingInfo(), Well(Day1.AddDays(1), 31, null, null));
            window.WellLists.Wells.Add(current);
            before.WellLists.Wells.Add(Well(Day1, 31, 10m, null));
            // The window holds only the current reading; the day-1 manual reading of 10 is passed
            // separately as lying outside it.
            Assert.True(data.FIBL.ObjectLevelCF(current, window, data, wellType, allAttrs: attrs.Take(1).ToList(), rdngsOutsideWindow: before));
            Assert.Equal(10m, current.CasingPressure);
        }

        [Fact]
        public void AverageBackSpreadsAValueOverTheUnfilledReadingsBeforeTheNextManualOne()
        {
            var attr = Attr(1, "CasingPressure");
            attr.MinValue = 0; attr.MaxValue = 3;
            // Five days: day 0 has casing 10 and day 3 is manual (41); the other days, day 0
            // included, are marked carried (43) and have no value.
            var readings = Enumerable.Range(0, 5).Select(i => (object)Well(Day1.AddDays(i), 31, i == 0 ? 10m : (decimal?)null, null, i == 3 ? 41 : 43)).ToList();
            // Input method names mapped to the ids the session metadata uses.
            var methods = new Dictionary<string, long> { { "manual", 41 }, { "scada", 42 }, { "carryforward", 43 }, { "interpolate", 44 } };
            var wellType = new ReadingType { EntityRealName = "WellReading", IsCustom = 0 };

            // readings[0] is the current reading, whose value is spread.
            Assert.True(new AverageBackBL().AverageBack(attr, readings[0], readings, wellType, new Model.ModelExt.ReadingInfo(), methods, 9));

            // 10 over the current reading and the two carried ones before the manual fourth.
            var wells = readings.Cast<WellReading>().ToList();
            // 10 / 3 = 3.333…, rounded to 3.33 on days 0, 1 and 2. Day 3 is manual and day 4 lies
            // after it, so both keep null.
            Assert.Equal(new decimal?[] { 3.33m, 3.33m, 3.33m, null, null }, wells.Select(x => x.CasingPressure));
            Assert.Equal(new long?[] { 41, 44, 44, 41, 43 }, wells.Select(x => x.DataInputMethodID));
            // 3.33 is above the attribute's maximum of 3, so the changed readings are held back.
            Assert.Equal(new long?[] { 0, 0, 0, null, null }, wells.Select(x => x.ShouldSync));
            Assert.Equal(4, wells[0].ColorCodeDict["CasingPressure"]);
            Assert.Equal(7, wells[1].ColorCodeDict["CasingPressure"]);
            // Without a manual reading closing the range nothing changes.
            Assert.False(new AverageBackBL().AverageBack(attr, readings[4], readings, wellType, new Model.ModelExt.ReadingInfo(), methods, 9));
        }

        [Fact]
        public void FormattingFormulaOfADependentAttributeDisablesAndClearsIt()
        {
            IFDGData data = SessionWithWellReadings();
            var flowline = Attr(3, "FlowlinePressure");
            // The dependent flowline is enabled only while casing pressure is above 5.
            flowline.FormattingFormula = "enable_if([CasingPressure] > 5)";
            var attrs = new List<AttributeInfo> { Attr(1, "CasingPressure"), flowline };
            // Casing 2 does not meet the condition; the flowline holds 4 so that its clearing can
            // be seen.
            var reading = Well(Day1, 31, 2m, null);
            reading.FlowlinePressure = 4m;

            var result = data.FIBL.GetInvalidOrValidAttrs(attrs[0], attrs, reading, data, 101, data.ObjReadings, null, false);

            Assert.True(result.Item1);
            // The returned action is compared in lower case, so its case does not matter.
            Assert.Equal("disable_and_clear_if", result.Item2[flowline].ToString().ToLower());
            Assert.Null(reading.FlowlinePressure);
            reading.CasingPressure = 8m;
            // With casing 8 the condition holds, and the action becomes "enable_if".
            Assert.Equal("enable_if", data.FIBL.GetInvalidOrValidAttrs(attrs[0], attrs, reading, data, 101, data.ObjReadings, null, false).Item2[flowline].ToString().ToLower());
        }

        [Fact]
        public void OrificeCorrectionFindsTheFactorOfTheGivenMeasurements()
        {
            // The two rows differ only in plate size, so a match on all four measurements picks
            // exactly one of them.
            Save(x => x.OrificeCorrectionFactor,
                new OrificeCorrectionFactor { PipeSize = 2m, PlateSize = 1m, PSIG = 100m, DIFF = 50m, Volume = 1.25m },
                new OrificeCorrectionFactor { PipeSize = 2m, PlateSize = 1.5m, PSIG = 100m, DIFF = 50m, Volume = 2.5m });
            var bl = new OrificeCorrectionBL();

            Assert.Equal(2, bl.GetAll().Result.Count());
            // Pipe 2, plate 1.5, PSIG 100 and DIFF 50 match the second row, whose volume is 2.5.
            Assert.Equal(2.5m, bl.GetMatchingRow(new OrificeCorrectionFactor { PipeSize = 2m, PlateSize = 1.5m, PSIG = 100m, DIFF = 50m }).Result.Volume);
            var none = bl.GetMatchingRow(new OrificeCorrectionFactor { PipeSize = 3m, PlateSize = 1m });
            Assert.True(none.Success);
            // No row has pipe size 3, so the lookup succeeds but gives a null row instead of
            // failing.
            Assert.Null(none.Result);
        }
    }
}
