/*
 * Plain record for one object at a stop: its type and product identifiers, status counters,
 * position, sync and display dates, and several free-text fields. Flags are nullable numbers,
 * mostly Int64, with IsObjectDown as the one Int32. The class holds values only and does no
 * parsing or validation.
 */
using System;

namespace TordeLio.OBTARO.DataEntities
{
    public class StopObject
    {
        public long PK { get; set; }                             // primary key for the stop object
        public Int64? DeliveryConfigurationID { get; set; }
        public Int64? IsCompleted { get; set; }
        public Int64? DailyReset { get; set; }
        public Int64? EventsCount { get; set; }
        public Int64? ObjectSubTypeID { get; set; }
        public Int64? ProductSubTypeID { get; set; }
        public Int64? ProductTypeID { get; set; }
        public Int64? StopID { get; set; }
        public Int64? StopObjectID { get; set; }
        public Int64? StopObjectTypeID { get; set; }
        public Int64? StopObjectUniqueID { get; set; }
        public Int64? UserSequence { get; set; }
        public Int64? TankStrappingID { get; set; }
        /// <summary>
        /// A nullable number, held separately from the string ImagePath below.
        /// </summary>
        public Int64? StopObjectImage { get; set; }

        public DateTime? LastSyncDate { get; set; }
        public DateTime? ModifiedOn { get; set; }

        public decimal? Latitude { get; set; }
        public decimal? Longitude { get; set; }

        public string ProducingMethodName { get; set; }
        public string ProducingStatusName { get; set; }
        public string StopObjectName { get; set; }
        public string StopObjectType { get; set; }

        public DateTime? DisplayedOn { get; set; }
        public string Action { get; set; }
        public string ImagePath { get; set; }
        /// <summary>
        /// SeqNum is a separate field from UserSequence above; the class does not relate the two.
        /// </summary>
        public Int64? SeqNum { get; set; }
        /// <summary>
        /// Events, Disposition and UserFieldValues are kept as raw strings; any structure inside
        /// them is left to other code.
        /// </summary>
        public String Events { get; set; }
        public String Disposition { get; set; }
        public String UserFieldValues { get; set; }
        /// <summary>
        /// Int32 rather than Int64 like the other flags, so values copied from them may need a
        /// conversion.
        /// </summary>
        public Int32? IsObjectDown { get; set; }

    }
}
