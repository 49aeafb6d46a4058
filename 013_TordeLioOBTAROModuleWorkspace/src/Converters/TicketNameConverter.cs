/*
 * Chooses the caption for a reading type's ticket area from its ObjectTypeName. A well gives
 * "DownTimes" when the parameter is "Downtime" and the localized well tests text otherwise. Tanks
 * and meters share the tickets text. Any other name, or a value that is not a ReadingType, gives
 * an empty string.
 */
using System.Windows.Data;
using TordeLio.OBTAROModule.Workspace.Properties;
using TordeLio.OBTARO.DataEntities;
using System;

namespace TordeLio.OBTAROModule.Workspace.Converters
{
    public class TicketNameConverter : IValueConverter
    {
        public object Convert(object value, System.Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            try
            {
                var readingType = (ReadingType)value;
                // This Downtime check has to come before the plain Well check, or wells would
                // always get the well tests caption.
                if (parameter != null && parameter.ToString().Equals("Downtime") && readingType.ObjectTypeName.Equals("Well"))
                {
                    return "DownTimes";
                }
                if (readingType.ObjectTypeName.Equals("Well"))
                {
                    return Resources.WSDP_WellTestsTxt;
                }
                if (readingType.ObjectTypeName.Equals("Tank"))
                {
                    return Resources.WSDP_TicketsTxt;
                }
                if (readingType.ObjectTypeName.Equals("Meter"))
                {
                    return Resources.WSDP_TicketsTxt;
                }
                return string.Empty;
            }
            catch (Exception ex)
            {
                return string.Empty;
            }
        }

        public object ConvertBack(object value, System.Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            throw new System.NotImplementedException();
        }
    }
}
