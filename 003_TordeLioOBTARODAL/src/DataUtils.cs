using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Globalization;
using System.Data;
using Devart.Data.SQLite;
using System.Reflection;
using System.IO;
using TordeLio.OBTARO.Common.Utils;
using System.Diagnostics;

namespace TordeLio.OBTARO.DAL
{
    public static class DataUtils
    {
        /// <summary>
        /// The database path is built from the folder of the executing assembly, so the file must
        /// sit in a Database folder next to the DLL.
        /// </summary>
        public static string directory = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location.ToString());

        /// <summary>
        /// Creates the database Database\OBTARO_Windows.sqlite under directory when it is missing,
        /// from the schema script Database\OBTARO_Windows.sql shipped beside this assembly.
        /// </summary>
        public static void CreateDatabaseIfMissing()
        {
            string databaseFile = Path.Combine(directory, "Database", "OBTARO_Windows.sqlite");
            if (File.Exists(databaseFile))
            {
                return;
            }
            string schemaFile = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Database", "OBTARO_Windows.sql");
            Directory.CreateDirectory(Path.GetDirectoryName(databaseFile));

            SQLiteConnectionStringBuilder build = new SQLiteConnectionStringBuilder();
            build.DataSource = databaseFile;
            using (SQLiteConnection conn = new SQLiteConnection(build.ConnectionString))
            {
                conn.Open();
                using (SQLiteCommand command = conn.CreateCommand())
                {
                    command.CommandText = File.ReadAllText(schemaFile);
                    command.ExecuteNonQuery();
                }
            }
        }
       

        /// <summary>
        /// Gets data for the query passed.
        /// </summary>
        /// <typeparam name="TResponse">Model class of the table</typeparam>
        /// <param name="query">Query to be executed</param>
        /// <returns></returns>
        public static List<TResponse> GetData<TResponse>(string query) where TResponse : class, new()
        {
            List<TResponse> response = null;
            try
            {
                SQLiteConnectionStringBuilder build = new SQLiteConnectionStringBuilder();
                // The file name and relative folder are fixed, and every method here opens the
                // same database.
                build.DataSource = directory + "\\Database\\OBTARO_Windows.sqlite";
                using (SQLiteConnection conn = new SQLiteConnection(build.ConnectionString))
                {
                    conn.Open();
                    using (SQLiteCommand command = conn.CreateCommand())
                    {
                        command.CommandType = CommandType.Text;
                        command.CommandText = query;
                        // A timeout of 0 lets the query run without a time limit.
                        command.CommandTimeout = 0;

                        using (IDataReader dataReader = command.ExecuteReader())
                        {
                            response = PackageResponse<TResponse>(dataReader);
                        }


                    }
                }
                return response;
            }
            catch
            {
                throw;
            }

        }

        /// <summary>
        /// Gets data for the query passed.
        /// </summary>
        /// <typeparam name="TResponse">Model class of the table</typeparam>
        /// <typeparam name="TRequest">Model class used for the parameters of the query</typeparam>
        /// <param name="query">Query to be executed</param>
        /// <param name="request">Model class used for the parameters of the query</param>
        /// <returns></returns>
        public static List<TResponse> GetData<TRequest, TResponse>(string query, TRequest request) where TResponse : class, new()
        {
            List<TResponse> response = null;
            try
            {
                SQLiteConnectionStringBuilder build = new SQLiteConnectionStringBuilder();
                build.DataSource = directory + "\\Database\\OBTARO_Windows.sqlite";
                using (SQLiteConnection conn = new SQLiteConnection(build.ConnectionString))
                {
                    conn.Open();
                    using (SQLiteCommand command = conn.CreateCommand())
                    {
                        command.CommandType = CommandType.Text;
                        command.CommandText = query;
                        command.CommandTimeout = 0;

                        //Populate the SQL Parameters of the sql command.
                        PopulateSqlParameters<TRequest>(command.Parameters, request);

                        using (IDataReader dataReader = command.ExecuteReader())
                        {
                            response = PackageResponse<TResponse>(dataReader);
                        }

                    }
                }
                return response;
            }
            catch
            {
                throw;
            }

        }

