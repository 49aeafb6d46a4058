using System;
using System.Collections.Generic;
using System.IO;
using TordeLio.OBTARO.DAL;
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
