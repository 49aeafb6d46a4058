/*
 * Builds display text from several bound values and a format string passed as the converter
 * parameter, then can change its case. The parameter is either a composite format, or a format and
 * an operation separated by '|'. "U" upper-cases the result, "L" lower-cases it, and anything else
 * leaves it unchanged. How the values are combined depends on their count: six, two or any other.
 * On an exception the error is logged and the first value is returned if it is a string.
 */
using System;
using System.Linq;
using System.Diagnostics;
using System.Windows.Data;
using TordeLio.OBTARO.Common.Utils;

namespace TordeLio.OBTAROModule.Workspace.Converters
{
    public class StringFormatConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
                try
                {
                    var parameterString = parameter as string;
                    string stringToFormat = "{0}"; //documentation:https://msdn.microsoft.com/en-us/library/dwhawy9k.aspx
                    string stringOperation = "N"; //U for uppercase, L for lowercase
                    string returnFormattedString = string.Empty;

                    // Given "{0}{1}|U", the format is "{0}{1}" and the operation is "U", and any
                    // token after the second is ignored. A null parameter throws here and ends in
                    // the catch block.
                    if (parameterString.Contains('|'))
                    {
                        var tokens = parameterString.Split('|');
                        stringToFormat = tokens[0].Trim();
                        stringOperation = tokens[1].Trim();
                    }
                    else
                    {
                        stringToFormat = parameterString.Trim();
                    }

                    // A null values array leaves the result as an empty string, which still goes
                    // through the case change.
                    if (values != null)
                    {
                        // With six values, the flags pick the second format argument in this
                        // order: values[5] when values[4] is true, else values[3] when values[2]
                        // is true. Both flags must be booleans, or the cast throws.
                        if (values.Length == 6) //called from digital meters readings letter, formatting fourth and fifth value as index number
                        {
                            if ((bool)values[4]) //add number to letter like 304a
                            {
                                returnFormattedString = string.Format(stringToFormat, values[0], values[5]);
                            }
                            else if ((bool)values[2]) //add number to number like 304c0
                            {
                                returnFormattedString = string.Format(stringToFormat, values[0], values[3]);
                            }
                            else if(string.IsNullOrWhiteSpace((string)values[1])) //don't add anything it's just a number
                            {
                                returnFormattedString = (string)values[0];
                            }
                            else //add number to number like CHP(1) - has a string in 2nd value
                            {
                                returnFormattedString = string.Format(stringToFormat, values[0], values[1]);
                            }
                        }
                        else if (values.Length == 2) //called from engine readings, formatting second value, if the second value is seconds, it will always be written to 'Seconds' or 'seconds'
                        {
                            var ignoreStringList = new string[] { "Seconds", "seconds", "inches", "Inches", "Inch", "inch" ,"FT/INCHES", "INCH", "IN", "SECS", "SECONDS","SEC"};
                            // With two values, both go to the format only when the second is
                            // non-blank and exactly matches none of the listed unit words. The
                            // comparison is case-sensitive, so "Secs" is still formatted.
                            if (!string.IsNullOrWhiteSpace((string)values[1]) && !ignoreStringList.Contains(values[1]))
                            {
                                returnFormattedString = string.Format(stringToFormat, values);
                            }
                            else
                            {
				returnFormattedString = (string)values[0];
                            }
                        }
                        else //called from all other controls, formatting first value
                        {
                            // With any other count the first value is returned unformatted, and it
                            // must be a string or null for the cast to succeed.
                            returnFormattedString = (string)values[0];
                        }                        
                    }

                    if (string.Equals(stringOperation, "U"))
                    {
                        return returnFormattedString.ToUpper();
                    }
                    else if (string.Equals(stringOperation, "L"))
                    {
                        return returnFormattedString.ToLower();
                    }
                    else
                    {
                        return returnFormattedString;
                    }

                }
                catch (Exception ex)
                {
                    Logger.Log(ex.ToString(), EventLogEntryType.Information);
                    if (values != null)
                    {
                        return values[0] as string;
                    }
                    return "";
                }
           
        }
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
