using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace TordeLio.OBTARO.Infrastructure
{
    /// <summary>
    /// Finds elements up and down the visual tree (the logical tree where an element has no visual
    /// parent or children yet), by type and optionally by x:Name or Tag. A search down does not
    /// enter a Popup: its content is not in the visual tree of the element around it.
    /// </summary>
    public static class VisualTreeHelpers
    {
        /// <summary>
        /// The nearest ancestor of type T (with the given name, when one is given).
        /// </summary>
        public static T FindAncestor<T>(this DependencyObject child, string name = null) where T : DependencyObject
        {
            DependencyObject current = GetParent(child);
            while (current != null)
            {
                if (current is T && (name == null || NameOf(current) == name))
                    return (T)current;
                current = GetParent(current);
            }
            return null;
        }

        /// <summary>
        /// Like FindAncestor, but it also climbs out of a popup: the content of a Popup leads to the
        /// Popup itself and then on to the element the popup is declared in.
        /// </summary>
        public static T FindAncestor_Popup<T>(this DependencyObject child) where T : DependencyObject
        {
            DependencyObject current = child;
            while (current != null)
            {
                DependencyObject parent = null;
                var element = current as FrameworkElement;
                if (element != null && element.Parent is Popup)
                    parent = element.Parent;
                if (parent == null)
                    parent = GetParent(current);
                if (parent == null && element != null)
                    parent = element.Parent ?? element.TemplatedParent;
                if (parent is T)
                    return (T)parent;
                current = parent;
            }
            return null;
        }

        /// <summary>
        /// The first descendant of type T (with the given name, when one is given), depth first.
        /// </summary>
        public static T FindChild<T>(this DependencyObject parent, string childName = null) where T : DependencyObject
        {
            if (parent == null)
                return null;
            foreach (DependencyObject child in GetChildren(parent))
            {
                if (child is T && (childName == null || NameOf(child) == childName))
                    return (T)child;
                T found = FindChild<T>(child, childName);
                if (found != null)
                    return found;
            }
            return null;
        }

        /// <summary>
        /// The first descendant of type T whose Tag is <paramref name="tag"/> (the attribute name the
        /// input controls carry).
        /// </summary>
        public static T FindChildByTag<T>(this DependencyObject parent, string tag) where T : DependencyObject
        {
            if (parent == null)
                return null;
            foreach (DependencyObject child in GetChildren(parent))
            {
                var element = child as FrameworkElement;
                if (child is T && element != null && element.Tag != null && element.Tag.ToString() == tag)
                    return (T)child;
                T found = FindChildByTag<T>(child, tag);
                if (found != null)
                    return found;
            }
            return null;
        }

        /// <summary>
        /// Every descendant of type T (with the given name, when one is given), depth first.
        /// </summary>
        public static IEnumerable<T> FindVisualChildren<T>(this DependencyObject parent, string childName = null) where T : DependencyObject
        {
            if (parent == null)
                yield break;
            foreach (DependencyObject child in GetChildren(parent))
            {
                if (child is T && (childName == null || NameOf(child) == childName))
                    yield return (T)child;
                foreach (T descendant in FindVisualChildren<T>(child, childName))
                    yield return descendant;
            }
        }

        private static string NameOf(DependencyObject element)
        {
            var fe = element as FrameworkElement;
            if (fe != null)
                return fe.Name;
            var fce = element as FrameworkContentElement;
            return fce != null ? fce.Name : null;
        }

        private static DependencyObject GetParent(DependencyObject element)
        {
            if (element == null)
                return null;
            DependencyObject parent = null;
            if (element is Visual || element is Visual3D)
                parent = VisualTreeHelper.GetParent(element);
            return parent ?? LogicalTreeHelper.GetParent(element);
        }

        private static IEnumerable<DependencyObject> GetChildren(DependencyObject parent)
        {
            if (parent is Popup)
                yield break;
            int count = parent is Visual || parent is Visual3D ? VisualTreeHelper.GetChildrenCount(parent) : 0;
            if (count > 0)
            {
                for (int i = 0; i < count; i++)
                    yield return VisualTreeHelper.GetChild(parent, i);
                yield break;
            }
            foreach (object child in LogicalTreeHelper.GetChildren(parent))
            {
                if (child is DependencyObject)
                    yield return (DependencyObject)child;
            }
        }
    }
}
