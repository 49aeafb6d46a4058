/*
 * Describes one route with its list of Stop objects and nullable id, name, action, counts,
 * timestamps, last reader and team values.
 */
using System;
using System.Collections.Generic;

namespace TordeLio.OBTARO.Model.ModelExt
{
    public class Route
    {
        public Route()
        {
            // StopsList starts as an empty list, while every other property is nullable and starts
            // null.
            StopsList = new List<Stop>();
        }
        public List<Stop> StopsList { get; set; }

        public long? RouteID { get; set; }

        public string RouteName { get; set; }

        public string Action { get; set; }

        public long? EventsCount { get; set; }

        public DateTime? LastRestoreDateTime { get; set; }

        public DateTime? LastSyncDateTime { get; set; }

        public DateTime? LastModifiedOn { get; set; }

        public long? LastReaderID { get; set; }

        public long? ReadingDisplayCount { get; set; }

        public DateTime? LatestReadingDisplayDate { get; set; }

        public long? TeamID { get; set; }
    }
}
