/*
 * Plain data record with a long key and eight nullable decimal values, each of which may be
 * absent; it has no behaviour of its own.
 */
namespace TordeLio.OBTARO.DataEntities
{
    public class OrificeCorrectionFactor
    {
        public long PK { get; set; }

        public decimal? PipeSize { get; set; }
        public decimal? PlateSize { get; set; }
        public decimal? GasDensity { get; set; }
        public decimal? FlowingTemp { get; set; }
        public decimal? PSIG { get; set; }
        public decimal? DIFF { get; set; }
        public decimal? Volume { get; set; }
        public decimal? Mass { get; set; }
    }
}
