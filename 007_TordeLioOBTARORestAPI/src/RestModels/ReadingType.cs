/*
 * Acts as a container with one list per reading kind, so a single object can carry a mixed batch
 * of well, tank, ticket, meter, custom and typed-value readings. The constructor fills all twenty
 * lists with empty instances, so code can add to or loop over any of them without null checks.
 * ReadType is a free-form string; nothing here ties it to which lists hold data.
 */
using System.Collections.Generic;

namespace TordeLio.OBTARO.RestAPI.RestModels
{
    public class ReadingType : CommonReadingInfo
    {
        /// <summary>
        /// When Json.NET builds this type through the default constructor, lists absent from the
        /// payload keep these empty instances. For example, an upload carrying only WellReadings
        /// still shows zero entries, not null, for every other kind.
        /// </summary>
        public ReadingType()
        {
            WellReadings = new List<WellReading>();
            WellTestReadings = new List<WellTestReading>();
            DownTimeEvents = new List<DownTimeEvent>();
            SinglePhaseOilTankReadings = new List<SinglePhaseOilTankReading>();
            SinglePhaseWaterTankReadings = new List<SinglePhaseWaterTankReading>();
            DualPhaseOilWaterTankReadings = new List<DualPhaseOilWaterTankReading>();
            TankRunTickets = new List<TankRunTicket>();
            EquipmentReadings = new List<EquipmentReading>();
            DigitalMeterGasReadings = new List<DigitalMeterGASReading>();
            DigitalMeterOilWaterReadings = new List<DigitalMeterOilWaterReading>();
            LACTMeterReadings = new List<LACTMeterReading>();
            MeterLactTickets = new List<MeterLactTicket>();
            OdometerMeterReadings = new List<OdometerMeterReading>();
            CustomReadings = new List<CustomReading>();
            DecimalReadings = new List<ReadingDecimal>();
            DateTimeReadings = new List<ReadingDatetime>();
            TextReadings = new List<ReadingText>();
            IntegerReadings = new List<ReadingInteger>();
            StringReadings = new List<ReadingString>();
            BitReadings = new List<ReadingBit>();
        }
        /// <summary>
        /// Plain string label for the batch. This class does no validation of it and does not map
        /// it to ReadingObjectType.
        /// </summary>
        public string ReadType { get; set; }
        public List<WellReading> WellReadings { get; set; }
        public List<WellTestReading> WellTestReadings { get; set; }
        public List<DownTimeEvent> DownTimeEvents { get; set; }
        public List<SinglePhaseOilTankReading> SinglePhaseOilTankReadings { get; set; }
        public List<SinglePhaseWaterTankReading> SinglePhaseWaterTankReadings { get; set; }
        public List<DualPhaseOilWaterTankReading> DualPhaseOilWaterTankReadings { get; set; }
        public List<TankRunTicket> TankRunTickets { get; set; }
        public List<EquipmentReading> EquipmentReadings { get; set; }
        /// <summary>
        /// The property name spells Gas while its element type is DigitalMeterGASReading. JSON
        /// binds by the property name, so payloads use the DigitalMeterGasReadings key.
        /// </summary>
        public List<DigitalMeterGASReading> DigitalMeterGasReadings { get; set; }
        public List<DigitalMeterOilWaterReading> DigitalMeterOilWaterReadings { get; set; }
        public List<LACTMeterReading> LACTMeterReadings { get; set; }
        public List<MeterLactTicket> MeterLactTickets { get; set; }
        public List<OdometerMeterReading> OdometerMeterReadings { get; set; }
        public List<CustomReading> CustomReadings { get; set; }
        public List<ReadingDecimal> DecimalReadings { get; set; }
        public List<ReadingDatetime> DateTimeReadings { get; set; }
        public List<ReadingString> StringReadings { get; set; }
        public List<ReadingText> TextReadings { get; set; }
        public List<ReadingBit> BitReadings { get; set; }
        public List<ReadingInteger> IntegerReadings { get; set; }
    }
}
