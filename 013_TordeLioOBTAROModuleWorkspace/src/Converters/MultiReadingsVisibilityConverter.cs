/*
 * Multi-binding converter that sets visibility from the workspace view model in values[0] and a
 * selected date in values[1]. It shows when the MultiReadingsEnabled app setting is true and the
 * reading type allows multiple reading display. Otherwise, an as-required minimum recurrence shows
 * only on dates not yet in AsReqdGridDates, and every other case is Collapsed. Nothing is caught,
 * so cast and lookup failures leave the converter.
 */
using System;
using System.Configuration;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using TordeLio.OBTAROModule.Workspace.ViewModels;

namespace TordeLio.OBTAROModule.Workspace.Converters
{
    public class MultiReadingsVisibilityConverter : IMultiValueConverter
    {
        #region IMultiValueConverter Members

        public Object Convert(Object[] values, Type targetType, Object parameter,
                              CultureInfo culture)
        {
            Boolean enabled = false;
            WorkspaceViewViewModel wsvvm = (WorkspaceViewViewModel)values[0];
            DateTime selectedDate = (DateTime)values[1];
            Int32 multiReadingDisplay =
                (Int32)wsvvm.SelectedReadingType.AllowMultipleReadingDisplay;
            var asReqdPicklist = PickListData.ReadingRecurrence.First(x => x.MetaDataID == wsvvm.SelectedReadingType.MinReadingRecurrence);
            // A missing or unparsable setting leaves enabled false, so only the as-required rule
            // below applies.
            Boolean.TryParse(ConfigurationManager.AppSettings["MultiReadingsEnabled"], out enabled);
            if (enabled && multiReadingDisplay == 1)
            {
                return Visibility.Visible;
            }

            // The entries are compared with ==. This matches when the reading type's minimum
            // recurrence is the entry coded as-required, with case and spaces ignored.
            if (asReqdPicklist == PickListData.ReadingRecurrence.First(x => x.Code.ToLower().Replace(" ", "").Equals("asrequired")))
            {
                // This is the reverse of IsMultiReadingConverter's as-required rule: a date
                // already in AsReqdGridDates hides this element.
                if (wsvvm.AsReqdGridDates.Contains(selectedDate.Date))
                {
                    return Visibility.Collapsed;
                }
                return Visibility.Visible;
            }

            return Visibility.Collapsed;
        }

        public Object[] ConvertBack(Object value, Type[] targetTypes, Object parameter,
                                    CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
