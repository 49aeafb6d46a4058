using System.Collections.Generic;

namespace TordeLio.OBTARO.Common.Utils
{
    /// <summary>
    /// The records of one reading type that are not ready to sync.
    /// </summary>
    public class UnsyncedReadingDetails
    {
        public string ReadingType { get; set; }

        public List<UnsyncedRecordDetails> BadRecords { get; set; }
    }

    /// <summary>
    /// One record that is not ready to sync, with where it sits and why.
    /// </summary>
    public class UnsyncedRecordDetails
    {
        public string RouteName { get; set; }

        public string StopName { get; set; }

        public string StopObjectName { get; set; }

        public long StopObjectID { get; set; }

        public string ObjectType { get; set; }

        public string ReadingDate { get; set; }

        public string Details { get; set; }
    }
}
