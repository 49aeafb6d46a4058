/*
 * Counts the active local stop-object events of one route for a multi-binding and returns the
 * count as a string. The first bound value is the screen's view model and the second is the Route.
 * A missing input gives an empty string, and so does any exception, which is logged at Information
 * level.
 */
using System;
using System.Windows.Data;
using TordeLio.OBTARO.DataEntities;
using System.Linq;
using TordeLio.OBTARO.Common.Utils;
using System.Diagnostics;
using TordeLio.OBTAROModule.MyRoutes.ViewModels;

namespace TordeLio.OBTAROModule.MyRoutes
{
    public class EventsCountConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                string count = "";

                if ((values[0] != null) && (values[1] != null))
                {

                    // An entry counts when its RouteID equals the route's and IsActive holds 1.
                    // For example, three entries for route 5 with IsActive 1, 0 and null give "1".
                    count = (((values[0] as MyRoutesViewViewModel).obtaroData.LocalStopObjectEvents.Where(entry => ((entry.Value.RouteID.Value.Equals((values[1] as Route).RouteID.Value)) && 
                    (entry.Value.IsActive.HasValue && entry.Value.IsActive.Value.Equals(1L))))).Count()).ToString();
                    return count;
                }

                return count;
            }
            catch (Exception ex)
            {
                Logger.Log(ex.ToString(), EventLogEntryType.Information);
                return "";
            }


        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
