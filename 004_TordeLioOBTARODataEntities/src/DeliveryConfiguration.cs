/*
 * Plain record of one delivery configuration: ids, an active flag held as a nullable long, audit
 * fields, a code, names and a position.
 */
using System;

namespace TordeLio.OBTARO.DataEntities
{
    public class DeliveryConfiguration
    {
        public long PK { get; set; }
        public Nullable<long> CreatedBy { get; set; }
        public Nullable<long> DeliveryConfigurationID { get; set; }
        public Nullable<long> DeliveryTypeID { get; set; }
        public Nullable<long> IsActive { get; set; }
        public Nullable<long> ModifiedBy { get; set; }
        public Nullable<long> NumberOfObjects { get; set; }
        public Nullable<long> RouteID { get; set; }
        public Nullable<long> XID { get; set; }
        public Nullable<System.DateTime> CreatedOn { get; set; }
        public Nullable<System.DateTime> ModifiedOn { get; set; }
        /// <summary>
        /// The coordinates are decimal, not double, so they keep their exact digits; both may be
        /// null, and no range check is made.
        /// </summary>
        public Nullable<decimal> Latitude { get; set; }
        public Nullable<decimal> Longitude { get; set; }
        public string Code { get; set; }
        public string DeliveryConfigurationDescription { get; set; }
        public string DeliveryConfigurationName { get; set; }
    }    
}
