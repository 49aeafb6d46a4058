/*
 * Holds mode names and SQL text templates for reading queries. The templates are filled with
 * string.Format for table names, column names and literal lists, and with @ parameters for single
 * ids.
 */
namespace TordeLio.OBTARO.DAL
{
    public class StringConsts
    {
        /// <summary>
        /// Mode and key names are plain static fields, unlike the const templates, so they can be
        /// reassigned at run time.
        /// </summary>
        public static string StopTotalContextMode = "StopTotal";

        public static string UnSyncedCount = "_StopTotal";
        public static string ShouldSyncCount = "Count";
        public static string SyncData = "Sync";
        public static string NotReadyForSync = "NoSync";
        public static string ForDateMode = "ForDate";

        public static string GetCustTypeRdngsForGivenRdng = "CustType";

        /// <summary>
        /// {0} is the reading table, {2} its column holding the StopObjectID, and {1} the
        /// StopObjectType value, put inside quotes as text.
        /// </summary>
        public const string CoreReadingQuery = @"SELECT R.* FROM {0} AS R INNER JOIN StopObject AS SO ON R.{2} = SO.StopObjectID AND SO.StopObjectType = '{1}' 
                                                --INNER JOIN Stop AS S ON S.StopID = SO.StopID 
                                                AND SO.StopObjectID = @StopObjectID WHERE (R.IsDeleted IS NULL OR R.IsDeleted = 0) AND R.ReadingNumber > 0";

        /// <summary>
        /// The -- line is an SQL comment that ends at its line break, so the AND after it still
        /// belongs to the JOIN's ON clause; every template leaves out deleted readings and those
        /// with ReadingNumber of zero or below.
        /// </summary>
        public const string CustomReadingQuery = @"SELECT R.* FROM CustomReading AS R INNER JOIN StopObject AS SO ON R.StopObjectID = SO.StopObjectID AND SO.StopObjectTypeID = @StopObjectTypeID AND R.ReadingEntityID = @ReadingEntityID 
                                                --INNER JOIN Stop AS S ON S.StopID = SO.StopID 
                                                AND SO.StopObjectID = @StopObjectID WHERE (R.IsDeleted IS NULL OR R.IsDeleted = 0) AND R.ReadingNumber > 0";

        public const string CustomReadingChildQuery = @"SELECT A.* FROM {0} AS A INNER JOIN CustomReading AS R ON A.ReadingID = R.ReadingID INNER JOIN StopObject AS SO ON R.StopObjectID = SO.StopObjectID AND SO.StopObjectTypeID = @StopObjectTypeID 
--INNER JOIN Stop AS S ON S.StopID = SO.StopID 
AND SO.StopObjectID = @StopObjectID WHERE (R.IsDeleted IS NULL OR R.IsDeleted = 0) AND R.ReadingNumber > 0";


        /// <summary>
        /// {3} is spliced into IN as text, so callers pass an already formatted comma list of ids.
        /// </summary>
        public const string CoreReadingMultipleObjectsQuery = @"SELECT R.* FROM {0} AS R INNER JOIN StopObject AS SO ON R.{2} = SO.StopObjectID AND SO.StopObjectType = '{1}' 
--INNER JOIN Stop AS S ON S.StopID = SO.StopID 
WHERE SO.StopObjectID IN ({3}) AND (R.IsDeleted IS NULL OR R.IsDeleted = 0) AND R.ReadingNumber > 0";

        /// <summary>
        /// Here the object type comes from the reading's own ObjectTypeID instead of a parameter.
        /// </summary>
        public const string CustomReadingMultipleObjectsQuery = @"SELECT R.* FROM CustomReading AS R INNER JOIN StopObject AS SO ON R.StopObjectID = SO.StopObjectID AND SO.StopObjectTypeID = R.ObjectTypeID AND R.ReadingEntityID = @ReadingEntityID 
--INNER JOIN Stop AS S ON S.StopID = SO.StopID 
WHERE SO.StopObjectID IN ({0}) AND (R.IsDeleted IS NULL OR R.IsDeleted = 0) AND R.ReadingNumber > 0";

        public const string CustomReadingMultipleReadingTypesQuery = @"SELECT R.* FROM CustomReading AS R INNER JOIN StopObject AS SO ON R.StopObjectID = SO.StopObjectID AND SO.StopObjectTypeID = R.ObjectTypeID 
--INNER JOIN Stop AS S ON S.StopID = SO.StopID 
WHERE R.ReadingEntityID IN ({0}) AND (R.IsDeleted IS NULL OR R.IsDeleted = 0) AND R.ReadingNumber > 0";

        /// <summary>
        /// {1} is a single StopObjectID written into the SQL as a literal.
        /// </summary>
        public const string CustomReadingMultipleReadingTypesForObjectQuery = @"SELECT R.* FROM CustomReading AS R INNER JOIN StopObject AS SO ON R.StopObjectID = SO.StopObjectID AND SO.StopObjectTypeID = R.ObjectTypeID 
--INNER JOIN Stop AS S ON S.StopID = SO.StopID 
                                WHERE R.ReadingEntityID IN ({0}) AND R.StopObjectID = {1} AND (R.IsDeleted IS NULL OR R.IsDeleted = 0) AND R.ReadingNumber > 0";

        /// <summary>
        /// {0} is the child table and {1} the list of ReadingIDs; there is no StopObject join, so
        /// only the readings' own state filters.
        /// </summary>
        public const string CustomReadingChildMultipleReadingsQuery = @"SELECT A.* FROM {0} AS A INNER JOIN CustomReading AS R ON A.ReadingID = R.ReadingID WHERE A.ReadingID IN ({1}) AND (R.IsDeleted IS NULL OR R.IsDeleted = 0) AND R.ReadingNumber > 0";
    }
}
