/*
 * Persists a map of EOR report column names to indexes as JSON in
 * logs\ReportSequence\EORSequence.txt. The folder sits under the directory GetPathForExe reports.
 * Reading, writing and clearing each rebuild that path and create the folder when it is missing.
 * The reader returns an empty dictionary when the file is absent, when reading or parsing throws,
 * or when parsing yields null; it does this without logging.
 */
using System;
using System.IO;
using System.Linq;
using System.Diagnostics;
using System.Collections.Generic;

namespace TordeLio.OBTARO.Common.Utils
{
    public static class EORSequenceHelper
    {
        /// <summary>
        /// Gets the EOR Report Column Index Details, if there is any mismatch it will return empty dictionary
        /// </summary>
        /// <returns></returns>
        public static Dictionary<string, long> GetEORReportColumnIndexDetails()
        {
            Dictionary<string, long> columnIndexList = new Dictionary<string, long>();
            try
            {
                string reportFolder = Path.Combine(ApplyUpdateUtil.GetPathForExe(), "logs");
                var directory = Path.Combine(reportFolder, "ReportSequence");
                if (!Directory.Exists(directory))
                    Directory.CreateDirectory(directory);

                var _eordatapointsFileName = Path.Combine(directory, "EORSequence.txt");

                var directoryInfo = new DirectoryInfo(directory);

                // The read is attempted only when the directory listing finds the file.
                var infoFiles = directoryInfo.GetFiles("EORSequence.txt", SearchOption.TopDirectoryOnly);
                if (infoFiles != null && infoFiles.Count() > 0)
                {
                    using (var sr = new StreamReader(_eordatapointsFileName))
                    {
                        if (sr != null)
                        {
                            columnIndexList = JSONHelper.GetDeserializedObject<Dictionary<string, long>>(sr.ReadToEnd());
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            // A null from the deserializer is replaced here by a fresh empty dictionary, so
            // callers never receive null.
            if (columnIndexList != null)
            {
                return columnIndexList;
            }
            return new Dictionary<string, long>();
        }

        /// <summary>
        /// Writes the EOR Attribute Sequence to File
        /// </summary>
        /// <param name="columnIndexList"></param>
        public static void WriteEORAttributeSequenceToFile(IDictionary<string, long> columnIndexList)
        {
            try
            {
                // Entries are sorted by index and rebuilt into a new dictionary before
                // serialising, e.g. {B:2, A:1} becomes {A:1, B:2} in insertion order.
                var index = JSONHelper.ConvertObjectToJSON(columnIndexList.OrderBy(x => x.Value).ToDictionary(x => x.Key, x => x.Value));
                string reportFolder = Path.Combine(ApplyUpdateUtil.GetPathForExe(), "logs");
                var directory = Path.Combine(reportFolder, "ReportSequence");
                if (!Directory.Exists(directory))
                    Directory.CreateDirectory(directory);

                var _eordatapointsFileName = Path.Combine(directory, "EORSequence.txt");
                // false means overwrite, so each write replaces the whole previous sequence.
                using (StreamWriter sw = new StreamWriter(_eordatapointsFileName, false))
                {
                    sw.Write(index);
                }
            }
            catch (Exception ex)
            {
                Logger.Log("Error in writing EOR sequence - " + ex.ToString(), EventLogEntryType.Information);
            }
        }        

        /// <summary>
        /// Clears the EOR Attribute Sequence in file
        /// </summary>
        public static void ClearSequence()
        {
            try
            {
                string reportFolder = Path.Combine(ApplyUpdateUtil.GetPathForExe(), "logs");
                var directory = Path.Combine(reportFolder, "ReportSequence");
                if (!Directory.Exists(directory))
                    Directory.CreateDirectory(directory);

                var _eordatapointsFileName = Path.Combine(directory, "EORSequence.txt");
                using (StreamWriter sw = new StreamWriter(_eordatapointsFileName, false))
                {
                    // Leaves an empty file rather than deleting it. The reader still finds the
                    // file and then depends on how the deserializer treats empty text.
                    sw.Write("");
                }
            }
            catch (Exception ex)
            {
                Logger.Log("Error in clearing EOR sequence - " + ex.ToString(), EventLogEntryType.Information);
            }
        }
    }
}
