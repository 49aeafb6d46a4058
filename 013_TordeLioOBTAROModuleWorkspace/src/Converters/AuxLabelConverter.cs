/*
 * Joins the first two bound values into one label with a double underscore between them. It falls
 * back to a resource string when fewer than two values arrive or the join throws.
 */
using System;
using System.Linq;
using System.Windows.Data;
using TordeLio.OBTAROModule.Workspace.Properties;

namespace TordeLio.OBTAROModule.Workspace.Converters
{
    public class AuxLabelConverter : IMultiValueConverter
    {
        #region IMultiValueConverter Members

        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                // Values past the second are ignored. A null first or second value throws in
                // ToString and ends in the catch.
                if (values != null && values.Count() > 1)
                {
                    return values[0].ToString() + "__" + values[1].ToString();
                }
            }
            catch (Exception)
            {
                return Resources.WSVM_SubRdngTxt;
            }
            return Resources.WSVM_SubRdngTxt;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
