/*
 * Tracks edits to readings on the AuxReadings control, reading and writing their properties by
 * reflection. One method compares an edited attribute value with the value held for that reading
 * in _readingsWithValuesDict and sets ShouldSync to 1 when they differ. The other records failing
 * attribute IDs per reading in _attrDataStatus and sets IsCompleted and ShouldSync on the grid's
 * data context.
 */
using TordeLio.OBTARO.Common.Utils;
using TordeLio.OBTARO.DataEntities;
using TordeLio.OBTARO.Infrastructure;
using System.Collections.Generic;
using System.Windows.Controls;

namespace TordeLio.OBTAROModule.Workspace.UserControls
{
    public partial class AuxReadings : UserControl
    {
        void TrackIfASyncedRecordIsEdited(object currTkt, AttributeInfo attr, object value)
        {
            var readingId = (long)ObjReflectionHelper.GetValueForProperty(currTkt, "ReadingID");
            // A null ShouldSync means no flag is set yet; once it is set to 1, later edits of the
            // same reading skip the whole check.
            object iscompleted = ObjReflectionHelper.GetValueForProperty(currTkt, "ShouldSync");
            if (_readingsWithValuesDict.ContainsKey(readingId) && iscompleted == null)
            {
                var syncedValue = _readingsWithValuesDict[readingId][attr.AttributeID.Value];
                if (string.IsNullOrEmpty(syncedValue))
                {
                    if (value == null || value == "")
                    {
                        return;
                    }
                    else
                    {
                        ObjReflectionHelper.SetValueFromObject(currTkt, "ShouldSync", 1);
                    }
                }
                else if (!string.IsNullOrEmpty(syncedValue) && value == null || (string.IsNullOrEmpty(syncedValue) && (value == null || value == "")))
                {
                    // A value cleared to null where the held value was non-empty also counts as an
                    // edit.
                    ObjReflectionHelper.SetValueFromObject(currTkt, "ShouldSync", 1);
                }
                else if (!syncedValue.ToString().ToLower().Equals((value).ToString().ToLower()))
                {
                    ObjReflectionHelper.SetValueFromObject(currTkt, "ShouldSync", 1);
                }
            }
        }

        private void CheckAttributeValueValidation(AttributeInfo attr, Control ctrl, object value, List<AttributeInfo> curAttrs, long rdngID)
        {
            if (IsValueInvalid(attr, ctrl, value, curAttrs))
            {
                // An ID is added only when the reading already has an entry, and only once, so
                // each failing attribute appears at most once.
                if (_attrDataStatus.ContainsKey(rdngID))
                {
                    if (!_attrDataStatus[rdngID].Contains(attr.AttributeID.Value))
                        _attrDataStatus[rdngID].Add(attr.AttributeID.Value);
                }
                // These flags are set on ItemGrid.DataContext, not on an object passed in.
                ObjReflectionHelper.SetValueFromObject(this.ItemGrid.DataContext, "IsCompleted", 1);
                ObjReflectionHelper.SetValueFromObject(this.ItemGrid.DataContext, "ShouldSync", 0);
            }
            else
            {
                if (_attrDataStatus.ContainsKey(rdngID))
                {
                    if (_attrDataStatus[rdngID].Contains(attr.AttributeID.Value))
                        _attrDataStatus[rdngID].Remove(attr.AttributeID.Value);
                }
                ValidationsHelper.ValidationClear(ctrl);
            }
        }
    }
}
