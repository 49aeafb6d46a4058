using System;
using System.Globalization;
using System.Windows.Data;
using TordeLio.OBTARO.DataEntities;

namespace TordeLio.OBTAROModule.Workspace.Converters
{
    /// <summary>
    /// The Criteria entry of a stop object (its StopObjectID and StopObjectType), as the
    /// dynamic-routing popup and icon take it.
    /// </summary>
    public class StopObjectCriteriaConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var so = value as StopObject;
            return so == null ? null : new Criteria { ID = so.StopObjectID, Name = so.StopObjectName, ObjType = so.StopObjectType };
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
