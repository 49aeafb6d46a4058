/*
 * Ignores the bound value and reads the reading data and selected reading type from the
 * WorkspaceViewViewModel held in WSVM. It returns the readings list for that type: custom readings
 * when IsCustom is 1, otherwise the list matching the type's object name. WSVM must be set before
 * the binding evaluates, and there is no catch, so a null WSVM or a failed cast throws.
 */
namespace TordeLio.OBTAROModule.Workspace.Converters
{
    using System;
    using System.Windows.Data;
    using TordeLio.OBTAROModule.Workspace.ViewModels;
    using TordeLio.OBTARO.Model.ModelExt;
    using TordeLio.OBTARO.DataEntities;
    public class ObjToTypeConveter : IValueConverter
    {
        public WorkspaceViewViewModel WSVM { get; set; }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            ReadingInfo objReading = (ReadingInfo)WSVM.ObjReadings;
            ReadingType readingType = (ReadingType)WSVM.SelectedReadingType;

            // A missing selected type is logged as an error and yields null.
            if (readingType == null)
            {
                TordeLio.OBTARO.Common.Utils.Logger.Log("ReadingType is null ..", System.Diagnostics.EventLogEntryType.Error);
                return null;
            }

            // A null IsCustom or any value other than 1 falls through to the object-type switch.
            if (readingType.IsCustom.HasValue)
            {
                if (readingType.IsCustom == 1)
                {
                    return objReading.CustomReadings;
                }
            }

            // Object type names other than Well, Tank and Meter, Equipment included, return the
            // equipment list.
            switch (readingType.ObjectTypeName)
            {
                case "Well":
                    return objReading.WellLists;

                case "Tank":
                    return objReading.TankLists;

                case "Meter":
                    return objReading.MeterLists;

                case "Equipment":
                    return objReading.EquipmentLists;
                default:
                    return objReading.EquipmentLists;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
