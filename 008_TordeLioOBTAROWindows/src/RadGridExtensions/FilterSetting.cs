/*
 * Saved filter state for one grid column, keyed by its unique name, for later reapplication.
 */
using System.Collections.Generic;
using Telerik.Windows.Data;

namespace TordeLio.OBTARO.Windows.RadGridExtensions
{
    public class FilterSetting
    {
        public string ColumnUniqueName { get; set; }
        /// <summary>
        /// Stays null when this condition was inactive at save time.
        /// </summary>
        public FilterDescriptorProxy Filter1 { get; set; }

        public FilterCompositionLogicalOperator FieldFilterLogicalOperator { get; set; }

        public FilterDescriptorProxy Filter2 { get; set; }

        public List<object> SelectedDistinctValues = new List<object>();
    }   
}
