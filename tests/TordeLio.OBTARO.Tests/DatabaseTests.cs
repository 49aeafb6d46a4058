using System;
using System.Linq;
using TordeLio.OBTARO.DAL;
using TordeLio.OBTARO.DataEntities;
using TordeLio.OBTARO.Model.Model;
using Xunit;

namespace TordeLio.OBTARO.Tests
{
    /// <summary>
    /// The model context over the Devart stand-in, on a database the DAL made from the shipped schema
    /// (mainEntities opens it under its Windows-style path folder\Database\OBTARO_Windows.sqlite).
    /// </summary>
    [Trait("Category", "SQLite")]
    [Collection("SQLite")]
    public class DatabaseTests
    {
        public DatabaseTests(DatabaseFixture db)
        {
            db.CreateDatabase();
        }

        [Fact]
        public void ModelContextWritesAndReadsRowsAndAnExistingDatabaseIsKept()
        {
            DateTime date = new DateTime(2021, 3, 5, 14, 30, 0), day = date.Date, nextDay = day.AddDays(1);
            using (var context = new mainEntities())
            {
                context.Route.Add(new Route { RouteID = 7, RouteName = "North", CompletionStatus = 0.5 });
                context.WellReadings.Add(new WellReading { WellID = 3, ReadingDate = date, CasingPressure = 12.34m, ColorCodeBlob = "{\"CasingPressure\":2}" });
                context.SaveChanges();
            }
            using (var context = new mainEntities())
            {
                Route route = context.Route.Single(r => r.RouteID == 7);
                WellReading reading = context.WellReadings.Single(w => w.ReadingDate >= day && w.ReadingDate < nextDay);
                Assert.True(route.PK > 0);
                Assert.Equal(("North", 0.5), (route.RouteName, route.CompletionStatus));
                Assert.Equal((3L, date, 12.34m, (byte)2), (reading.WellID.Value, reading.ReadingDate.Value, reading.CasingPressure.Value, reading.ColorCodeDict["CasingPressure"]));
                route.RouteName = "South";
                context.SaveChanges();
            }

            DataUtils.CreateDatabaseIfMissing();

            using (var context = new mainEntities())
            {
                Assert.Equal("South", context.Database.SqlQuery<string>("select RouteName from Route where RouteID = @p0", 7L).Single());
                Assert.Equal(1, context.WellReadings.Count());
            }
        }
    }
}
