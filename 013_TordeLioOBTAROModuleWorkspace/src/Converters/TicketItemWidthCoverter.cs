/*
 * Binding converter that scales a numeric value by a factor given in the converter parameter,
 * either as a decimal or as a fraction. For example, a value of 600 with the parameter "1/3"
 * returns 200. Any failure, including a null parameter, is logged and falls back to 200.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Windows.Data;
using TordeLio.OBTARO.Common.Utils;

namespace TordeLio.OBTAROModule.Workspace.Converters
{
    public class TicketItemWidthCoverter : IValueConverter
    {

        #region IValueConverter Members

        public Object Convert(Object value, Type targetType, Object parameter, CultureInfo culture)
        {
            try
            {
                return System.Convert.ToDouble(value) * FractionToDouble(parameter.ToString());
            }
            catch (Exception e)
            {
                Logger.Log(e.ToString(), EventLogEntryType.Information);
                return 200d;
            }
        }
       
        public Object ConvertBack(Object value, Type targetType, Object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion

        #region Methods

        private double FractionToDouble(String fraction)
        {
            Double result;
            // A plain number such as "0.5" is used directly. Otherwise the text must be exactly
            // two integers separated by one slash.
            if(Double.TryParse(fraction,out result))
            {
                return result;
            }
            string[] values = fraction.Split('/');
            int num, den;
            if (values.Length != 2 || !Int32.TryParse(values[0], out num) || !Int32.TryParse(values[1], out den))
            {
                throw new FormatException("Not a valid fraction.");
            }
            // Casting the numerator to Double first gives floating-point division, so "2/3" yields
            // about 0.667 instead of 0. A zero denominator yields infinity or NaN rather than
            // throwing.
            return (Double)num / den;
        }

        #endregion
    }
}
