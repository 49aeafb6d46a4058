/*
 * Aggregates the per-kind reading containers for meters, tanks, wells, equipment and custom
 * readings, together with stop totals, lookups, calculation-type metadata and a user list. The
 * constructor calls ClearReadings to create fresh containers and then builds the other
 * collections; StopTotalAttrs and NewStopTotalAttrs are left null. ClearReadings swaps in new
 * containers and leaves every other member alone. ClearObjRefs nulls the containers' collections
 * and then the containers themselves, so the five container properties stay null until
 * ClearReadings runs again.
 */
using System;
using System.Collections.Generic;
using TordeLio.OBTARO.DataEntities;
using System.Runtime.Serialization;

namespace TordeLio.OBTARO.Model.ModelExt
{
    public class ReadingInfo
    {
        public ReadingInfo()
        {
            ClearReadings();
            StopTotals = new List<StopTotalValue>();
            UsersList = new List<KeyValuePair<int, string>>();
            // LookupDict is keyed by a Tuple of long, bool and long, which compares by value, so
            // two keys with equal components find the same entry.
            LookupDict = new Dictionary<Tuple<long, bool, long>, List<Lookup>>();
            CalcTypeMeta = new List<MetaData>();
        }

        /// <summary>
        /// Replaces each container with a new instance instead of emptying its lists, so code still
        /// holding an old container keeps its old data.
        /// </summary>
        public void ClearReadings()
        {
            MeterLists = new MeterInfoReading();
            TankLists = new TankInfoReading();
            WellLists = new WellInfoReading();
            EquipmentLists = new EquipmentReadingInfo();
            CustomReadings = new CustomReadingInfo();
        }

        public MeterInfoReading MeterLists { get; set; }

        public TankInfoReading TankLists { get; set; }

        public WellInfoReading WellLists { get; set; }

        public EquipmentReadingInfo EquipmentLists { get; set; }

        public CustomReadingInfo CustomReadings { get; set; }

        /// <summary>
        /// IgnoreDataMember keeps StopTotals out of data contract serialization.
        /// </summary>
        [IgnoreDataMember]
        public List<StopTotalValue> StopTotals { get; set; }

        public Dictionary<Tuple<long, bool, long>, List<Lookup>> LookupDict { get; set; }

        public IEnumerable<MetaData> CalcTypeMeta { get; set; }

        public List<StopTotalAttributeInfo> StopTotalAttrs { get; set; }

        public List<StopTotalInfo> NewStopTotalAttrs { get; set; }

        public List<KeyValuePair<int, string>> UsersList { get; set; }

        public String UserName { get; set; }

        /// <summary>
        /// It dereferences each container before nulling it, so it needs all five to be non-null. A
        /// second call with no ClearReadings in between throws NullReferenceException.
        /// </summary>
        public void ClearObjRefs()
        {
            this.MeterLists.AttributeInfos = null;
            this.MeterLists.DigitalMeterGasReadings = null;
            this.MeterLists.DigitalMeterOilWaterReadings = null;
            this.MeterLists.LACTMeters = null;
            this.MeterLists.LACTTickets = null;
            this.MeterLists.Meters = null;
            this.MeterLists.OdoMeterReadings = null;
            this.MeterLists.PickListSets = null;
            this.MeterLists = null;

            this.TankLists.AttributeInfos = null;
            this.TankLists.DualPhaseOilWaterTankReadings = null;
            this.TankLists.PickListSets = null;
            this.TankLists.SinglePhaseOilTankReadings = null;
            this.TankLists.SinglePhaseWaterTankReadings = null;
            this.TankLists.TankRunTickets = null;
            this.TankLists.Tanks = null;
            this.TankLists.TankStrappings = null;
            this.TankLists = null;

            this.WellLists.AttributeInfos = null;
            this.WellLists.PickListSets = null;
            this.WellLists.Wells = null;
            this.WellLists.WellTests = null;
            this.WellLists.DownTimeEvents = null;
            this.WellLists = null;

            this.EquipmentLists.AttributeInfos = null;
            this.EquipmentLists.EquipmentReadings = null;
            this.EquipmentLists.PickListSets = null;
            this.EquipmentLists = null;

            this.CustomReadings.AttributeInfos = null;
            this.CustomReadings.BitReadings = null;
            this.CustomReadings.CustomReadings = null;
            this.CustomReadings.DateReadings = null;
            this.CustomReadings.DecimalReadings = null;
            this.CustomReadings.IntegerReadings = null;
            this.CustomReadings.PickListSets = null;
            this.CustomReadings.StringReadings = null;
            this.CustomReadings.TextReadings = null;
            this.CustomReadings = null;

            this.StopTotals = null;
            this.UsersList = null;
        }
    }
}
