/*
 * Returns a bool deciding whether a dependent attribute is shown. An attribute with a parent is
 * visible only when the parent has a value in the current reading, found as in the picklist
 * converter: from a custom integer reading or by reflection on the reading object. Attributes
 * without a parent, and reading types whose key is absent from the attribute dictionary, give
 * true. There is no catch, so bad casts or null IDs throw.
 */
namespace TordeLio.OBTAROModule.Workspace.Converters
{
    using TordeLio.OBTARO.Common.Utils;
    using TordeLio.OBTARO.DataEntities;
    using TordeLio.OBTARO.Model.ModelExt;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows.Data;

    public class PicklistVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var currAttr = (AttributeInfo)value;

            var propertyHolder = (BindingProxy)parameter;
            ReadingType readingType = propertyHolder.ReadingType;
            // The key uses .Value on both IDs, so a reading type with a null ID throws here.
            var rdngTypeKey = new Tuple<long, long>(readingType.EntityID.Value, readingType.EntityViewID.Value);

            if (propertyHolder.ReadingTypeToAttrs.ContainsKey(rdngTypeKey))
            {
                AttributeInfo parentAttr = null;
                List<AttributeInfo> lstAttrs = propertyHolder.ReadingTypeToAttrs[rdngTypeKey];
                ReadingInfo objReading = (ReadingInfo)propertyHolder.ObjReading;
                var readingObj = propertyHolder.Reading;
                if (currAttr.ParentID.HasValue && currAttr.ParentID != 0)
                {
                    parentAttr = null;
                    string objType = readingType.ObjectTypeName;

                    parentAttr = lstAttrs.FirstOrDefault(a => a.AttributeID.Value.Equals(currAttr.ParentID.Value));

                    // A parent ID that names no attribute in the list hides the child.
                    if (parentAttr == null)
                        return false;

                    // -1 means no value; it stays -1 for custom readings when no integer reading
                    // matches the reading ID and the parent attribute.
                    Object parentVal = -1;
                    if (readingType.IsCustom.Value == 1)
                    {
                        var intReading = objReading.CustomReadings.IntegerReadings.FirstOrDefault
                            (a => a.ReadingID.Value.Equals(ObjReflectionHelper.GetValueForProperty(readingObj, "ReadingID")) &&
                                  a.AttributeID.Value.Equals(parentAttr.AttributeID.Value));
                        if (intReading != null)
                            parentVal = intReading.Value;
                    }
                    else
                    {
                        parentVal = ObjReflectionHelper.GetValueForProperty(readingObj, parentAttr.AttributeName);
                    }

                    // A null from reflection is checked here and hides the child rather than
                    // throwing.
                    if (parentVal != null && !parentVal.Equals(-1))
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