        /// <summary>
        /// Bulk update the records by generating the UPDATE queries and executing them in a single transaction.
        /// </summary>
        /// <typeparam name="T">Entity class represents the Table in the database.</typeparam>
        /// <param name="records">List of records with primary key to be updated for each of them.</param>
        /// <param name="entity">Name of the entity</param>
        public static void BulkUpdate<T>(IEnumerable<T> records, string entity)
        {
            // ColorCodeDict is left out of the column list, the same as in the insert methods.
            var propertyNames = typeof(T).GetProperties(BindingFlags.Instance | BindingFlags.Public).Where(x => !x.Name.Equals("ColorCodeDict")).ToList();

            SQLiteConnectionStringBuilder build = new SQLiteConnectionStringBuilder();
            build.DataSource = directory + "\\Database\\OBTARO_Windows.sqlite";

            string connectionString = build.ConnectionString;
            // Example: with properties PK, A and B this builds "UPDATE TextReading SET A = @A,B =
            // @B WHERE PK = @PK".
            string commandText = string.Format("UPDATE {0} SET {1} WHERE PK = @PK", entity, string.Join(",", propertyNames.Where(x => !x.Name.Equals("PK")).Select(x => string.Format("{0} = @{0}", x.Name))));

            using (SQLiteConnection con = new SQLiteConnection(connectionString))
            {
                con.Open();
                using (SQLiteTransaction transaction = con.BeginTransaction())
                {
                    using (SQLiteCommand cmd = con.CreateCommand())
                    {
                        cmd.CommandText = commandText;

                        //Add data parameters to the command 
                        foreach (var item in propertyNames)
                        {
                            // The parameters are created once with a placeholder value, and each
                            // record then only resets their values. The prepared command text
                            // stays the same for every row.
                            cmd.Parameters.AddWithValue("@" + item.Name, string.Empty);
                        }


                        foreach (var message in records)
                        {
                            //For each property create the command and execute it in the same transaction
                            foreach (var field in propertyNames)
                            {
                                // A null property value is passed to the parameter as null.
                                cmd.Parameters["@" + field.Name].Value = field.GetValue(message, null);
                            }
                            // There is no catch here, so a failing row throws before Commit. The
                            // transaction is then disposed uncommitted and no rows are kept.
                            cmd.ExecuteNonQuery();
                        }
                    }
                    transaction.Commit();
                }
            }
        }

