using System;
using System.IO;
using System.Linq;
using Devart.Data.SQLite;
using TordeLio.OBTARO.DataEntities;
using TordeLio.OBTARO.Model.Model;
using Xunit;

namespace TordeLio.OBTARO.Tests
{
    [Trait("Category", "SQLite")]
    [Collection("SQLite")]
    public class DatabaseTests
    {
        [Fact]
        public void ModelContextWritesAndReadsRowsOnDatabaseMadeFromSchema()
        {
            string dir = Path.Combine(Path.GetTempPath(), "obtaro-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(dir, "Database"));
            string root = AppContext.BaseDirectory;
            while (!Directory.Exists(Path.Combine(root, "003_TordeLioOBTARODAL")))
            {
                root = Path.GetDirectoryName(root.TrimEnd(Path.DirectorySeparatorChar));
            }
            // The Windows-style path the program uses; the driver reads its backslashes as folder separators.
            using (var conn = new SQLiteConnection(new SQLiteConnectionStringBuilder { DataSource = dir + @"\Database\OBTARO_Windows.sqlite" }.ConnectionString))
            {
                conn.Open();
                using (SQLiteCommand command = conn.CreateCommand())
                {
                    command.CommandText = File.ReadAllText(Path.Combine(root, "003_TordeLioOBTARODAL", "Database", "OBTARO_Windows.sql"));
                    command.ExecuteNonQuery();
                }
            }
            mainEntities.directory = dir;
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
                Assert.Equal((3L, date, 12.34m, (byte)2), (reading.WellID.Value, reading.ReadingDate, reading.CasingPressure.Value, reading.ColorCodeDict["CasingPressure"]));
                route.RouteName = "South";
                context.SaveChanges();
            }
            using (var context = new mainEntities())
            {
                Assert.Equal("South", context.Database.SqlQuery<string>("select RouteName from Route where RouteID = @p0", 7L).Single());
            }
            Directory.Delete(dir, true);
        }
    }
}
