/*
 * Holds one density correction row: nullable numeric inputs and outputs plus an error code.
 * Nothing here computes the factors; it only stores them.
 */
using System;

namespace TordeLio.OBTARO.DataEntities
{
    public class DensityCorrectionFactor
    {
        public long PK { get; set; }
        public Nullable<long> CFID { get; set; }
        public Nullable<long> ConfigurationType { get; set; }
        public Nullable<long> ErrorCode { get; set; }
        public Nullable<double> CPL { get; set; }
        public Nullable<double> CTL { get; set; }
        public Nullable<double> InputDensity { get; set; }
        public Nullable<double> OutputDensity { get; set; }
        public Nullable<double> Pressure { get; set; }
        public Nullable<double> Temperature { get; set; } 
    }
}
