/*
 * Looks up one stop total value for a given attribute and formats it as text. values[0] is cast to
 * the row's list of StopTotalValue and values[1] to the column's StopTotalAttributeInfo. The first
 * item whose AttributeID equals the attribute's ID is used, and an unset first value gives null.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Data;
using TordeLio.OBTARO.DataEntities;


namespace TordeLio.OBTAROModule.Workspace.Converters
{
    public class StopTotalValueConverter : IMultiValueConverter
    {
        public Object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (values[0] != DependencyProperty.UnsetValue)
            {    
                var dataList = (List<StopTotalValue>)values[0];
                var stopTotalAttr = (StopTotalAttributeInfo)values[1];
                
                var a = dataList.FirstOrDefault(a1 => a1.AttributeID.Equals(stopTotalAttr.StopTotalAttributeID.Value));
                // A missing item or a null value shows as "0" rather than as a blank cell.
                if (a == null || a.Value == null)
                {
                    return "0";
                }
                try
                {
                    // Rounds to two places with midpoints away from zero, so 1.125 becomes 1.13,
                    // not 1.12. If the conversion to double throws, the raw value's text is
                    // returned instead.
                    var rdngValue = Math.Round(System.Convert.ToDouble(a.Value.Value), 2, MidpointRounding.AwayFromZero).ToString();  
                    return rdngValue;                            
                }
                catch (Exception ex)
                {
                    return a.Value.Value.ToString();    
                }                                                                      
            }

            return null;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
             throw new NotImplementedException();
        }
      
    }
}
