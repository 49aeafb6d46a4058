/*
 * Holds one GPS sample: an optional timestamp plus latitude, longitude and speed as nullable
 * doubles, keyed by PK.
 */
using System;

namespace TordeLio.OBTARO.DataEntities
{
    public class GpsLocationData
    {
        public long PK { get; set; }
        public System.Nullable<System.DateTime> CurrentTime { get; set; }
        public System.Nullable<double> LocationLatitude { get; set; }
        public System.Nullable<double> LocationLongitude { get; set; }
        public System.Nullable<double> Speed { get; set; }
    }
}
