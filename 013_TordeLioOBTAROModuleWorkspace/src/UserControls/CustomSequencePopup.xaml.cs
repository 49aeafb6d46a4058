/*
 * Lets the user reorder a route's stop criteria and save that order as each stop's UserSequence.
 * When the control becomes visible it copies the view model's Criteria, sorted by UserSequence,
 * into _critList and numbers them 1..n. Drag-and-drop or typing a position in an item's text box
 * reorders _critList and its sequence numbers together. Submit writes the list back to the view
 * model and the route's stops, persists the stops, broadcasts the change and closes the host.
 * Cancel only closes the host; hiding the control clears the working list.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using TordeLio.OBTARO.BL.Impls;
using TordeLio.OBTARO.Common.Utils;
using TordeLio.OBTARO.DataEntities;
using TordeLio.OBTARO.Infrastructure;
using TordeLio.OBTAROModule.Workspace.ViewModels;

namespace TordeLio.OBTAROModule.Workspace.UserControls
{
    /// <summary>
    /// Interaction logic for CustomSequencePopup.xaml
    /// </summary>
    public partial class CustomSequencePopup
    {
        /// <summary>
        /// Working copy bound to ItemList. Item order and UserSequence are kept in step, so the
        /// item at index i has sequence i+1. Because entries are clones where possible, edits stay
        /// local until Submit.
        /// </summary>
        private ObservableCollection<Criteria> _critList = new ObservableCollection<Criteria>();

        public CustomSequencePopup()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Moves the dragged criterion to the target's slot and shifts the items between them by
        /// one. Example with [A,B,C,D], dragging A onto C (0→2): B and C drop to 1 and 2, A gets 3,
        /// inserting at 3 gives [A,B,C,A,D], and removing index 0 leaves [B,C,A,D].
        /// </summary>
        private void listbox_Drop(object sender, DragEventArgs e)
        {
            var droppedData = e.Data.GetData(typeof(Criteria)) as Criteria;
            var target = ((ListBoxItem)(sender)).DataContext as Criteria;

            var droppedIndex = ItemList.Items.IndexOf(droppedData);
            var targetIndex = ItemList.Items.IndexOf(target);

            // Moving down: insert after the target first, then remove the original, whose index is
            // unaffected by the insert.
            if (droppedIndex < targetIndex)
            {
                for (int i = droppedIndex + 1; i <= targetIndex; i++)
                {
                    _critList.ElementAt(i).UserSequence = _critList.ElementAt(i).UserSequence - 1;
                }
                _critList.ElementAt(droppedIndex).UserSequence = targetIndex + 1;
                _critList.Insert((targetIndex + 1), droppedData);
                _critList.RemoveAt(droppedIndex);
            }
            else
            {
                // Moving up: the insert at targetIndex pushes the original one slot right, so it
                // is removed at droppedIndex+1. Example: D onto B (3→1) gives [A,D,B,C], with
                // sequences B=3, C=4, D=2. Dropping an item on itself leaves the list unchanged.
                int removeIndex = droppedIndex + 1;

                for (int i = targetIndex; i < droppedIndex; i++)
                {
                    _critList.ElementAt(i).UserSequence = _critList.ElementAt(i).UserSequence + 1;
                }
                _critList.ElementAt(droppedIndex).UserSequence = targetIndex + 1;

                if (_critList.Count + 1 > removeIndex)
                {
                    _critList.Insert(targetIndex, droppedData);
                    _critList.RemoveAt(removeIndex);
                }

            }
        }

        private void listboxItem_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (sender is ListBoxItem)
            {
                ListBoxItem draggedItem = sender as ListBoxItem;
                // DoDragDrop blocks until the drop or cancel finishes, so the item is selected
                // only after the move.
                DragDrop.DoDragDrop(draggedItem, draggedItem.DataContext, DragDropEffects.Move);
                draggedItem.IsSelected = true;
            }
        }

        private void Submit_Click(object sender, RoutedEventArgs e)
        {
            WorkspaceViewViewModel wsvvm = DataContext as WorkspaceViewViewModel;
            // Without a route there is no sequence to store.
            if (wsvvm.SelectedRoute == null)
                return;
            wsvvm.Criteria.Clear();
            IEnumerable<Stop> stopsObj = wsvvm.Stops.Where(x => x.RouteID.Value.Equals(wsvvm.SelectedRoute.RouteID.Value));
            foreach (var item in _critList)
            {
                var cloneable = item as ICloneable;
                if (cloneable != null)
                {
                    wsvvm.Criteria.Add((Criteria)cloneable.Clone());
                }
                else
                {
                    wsvvm.Criteria.Add(item);
                }
                // Matches the stop by StopID against the criterion's ID. First throws if the
                // selected route has no such stop. stopsObj is a deferred query over the shared
                // Stop objects, so these assignments reach the collection saved below.
                stopsObj.Where(x => x.StopID.Value.Equals((long)item.ID)).First().UserSequence = item.UserSequence;
            }

            StopBL stopBL = new StopBL();
            stopBL.UpdatePartial(stopsObj, false);
            // Lets other listeners refresh the order of this route's stops, keyed by route ID.
            Messenger.Default.Send(wsvvm.SelectedRoute.RouteID.Value, "CustomStopSequenceChanged");
            wsvvm.SelectedStopSequence = "UserSequence";
            // The control can be hosted in a Popup or directly in a Window; it closes whichever
            // holds it.
            Popup popup = VisualTreeHelpers.FindAncestor_Popup<Popup>(this);
            if (popup != null)
            {
                popup.IsOpen = false;
            }
            else
            {
                ((Window)this.Parent).Close();
            }
        }

        private void IntegerValidationTextBox(object sender, TextCompositionEventArgs e)
        {
            // Rejects any typed text that contains a non-digit character, so the position box only
            // accepts digits.
            Regex regex = new Regex("[^0-9]+");
            if (!string.IsNullOrWhiteSpace(e.Text))
            {
                e.Handled = regex.IsMatch(e.Text);
            }

        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            Popup popup = VisualTreeHelpers.FindAncestor_Popup<Popup>(this);
            if (popup != null)
            {
                popup.IsOpen = false;
            }
            else
            {
                ((Window)this.Parent).Close();
            }
        }

        private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // On show, builds the working list from the view model. On hide, it empties it, so
            // stale items never carry over to the next opening.
            if ((bool)e.NewValue && DataContext != null)
            {
                foreach (var item in (DataContext as WorkspaceViewViewModel).Criteria.OrderBy(x => x.UserSequence))
                {
                    var cloneable = item as ICloneable;
                    if (cloneable != null)
                    {
                        _critList.Add((Criteria)cloneable.Clone());
                    }
                    else
                    {
                        _critList.Add(item);
                    }
                }
                // Renumbers 1..n so any gaps or duplicates in the stored sequences become a dense
                // order.
                int i = 1;
                foreach (var cri in _critList)
                {
                    cri.UserSequence = i++;
                }
                ItemList.ItemsSource = _critList;
            }
            else
            {
                _critList.Clear();
            }
        }

        private void ItemList_DragOver(object sender, DragEventArgs e)
        {
            ListBox droppedListBox = sender as ListBox;

            ScrollViewer sv = VisualTreeHelpers.FindChild<ScrollViewer>(ItemList);

            // Auto-scrolls by 3 pixels on each DragOver event while the pointer is within 10
            // pixels of the list's top or bottom edge.
            double tolerance = 10;

            double verticalPos = e.GetPosition(droppedListBox).Y;

            double offset = 3;

            if (verticalPos < tolerance) // Top of visible list?
            {
                //Scroll up 
                sv.ScrollToVerticalOffset(sv.VerticalOffset - offset);
            }
            else if (verticalPos > droppedListBox.ActualHeight - tolerance) //Bottom of visible list?
            {
                //Scroll down 
                sv.ScrollToVerticalOffset(sv.VerticalOffset + offset);
            }
        }

        /// <summary>
        /// Moves the item to the 1-based position typed in its box. Empty or non-numeric text makes
        /// Convert throw, and the exception is only logged.
        /// </summary>
        private void indexTxtBox_LostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                if (sender is TextBox)
                {
                    TextBox sendertxtbx = sender as TextBox;
                    int index = Convert.ToInt32(sendertxtbx.Text);
                    ListBox droppedListBox = VisualTreeHelpers.FindAncestor<ListBox>(sendertxtbx);

                    Criteria senderTxtBxData = (Criteria)VisualTreeHelpers.FindAncestor<ListBoxItem>(sendertxtbx).DataContext;
                    int senderTxtBxDataIndex = droppedListBox.Items.IndexOf(senderTxtBxData);

                    // Out-of-range positions restore the item's sequence to its current slot and
                    // flag the box in red.
                    if (index > droppedListBox.Items.Count || index < 1)
                    {
                        _critList.ElementAt(senderTxtBxDataIndex).UserSequence = senderTxtBxDataIndex + 1;
                        sendertxtbx.BorderBrush = Brushes.Red;
                        sendertxtbx.ToolTip = "Invalid index entered";
                        return;
                    }

                    // Moving down: the loop also decrements the item itself, but that value is
                    // overwritten next. Example: A at 0 with 3 typed gives [B,C,A,D], with
                    // sequences 1, 2, 3.
                    if (senderTxtBxDataIndex < index)
                    {
                        for (int i = senderTxtBxDataIndex; i < index; i++)
                        {
                            _critList.ElementAt(i).UserSequence = _critList.ElementAt(i).UserSequence - 1;
                        }
                        _critList.ElementAt(senderTxtBxDataIndex).UserSequence = index;
                        _critList.Insert(index, senderTxtBxData);
                        _critList.RemoveAt(senderTxtBxDataIndex);
                    }
                    else if (senderTxtBxDataIndex >= index)
                    {
                        // Moving up: removing first keeps the indices of the items that shift
                        // simple. Example: D at 3 with 2 typed removes D, bumps B to 3 and C to 4,
                        // then inserts D at 1 to give [A,D,B,C].
                        _critList.RemoveAt(senderTxtBxDataIndex);
                        for (int i = index - 1; i < senderTxtBxDataIndex; i++)
                        {
                            _critList.ElementAt(i).UserSequence = _critList.ElementAt(i).UserSequence + 1;
                        }
                        senderTxtBxData.UserSequence = index;
                        _critList.Insert(index - 1, senderTxtBxData);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Log(ex.ToString(), EventLogEntryType.Information);
            }

        }
    }
}
