using System;
using System.Globalization;
using System.Linq;
using System.Windows.Data;

namespace TordeLio.OBTAROModule.Workspace.Converters
{
    /// <summary>
    /// This converter is to compute the sub header based on the combination of one or two parameter.
    /// as it uses two parameter, Binding engine would throw exception when it computes the bindings for one parameter.
    /// hence we need to use this custom converter.
    /// </summary>
    public class HeaderTxtConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            string result = string.Empty;
            try
            {
                if (values != null)
                {
                    // A single value yields its text; a null single value throws and the empty
                    // result is returned.
                    if (values.Count() == 1 && !string.IsNullOrWhiteSpace(values.First().ToString()))
                    {
                        result = values.First().ToString();
                    }

                    // With two or more values only the first two are used, joined as "first /
                    // second" when both have text, or whichever one is non-blank.
                    if (values.Count() > 1)
                    {
                        var first = values[0];
                        var second = values[1];
                        // First value's text, or empty when it is null or blank.
                        if (first != null && !string.IsNullOrWhiteSpace(first.ToString()))
                        {
                            result = first.ToString();
                        }

                        if (second != null && !string.IsNullOrWhiteSpace(second.ToString()))
                        {
                            if (string.IsNullOrWhiteSpace(result))
                            {
                                result = second.ToString();
                            }
                            else
                            {
                                result = result + " / " + second.ToString();
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            // Any failure gives an empty header rather than a binding error.
            return result;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
