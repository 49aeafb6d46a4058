/*
 * Holds one recorded stop total value for a stop and attribute, with an optional decimal value,
 * color code, reading link and timestamps.
 */
namespace TordeLio.OBTARO.DataEntities
{
    using System;

    public class StopTotalValue
    {
        public long PK { get; set; }

        /// <summary>
        /// AttributeID and StopID are not nullable, so a value whose attribute or stop was never
        /// set carries zero rather than null.
        /// </summary>
        public long AttributeID { get; set; }

        public long? ColorCode { get; set; }

        public long? ReadingID { get; set; }

        public long? UniqueID { get; set; }

        public long StopID { get; set; }

        public DateTime? StopTotalDate { get; set; }

        public decimal? Value { get; set; }
        public DateTime? LastModifiedDate { get; set; }
    }
}
