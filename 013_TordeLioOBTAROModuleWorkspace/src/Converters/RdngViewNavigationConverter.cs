/*
 * Reports whether the selected reading type has a neighbour before it (parameter Prev) or after it
 * (Next). Types whose EntityRealName contains welltest, ticket or downtimeevent, ignoring case,
 * are dropped first. Any other parameter gives false, and exceptions are logged at Information
 * level and give false.
 */
using TordeLio.OBTARO.Common.Utils;
using TordeLio.OBTARO.DataEntities;
using System;
using System.Globalization;
using System.Linq;
using System.Windows.Data;

namespace TordeLio.OBTAROModule.Workspace.Converters
{
    class RdngViewNavigationConverter: IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                if (values != null)
                {
                    var rdngTypes = ((System.Collections.ObjectModel.ObservableCollection<ReadingType>)values[0]).Where(a => !a.EntityRealName.ToLower().Contains("welltest") && !a.EntityRealName.ToLower().Contains("ticket") && !a.EntityRealName.ToLower().Contains("downtimeevent")).ToList();
                    var selRdngType = (ReadingType)values[1];
                    // With three remaining types, index 0 gives Prev false and Next true, and
                    // index 2 gives Prev true and Next false. A filtered-out selection has index
                    // -1, so Prev is false and Next is true whenever any types remain.
                    var index = rdngTypes.IndexOf(selRdngType);

                    if (parameter.ToString().Equals("Prev"))
                    {
                        if (index > 0)
                        {
                            return true;
                        }
                    }
                    if (parameter.ToString().Equals("Next"))
                    {
                        if (index < (rdngTypes.Count() - 1))
                        {
                            return true;
                        }
                    }
                }
                return false;
            }
            catch (Exception ex)
            {
                Logger.Log(ex.ToString(), System.Diagnostics.EventLogEntryType.Information);
                return false;
            }
        }
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
