/*
 * Returns true only when the unit name in values[0] is in, inch, Ft/Inches, inches or inch/64,
 * compared case-insensitively, and the reading type entity name in values[1] is anything but
 * WellReading. A null or blank value in either slot gives false, because Convert.ToString turns
 * null into an empty string.
 */
using System;
using System.Windows.Data;

namespace TordeLio.OBTAROModule.Workspace.Converters
{
    /// <summary>
    /// This converter is used to decide the visibility of the sub UI elements based on the Input(Reading.UOM)
    /// </summary>
    public class InchesUIConverter : IMultiValueConverter
    {
        public object Convert(object[] values, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            bool result = false;

            var uomEntityName = System.Convert.ToString(values[0]);
            var readingTypeEntityName = System.Convert.ToString(values[1]);

            if (!string.IsNullOrWhiteSpace(uomEntityName) && !string.IsNullOrWhiteSpace(readingTypeEntityName))
            {
                if (uomEntityName.Equals("in", StringComparison.InvariantCultureIgnoreCase) || uomEntityName.Equals("inch", StringComparison.InvariantCultureIgnoreCase) || uomEntityName.Equals("Ft/Inches", StringComparison.InvariantCultureIgnoreCase) || uomEntityName.Equals("inches", StringComparison.InvariantCultureIgnoreCase) || uomEntityName.Equals("inch/64", StringComparison.InvariantCultureIgnoreCase))
                {
                    // Well readings give false even when their unit is one of these inch units.
                    if (!readingTypeEntityName.Equals("WellReading", StringComparison.InvariantCultureIgnoreCase))
                    {
                        result = true;
                    }
                }
            }
            return result;
        }

        public object[] ConvertBack(object value, System.Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new System.NotImplementedException();
        }
    }
}
