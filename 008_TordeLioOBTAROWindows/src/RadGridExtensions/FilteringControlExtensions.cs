/*
 * Filtering popup content for a grid column that closes its enclosing Popup once a filter is
 * applied or cleared. Each override runs the base behavior first, then searches up the tree for a
 * Popup ancestor. If no Popup hosts the control, nothing is closed.
 */
using System.Windows.Controls.Primitives;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;

namespace TordeLio.OBTARO.Windows.RadGridExtensions
{
    public class FilteringControlExtensions : FilteringControl
    {
        public FilteringControlExtensions(GridViewColumn column)
            : base(column)
        {
        }

        protected override void OnApplyFilter()
        {
            base.OnApplyFilter();
            var popup = this.ParentOfType<Popup>();
            if (popup != null)
            {
               popup.IsOpen=false;
            }
        }

        protected override void OnClearFilter()
        {
            base.OnClearFilter();
            var popup = this.ParentOfType<Popup>();
            if (popup != null)
            {
               popup.IsOpen=false;
            }
        }
    }
}
