/*
 * Multi-binding converter that combines Boolean inputs with And or Or. The parameter text chooses
 * the operator, ignoring case, and a null parameter means And. Setting IsDropDown changes a
 * three-input And into a special form. Failures and unrecognised parameters return true.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using TordeLio.OBTARO.Common.Utils;

namespace TordeLio.OBTAROModule.Workspace.Converters
{
    public class MultiBindingAndOrConverter : IMultiValueConverter
    {
        #region Constructor
        public MultiBindingAndOrConverter()
        {
        }
        #endregion

        /// <summary>
        /// When this is non-blank and exactly three values are bound, And becomes first &amp;&amp;
        /// !(second &amp;&amp; third).
        /// </summary>
        public String IsDropDown { get; set; }

        #region IMultiValueConverter Members

        public Object Convert(Object[] values, Type targetType, Object parameter,
                              CultureInfo culture)
        {
            try
            {
                // A null or empty array, or a parameter other than And or Or, falls through to
                // true.
                if ((values != DependencyProperty.UnsetValue) && (values != null) && (values.Length > 0))
                {
                    if ((parameter == null) ||
                        (parameter.ToString().Equals("And", StringComparison.CurrentCultureIgnoreCase)))
                    {
                        if (!String.IsNullOrWhiteSpace(IsDropDown) && values.Length == 3)
                        {
                            // For example, true, true, false gives true, while true, true, true
                            // gives false.
                            return (Boolean)values[0] && (!(Boolean)values[1] || !(Boolean)values[2]);
                        }
                        // A value that is not a Boolean, such as DependencyProperty.UnsetValue,
                        // throws on the cast and is caught below.
                        return values.All(c => (Boolean)c);
                    }

                    if (parameter.ToString().Equals("Or", StringComparison.CurrentCultureIgnoreCase))
                    {
                        return values.Any(c => (Boolean)c);
                    }
                }
                return true;
            }
            catch (Exception e)
            {
                // The exception is logged at Information level, and the converter still answers
                // true.
                Logger.Log(e.ToString(), EventLogEntryType.Information);
                return true;
            }
        }

        public Object[] ConvertBack(Object value, Type[] targetTypes, Object parameter,
                                    CultureInfo culture)
        {
            try
            {
                // ConvertBack returns the single Boolean as a one-element array. A null value,
                // UnsetValue or a failed cast yields false.
                if ((value != DependencyProperty.UnsetValue) && (value != null))
                {
                    return new Object[] { (Boolean)value };
                }
                return new Object[] { false };
            }
            catch (Exception e)
            {
                Logger.Log(e.ToString(), EventLogEntryType.Information);
                return new Object[] { false };

            }
        }

        #endregion
    }
}
