/*
 * Turns a workspace view model into the ordered list of stop total attributes that the view shows.
 * When the stop data enables enhanced stop totals, it builds StopTotalAttributeInfo items from
 * NewStopTotalAttrs. Otherwise it takes the existing StopTotalAttrs. Both paths sort ascending by
 * attribute ID, and a null value gives null.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Windows.Data;
using TordeLio.OBTARO.DataEntities;
using TordeLio.OBTAROModule.Workspace.ViewModels;

namespace TordeLio.OBTAROModule.Workspace.Converters
{
    public class StopTotalAttrConverter : IValueConverter
    {
        public Object Convert(Object value, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
        {
            List<StopTotalAttributeInfo> totalAttrs = null;
            if (value != null)
            {
                WorkspaceViewViewModel wsvm = (WorkspaceViewViewModel)value;
                if (wsvm.obtaroData.EnhancedStopTotals)
                {
                    var selectedStop = wsvm.SelectedStop;
                    // Only attributes of the selected stop are kept. Each one is mapped field by
                    // field, Formula to CalculationFormula and StopTotalID to
                    // StopTotalAttributeID, so both branches return the same item type.
                    totalAttrs = wsvm.ObjReadings.NewStopTotalAttrs.Where(x => x.StopID == selectedStop.StopID).Select(x => new StopTotalAttributeInfo() { CalculationFormula = x.Formula, StopTotalAttributeID = x.StopTotalID, StopTotalDISPLAYName = x.DisplayName, StopTotalName = x.Name }).OrderBy(y => y.StopTotalAttributeID.Value).ToList();
                    
                }
                else
                {
                    totalAttrs = wsvm.ObjReadings.StopTotalAttrs.OrderBy(x => x.StopTotalAttributeID.Value).ToList();
                }
            }
            return totalAttrs;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
