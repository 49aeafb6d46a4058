/*
 * Turns a metadata ID, which must be a boxed long, into its MetaDataName by querying a new
 * MetaDataBL on every conversion; null input or an unsuccessful lookup gives an empty string.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using TordeLio.OBTARO.BL.Impls;

namespace TordeLio.OBTAROModule.Workspace.Converters
{
    public class HierarchicalPickListNameConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null) return string.Empty;
            var metaDataBL = new MetaDataBL();
            var metaData = metaDataBL.GetMetadaByID((long)value);
            return metaData.Success ? metaData.Result.MetaDataName : string.Empty;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
