/*
 * Holds the inputs for a stop-total computation: a date range, the reading types and attributes,
 * the dates to total, formulae paired with numeric IDs, and optional stop and date filters.
 * NewStopTotalParams and OldStopTotalParams extend it with their own attribute lists.
 */
using TordeLio.OBTARO.DataEntities;
using System;
using System.Collections.Generic;

namespace TordeLio.OBTARO.BL.StopTotals
{
    public class BaseStopTotalParams
    {
        public DateTime StartDate { get; set; }

        public DateTime EndDate { get; set; }

        public List<ReadingType> AllRdngTypes { get; set; }

        public List<AttributeInfo> AllAttrs { get; set; }

        public List<DateTime> StopTotalDates { get; set; }

        /// <summary>
        /// Each tuple pairs a long identifier with a formula string.
        /// </summary>
        public List<Tuple<long, string>> StpTotalFormulae { get; set; }

        public bool IsForInfreqRdngScreen { get; set; }

        public List<DateTime> DatesNeeded { get; set; }
        /// <summary>
        /// Nullable, so a run can be made without naming a stop.
        /// </summary>
        public long? StopID { get; set; }
        public string DateCondition { get; set; }
        public string StopIDCondition { get; set; }
    }
}
