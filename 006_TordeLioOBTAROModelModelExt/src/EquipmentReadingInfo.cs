/*
 * Extends BaseReading with an observable collection of equipment readings and a CallLog list, both
 * created empty so neither starts null.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using TordeLio.OBTARO.DataEntities;

namespace TordeLio.OBTARO.Model.ModelExt
{
    public class EquipmentReadingInfo : BaseReading
    {
        public EquipmentReadingInfo()
        {
            EquipmentReadings = new ObservableCollection<EquipmentReading>();
            EquipmentSubCounts = new List<CallLog>();
        }

        public ObservableCollection<EquipmentReading> EquipmentReadings { get; set; }

        public List<CallLog> EquipmentSubCounts { get; set; }
    }
}
