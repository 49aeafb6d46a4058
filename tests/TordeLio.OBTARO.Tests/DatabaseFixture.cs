using System;
using System.Collections.Generic;
using System.IO;
using TordeLio.OBTARO.DAL;
using TordeLio.OBTARO.DAL.Impls;
using TordeLio.OBTARO.DataEntities;
using TordeLio.OBTARO.Model.Model;
using Xunit;

namespace TordeLio.OBTARO.Tests
{
    /// <summary>
    /// Fresh SQLite databases for the tests of the "SQLite" collection (which run one at a time,
    /// since the DAL and the model context keep their folder in static fields). Each database is
    /// made in a new temporary folder from the shipped schema through the DAL's own entry point,
    /// the one the program's start calls; the folders go when the collection is done.
    /// </summary>
    public class DatabaseFixture : IDisposable
    {
        private readonly List<string> folders = new List<string>();

        /// <summary>
        /// Points DataUtils and mainEntities at a new temporary folder and creates
        /// Database/OBTARO_Windows.sqlite there. Returns the folder.
        /// </summary>
        public string CreateDatabase()
        {
            string folder = Path.Combine(Path.GetTempPath(), "obtaro-" + Guid.NewGuid().ToString("N"));
            folders.Add(folder);
            DataUtils.directory = folder;
            mainEntities.directory = folder;
            DataUtils.CreateDatabaseIfMissing();
            return folder;
        }

        // Route 1 (user 9): stop 11 holds well 101 and tank 102, stop 12 holds meter 103. Route 2
        // (user 8): stop 21 holds well 201.
        public static void SaveRoutes()
        {
            new RouteDAL().CreateMany(new[]
            {
                new Route { RouteID = 1, RouteName = "North", RouteCategory = "Daily", LastReaderID = 9 },
                new Route { RouteID = 2, RouteName = "South", RouteCategory = "Daily", LastReaderID = 8 }
            });
            new StopDAL().CreateMany(new[]
            {
                new Stop { StopID = 11, RouteID = 1, StopName = "Pad A" },
                new Stop { StopID = 12, RouteID = 1, StopName = "Pad B" },
                new Stop { StopID = 21, RouteID = 2, StopName = "Pad C" }
            });
            new StopObjectDAL().CreateMany(new[]
            {
                new StopObject { StopObjectID = 101, StopObjectTypeID = 1, StopObjectType = "Well", StopObjectName = "Well 1", StopID = 11, StopObjectUniqueID = 1 },
                new StopObject { StopObjectID = 102, StopObjectTypeID = 3, StopObjectType = "Tank", StopObjectName = "Tank 1", StopID = 11, StopObjectUniqueID = 2 },
                new StopObject { StopObjectID = 103, StopObjectTypeID = 2, StopObjectType = "Meter", StopObjectName = "Meter 1", StopID = 12, StopObjectUniqueID = 3 },
                new StopObject { StopObjectID = 201, StopObjectTypeID = 1, StopObjectType = "Well", StopObjectName = "Well 2", StopID = 21, StopObjectUniqueID = 4 }
            });
        }

        public void Dispose()
        {
            foreach (string folder in folders)
            {
                try
                {
                    Directory.Delete(folder, true);
                }
                catch (IOException)
                {
                }
            }
        }
    }

    [CollectionDefinition("SQLite")]
    public class SQLiteCollection : ICollectionFixture<DatabaseFixture>
    {
    }
}
