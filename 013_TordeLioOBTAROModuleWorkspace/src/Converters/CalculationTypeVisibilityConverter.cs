/*
 * Shows the calculation-type control only for reading types that have at least one calculated
 * attribute. values[0] is the attribute-list dictionary keyed by (EntityID, EntityViewID), the
 * same shape CalculationTypeIDValueConverter reads from its proxy, and values[1] is the
 * ReadingType. The conversion runs one way only.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Collections.Generic;
using TordeLio.OBTARO.DataEntities;

namespace TordeLio.OBTAROModule.Workspace.Converters {
    public class CalculationTypeVisibilityConverter : IMultiValueConverter {
        #region IMultiValueConverter Members

        public object Convert( object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture ) {
            // Null or unset inputs, a key with no list, and any exception (swallowed without
            // logging) all leave this default of Collapsed.
            Visibility returnVal = Visibility.Collapsed;
            try {
                if ( values[0] == null || values[1] == null )
                    return returnVal;

                if ( values[0] == DependencyProperty.UnsetValue || values[1] == DependencyProperty.UnsetValue ) return returnVal;

                var attrsCollection = ( Dictionary<Tuple<long, long>, List<AttributeInfo>> ) values[0];
                ReadingType objReadingType = ( ReadingType ) values[1];
                var attrListIndex = new Tuple<long, long>( objReadingType.EntityID.Value, objReadingType.EntityViewID.Value );

                if ( attrsCollection.ContainsKey( attrListIndex ) ) {
                    // Any single attribute with IsCalculated == 1 is enough: flags 0, 1, 0 give
                    // Visible, while an empty list gives Collapsed.
                    returnVal = attrsCollection[attrListIndex].Any( x => x.IsCalculated == 1 ) ? Visibility.Visible : Visibility.Collapsed;
                }
            } catch ( Exception ) {
            }

            return returnVal;
        }

        public object[] ConvertBack( object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture ) {
            throw new NotSupportedException();
        }

        #endregion
    }
}
