/*
 * Holds one meter with its ID, meter type, product type, active value, stop link, decimal latitude
 * and longitude, and name. Everything except PK may be null, and nothing is computed.
 */
using System;

namespace TordeLio.OBTARO.DataEntities
{
    public class Meter
    {
        public long PK { get; set; }

        public System.Nullable<long> MeterID { get; set; }
        public System.Nullable<long> MeterTypeID { get; set; }
        public System.Nullable<long> ProductTypeID { get; set; }
        public System.Nullable<long> IsActive { get; set; }
        public System.Nullable<long> StopID { get; set; }
        public System.Nullable<decimal> Latitude { get; set; }
        public System.Nullable<decimal> Longitude { get; set; }
        public string MeterName { get; set; }
    }
}
