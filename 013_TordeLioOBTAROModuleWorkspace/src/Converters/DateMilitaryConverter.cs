/*
 * Formats a DateTime on a 24-hour clock: dd/MM/yyyy HH:mm when the application property
 * cultureInfo is ru-RU, otherwise MM-dd-yyyy HH:mm. A non-DateTime value or a missing cultureInfo
 * property yields an empty string.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace TordeLio.OBTAROModule.Workspace.Converters
{
    public class DateMilitaryConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                var date = (DateTime)value;
                if (System.Windows.Application.Current.Properties["cultureInfo"].ToString().Equals("ru-RU"))
                {
                    var temp = DateTime.Parse(value.ToString());

                    // The slashes in a custom format are replaced by the current culture's date
                    // separator.
                    return temp.ToString("dd/MM/yyyy HH:mm");
                }
                else
                {
                    return date.ToString("MM-dd-yyyy HH:mm");
                }
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
