/*
 * Integration tests that drive the data access classes against a real SQLite database, with the
 * fixture creating that database in the constructor. Most tests seed two routes through
 * DatabaseFixture.SaveRoutes. They then write readings, custom values, attributes or well tests
 * through the DAL classes' CreateMany or Create, and read them back with RequestContext filters.
 * The assertions pin down how those filters behave: by stop object, by id lists, by whole-day date
 * ranges, by Mode values such as Sync, NoSync, Count, ForDate and CustType, and by route for
 * deletes and count rebuilds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TordeLio.OBTARO.Common.Requests;
using TordeLio.OBTARO.DAL;
using TordeLio.OBTARO.DAL.Impls;
using TordeLio.OBTARO.DataEntities;
using Xunit;

namespace TordeLio.OBTARO.Tests
{
    /// <summary>
    /// The DAL as the BL calls it, each test on a fresh database made from the shipped schema.
    /// </summary>
    [Trait("Category", "SQLite")]
    [Collection("SQLite")]
    public class DalTests
    {
        /// <summary>
        /// Two consecutive days; readings are stored at 08:00 on these days, so date filters must
        /// compare whole days, not exact instants.
        /// </summary>
        private static readonly DateTime Day1 = new DateTime(2021, 3, 5), Day2 = new DateTime(2021, 3, 6);

        /// <summary>
        /// xUnit builds a new instance for every test, so CreateDatabase runs before each test,
        /// while the shared SQLite collection keeps these tests from running in parallel with each
        /// other.
        /// </summary>
        public DalTests(DatabaseFixture db)
        {
            db.CreateDatabase();
        }

        /// <summary>
        /// Builds the first reading of the day for a well at 08:00; shouldSync is passed through as
        /// given, so tests can store 1, 0 or null.
        /// </summary>
        private static WellReading Reading(long wellID, DateTime date, long? shouldSync, decimal pressure)
        {
            return new WellReading { WellID = wellID, ReadingDate = date.AddHours(8), ReadingNumber = 1, ReadingTime = "08:00", ShouldSync = shouldSync, CasingPressure = pressure };
        }

        [Fact]
        public void RouteWithStopsAndStopObjectsIsSavedAndReadBack()
        {
            DatabaseFixture.SaveRoutes();

            // Only one of the two seeded routes belongs to user 9, while an empty context returns
            // both.
            Route route = new RouteDAL().GetRoutes(new RequestContext { UserID = 9 }).Single();
            Assert.Equal(("North", 2.0), (route.RouteName, route.CompletionStatus.Value));
            Assert.Equal(2, new RouteDAL().GetRoutes(new RequestContext()).Count());
            Assert.Equal(new[] { "Pad A", "Pad B" }, new StopDAL().GetStops(new RequestContext { RouteID = 1 }).Select(x => x.StopName).OrderBy(x => x));
            // The result is compared without sorting, so the query's own order must put Well 1
            // before Tank 1.
            Assert.Equal(new[] { "Well 1", "Tank 1" }, new StopObjectDAL().GetStopObjects(new RequestContext { StopID = 11 }).Select(x => x.StopObjectName));
            // The tuple holds the route name, the stop name and the object name for stop object
            // 101.
            Assert.Equal(Tuple.Create("North", "Pad A", "Well 1"), new StopObjectDAL().GetRouteStopObjInfo(101, "Well"));
            // Objects already stored under the same stop, type and unique id are not added again.
            Assert.Null(new StopObjectDAL().CreateMany(new[] { new StopObject { StopObjectID = 101, StopObjectTypeID = 1, StopID = 11, StopObjectUniqueID = 1 } }));
            // The two type-1 objects are 101 and 201, one on each seeded route, as the delete test
            // below confirms.
            Assert.Equal(2, new StopObjectDAL().GetStopObjectsByObjectTypeID(new RequestContext { StopObjectTypeID = 1 }).Count());
            // A tank is down once its stop object carries the down flag.
            Assert.False(new TankObjectDAL().IsTankDown(102));
            // UpdatePartial changes the stored object 102 in place, and IsTankDown is expected to
            // read the new flag at once.
            new StopObjectDAL().UpdatePartial(new[] { new StopObject { StopObjectID = 102, StopObjectTypeID = 3, StopID = 11, IsObjectDown = 1 } });
            Assert.True(new TankObjectDAL().IsTankDown(102));
        }

        [Fact]
        public void ReadingsOfWellTankAndMeterAreFoundThroughRequestContextFilters()
        {
            DatabaseFixture.SaveRoutes();
            var wellDAL = new WellReadingObjectDAL();
            var tankDAL = new SinglePhaseOilTankObjectDAL();
            var meterDAL = new DigitalMeterGasReadingDAL();
            // Well 101 gets one reading marked for sync on day 1 and one held back on day 2, while
            // well 201 gives the route filters below a reading they must leave out.
            wellDAL.CreateMany(new[] { Reading(101, Day1, 1, 12.5m), Reading(101, Day2, 0, 13.5m) });
            wellDAL.CreateMany(new[] { Reading(201, Day1, 1, 20m) });
            tankDAL.CreateMany(new[] { new SinglePhaseOilTankReading { TankID = 102, ReadingDate = Day1, ReadingNumber = 1, ShouldSync = 1 } });
            // Sent again behind another tank's earlier reading, the stored reading is updated, not added twice.
            tankDAL.CreateMany(new[] { new SinglePhaseOilTankReading { TankID = 104, ReadingDate = Day1.AddHours(-1), ReadingNumber = 1 }, new SinglePhaseOilTankReading { TankID = 102, ReadingDate = Day1, ReadingNumber = 1, ShouldSync = 1 } });
            meterDAL.CreateMany(new[] { new DigitalMeterGasReading { DigitalMeterID = 103, ReadingDate = Day2, ReadingNumber = 1, ShouldSync = 1 } });

            // Stop object: the shared StringConsts queries, read back through DataUtils.GetData.
            Assert.Equal(new[] { 12.5m, 13.5m }, wellDAL.GetMany(new RequestContext { StopObjectID = 101 }).Select(x => x.CasingPressure.Value).OrderBy(x => x));
            // Id 999 matches nothing and tank 104 is not in the list, so only 102 is returned;
            // Single also proves that the reading of 102 was stored once.
            Assert.Equal(102, tankDAL.GetMany(new RequestContext { StopObjectIDs = new List<long?> { 102, 999 } }).Single().TankID);
            // Date range, whole days.
            Assert.Equal(13.5m, wellDAL.GetMany(new RequestContext { StopObjectID = 101, FromDate = Day2, ToDate = Day2 }).Single().CasingPressure);
            // Route: ready to sync (Sync), held back (NoSync).
            var sync = new RequestContext { Mode = "Sync", RouteID = 1 };
            // Only readings with ShouldSync 1 on route 1 come back: the day-1 well reading, tank
            // 102 and meter 103.
            Assert.Equal((101L, 102L, 103L), (wellDAL.GetMany(sync).Single().WellID.Value, tankDAL.GetMany(sync).Single().TankID, meterDAL.GetMany(sync).Single().DigitalMeterID));
            Assert.Equal(Day2.AddHours(8), wellDAL.GetMany(new RequestContext { Mode = "NoSync", RouteID = 1 }).Single().ReadingDate);
            // The counts the sync prompt shows run every reading store's GetMany.
            var types = new ReadingTypeDAL();
            // Three matches the one well, one tank and one meter reading found in Sync mode above.
            Assert.Equal(3, (int)types.GetUnSyncedRecordCount(new RequestContext { Mode = "Count", RouteID = 1 }));
            // The single held-back well reading is reported with the names of its route, its stop
            // and its object.
            var notReady = types.GetNotReadyForSyncRecordCount(new RequestContext { Mode = "NoSync", RouteID = 1 }).Single();
            Assert.Equal(("North", "Pad A", "Well 1"), (notReady.BadRecords.Single().RouteName, notReady.BadRecords.Single().StopName, notReady.BadRecords.Single().StopObjectName));
            // No images were stored, so the image count is zero.
            Assert.Equal(0, (int)types.GetUnSyncedImageCount(new RequestContext { Mode = "Count", RouteID = 1 }));

            // Reading type: custom readings by ReadingEntityID, and their values by reading id.
            var custDAL = new CustomReadingObjectDAL();
            custDAL.CreateMany(new[]
            {
                new CustomReading { ReadingID = 501, ReadingEntityID = 77, ObjectTypeID = 1, StopObjectID = 101, StopID = 11, ReadingDate = Day1, ReadingNumber = 1 },
                new CustomReading { ReadingID = 502, ReadingEntityID = 78, ObjectTypeID = 1, StopObjectID = 101, StopID = 11, ReadingDate = Day1, ReadingNumber = 1 }
            });
            new CustomDecimalObjectDAL().CreateMany(new[] { new DecimalReading { ReadingID = 501, AttributeID = 5, Value = 1.5 } });
            // ReadingTypeID is matched against ReadingEntityID, so 77 picks reading 501 and not
            // reading 502 of the same object.
            Assert.Equal(501, custDAL.GetMany(new RequestContext { StopObjectID = 101, StopObjectTypeID = 1, ReadingTypeID = 77 }).Single().ReadingID);
            // The list form of the same filter also works without a stop object.
            Assert.Equal(502, custDAL.GetMany(new RequestContext { ReadingTypeIDs = new List<long?> { 78 } }).Single().ReadingID);
            // ForDate is given as a year/month/day string, and 2021/03/05 selects the Day1
            // reading.
            Assert.Equal(501, custDAL.GetMany(new RequestContext { Mode = "ForDate", ForDate = "2021/03/05", StopObjectID = 101, ReadingTypeIDs = new List<long?> { 77 } }).Single().ReadingID);
            // CustType looks values up by reading id; the next query reaches the same value
            // through the stop object and the date of its reading.
            Assert.Equal(1.5, new CustomDecimalObjectDAL().GetMany(new RequestContext { Mode = "CustType", StopReadingIDs = new HashSet<long> { 501 } }).Single().Value);
            Assert.Equal(1.5, new CustomDecimalObjectDAL().GetMany(new RequestContext { StopObjectID = 101, FromDate = Day1, ToDate = Day1 }).Single().Value);
        }

        [Fact]
        public void RawSqlPathsBulkInsertAndGetDataRoundTrip()
        {
            // The attributes are given out of AttributeID order; Hidden is not selected, and only
            // TubingPressure has a MinValue.
            var attrs = new[]
            {
                new AttributeInfo { AttributeID = 2, AttributeName = "TubingPressure", ReadingTypeID = 40, EntityViewID = 4, IsSelected = 1, Sequence = 2, MinValue = 0.5 },
                new AttributeInfo { AttributeID = 1, AttributeName = "CasingPressure", ReadingTypeID = 40, EntityViewID = 4, IsSelected = 1, Sequence = 1 },
                new AttributeInfo { AttributeID = 3, AttributeName = "Hidden", ReadingTypeID = 40, EntityViewID = 4, IsSelected = 0, Sequence = 3 }
            };
            var dal = new ReadingAttributeDAL();
            // Create hands back the very array it was given.
            Assert.Same(attrs, dal.Create(attrs));

            // GetData runs the raw query and fills one AttributeInfo per row, so the ordering here
            // comes from the SQL, not from the insert order.
            List<AttributeInfo> rows = DataUtils.GetData<AttributeInfo>("select * from AttributeInfo order by AttributeID");
            Assert.Equal(new long?[] { 1, 2, 3 }, rows.Select(x => x.AttributeID));
            Assert.Equal(("TubingPressure", 0.5, 40L), (rows[1].AttributeName, rows[1].MinValue.Value, rows[1].ReadingTypeID.Value));
            // Only selected attributes of reading type 40 and view 4 come back, ordered by
            // Sequence: CasingPressure (1) before TubingPressure (2), with Hidden left out.
            Assert.Equal(new[] { "CasingPressure", "TubingPressure" }, dal.GetAttributesForReading(40, 4).Select(x => x.AttributeName));

            // A failing batch is rolled back, logged and thrown.
            Assert.ThrowsAny<Exception>(() => DataUtils.BulkInsert(new[] { new AttributeInfo { AttributeID = 9 } }, "NoSuchTable"));
            // The three rows stored earlier are untouched by the failed insert.
            Assert.Equal(3, new AttributeInfoDAL().GetAllAttributes().Count());
        }

        [Fact]
        public void DeletingARouteRemovesItsReadingsAndMetaOnly()
        {
            DatabaseFixture.SaveRoutes();
            // Wells 101 and 201 sit on stops 11 and 21, so the effect of deleting route 1 can be
            // told apart from the other route.
            new WellObjectDAL().CreateMany(new[] { new Well { WellID = 101, StopID = 11, WellTypeID = 1 }, new Well { WellID = 201, StopID = 21, WellTypeID = 1 } });
            var wellDAL = new WellReadingObjectDAL();
            wellDAL.CreateMany(new[] { Reading(101, Day1, null, 1m) });
            wellDAL.CreateMany(new[] { Reading(201, Day1, null, 2m) });
            new CustomReadingObjectDAL().CreateMany(new[] { new CustomReading { ReadingID = 601, ReadingEntityID = 77, ObjectTypeID = 1, StopObjectID = 101, StopID = 11, ReadingDate = Day1, ReadingNumber = 1 } });
            new CustomDecimalObjectDAL().CreateMany(new[] { new DecimalReading { ReadingID = 601, AttributeID = 5, Value = 3 } });
            var routeDAL = new RouteDAL();

            routeDAL.DeleteRouteReadings(1);
            // Only the reading of well 201, which is not on route 1, survives.
            Assert.Equal(201, wellDAL.GetAll().Single().WellID);
            // With no custom readings left, GetAll returns null rather than an empty list, and the
            // decimal value of reading 601 is removed as well.
            Assert.Null(new CustomReadingObjectDAL().GetAll());
            Assert.Empty(new CustomDecimalObjectDAL().GetMany(new RequestContext { ReadingIDs = new List<long?> { 601 } }));

            routeDAL.DeleteRouteMeta(1);
            // Route 1 loses its stops, its stop objects and its wells, while route 2 keeps stop 21
            // and well 201.
            Assert.Empty(new StopDAL().GetStops(new RequestContext { RouteID = 1 }));
            Assert.Equal(201, new StopObjectDAL().GetStopObjectsByObjectTypeID(new RequestContext { StopObjectTypeID = 1 }).Single().StopObjectID);
            Assert.Equal(201, new WellObjectDAL().GetAllWells().Single().WellID);
            Assert.Single(new StopDAL().GetStops(new RequestContext { RouteID = 2 }));
        }

        [Fact]
        public void TicketCountsAreRebuiltPerObjectAndDay()
        {
            DatabaseFixture.SaveRoutes();
            // Two tests of well 101 fall on day 1, at 07:00 and 09:00; the third is on day 2 and
            // flagged as deleted.
            new WellTestObjectDAL().CreateMany(new[]
            {
                new WellTest { WellID = 101, WellTestID = 1, RecordDate = Day1.AddHours(7), ReadingNumber = 1 },
                new WellTest { WellID = 101, WellTestID = 2, RecordDate = Day1.AddHours(9), ReadingNumber = 2 },
                new WellTest { WellID = 101, WellTestID = 3, RecordDate = Day2, ReadingNumber = 1, IsDeleted = 1 }
            });
            var routeDAL = new RouteDAL();
            // Running the rebuild twice checks that the counts are replaced, not added to.
            routeDAL.SetCountsForSubReadings(1);
            routeDAL.SetCountsForSubReadings(1);

            // One row: the two tests of day 1, counted once over both rebuilds; the deleted test of day 2 is left out.
            CallLog count = new TicketsCountDAL().GetMany(new RequestContext { StopObjectID = 101, StopObjectTypeID = 1 }).Single();
            // The count row carries the ticket name, the object's stop, the day without its time
            // and the number of tests.
            Assert.Equal(("WellTest", 11L, Day1, 2L), (count.TicketName, count.StopID.Value, count.ReadingDate.Value.Date, count.TicketsCount.Value));
        }

        [Fact]
        public void ClearReportsAMissingReadingAndClearsTheValuesOfAStoredOne()
        {
            var custDAL = new CustomReadingObjectDAL();
            var reading = new CustomReading { ReadingID = 701, ReadingEntityID = 77, ObjectTypeID = 1, StopObjectID = 101, StopID = 11, ReadingDate = Day1, ReadingNumber = 1 };
            // No routes are seeded here; Clear answers -1 for a reading that is not yet stored.
            Assert.Equal(-1, custDAL.Clear(reading));

            custDAL.CreateMany(new[] { reading });
            new CustomDecimalObjectDAL().CreateMany(new[] { new DecimalReading { ReadingID = 701, AttributeID = 5, Value = 4 } });
            reading.Comments = "cleared";
            // For a stored reading, Clear returns 1, deletes its decimal values and saves the
            // reading's changed Comments.
            Assert.Equal(1, custDAL.Clear(reading));
            Assert.Empty(new CustomDecimalObjectDAL().GetEntitiesFromDB(reading));
            Assert.Equal("cleared", custDAL.GetEntityFromDB(reading).Comments);
        }
    }
}
