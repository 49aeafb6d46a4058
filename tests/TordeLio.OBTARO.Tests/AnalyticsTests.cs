using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using TordeLio.OBTARO.BL.Impls;
using TordeLio.OBTARO.DataEntities;
using Xunit;

namespace TordeLio.OBTARO.Tests
{
    /// <summary>
    /// The reports of the Analytics view (009's ReportQueries.xml, copied beside the tests) run as
    /// its view model runs them, over readings saved as the Workspace saves them.
    /// </summary>
    [Trait("Category", "SQLite")]
    [Collection("SQLite")]
    public class AnalyticsTests
    {
        private static readonly DateTime Day = DateTime.Today.AddDays(-2);

        public AnalyticsTests(DatabaseFixture db)
        {
            db.CreateDatabase();
        }

        [Fact]
        public void EachReportReturnsTheSavedReadingsOfItsDatesWithTheColumnsItNames()
        {
            DatabaseFixture.SaveRoutes();
            new WellObjectBL().CreateMany(new[] { new Well { WellID = 101, StopID = 11, WellName = "Well 1" } });
            var saved = new WellReadingObjectBL().CreateMany(new List<WellReading>
            {
                new WellReading { WellID = 101, StopID = 11, ReadingDate = Day.AddHours(8), ReadingTime = "08:00", ReadingNumber = 1, CreatedBy = 9, CreatedOn = Day, CasingPressure = 10, TubingPressure = 2 },
                new WellReading { WellID = 101, StopID = 11, ReadingDate = Day.AddDays(-40).AddHours(8), ReadingTime = "08:00", ReadingNumber = 1, CreatedBy = 9, CreatedOn = Day, CasingPressure = 99, TubingPressure = 99 }
            });
            Assert.True(saved.Success && saved.Result.Count() == 2);
            // The values the user sets for the parameters the reports name.
            var parameters = new Dictionary<string, DateTime> { { "StartDate", Day.AddDays(-30) }, { "EndDate", Day.AddDays(1) } };

            var reports = XDocument.Load(Path.Combine(AppContext.BaseDirectory, "ReportQueries.xml")).Element("Root").Elements().ToList();
            Assert.NotEmpty(reports);
            foreach (XElement report in reports)
            {
                string query = report.Element("Query").Value;
                // As AnalyticsViewViewModel.ExecuteReport puts a date parameter in.
                foreach (var param in parameters)
                    query = query.Replace("@" + param.Key, param.Value.ToString("yyyy-MM-dd"));
                Assert.DoesNotContain("@", query);

                var result = new ExecuteRawQueryBL().RunQuery(query);

                Assert.True(result.Success, report.Name.LocalName);
                DataTable table = result.Result;
                var named = new[] { report.Element("XAxis").Value }.Concat(report.Element("YAxis").Value.Split(','))
                    .Concat(report.Element("GroupingProps").Value.Split(',')).Select(x => x.Trim());
                Assert.All(named, column => Assert.Contains(column, table.Columns.Cast<DataColumn>().Select(x => x.ColumnName)));
                DataRow row = Assert.Single(table.Rows.Cast<DataRow>());
                // The view model lists the entities by the second column, read as a long id.
                Assert.Equal(101L, row[1]);
                Assert.Equal(2.0, Convert.ToDouble(row["TubingPressure"]));
                Assert.Equal(10.0, Convert.ToDouble(row["CasingPressure"]));
            }
        }
    }
}
