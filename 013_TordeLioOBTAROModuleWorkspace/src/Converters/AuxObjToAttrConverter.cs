/*
 * Takes the ReadingType carried by a BindingProxy parameter and returns its attributes. They are
 * found in the proxy's map keyed by EntityID and EntityViewID, and only those whose own
 * EntityViewID matches are kept. The bound value itself is never read.
 */
using System;
using System.Linq;
using System.Globalization;
using System.Windows.Data;
using TordeLio.OBTARO.DataEntities;

namespace TordeLio.OBTAROModule.Workspace.Converters
{
    public class AuxObjToAttrConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The parameter must be a non-null BindingProxy. Anything else throws, because this
            // method has no catch.
            BindingProxy bp = (BindingProxy)parameter;

            ReadingType rt = bp.ReadingType;
            var readingTypeToAttrs = bp.ReadingTypeToAttrs;

            if (rt == null || readingTypeToAttrs == null || readingTypeToAttrs.Count == 0)
                return null;

            // The Any check guards the indexer below, which would throw for a missing key. Because
            // the nullable ids are compared with ==, a null id never matches.
            if ((readingTypeToAttrs.Keys != null && readingTypeToAttrs.Keys.Any(x => (x.Item1 == rt.EntityID
                                                                           && x.Item2 == rt.EntityViewID))))
            {
                // The result is a lazy query, so it is evaluated only when the binding enumerates
                // it.
                var temp = readingTypeToAttrs[new Tuple<long, long>(rt.EntityID.Value, rt.EntityViewID.Value)].Where(
                    (AttributeInfo a) => (a.EntityViewID.Value.Equals(rt.EntityViewID.Value)));
                return temp;
            }

            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
