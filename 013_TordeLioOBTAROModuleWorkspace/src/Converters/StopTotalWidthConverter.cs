/*
 * Computes a reading column's width for one date as a base width times the number of readings the
 * selected stop object has on that date. values[0] must be the workspace view model, which
 * supplies the selected stop object, reading type and reading data, and values[1] supplies the
 * date text. The reading type picks the list that is counted: custom readings first, then one of
 * the built-in lists chosen by entity name. A count of zero still gives one base width, and any
 * exception returns the base width.
 */
using System;
using System.Linq;
using System.Windows.Data;
using TordeLio.OBTARO.DataEntities;
using TordeLio.OBTAROModule.Workspace.ViewModels;
using static TordeLio.OBTARO.Common.Utils.Enumerations;
using TordeLio.OBTARO.Model.ModelExt;
using StopObject = TordeLio.OBTARO.DataEntities.StopObject;
namespace TordeLio.OBTAROModule.Workspace.Converters
{
    class StopTotalWidthConverter : IMultiValueConverter
    {
        public Object Convert(Object[] values, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
        {
            // The base width of one reading is 150, or 100 in compact view. Every fallback path
            // also returns this value, so the result is never zero.
            double defaultWidth = 150.0;
            try
            {
                // If values[0] is not the view model the cast throws, and the outer catch returns
                // the base width.
                WorkspaceViewViewModel wSVM = (WorkspaceViewViewModel)values[0];
                StopObject stpObj = wSVM.SelectedStopObject;
                ReadingType rdngType = wSVM.SelectedReadingType;
                ReadingInfo objReadings = wSVM.ObjReadings;
                string currDate = string.Empty;

                if (wSVM.IsCompactViewEnabled)
                {
                    defaultWidth = 100.0;
                }

                try
                {
                    // The date is the fourth space-separated word of the text before the first
                    // comma, so "w1 w2 w3 w4, rest" gives "w4". It is compared with each reading's
                    // ToShortDateString, so it must be in the current culture's short date format
                    // to match. Text with fewer words throws and returns the base width.
                    currDate = values[1].ToString().Split(',')[0].Split(' ')[3];
                }
                catch (Exception ex)
                {
                    return defaultWidth;
                }
                
                var entityName = rdngType.EntityRealName;

                int itemsCount = 0;
                
                // Custom reading types are counted from CustomReadings by matching object ID,
                // object type, entity ID and date. IsCustom must have a value here, or the outer
                // catch returns the base width.
                if (rdngType.IsCustom.Value == 1)
                {
                    itemsCount = objReadings.CustomReadings.CustomReadings.Where(x => x.StopObjectID == stpObj.StopObjectID.Value
                                                                                && x.ObjectTypeID == stpObj.StopObjectTypeID
                                                                                && x.ReadingDate.ToShortDateString().Equals(currDate)
                                                                                && x.ReadingEntityID == rdngType.EntityID.Value).Count();
                }
                else if(!string.IsNullOrWhiteSpace(entityName))
                {
                    // For built-in types, entityName is compared with ReadingObjectType names,
                    // ignoring case. Each branch counts the readings in its list whose ID equals
                    // the stop object's ID on currDate. An unmatched or blank name leaves the
                    // count at zero.
                    if (entityName.Equals(ReadingObjectType.Well.ToString(), StringComparison.CurrentCultureIgnoreCase))
                    {
                        itemsCount = objReadings.WellLists.Wells.Where(x=> x.WellID.Value == stpObj.StopObjectID.Value
                                                                                && x.ReadingDate.Value.ToShortDateString().Equals(currDate)).Count();
                    }
                    else if (entityName.Equals(ReadingObjectType.SinglePhaseOilTank.ToString(), StringComparison.CurrentCultureIgnoreCase))
                    {
                        itemsCount = objReadings.TankLists.SinglePhaseOilTankReadings.Where(x => x.TankID == stpObj.StopObjectID.Value
                                                                                && x.ReadingDate.ToShortDateString().Equals(currDate)).Count();
                    }
                    else if (entityName.Equals(ReadingObjectType.SinglePhaseWaterTank.ToString(), StringComparison.CurrentCultureIgnoreCase))
                    {
                        itemsCount = objReadings.TankLists.SinglePhaseWaterTankReadings.Where(x => x.TankID == stpObj.StopObjectID.Value
                                                                                && x.ReadingDate.ToShortDateString().Equals(currDate)).Count();
                    }
                    else if (entityName.Equals(ReadingObjectType.DualPhaseOilWaterTank.ToString(), StringComparison.CurrentCultureIgnoreCase))
                    {
                        itemsCount = objReadings.TankLists.DualPhaseOilWaterTankReadings.Where(x => x.TankID == stpObj.StopObjectID.Value
                                                                                && x.ReadingDate.ToShortDateString().Equals(currDate)).Count();
                    }
                    else if (entityName.Equals(ReadingObjectType.Equipment.ToString(), StringComparison.CurrentCultureIgnoreCase))
                    {
                        itemsCount = objReadings.EquipmentLists.EquipmentReadings.Where(x => x.EquipmentID == stpObj.StopObjectID.Value
                                                                                && x.ReadingDate.ToShortDateString().Equals(currDate)).Count();
                    }
                    else if (entityName.Equals(ReadingObjectType.GasDigitalMeter.ToString(), StringComparison.CurrentCultureIgnoreCase))
                    {
                        itemsCount = objReadings.MeterLists.DigitalMeterGasReadings.Where(x => x.DigitalMeterID == stpObj.StopObjectID.Value
                                                                                && x.ReadingDate.ToShortDateString().Equals(currDate)).Count();
                    }
                    else if (entityName.Equals(ReadingObjectType.DigitalOilWaterMeter.ToString(), StringComparison.CurrentCultureIgnoreCase))
                    {
                        itemsCount = objReadings.MeterLists.DigitalMeterOilWaterReadings.Where(x => x.DigitalMeterID == stpObj.StopObjectID.Value
                                                                                && x.ReadingDate.ToShortDateString().Equals(currDate)).Count();
                    }
                    else if (entityName.Equals(ReadingObjectType.GasLiquidMeter.ToString(), StringComparison.CurrentCultureIgnoreCase))
                    {
                        itemsCount = objReadings.MeterLists.LACTMeters.Where(x => x.MeterID == stpObj.StopObjectID.Value
                                                                                && x.ReadingDate.ToShortDateString().Equals(currDate)).Count();
                    }
                    else if (entityName.Equals(ReadingObjectType.OdoMeter.ToString(), StringComparison.CurrentCultureIgnoreCase))
                    {
                        itemsCount = objReadings.MeterLists.OdoMeterReadings.Where(x => x.MeterID == stpObj.StopObjectID.Value
                                                                                && x.ReadingDate.ToShortDateString().Equals(currDate)).Count();
                    }
                }
                // Three readings in compact view give 3 × 100 = 300, and no readings still reserve
                // 1 × 100 = 100.
                itemsCount = itemsCount == 0 ? 1 : itemsCount;                
                return (double)(itemsCount * defaultWidth);
            }
            catch (Exception ex)
            {
                return defaultWidth;
            }
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException("");
        }
    }
}
