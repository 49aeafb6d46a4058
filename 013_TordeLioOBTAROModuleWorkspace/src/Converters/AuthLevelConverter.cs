/*
 * Produces a boolean from three bindings. The first two are MetaData ids, which are looked up in
 * PickListData.AuthLevelMeta and compared by their VALUE. The third is a flag that must be true
 * for the comparison to run at all.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using TordeLio.OBTARO.Common.Utils;
using TordeLio.OBTARO.DataEntities;

namespace TordeLio.OBTAROModule.Workspace.Converters
{
    public class AuthLevelConverter : IMultiValueConverter
    {
        #region IMultiValueConverter Members

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                // If either id is missing, the result is true before the flag is even read.
                if (values[0] == DependencyProperty.UnsetValue || values[0] == null || values[1] == DependencyProperty.UnsetValue || values[1] == null)
                {
                    return true;
                }
                else if (!(bool)values[2])
                {
                    // A false flag skips the comparison and gives true. A flag that is not a bool
                    // throws, and the catch returns false.
                    return true;
                }
                else
                {
                    IEnumerable<MetaData> authMeta = PickListData.AuthLevelMeta;

                    // Ids are matched on MetaDataID. An id that has no entry leaves null, so
                    // reading VALUE below throws.
                    var acLvl = authMeta.FirstOrDefault(x => x.MetaDataID.Value == (long)values[0]);
                    var reqAcLvl = authMeta.FirstOrDefault(x => x.MetaDataID.Value == (long)values[1]);

                    // True when the first entry's VALUE is not greater than the second's. For
                    // example, VALUE 2 against 3 gives true, 3 against 2 gives false, and equal
                    // values give true.
                    return (acLvl.VALUE.Value <= reqAcLvl.VALUE.Value) ? true : false;
                }
            }
            catch (Exception e)
            {
                // Any failure, including an id missing from the pick list, is logged and denies
                // access.
                Logger.Log("Error at AuthLevel converter ", EventLogEntryType.Error, e);
                return false;
            }
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
