/*
 * Turns a reading type into the list of its visible attributes. The list is looked up in the
 * BindingProxy parameter's dictionary keyed by (EntityID, EntityViewID), filtered to the same view
 * with IsHidden 0, and ordered by Sequence. A null reading type, an empty dictionary, a missing
 * key or any exception gives null.
 */
namespace TordeLio.OBTAROModule.Workspace.Converters
{
    using TordeLio.OBTARO.DataEntities;
    using System;
    using System.Globalization;
    using System.Linq;
    using System.Windows.Data;

    public class ObjToAttrConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                var objParent = (BindingProxy)parameter;
                var rdngType = (ReadingType)value;
                var dicReadingTypeToAttrs = objParent.ReadingTypeToAttrs;

                if (rdngType == null || dicReadingTypeToAttrs == null || dicReadingTypeToAttrs.Count == 0)
                    return null;

                // The nullable IDs are compared directly, so a reading type with a null ID never
                // matches and returns null before the .Value calls below.
                if (dicReadingTypeToAttrs.Keys != null &&
                    dicReadingTypeToAttrs.Keys.Any(x => x.Item1 == rdngType.EntityID
                                                     && x.Item2 == rdngType.EntityViewID))
                {
                    // An attribute whose EntityViewID or IsHidden is null throws here, and the
                    // catch turns that into null.
                    return dicReadingTypeToAttrs[new Tuple<long, long>(rdngType.EntityID.Value, rdngType.EntityViewID.Value)]
                        .Where(a => a.EntityViewID.Value.Equals(rdngType.EntityViewID.Value)
                                    && a.IsHidden.Value.Equals(0))
                        .OrderBy(y => y.Sequence).ToList();
                }
                else
                {
                    return null;
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
