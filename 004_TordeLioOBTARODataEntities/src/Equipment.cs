/*
 * Holds one piece of equipment's ID, type, active value, stop link, decimal latitude and
 * longitude, and name as plain settable properties with no logic. Every field except PK may be
 * null.
 */
using System;

namespace TordeLio.OBTARO.DataEntities
{
    public class Equipment
    {
        public long PK { get; set; }
        public System.Nullable<long> EquipmentID { get; set; }
        public System.Nullable<long> EquipmentTypeID { get; set; }
        public System.Nullable<long> IsActive { get; set; }
        public System.Nullable<long> StopID { get; set; }
        public System.Nullable<decimal> Latitude { get; set; }
        public System.Nullable<decimal> Longitude { get; set; }
        public string EquipmentName { get; set; }
    }
}
