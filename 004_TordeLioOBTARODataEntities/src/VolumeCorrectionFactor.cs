namespace TordeLio.OBTARO.DataEntities
{
    /// <summary>
    /// Plain record of one volume correction result: observed density, temperature, pressure, CPL
    /// and CTL, a base density and an error code, all nullable.
    /// </summary>
    public class VolumeCorrectionFactor
    {
        public long PK { get; set; }
        public long? CorrectionFactorID { get; set; }
        public long? ErrorCode { get; set; }
        public double? BaseDensity { get; set; }
        public double? ObservedCPL { get; set; }
        public double? ObservedCTL { get; set; }
        public double? ObservedDensity { get; set; }
        public double? ObservedPressure { get; set; }
        public double? ObservedTemperature { get; set; }
    }
}
