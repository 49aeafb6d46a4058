/*
 * Builds a tree of pick-list entries for an attribute of type "Tree" from two bound values: the
 * full PickList list and the AttributeInfo. Roots are the distinct PickLists entries in the
 * attribute's option set; the tree is then filled breadth-first through a queue, each node
 * fetching its children from MetaDataBL.GetChildren. The root list is returned; unset or null
 * inputs, non-Tree attributes and any exception give null.
 */
using TordeLio.OBTARO.BL.Impls;
using TordeLio.OBTARO.DataEntities;
using TordeLio.OBTARO.Model.ModelExt;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Data;

namespace TordeLio.OBTAROModule.Workspace.Converters
{
    public class TreeviewConverter : IMultiValueConverter
    {
        /// <summary>
        /// Each call makes its own MetaDataBL and one GetChildren query by the node's MetaDataID;
        /// an unsuccessful result leaves the node as a leaf with an empty list.
        /// </summary>
        private List<HierarchicalPickList> GetChildPickListsForParent(HierarchicalPickList currParent)
        {
            var children = new List<HierarchicalPickList>();
            var mbl = new MetaDataBL();
            var con = mbl.GetChildren(currParent.Parent.MetaDataID.Value);
            if (con.Success)
            {
                foreach (var item in con.Result.ToList())
                {
                    children.Add(new HierarchicalPickList { Parent = item });
                }
            }

            return children;
        }

        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // values[0] is UnsetValue while the binding is still resolving, and values[1] is null
            // before an attribute is bound.
            if ((values[0] != DependencyProperty.UnsetValue) && (values[1] != null))
            {
                try
                {
                    List<HierarchicalPickList> hierarchicalList = new List<HierarchicalPickList>();
                    var plList = (List<PickList>)values[0];
                    var attr = (AttributeInfo)values[1];
                    if (attr.AttributeTypeName.Equals("Tree", StringComparison.CurrentCultureIgnoreCase))
                    {
                        // Rows are limited to the attribute's option set, then grouped by their
                        // PickLists MetaDataID, keeping the first row per group so each root
                        // appears once. Example: rows whose PickLists ids are 7, 7 and 9 give two
                        // roots, 7 and 9.
                        foreach (var item in plList
                            .Where(x => x.MetaDataID.Equals(attr.PicklistOptionSetID))
                            .GroupBy(x => x.PickLists.MetaDataID)
                            .Select(x => x.FirstOrDefault()))
                        {
                            hierarchicalList.Add(new HierarchicalPickList()
                            {
                                Parent = item.PickLists
                            });
                        }


                        // The queue holds the same node objects as hierarchicalList, so filling
                        // Children on each dequeued node builds the tree that is returned.
                        var processingQueue = new Queue<HierarchicalPickList>(hierarchicalList);

                        // Children are queued after their parent, so the tree fills level by level
                        // until no nodes remain; a null entry at the front also stops the loop.
                        while (processingQueue.Count > 0 && processingQueue.Peek() != null)
                        {
                            var current = processingQueue.Dequeue();

                            current.Children = GetChildPickListsForParent(current);
                            current.Children.ForEach(x => processingQueue.Enqueue(x));
                        }

                        return hierarchicalList;
                    }
                }
                catch(Exception ex)
                {
                    // A failed cast or a failed child lookup yields null, so the bound control
                    // gets no items.
                    return null;
                }
            }

            return null;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
