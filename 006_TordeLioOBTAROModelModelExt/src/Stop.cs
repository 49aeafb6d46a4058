using System;
using System.Collections.Generic;
using TordeLio.OBTARO.Model.Model;

namespace TordeLio.OBTARO.Model.ModelExt
{
    /// <summary>
    /// Stop on a route, holding its objects; StopObjectList starts empty.
    /// </summary>
    public class Stop : OBTAROBaseObject
    {
        public Stop()
        {
            StopObjectList = new List<StopObject>();
        }

        public List<StopObject> StopObjectList { get; set; }

        public long? StopID { get; set; }

        public string StopName { get; set; }

        public DateTime? ModifiedStatus { get; set; }

        public long? IsCompleted { get; set; }

        public long? EventsCount { get; set; }

        public long? NoOfObjects { get; set; }

        /// <summary>
        /// RouteID and the three sequence values are non-nullable, so each reads 0 until set.
        /// </summary>
        public long RouteID { get; set; }

        /// <summary>
        /// Three separate orderings are kept: route sequence, dynamic-route sequence and user
        /// sequence.
        /// </summary>
        public long RouteSequence { get; set; }

        public long DynRouteSequence { get; set; }

        public long UserSequence { get; set; }

        public string Priority { get; set; }

        /// <summary>
        /// Distance from the previous stop
        /// </summary>
        public Decimal? StopDistance { get; set; }

        /// <summary>
        /// Total Duration of all the events in all the stop objects.
        /// </summary>
        public Decimal? TotalDuration { get; set; }

        /// <summary>
        /// Total raw statistical scored of all the events 
        /// in all the stop obejcts.
        /// </summary>
        public long? TotalScore { get; set; }
    }
}
