using System;
using System.Globalization;
using System.Windows.Data;
using TordeLio.OBTARO.DataEntities;

namespace TordeLio.OBTAROModule.Workspace.Converters
{
    /// <summary>
    /// Names the editor a reading or ticket input uses for an attribute (values[0], an
    /// AttributeInfo or AttributeGroup) of a reading type (values[1]): "button" (sub readings),
    /// "picklist", "time", "downtime", "gauge" (inch values), "boolean", "date" or "text".
    /// </summary>
    public class AttributeEditorConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            var attr = values[0] is AttributeGroup ? ((AttributeGroup)values[0]).attrInfo : values[0] as AttributeInfo;
            var rdngType = values[1] as ReadingType;
            if (attr == null) return "text";
            var typeName = (attr.AttributeTypeName ?? string.Empty).ToLower();
            if (typeName == "button") return "button";
            var name = (attr.AttributeName ?? string.Empty).ToLower();
            if (typeName == "picklist" || name == "transporterid" || name == "purchaserid") return "picklist";
            if (typeName == "time") return "time";
            if (name.Contains("downtime") && typeName == "decimal") return "downtime";
            if ((bool)new InchesUIConverter().Convert(new object[] { attr.UnitOfMeasure, rdngType?.EntityRealName }, typeof(bool), null, culture)) return "gauge";
            var dataType = (attr.AttributeDataType ?? string.Empty).ToLower();
            if (typeName == "boolean" || dataType == "bit") return "boolean";
            if (typeName == "date" || dataType == "datetime") return "date";
            return "text";
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    /// <summary>
    /// The child reading types a button attribute opens; the parameter is the BindingProxy that
    /// carries the workspace view model.
    /// </summary>
    public class ChildReadingTypesConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var attr = value as AttributeInfo;
            return attr == null ? null : ((BindingProxy)parameter).WSVM.GetChildReadingTypes(attr);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
