/*
 * Holds one saved field-filter condition: its operator, comparison value and case sensitivity.
 */
using Telerik.Windows.Data;

namespace TordeLio.OBTARO.Windows.RadGridExtensions
{
    public class FilterDescriptorProxy
    {
        public FilterOperator Operator { get; set; }

        public object Value { get; set; }

        public bool IsCaseSensitive { get; set; }    
    }
}
