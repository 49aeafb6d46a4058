/*
 * Extends BaseReading with observable collections of tanks, tank strappings, run tickets and three
 * tank reading kinds, plus a CallLog list. The constructor creates each one empty, so a new
 * instance exposes no null collection. ReadingInfo creates one in ClearReadings and nulls its
 * collections in ClearObjRefs.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using TordeLio.OBTARO.DataEntities;

namespace TordeLio.OBTARO.Model.ModelExt
{
    public class TankInfoReading : BaseReading
    {
        public TankInfoReading()
        {
            SinglePhaseOilTankReadings = new ObservableCollection<SinglePhaseOilTankReading>();
            SinglePhaseWaterTankReadings = new ObservableCollection<SinglePhaseWaterTankReading>();
            DualPhaseOilWaterTankReadings = new ObservableCollection<DualPhaseOilWaterTankReading>();
            TankRunTickets = new ObservableCollection<TankRunTicket>();
            TankStrappings = new ObservableCollection<TankStrapping>();
            Tanks = new ObservableCollection<Tank>();
            TankSubCounts = new List<CallLog>();
        }

        public ObservableCollection<SinglePhaseOilTankReading> SinglePhaseOilTankReadings { get; set; }

        public ObservableCollection<SinglePhaseWaterTankReading> SinglePhaseWaterTankReadings { get; set; }

        public ObservableCollection<DualPhaseOilWaterTankReading> DualPhaseOilWaterTankReadings { get; set; }

        public ObservableCollection<TankRunTicket> TankRunTickets { get; set; }

        public ObservableCollection<TankStrapping> TankStrappings { get; set; }

        public ObservableCollection<Tank> Tanks { get; set; }

        /// <summary>
        /// TankSubCounts is a plain List, so changes to it raise no collection notification.
        /// </summary>
        public List<CallLog> TankSubCounts { get; set; }
    }
}
