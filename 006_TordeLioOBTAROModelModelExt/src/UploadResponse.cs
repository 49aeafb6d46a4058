/*
 * Carries uploaded readings grouped by kind (well, meter, tank, equipment and custom), each as a
 * plain List, plus a SyncData string. PerDateUploadResponse pairs one UploadResponse with the date
 * it covers, which keeps uploads for several days apart. No constructor runs, so every list starts
 * null and a consumer must check before iterating.
 */
using System;
using System.Collections.Generic;
using TordeLio.OBTARO.DataEntities;

namespace TordeLio.OBTARO.Model.ModelExt
{
    public class UploadResponse
    {
        #region Well      
        /// <summary>
        /// These lists hold the same entity types as the observable collections in the reading
        /// containers, but as List, so the response carries no change notification.
        /// </summary>
        public List<WellReading> WellReadings { get; set; }
        public List<WellTest> WellTestReadings { get; set; }
        public List<DownTimeEvent> DownTimeEvents { get; set; }
        #endregion

        #region Lact Meter
        public List<Meter> Meters { get; set; }
        public List<LactMeterReading> LACTMeters { get; set; }
        public List<MeterLactTicket> LACTTickets { get; set; }
        public List<DigitalMeterGasReading> DigitalMeterGasReadings { get; set; }
        public List<DigitalMeterOilWaterReading> DigitalMeterOilWaterReadings { get; set; }
        public List<OdoMeterReading> OdoMeterReadings { get; set; }
        #endregion

        #region Tank 
        public List<SinglePhaseOilTankReading> SinglePhaseOilTankReadings { get; set; }

        public List<SinglePhaseWaterTankReading> SinglePhaseWaterTankReadings { get; set; }

        public List<DualPhaseOilWaterTankReading> DualPhaseOilWaterTankReadings { get; set; }

        public List<TankRunTicket> TankRunTickets { get; set; }

        public List<TankStrapping> TankStrappings { get; set; }

        public List<Tank> Tanks { get; set; }
        #endregion

        #region equipment 
        public List<EquipmentReading> EquipmentReadings { get; set; }
        #endregion

        #region custom Readings 
        public List<CustomReading> CustomReadings { get; set; }

        public List<DecimalReading> DecimalReadings { get; set; }

        public List<IntegerReading> IntegerReadings { get; set; }

        public List<StringReading> StringReadings { get; set; }

        public List<TextReading> TextReadings { get; set; }

        public List<DateReading> DateReadings { get; set; }

        public List<BitReading> BitReadings { get; set; }
        #endregion

        /// <summary>
        /// SyncData is a string here, while SyncDataRequest types its field as object.
        /// </summary>
        public string SyncData { get; set; }

    }

    public class PerDateUploadResponse
    {
        /// <summary>
        /// ReadingDate is a non-nullable DateTime, so an unset value is DateTime.MinValue.
        /// </summary>
        public DateTime ReadingDate { get; set; }

        public UploadResponse PerDayUploadResponse { get; set; }
    }
}