        /// <summary>
        /// Bulk insert the records by generating the INSERT queries and executing them in a single transaction.
        /// </summary>
        /// <typeparam name="T">Entity class represents the Table in the database.</typeparam>
        /// <param name="records">List of records to be inserted.</param>
        /// <param name="entity">Name of the entity</param>
        public static void BulkInsert<T>(this IEnumerable<T> records, string entity)
        {
            try
            {
                var propertyNames = typeof(T).GetProperties(BindingFlags.Instance | BindingFlags.Public).Where(x => !x.Name.Equals("PK") && !x.Name.Equals("ColorCodeDict")).ToList();
                SQLiteConnectionStringBuilder build = new SQLiteConnectionStringBuilder();
                build.DataSource = directory + "\\Database\\OBTARO_Windows.sqlite";
                string connectionString = build.ConnectionString;
                string commandText = string.Format("INSERT INTO {0} ({1}) VALUES ({2})", entity, string.Join(",", propertyNames.Select(x => x.Name)), string.Join(",", propertyNames.Select(x => "@" + x.Name)));

                // Shared cache mode is switched on for the process before the connection that
                // reads uncommitted data is opened.
                SQLiteConnection.EnableSharedCache();

                // Read Uncommitted only has an effect with a shared cache, which is why the
                // previous line comes first.
                using (SQLiteConnection con = new SQLiteConnection(connectionString+";Read Uncommitted=true;"))
                {
                    con.Open();

                    using (SQLiteTransaction transaction = con.BeginTransaction())
                    {
                        using (SQLiteCommand cmd = con.CreateCommand())
                        {
                            cmd.CommandText = commandText;
                       
                            //Add data parameters to the command 
                            foreach (var item in propertyNames)
                            {
                                cmd.Parameters.AddWithValue("@" + item.Name, string.Empty);
                            }

                            //Iterate through the each record and set it's each property value to the command parameter.
                            //Execute the command then.
                            foreach (var message in records)
                            {
                                //For each property create the command and execute it in the same transaction
                                foreach (var field in propertyNames)
                                {
                                    cmd.Parameters["@" + field.Name].Value = field.GetValue(message, null);
                                }
                                cmd.ExecuteNonQuery();
                            }
                        }
                        transaction.Commit();
                    }
                }


            }
            catch (Exception ex)
            {
                // An exception in the loop skips Commit, so the whole batch is rolled back,
                // logged and rethrown.
                Logger.Log("ex", EventLogEntryType.Error, ex);
                throw;
            }
        }
        /// <summary>
        /// Same columns as BulkInsert, but the values are written straight into the SQL text. All
        /// statements are joined into one script and run in a single ExecuteNonQuery.
        /// </summary>
        public static void BulkInsertOnce<T>(IEnumerable<T> records, string entity)
        {
            try
            {
                var propertyNames = typeof(T).GetProperties(BindingFlags.Instance | BindingFlags.Public).Where(x => !x.Name.Equals("PK") && !x.Name.Equals("ColorCodeDict")).ToList();
                SQLiteConnectionStringBuilder build = new SQLiteConnectionStringBuilder();
                build.DataSource = directory + "\\Database\\OBTARO_Windows.sqlite";
                string connectionString = build.ConnectionString;
                StringBuilder commandBuilder = new StringBuilder();

                string commandText = string.Format("INSERT INTO {0} ({1}) VALUES ({2})", entity, string.Join(",", propertyNames.Select(x => x.Name)), string.Join(",", propertyNames.Select(x => "@" + x.Name)));

                SQLiteConnection.EnableSharedCache();

                using (SQLiteConnection con = new SQLiteConnection(connectionString + ";Read Uncommitted=true;"))
                {

                    con.Open();

                    using (SQLiteTransaction transaction = con.BeginTransaction())
                    {
                        string command = commandText.ToString();
                        List<string> nonexisthings = new List<string>();
                        Dictionary<string, string> fieldValues = new Dictionary<string, string>();
                        //Iterate through the each record and set it's each property value in the command text.
                        foreach (var message in records)
                        {
                            // The template is reset for each record, because Replace changes the
                            // string in place of the placeholders.
                            command = commandText;
                            nonexisthings.Clear();
                            foreach (var field in propertyNames)
                            {
                                var val = field.GetValue(message, null);
                                if (val != null)
                                {
                                    // DateTime values keep only the date, written as midnight.
                                    // Example: 5 March 2021 14:30 becomes '2021-03-05
                                    // 00:00:00.000000'.
                                    if (field.PropertyType.FullName.ToLower().Contains("datetime"))
                                    {
                                        val ="'"+ ((DateTime)val).ToString("yyyy-MM-dd")+" 00:00:00.000000'";
                                    }
                                    else if (val is string)
                                    {
                                        // Single quotes are doubled so a string stays one SQL
                                        // literal. Example: O'Neil becomes 'O''Neil'.
                                        val = "'" + ((string)val).Replace("'", "''") + "'";
                                    }
                                    // Other types are written with ToString under the invariant
                                    // culture. Each value is kept by property name and put in its
                                    // placeholder once all fields are read.
                                    fieldValues[field.Name] = Convert.ToString(val, CultureInfo.InvariantCulture);
                                }
                                else
                                {
                                    nonexisthings.Add(field.Name);
                                }
                            }
                            // Null properties are written as SQL null after all the non-null
                            // values are in.
                            foreach (var cm in nonexisthings)
                            {
                                fieldValues[cm] = "null";
                            }
                            command = Regex.Replace(command, @"@(\w+)", m => fieldValues[m.Groups[1].Value]);
                            // Each statement ends with ";", so the whole batch can run as one
                            // script.
                            commandBuilder.AppendLine(command + ";");

                        }

                        using (SQLiteCommand cmd = con.CreateCommand())
                        {
                            cmd.CommandText = commandBuilder.ToString();
                            cmd.ExecuteNonQuery();
                        }
                        transaction.Commit();
                    }
                }


            }
            catch (Exception ex)
            {
                Logger.Log("ex", EventLogEntryType.Error, ex);
                throw;
            }
        }


