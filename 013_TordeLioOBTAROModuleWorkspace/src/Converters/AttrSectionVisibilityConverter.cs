/*
 * Returns 0 when the bound object's Name property, read through reflection, is empty, and 2 for
 * any other Name.
 */
using System;
using System.Diagnostics;
using System.Globalization;

using System.Windows;
using System.Windows.Data;
using TordeLio.OBTARO.Common.Utils;

namespace TordeLio.OBTAROModule.Workspace.Converters
{
    public class AttrSectionVisibilityConverter : IValueConverter
    {
        public object Convert(object values, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                // Null or unset input skips the check and falls through to the final return of
                // true.
                if ((values != DependencyProperty.UnsetValue) && (values != null))
                {
                    Object ctrlval = (Object)values;
                    if (ctrlval != null)
                    { 
                        // A null Name makes the Equals call below throw, and the catch then logs
                        // it and returns true.
                        var section = ObjReflectionHelper.GetValueForProperty(ctrlval, "Name");
                        if (section.Equals(""))
                        {                            
                            return 0; 
                        }
                    }
                    return 2;
                }
            }
            catch (Exception exe)
            {
                Logger.Log(exe.ToString(), EventLogEntryType.Information);
            }

            // Shared fallback for missing input and for a logged exception.
            return true;
        }

        public object ConvertBack(object value, Type targetTypes, object parameter, CultureInfo culture)
        {
            // One-way converter: binding back to the source is not supported.
            throw new NotImplementedException();
        }
    }
}
