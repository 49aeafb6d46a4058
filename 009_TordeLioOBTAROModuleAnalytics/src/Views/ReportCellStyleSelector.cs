using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace TordeLio.OBTAROModule.Analytics.Views
{
    /// <summary>
    /// Picks the cell style of an end-of-route report cell: the rows of a well (they carry a
    /// "WellID") get the gray cell style, the stop rows the plain one. A style missing from the
    /// resources leaves the default style.
    /// </summary>
    public class ReportCellStyleSelector : StyleSelector
    {
        public override Style SelectStyle(object item, DependencyObject container)
        {
            FrameworkElement element = container as FrameworkElement;
            IDictionary<string, object> record = item as IDictionary<string, object>;
            if (element == null || record == null)
            {
                return base.SelectStyle(item, container);
            }

            return element.TryFindResource(record.ContainsKey("WellID") ? "GrayGridViewCellStyle" : "GridViewCellStyle") as Style;
        }
    }
}