        /// <summary>
        /// Bulk Delete the records for the property names and values list. 
        /// If PropertyName is PK and Value is 5 executes delete for record with PK as 5 
        /// If PropertyName is FirstName, LastName and Values are Test, User executes delete FirstName as Test and LastName as User
        /// </summary>
        /// <param name="entity">Name of the entity</param>
        /// <param name="propertyNames">Names of the properties to delete data</param>
        /// <param name="propertyValues">Corresponding values of the properties</param>
        /// <returns></returns>
        public static int BulkDelete(string entity, List<string> propertyNames, List<object> propertyValues)
        {
            int response = 0;
            SQLiteConnectionStringBuilder build = new SQLiteConnectionStringBuilder();
            build.DataSource = directory + "\\Database\\OBTARO_Windows.sqlite";
            string connectionString = build.ConnectionString;
            int count = propertyNames.Count;
            StringBuilder cmdBuilder = new StringBuilder();

            using (SQLiteConnection con = new SQLiteConnection(connectionString))
            {
                con.Open();
                using (SQLiteTransaction transaction = con.BeginTransaction())
                {

                    using (SQLiteCommand cmd = con.CreateCommand())
                    {
                        for (int i = 0; i < count; i++)
                        {

                            // Example: names PK and Name give "PK = @PK AND Name = @Name ". The
                            // last clause has no trailing AND.
                            cmdBuilder.Append(string.Format("{0} = @{0} {1} ", propertyNames[i], (i < count - 1 ? "AND" : string.Empty)));
                            cmd.Parameters.AddWithValue("@" + propertyNames[i], propertyValues[i]);

                        }

                        cmd.CommandText = string.Format("DELETE FROM {0} WHERE {1}", entity, cmdBuilder.ToString());
                        response = cmd.ExecuteNonQuery();
                    }
                    transaction.Commit();
                }
            }
            return response;
        }

        /// <summary>
        /// Packages the response by serializing the data record to the class passed!
        /// The Class names and Table names should be one and the same for proper serialization 
        /// </summary>
        /// <typeparam name="TResponse">Model class of the table</typeparam>
        /// <param name="dataReader">DataReader with the data to package in the class</param>
        /// <returns></returns>
        private static List<TResponse> PackageResponse<TResponse>(IDataReader dataReader) where TResponse : class, new()
        {

            List<TResponse> response = new List<TResponse>();
            int fieldCount = dataReader.FieldCount;

            while (dataReader.Read())
            {

                TResponse obj = new TResponse();

                for (int i = 0; i < fieldCount; i++)
                {
                    // This lookup by reflection runs for every column of every row.
                    PropertyInfo prop = obj.GetType().GetProperty(dataReader.GetName(i), BindingFlags.IgnoreCase | BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);

                    if (prop != null)
                    {
                        if (dataReader[i] != System.DBNull.Value)
                        {
                            ObjReflectionHelper.SetValueFromObject(obj, prop.Name, dataReader[i]);
                        }
                    }
                }
                response.Add(obj);
            }
            return response;
        }

        /// <summary>
        /// Population the sql parameters by setting the property values in the sql parameter
        /// </summary>
        /// <typeparam name="T">Object used to set the parameters</typeparam>
        /// <param name="parameters">Parameter collection having name of the parameters</param>
        /// <param name="request">Object having set values of the parameters to be set</param>
        private static void PopulateSqlParameters<T>(SQLiteParameterCollection parameters, T request)
        {
            foreach (var prop in request.GetType().GetProperties())
            {
                if (prop.GetValue(request) != null)
                {
                    parameters.AddWithValue(prop.Name, prop.GetValue(request));
                }
            }
        }
    }
}
