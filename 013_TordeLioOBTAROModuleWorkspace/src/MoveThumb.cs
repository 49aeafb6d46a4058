/*
 * Lets the user drag a control on a Canvas: each drag step shifts the control in the thumb's
 * DataContext by the mouse movement.
 */
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace TordeLio.OBTAROModule.Workspace
{
    internal class MoveThumb : Thumb
    {
        public MoveThumb()
        {
            DragDelta += new DragDeltaEventHandler(this.MoveThumb_DragDelta);
        }

        private void MoveThumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            Control designerItem = DataContext as Control;

            if (designerItem != null)
            {
                // The item needs Canvas.Left and Top already set, because an unset value is NaN
                // and stays NaN.
                double left = Canvas.GetLeft(designerItem);
                double top = Canvas.GetTop(designerItem);

                Canvas.SetLeft(designerItem, left + e.HorizontalChange);
                Canvas.SetTop(designerItem, top + e.VerticalChange);
            }
        }
    }
}
