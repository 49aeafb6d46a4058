/*
 * Captures a grid's column filters into plain FilterSetting objects and later writes them back
 * into a grid's columns. SaveColumnFilters walks the grid's filter descriptors and copies each
 * column's selected distinct values and its two field-filter conditions. LoadColumnFilters takes
 * such a list, finds each column by unique name and reapplies those values while change
 * notifications are suspended. The two methods share no state; the returned list is the only link
 * between them.
 */
using System.Collections.Generic;
using Telerik.Windows.Controls.GridView;

namespace TordeLio.OBTARO.Windows.RadGridExtensions
{
    public class FilterSettingsManager
    {
        /// <summary>
        /// Save the column filters of grid
        /// </summary>
        public static IEnumerable<FilterSetting> SaveColumnFilters(GridViewDataControl grid)
        {
            // Stays empty, and is returned empty, when the grid has no column filter descriptors.
            IList<FilterSetting> savedSettings = new List<FilterSetting>();
            foreach (var columnFilter in grid.FilterDescriptors)
            {
                // Descriptors that are not column filters fail this cast and are skipped, so only
                // column-level filters are saved.
                var fieldFilterDescriptor = columnFilter as IColumnFilterDescriptor;
                if (fieldFilterDescriptor != null)
                {
                    var columnSerializableFilter = new FilterSetting
                    {
                        ColumnUniqueName = fieldFilterDescriptor.Column.UniqueName
                    };
                    // Copies the checked distinct values into the setting's own list.
                    columnSerializableFilter.SelectedDistinctValues.AddRange(fieldFilterDescriptor.DistinctFilter.DistinctValues);

                    // Only active conditions are saved; an inactive one leaves Filter1 null, which
                    // LoadColumnFilters reads as nothing to restore.
                    if (fieldFilterDescriptor.FieldFilter.Filter1.IsActive)
                    {
                        columnSerializableFilter.Filter1 = new FilterDescriptorProxy
                        {
                            Operator = fieldFilterDescriptor.FieldFilter.Filter1.Operator,
                            Value = fieldFilterDescriptor.FieldFilter.Filter1.Value,
                            IsCaseSensitive = fieldFilterDescriptor.FieldFilter.Filter1.IsCaseSensitive
                        };
                    }
                    // The logical operator is recorded even when neither condition is active.
                    columnSerializableFilter.FieldFilterLogicalOperator = fieldFilterDescriptor.FieldFilter.LogicalOperator;
                    if (fieldFilterDescriptor.FieldFilter.Filter2.IsActive)
                    {
                        columnSerializableFilter.Filter2 = new FilterDescriptorProxy
                        {
                            Operator = fieldFilterDescriptor.FieldFilter.Filter2.Operator,
                            Value = fieldFilterDescriptor.FieldFilter.Filter2.Value,
                            IsCaseSensitive = fieldFilterDescriptor.FieldFilter.Filter2.IsCaseSensitive
                        };
                    }

                    savedSettings.Add(columnSerializableFilter);
                }
            }
            return savedSettings;
        }

        /// <summary>
        /// Load the saved column filters into grid
        /// </summary>
        public static void LoadColumnFilters(GridViewDataControl grid, IEnumerable<FilterSetting> savedSettings)
        {
            //Suspend the notifications because before we change all filtersr and it will cause performance degration
            grid.FilterDescriptors.SuspendNotifications();

            foreach (var setting in savedSettings)
            {
                // Columns are matched by unique name, so the target grid needs a column for each
                // saved name.
                IColumnFilterDescriptor fieldFilterDescriptor = grid.Columns[setting.ColumnUniqueName].ColumnFilterDescriptor;

                // Values are added to what the column's distinct filter already holds; earlier
                // selections are not cleared first.
                foreach (var value in setting.SelectedDistinctValues)
                {
                    fieldFilterDescriptor.DistinctFilter.AddDistinctValue(value);
                }
                // A null Filter1 leaves the column's current first condition as it is.
                if (setting.Filter1 != null)
                {
                    fieldFilterDescriptor.FieldFilter.Filter1.Operator = setting.Filter1.Operator;
                    fieldFilterDescriptor.FieldFilter.Filter1.Value = setting.Filter1.Value;
                    fieldFilterDescriptor.FieldFilter.Filter1.IsCaseSensitive = setting.Filter1.IsCaseSensitive;
                }
                // Restored for every setting, matching the save step that always records it.
                fieldFilterDescriptor.FieldFilter.LogicalOperator = setting.FieldFilterLogicalOperator;
                // As with Filter1, a null Filter2 leaves the column's second condition untouched.
                if (setting.Filter2 != null)
                {
                    fieldFilterDescriptor.FieldFilter.Filter2.Operator = setting.Filter2.Operator;
                    fieldFilterDescriptor.FieldFilter.Filter2.Value = setting.Filter2.Value;
                    fieldFilterDescriptor.FieldFilter.Filter2.IsCaseSensitive = setting.Filter2.IsCaseSensitive;
                }
            }

            //Completed the notification. Now UI will be refresh
            grid.FilterDescriptors.ResumeNotifications();
        }
    }
}
