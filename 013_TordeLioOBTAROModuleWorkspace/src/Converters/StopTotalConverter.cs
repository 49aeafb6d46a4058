/*
 * Groups the selected stop's totals by calendar day for display, newest day first, and records the
 * same days on the workspace view model. The data comes from the ObjReadings, SelectedStop and
 * WSVM properties, not from the bound value. That value only triggers the conversion, and an unset
 * or null value gives null. Grouping runs while holding Globals.stopTotalLockObj, so it cannot
 * overlap other code that takes the same lock.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Data;
using TordeLio.OBTARO.Common.DataObjects;
using TordeLio.OBTARO.DataEntities;
using TordeLio.OBTARO.Model.ModelExt;
using Stop = TordeLio.OBTARO.DataEntities.Stop;
using TordeLio.OBTAROModule.Workspace.ViewModels;

namespace TordeLio.OBTAROModule.Workspace.Converters
{
    /// <summary>
    /// ObjReadings and WSVM must be set before binding, since Convert reads both without null
    /// checks; while no stop is selected it shows no rows.
    /// </summary>
    public class StopTotalConverter : IValueConverter
    {
        public ReadingInfo ObjReadings
        {
            get;
            set;
        }

        public Stop SelectedStop
        {
            get;
            set;
        }

        public WorkspaceViewViewModel WSVM 
        { 
            get; 
            set;
        }
        public Object Convert(Object value, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
        {
            if (value != DependencyProperty.UnsetValue && value != null && ObjReadings.StopTotals != null && SelectedStop != null)
            {
                // StoptotalDateList is replaced on every successful conversion, so it holds
                // exactly the days of the groups this call returns.
                WSVM.StoptotalDateList = new List<DateTime>();
                lock (Globals.stopTotalLockObj)
                {

                    // Grouping uses only the Date part of StopTotalDate, so totals stamped 08:00
                    // and 17:30 on the same day fall into one group.
                    var dataByDate = ObjReadings.StopTotals.Where(a => a.StopID.Equals(SelectedStop.StopID))
                                                           .GroupBy(b => b.StopTotalDate.Value.Date);

                    List<Object> records = new List<Object>();

                    foreach (var item in dataByDate.OrderByDescending(a => a.Key))
                    {
                        // Each row is an anonymous object with Key (the day) and Values (that
                        // day's totals), and bindings find these properties by name at run time.
                        records.Add(new
                        {
                            Key = item.Key,
                            Values = item.ToList()
                        });
                        WSVM.StoptotalDateList.Add(item.Key);
                    }
                    return records;
                }
            }

            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }

    }
}
