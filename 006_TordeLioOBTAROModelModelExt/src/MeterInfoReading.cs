/*
 * Extends BaseReading with observable collections for meters and five kinds of meter reading or
 * ticket, plus a MeterTypeID and a CallLog list. The constructor creates every collection empty,
 * so a fresh instance can be bound or filled at once. ReadingInfo creates one in ClearReadings.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using TordeLio.OBTARO.DataEntities;

namespace TordeLio.OBTARO.Model.ModelExt
{
    public class MeterInfoReading : BaseReading
    {
        public MeterInfoReading()
        {
            Meters = new ObservableCollection<Meter>();
            LACTMeters = new ObservableCollection<LactMeterReading>();
            DigitalMeterGasReadings = new ObservableCollection<DigitalMeterGasReading>();
            LACTTickets = new ObservableCollection<MeterLactTicket>();
            DigitalMeterOilWaterReadings = new ObservableCollection<DigitalMeterOilWaterReading>();
            OdoMeterReadings = new ObservableCollection<OdoMeterReading>();
            // MeterSubCounts is a plain List, so changes to it raise no collection notification.
            MeterSubCounts = new List<CallLog>();
        }

        public ObservableCollection<Meter> Meters { get; set; }

        public ObservableCollection<LactMeterReading> LACTMeters { get; set; }

        public ObservableCollection<MeterLactTicket> LACTTickets { get; set; }

        public ObservableCollection<DigitalMeterGasReading> DigitalMeterGasReadings { get; set; }

        public ObservableCollection<DigitalMeterOilWaterReading> DigitalMeterOilWaterReadings { get; set; }

        public ObservableCollection<OdoMeterReading> OdoMeterReadings { get; set; }

        /// <summary>
        /// The constructor does not set MeterTypeID, so it starts at 0.
        /// </summary>
        public int MeterTypeID { get; set; }

        public List<CallLog> MeterSubCounts { get; set; }
    }
}
