// Stand-in for Telerik UI for WPF (Telerik.Windows.Data): filter operators, filter descriptor
// collection, QueryableCollectionView and the Where(FilterDescriptors) extension the OBTARO code uses.
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Data;

namespace Telerik.Windows.Data
{
    public enum FilterOperator
    {
        IsLessThan,
        IsLessThanOrEqualTo,
        IsEqualTo,
        IsNotEqualTo,
        IsGreaterThanOrEqualTo,
        IsGreaterThan,
        StartsWith,
        EndsWith,
        Contains,
        DoesNotContain,
        IsNull,
        IsNotNull
    }

    public enum FilterCompositionLogicalOperator
    {
        And,
        Or
    }

    /// <summary>
    /// A filter: decides whether one data item passes.
    /// </summary>
    public interface IFilterDescriptor
    {
        bool SatisfiesFilter(object item);
    }

    /// <summary>
    /// The filters of a grid or a collection view. Changed fires after every change, except while
    /// notifications are suspended; ResumeNotifications then fires it once.
    /// </summary>
    public class FilterDescriptorCollection : Collection<IFilterDescriptor>
    {
        private int _suspendCount;
        private bool _pending;

        public event EventHandler Changed;

        public void SuspendNotifications()
        {
            _suspendCount++;
        }

        public void ResumeNotifications()
        {
            if (_suspendCount > 0)
                _suspendCount--;
            if (_suspendCount == 0 && _pending)
                NotifyChanged();
        }

        public bool SatisfiesAll(object item)
        {
            return this.All(f => f.SatisfiesFilter(item));
        }

        public void NotifyChanged()
        {
            if (_suspendCount > 0)
            {
                _pending = true;
                return;
            }
            _pending = false;
            var handler = Changed;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }

        protected override void InsertItem(int index, IFilterDescriptor item)
        {
            base.InsertItem(index, item);
            NotifyChanged();
        }

        protected override void RemoveItem(int index)
        {
            base.RemoveItem(index);
            NotifyChanged();
        }

        protected override void SetItem(int index, IFilterDescriptor item)
        {
            base.SetItem(index, item);
            NotifyChanged();
        }

        protected override void ClearItems()
        {
            base.ClearItems();
            NotifyChanged();
        }
    }

    /// <summary>
    /// A collection view over a source whose FilterDescriptors filter the items it shows.
    /// </summary>
    public class QueryableCollectionView : ListCollectionView
    {
        private readonly FilterDescriptorCollection _filterDescriptors = new FilterDescriptorCollection();

        public QueryableCollectionView(IEnumerable sourceCollection)
            : base(sourceCollection as IList ?? (sourceCollection ?? new object[0]).Cast<object>().ToList())
        {
            _filterDescriptors.Changed += (s, e) =>
            {
                Filter = _filterDescriptors.Count == 0 ? (Predicate<object>)null : _filterDescriptors.SatisfiesAll;
            };
        }

        public FilterDescriptorCollection FilterDescriptors
        {
            get { return _filterDescriptors; }
        }
    }

    public static class QueryableExtensions
    {
        /// <summary>
        /// The items of <paramref name="source"/> that pass every filter.
        /// </summary>
        public static IQueryable Where(this IQueryable source, FilterDescriptorCollection filterDescriptors)
        {
            return source.Cast<object>().AsEnumerable().Where(filterDescriptors.SatisfiesAll).AsQueryable();
        }
    }
}
