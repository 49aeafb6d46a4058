/*
 * Abstract set of audit and workflow fields for a reading: who created, changed or finalized it
 * and when, how it was entered, and its deleted and synced flags. Only IsFinalized is
 * non-nullable, so it reads as 0 when the JSON omits it.
 */
using System;

namespace TordeLio.OBTARO.RestAPI.RestModels
{
    public abstract class CommonReadingInfo
    {
        public long? DataInputMethodID { get; set; }
        public long? AuthorityLevelID { get; set; }
        public long? CalculationTypeID { get; set; }
        public long? ReadingNumber { get; set; }
        public long? FinalizedBy { get; set; }
        /// <summary>
        /// A plain long flag. An omitted value reads as 0, which can't be told apart from an
        /// explicit 0.
        /// </summary>
        public long IsFinalized { get; set; }
        public DateTime? ReadingDate { get; set; }
        public long? CreatedBy { get; set; }
        public DateTime? CreatedOn { get; set; }
        public long? ModifiedBy { get; set; }
        public DateTime? ModifiedOn { get; set; }
        public string Comments { get; set; }
        /// <summary>
        /// The time of day is kept as a string, apart from ReadingDate, so it is never parsed or
        /// checked here.
        /// </summary>
        public string ReadingTime { get; set; }

        public long? IsDeleted { get; set; }
        public long? IsSyncedToServer { get; set; }
      
    }
}
