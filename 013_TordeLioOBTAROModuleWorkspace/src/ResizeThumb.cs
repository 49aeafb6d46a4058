/*
 * Resizes the Canvas item in its DataContext while dragged. The thumb's own VerticalAlignment and
 * HorizontalAlignment choose which edge it moves, and Center or Stretch leaves that axis alone.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace TordeLio.OBTAROModule.Workspace
{
    public class ResizeThumb : Thumb
    {
        public ResizeThumb()
        {
            DragDelta += new DragDeltaEventHandler(this.ResizeThumb_DragDelta);
        }

        private void ResizeThumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            Control designerItem = DataContext as Control;

            if (designerItem != null)
            {
                double deltaVertical, deltaHorizontal;

                switch (VerticalAlignment)
                {
                    case VerticalAlignment.Bottom:
                        // The shrink amount is capped so the height never drops below MinHeight.
                        // With ActualHeight 100 and MinHeight 40, dragging up 70 gives min(70, 60)
                        // = 60, so the height becomes 40. Dragging down 10 gives -10, so the
                        // height becomes 110.
                        deltaVertical = Math.Min(-e.VerticalChange, designerItem.ActualHeight - designerItem.MinHeight);
                        designerItem.Height = designerItem.Height - deltaVertical;
                        break;
                    case VerticalAlignment.Top:
                        deltaVertical = Math.Min(e.VerticalChange, designerItem.ActualHeight - designerItem.MinHeight);
                        // Moving Top by the same amount the height shrinks keeps the bottom edge
                        // in place.
                        Canvas.SetTop(designerItem, Canvas.GetTop(designerItem) + deltaVertical);
                        designerItem.Height = designerItem.Height - deltaVertical;
                        break;
                    default:
                        break;
                }

                switch (HorizontalAlignment)
                {
                    case HorizontalAlignment.Left:
                        deltaHorizontal = Math.Min(e.HorizontalChange, designerItem.ActualWidth - designerItem.MinWidth);
                        // Shifting Left by the width change keeps the right edge fixed.
                        Canvas.SetLeft(designerItem, Canvas.GetLeft(designerItem) + deltaHorizontal);
                        designerItem.Width = designerItem.Width - deltaHorizontal;
                        break;
                    case HorizontalAlignment.Right:
                        deltaHorizontal = Math.Min(-e.HorizontalChange, designerItem.ActualWidth - designerItem.MinWidth);
                        designerItem.Width = designerItem.Width - deltaHorizontal;
                        break;
                    default:
                        break;
                }
            }

            // Marks the drag as handled so it goes no further.
            e.Handled = true;
        }
    }
}
