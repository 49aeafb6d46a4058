/*
 * Plain record of one strapping row: an optional height range with a volume-per-inch figure and an
 * optional effective date window, keyed by route and strapping ids.
 */
namespace TordeLio.OBTARO.DataEntities
{
    using System;

    public class TankStrapping
    {
        public long PK { get; set; }
        public long? RouteID { get; set; }
        public long? StrappingID { get; set; }
        public long? TankStrappingID { get; set; }
        public double? FromHeight { get; set; }
        public double? ToHeight { get; set; }
        public double? VolumePerInch { get; set; }
        public DateTime? EffectiveFrom { get; set; }
        public DateTime? EffectiveTo { get; set; }
    }
}
