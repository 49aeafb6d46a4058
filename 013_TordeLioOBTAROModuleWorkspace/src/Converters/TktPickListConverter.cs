/*
 * Produces the pick-list options for a bound metadata id, narrowed for cascading lists by the
 * current value of a parent attribute. The BindingProxy parameter supplies the attribute, the
 * reading object and the element hosting the attribute controls. When the attribute has a non-zero
 * ParentID, the parent is found among the host's items and its value is read from its combo box,
 * or else from the reading. Any failure while narrowing is swallowed, so the unfiltered options
 * are returned instead, sorted by SortOrder either way.
 */
using TordeLio.OBTARO.Common.Utils;
using TordeLio.OBTARO.DataEntities;
using TordeLio.OBTARO.Infrastructure;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Data;

namespace TordeLio.OBTAROModule.Workspace.Converters
{
    public class TktPickListConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var bnd = (BindingProxy)parameter;
            var attr = bnd.Attribute;
            IEnumerable<MetaData> options = PickListData.GetGenericMeta((long)value);

            try
            {
                if (attr.ParentID.HasValue && attr.ParentID.Value != 0)
                {
                    var reading = bnd.Reading;
                    var itemsControl = bnd.ReadingEle as ItemsControl;
                    AttributeInfo parentAttr = null;

                    // The host's items hold either AttributeInfo or AttributeGroup objects, told
                    // apart by the lower-cased type name of the first item. An empty items list
                    // throws here and leaves the options unfiltered.
                    if (itemsControl.Items[0].GetType().Name.ToLower().Contains("attributeinfo"))
                    {
                        parentAttr = itemsControl.Items.Cast<AttributeInfo>()
                            .First(x => x.AttributeID.Value.Equals(attr.ParentID.Value));
                    }
                    else if (itemsControl.Items[0].GetType().Name.ToLower().Contains("attributegroup"))
                    {
                        // For groups, each group's attrInfo is searched; First throws when no
                        // attribute has the parent's id, which also skips the filtering.
                        parentAttr = itemsControl.Items.Cast<AttributeGroup>()
                            .Select(x => x.attrInfo)
                            .First(x => x.AttributeID.Value.Equals(attr.ParentID.Value));
                    }

                    // The parent combo box is located in the visual tree by a Tag equal to the
                    // parent attribute's name.
                    var parentCombo = VisualTreeHelpers.FindChildByTag<Telerik.Windows.Controls.RadComboBox>(itemsControl, parentAttr.AttributeName);
                    object parentVal = parentCombo.SelectedValue;
                    if (parentVal == null)
                    {
                        // With no selection in the combo yet, the parent value falls back to the
                        // reading's property named after the parent attribute.
                        parentVal = ObjReflectionHelper.GetValueForProperty(reading, parentAttr.AttributeName);
                    }

                    if (parentVal != null)
                    {
                        // Only options whose ParentMetaDataID equals the parent value remain; the
                        // unbox expects parentVal to hold a long. A null parent value leaves every
                        // option in place.
                        options = options.Where(x => x.ParentMetaDataID.Value.Equals((long)parentVal));
                    }
                }
            }
            catch (Exception)
            {
            }

            return options.OrderBy(x => x.SortOrder);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
