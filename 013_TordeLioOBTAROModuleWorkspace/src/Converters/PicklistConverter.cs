/*
 * Builds the picklist options for one attribute cell from the BindingProxy parameter, which
 * carries the reading type, attribute, reading object and reading data. Picklists and attributes
 * are both looked up by the reading type's (EntityID, EntityViewID) key. Picklist-typed attributes
 * get their option set, deduplicated and sorted, and narrowed to the children of the parent
 * attribute's current value when the attribute has a parent. Other attributes get options whose
 * metadata name matches the attribute name with "ID" replaced by "Type". An unset first value, a
 * missing key or any exception yields null.
 */
namespace TordeLio.OBTAROModule.Workspace.Converters
{
    using TordeLio.OBTARO.DataEntities;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Data;
    using System.Globalization;
    using TordeLio.OBTARO.Model.ModelExt;
    using TordeLio.OBTARO.Common.Utils;

    public class PicklistConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter,
                              CultureInfo culture)
        {
            IEnumerable<PickList> retPicklist = null;

            object retVal = null;

            // values[0] is checked only against UnsetValue; its content is never read.
            if (values[0] != DependencyProperty.UnsetValue)
            {
                try
                {
                    var propertyHolder = (BindingProxy)parameter;

                    ReadingType readingType = propertyHolder.ReadingType;

                    // A reading type with a null EntityID or EntityViewID throws here, and the
                    // catch returns null.
                    var rdngTypeKey = new Tuple<long, long>(readingType.EntityID.Value, readingType.EntityViewID.Value);
                    List<PickList> lstPicklists = null;
                    List<AttributeInfo> lstAttrs = null;

                    // Both dictionaries must hold the key; if either lacks it, the method skips to
                    // the final null return.
                    if (propertyHolder.ReadingTypeToPicklists.TryGetValue(rdngTypeKey, out lstPicklists) &&
                        propertyHolder.ReadingTypeToAttrs.TryGetValue(rdngTypeKey, out lstAttrs))
                    {
                        var attr = propertyHolder.Attribute;
                        var readingObj = propertyHolder.Reading;
                        ReadingInfo objReading = (ReadingInfo)propertyHolder.ObjReading;

                        //Picklist - PicklistID (OptionID associated with the Attribute makes the Picklist)
                        if (attr.AttributeTypeName.Equals("Picklist", StringComparison.CurrentCultureIgnoreCase))
                        {
                            // Options are first limited to the attribute's option set, then
                            // grouped by the nested metadata ID, keeping the first option of each
                            // group, so each ID appears once.
                            IEnumerable<PickList> grpPicklists = lstPicklists.Where(a => a.MetaDataID.Equals(attr.PicklistOptionSetID))
                                                                             .GroupBy(a => (a.PickLists as MetaData).MetaDataID)
                                                                             .Select(b => b.FirstOrDefault());
                            //If Parent-Child picklists.
                            if (attr.ParentID.HasValue && attr.ParentID != 0)
                            {
                                string objType = readingType.ObjectTypeName;
                                AttributeInfo parentAttr = null;
                                if (readingType.IsCustom.Value == 1)
                                    parentAttr = lstAttrs.FirstOrDefault(a => a.AttributeID.Value.Equals(attr.ParentID.Value));
                                else
                                    parentAttr = lstAttrs.FirstOrDefault(a => a.AttributeID.Value.Equals(attr.ParentID.Value));

                                if (parentAttr == null) return null;

                                // -1 marks that no parent value was found; for custom reading
                                // types it stays -1 when no integer reading matches both the
                                // current reading's ID and the parent attribute.
                                Object parentVal = -1;

                                if (readingType.IsCustom.Value == 1)
                                {
                                    // Custom readings store values as integer readings keyed by
                                    // reading ID and attribute ID, so the current reading's ID is
                                    // read by reflection to find the parent's stored value.
                                    var intReading = objReading.CustomReadings.IntegerReadings.FirstOrDefault
                                         (a => a.ReadingID.Value.Equals(ObjReflectionHelper.GetValueForProperty(readingObj, "ReadingID")) &&
                                              a.AttributeID.Value.Equals(parentAttr.AttributeID.Value));
                                    if (intReading != null)
                                        parentVal = intReading.Value;
                                }
                                else
                                {
                                    // Standard readings instead read the parent value from a
                                    // property named after the parent attribute; a null result
                                    // makes the Equals call below throw, and the result is null.
                                    parentVal = ObjReflectionHelper.GetValueForProperty(readingObj, parentAttr.AttributeName);
                                }

                                if (!parentVal.Equals(-1))
                                {
                                    // Keeps only options whose ParentMetaDataID.Value.Equals the
                                    // parent value, then sorts by SortOrder.
                                    retPicklist = grpPicklists.Where(a => a.PickLists.ParentMetaDataID.Value.Equals(parentVal))
                                                              .OrderBy(x => x.PickLists.SortOrder);
                                }
                                else
                                {
                                    // Without a parent value, every option in the set is shown,
                                    // sorted.
                                    retPicklist = grpPicklists.OrderBy(x => x.PickLists.SortOrder);
                                }
                            }
                            else //If not parent child picklist , IE , If it is not a Drop Down Item then
                            {
                                retPicklist = grpPicklists.OrderBy(x => x.PickLists.SortOrder);
                            }
                        }
                        else //If Attribute Type is not a picklist.
                        {
                            // Operator Type and Operator ID.
                            // WellStatusID & WellStatusType
                            // PurchaserType & PurchaserID
                            // StorageFacilityType & StorageFacilityID
                            var fuzzyLookupKey = attr.AttributeName.Replace("ID", "Type");
                            retPicklist = lstPicklists.Where(a => (a.MetaDataName.Equals(fuzzyLookupKey, StringComparison.CurrentCultureIgnoreCase)))
                                                      .OrderBy(x => x.PickLists.SortOrder);
                        }
                        return retPicklist;
                    }
                }
                catch (Exception)
                {
                    return null;
                }
            }

            // Reached when values[0] is unset or a key is missing; retVal is never assigned, so
            // the result is null.
            return retVal;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter,
                                    CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
