// Stand-in for Telerik UI for WPF: RadGridView (Telerik.Windows.Controls) and its base
// GridViewDataControl, column collection, cells and event arguments (Telerik.Windows.Controls.GridView),
// with the members the OBTARO code and XAML use. The grid is a WPF ListView with a GridView: it
// generates a column per data member (or per dictionary key) unless AutoGenerateColumns is false,
// lets the user reorder columns, filters rows through its FilterDescriptors (a column header click
// opens the column's FilteringControl), and reports the clicked cell as CurrentCell.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Telerik.Windows.Controls.GridView;
using Telerik.Windows.Data;

namespace Telerik.Windows.Controls
{
    /// <summary>
    /// Imitates RadGridView with a WPF ListView whose GridView holds the visible columns.
    /// GridViewColumnCollection mirrors added, removed and hidden columns into that view, and the
    /// user's column drags there become ColumnReordering, ColumnDisplayIndexChanged and
    /// ColumnReordered. Filters come from the shown QueryableCollectionView or from the grid's own
    /// FilterDescriptors, and a change to them raises DataLoaded again. A left click on a row cell
    /// records CurrentCell. A header click opens the column's FilteringControl in a popup and never
    /// sorts, unlike Telerik, where a header click sorts the column.
    /// </summary>
    public class RadGridView : GridViewDataControl
    {
    }
}

namespace Telerik.Windows.Controls.GridView
{
    using Column = Telerik.Windows.Controls.GridViewColumn;

    public class RowLoadedEventArgs : EventArgs
    {
        public RowLoadedEventArgs(Control row)
        {
            Row = row;
        }

        public Control Row { get; private set; }
    }

    public class GridViewColumnEventArgs : EventArgs
    {
        public GridViewColumnEventArgs(Column column)
        {
            Column = column;
        }

        public Column Column { get; private set; }
    }

    public class ColumnReorderingEventArgs : EventArgs
    {
        public ColumnReorderingEventArgs(Column column, int newDisplayIndex)
        {
            Column = column;
            NewDisplayIndex = newDisplayIndex;
        }

        public Column Column { get; private set; }

        public int NewDisplayIndex { get; private set; }

        public bool Cancel { get; set; }

        public bool Handled { get; set; }
    }

    /// <summary>
    /// Carries no data in this stub, unlike Telerik, whose arguments list the added and removed
    /// cells.
    /// </summary>
    public class GridViewSelectedCellsChangedEventArgs : EventArgs
    {
    }

    /// <summary>
    /// The clicked cell: its DataContext is the row's item.
    /// </summary>
    public class GridViewCell : ContentControl
    {
        public Column Column { get; set; }
    }

    public class GridViewCellInfo
    {
        public GridViewCellInfo(object item, Column column)
        {
            Item = item;
            Column = column;
        }

        public object Item { get; private set; }

        public Column Column { get; private set; }
    }

    public class GridViewColumnCollection : ObservableCollection<Column>
    {
        private readonly GridViewDataControl _owner;

        internal GridViewColumnCollection(GridViewDataControl owner)
        {
            _owner = owner;
        }

        /// <summary>
        /// The column with this UniqueName, or null.
        /// </summary>
        public Column this[string uniqueName]
        {
            get { return this.FirstOrDefault(c => c.UniqueName == uniqueName); }
        }

        protected override void InsertItem(int index, Column item)
        {
            base.InsertItem(index, item);
            item.Owner = _owner;
            _owner.ShowColumn(item);
        }

        protected override void RemoveItem(int index)
        {
            Column item = this[index];
            base.RemoveItem(index);
            _owner.HideColumn(item);
            item.Owner = null;
        }

        protected override void ClearItems()
        {
            foreach (var item in this.ToList())
            {
                _owner.HideColumn(item);
                item.Owner = null;
            }
            base.ClearItems();
        }

        protected override void SetItem(int index, Column item)
        {
            RemoveItem(index);
            InsertItem(index, item);
        }
    }

    public class GridViewDataControl : ListView
    {
        private readonly System.Windows.Controls.GridView _view = new System.Windows.Controls.GridView { AllowsColumnReorder = true };
        private readonly GridViewColumnCollection _columns;
        private readonly FilterDescriptorCollection _ownFilterDescriptors = new FilterDescriptorCollection();
        private FilterDescriptorCollection _hookedFilterDescriptors;
        private readonly Popup _filterPopup = new Popup { StaysOpen = false, Placement = PlacementMode.Bottom };
        private bool _movingProgrammatically;
        private Column _reorderingColumn;
        private int _reorderingOldIndex;

        public GridViewDataControl()
        {
            _columns = new GridViewColumnCollection(this);
            View = _view;
            AutoGenerateColumns = true;
            _view.Columns.CollectionChanged += OnViewColumnsChanged;
            AddHandler(ButtonBase.ClickEvent, new RoutedEventHandler(OnColumnHeaderClick));
            PreviewMouseLeftButtonDown += OnPreviewMouseLeftButtonDown;
            HookFilterDescriptors();
        }

        public event EventHandler DataLoaded;

        public event EventHandler<RowLoadedEventArgs> RowLoaded;

        public event EventHandler<GridViewColumnEventArgs> ColumnDisplayIndexChanged;

        public event EventHandler<ColumnReorderingEventArgs> ColumnReordering;

        public event EventHandler<GridViewColumnEventArgs> ColumnReordered;

        public event EventHandler<GridViewSelectedCellsChangedEventArgs> SelectedCellsChanged;

        public bool AutoGenerateColumns { get; set; }

        public GridViewColumnCollection Columns
        {
            get { return _columns; }
        }

        /// <summary>
        /// The grid's filters: those of the QueryableCollectionView it shows, else its own.
        /// </summary>
        public FilterDescriptorCollection FilterDescriptors
        {
            get
            {
                var view = ItemsSource as QueryableCollectionView;
                return view != null ? view.FilterDescriptors : _ownFilterDescriptors;
            }
        }

        public GridViewCell CurrentCell { get; private set; }

        public Column CurrentColumn { get; private set; }

        /// <summary>
        /// Gives one cell per selected row, each paired with CurrentColumn, so several columns of
        /// one row are never reported. In Telerik this lists the cells the user actually selected.
        /// </summary>
        public IList<GridViewCellInfo> SelectedCells
        {
            get { return SelectedItems.Cast<object>().Select(i => new GridViewCellInfo(i, CurrentColumn)).ToList(); }
        }

        #region Data

        protected override void OnItemsSourceChanged(IEnumerable oldValue, IEnumerable newValue)
        {
            base.OnItemsSourceChanged(oldValue, newValue);
            if (AutoGenerateColumns)
                GenerateColumns(newValue);
            HookFilterDescriptors();
            ApplyOwnFilter();
            RaiseDataLoaded();
        }

        private void GenerateColumns(IEnumerable source)
        {
            foreach (var generated in _columns.Where(c => c.IsAutoGenerated).ToList())
                _columns.Remove(generated);
            if (source == null)
                return;
            object first = source.Cast<object>().FirstOrDefault();
            if (first == null)
                return;
            var dictionary = first as IDictionary<string, object>;
            if (dictionary != null)
            {
                foreach (string key in dictionary.Keys)
                {
                    _columns.Add(new GridViewDataColumn
                    {
                        IsAutoGenerated = true,
                        UniqueName = key,
                        Header = key,
                        DataMemberBinding = new Binding { Converter = DictionaryValueConverter.Instance, ConverterParameter = key }
                    });
                }
                return;
            }
            foreach (PropertyDescriptor property in TypeDescriptor.GetProperties(first))
            {
                if (property.IsBrowsable)
                    _columns.Add(new GridViewDataColumn { IsAutoGenerated = true, Header = property.Name, DataMemberBinding = new Binding(property.Name) });
            }
        }

        private void HookFilterDescriptors()
        {
            var current = FilterDescriptors;
            if (ReferenceEquals(current, _hookedFilterDescriptors))
                return;
            if (_hookedFilterDescriptors != null)
                _hookedFilterDescriptors.Changed -= OnFilterDescriptorsChanged;
            _hookedFilterDescriptors = current;
            current.Changed += OnFilterDescriptorsChanged;
        }

        private void OnFilterDescriptorsChanged(object sender, EventArgs e)
        {
            ApplyOwnFilter();
            RaiseDataLoaded();
        }

        private void ApplyOwnFilter()
        {
            if (ItemsSource is QueryableCollectionView || !Items.CanFilter)
                return;
            Items.Filter = _ownFilterDescriptors.Count == 0 ? (Predicate<object>)null : _ownFilterDescriptors.SatisfiesAll;
        }

        private void RaiseDataLoaded()
        {
            Dispatcher.BeginInvoke(DispatcherPriority.Loaded, new Action(() =>
            {
                var handler = DataLoaded;
                if (handler != null)
                    handler(this, EventArgs.Empty);
            }));
        }

        internal void OnColumnFilterChanged(Column column, ColumnFilterDescriptor descriptor)
        {
            var filters = FilterDescriptors;
            bool listed = descriptor != null && filters.Contains(descriptor);
            if (descriptor != null && descriptor.IsActive && !listed)
                filters.Add(descriptor);
            else if (listed && !descriptor.IsActive)
                filters.Remove(descriptor);
            else if (listed)
                filters.NotifyChanged();
        }

        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            base.PrepareContainerForItemOverride(element, item);
            var handler = RowLoaded;
            if (handler != null && element is Control)
                handler(this, new RowLoadedEventArgs((Control)element));
        }

        #endregion

        #region Columns

        internal void ShowColumn(Column column)
        {
            if (!column.IsVisible || _view.Columns.Contains(column))
                return;
            int position = _columns.Where(c => c.IsVisible).TakeWhile(c => !ReferenceEquals(c, column)).Count(c => _view.Columns.Contains(c));
            _movingProgrammatically = true;
            try { _view.Columns.Insert(Math.Min(position, _view.Columns.Count), column); }
            finally { _movingProgrammatically = false; }
        }

        internal void HideColumn(Column column)
        {
            _movingProgrammatically = true;
            try { _view.Columns.Remove(column); }
            finally { _movingProgrammatically = false; }
        }

        internal void OnColumnVisibilityChanged(Column column)
        {
            if (column.IsVisible)
                ShowColumn(column);
            else
                HideColumn(column);
        }

        internal int GetDisplayIndex(Column column)
        {
            if (ReferenceEquals(column, _reorderingColumn))
                return _reorderingOldIndex;
            int index = _view.Columns.IndexOf(column);
            return index >= 0 ? index : _columns.IndexOf(column);
        }

        internal void SetDisplayIndex(Column column, int displayIndex)
        {
            int oldIndex = _view.Columns.IndexOf(column);
            if (oldIndex < 0 || _view.Columns.Count == 0)
                return;
            int newIndex = Math.Max(0, Math.Min(displayIndex, _view.Columns.Count - 1));
            if (newIndex == oldIndex)
                return;
            _movingProgrammatically = true;
            try { _view.Columns.Move(oldIndex, newIndex); }
            finally { _movingProgrammatically = false; }
            RaiseDisplayIndexChanged(oldIndex, newIndex);
        }

        private void OnViewColumnsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (_movingProgrammatically || e.Action != NotifyCollectionChangedAction.Move)
                return;
            // The user dragged a column header: ask first, put it back when cancelled.
            var column = e.OldItems[0] as Column;
            if (column == null)
                return;
            int oldIndex = e.OldStartingIndex, newIndex = e.NewStartingIndex;
            var args = new ColumnReorderingEventArgs(column, newIndex);
            _reorderingColumn = column;
            _reorderingOldIndex = oldIndex;
            try
            {
                var reordering = ColumnReordering;
                if (reordering != null)
                    reordering(this, args);
            }
            finally
            {
                _reorderingColumn = null;
            }
            if (args.Cancel)
            {
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    int current = _view.Columns.IndexOf(column);
                    if (current < 0 || current == oldIndex)
                        return;
                    _movingProgrammatically = true;
                    try { _view.Columns.Move(current, Math.Min(oldIndex, _view.Columns.Count - 1)); }
                    finally { _movingProgrammatically = false; }
                }));
                return;
            }
            Dispatcher.BeginInvoke(new Action(() =>
            {
                RaiseDisplayIndexChanged(oldIndex, newIndex);
                var reordered = ColumnReordered;
                if (reordered != null)
                    reordered(this, new GridViewColumnEventArgs(column));
            }));
        }

        private void RaiseDisplayIndexChanged(int oldIndex, int newIndex)
        {
            var handler = ColumnDisplayIndexChanged;
            if (handler == null)
                return;
            int from = Math.Min(oldIndex, newIndex), to = Math.Max(oldIndex, newIndex);
            foreach (var column in _view.Columns.Skip(from).Take(to - from + 1).OfType<Column>().ToList())
                handler(this, new GridViewColumnEventArgs(column));
        }

        private void OnColumnHeaderClick(object sender, RoutedEventArgs e)
        {
            var header = e.OriginalSource as GridViewColumnHeader;
            var column = header != null ? header.Column as Column : null;
            if (column == null)
                return;
            var filteringControl = column.FilteringControl as UIElement;
            if (filteringControl == null)
                return;
            var filtering = filteringControl as FilteringControl;
            if (filtering != null)
            {
                var queryable = ItemsSource as QueryableCollectionView;
                filtering.Prepare(queryable != null ? queryable.SourceCollection : (ItemsSource ?? Items));
                if (column.FilteringControlStyle != null && filtering.Style == null
                    && column.FilteringControlStyle.TargetType.IsAssignableFrom(filtering.GetType()))
                    filtering.Style = column.FilteringControlStyle;
            }
            _filterPopup.Child = null;
            var parent = LogicalTreeHelper.GetParent(filteringControl) as Popup;
            if (parent != null)
                parent.Child = null;
            _filterPopup.Child = filteringControl;
            _filterPopup.PlacementTarget = header;
            _filterPopup.IsOpen = true;
        }

        #endregion

        #region Current cell

        /// <summary>
        /// SelectedCellsChanged is queued for any left click on a row cell, whether or not the
        /// selection changed, whereas Telerik raises it only when the selected cells change.
        /// </summary>
        private void OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var source = e.OriginalSource as DependencyObject;
            DependencyObject child = null;
            while (source != null && !(source is GridViewRowPresenter))
            {
                child = source;
                source = source is Visual ? VisualTreeHelper.GetParent(source) : LogicalTreeHelper.GetParent(source);
            }
            var presenter = source as GridViewRowPresenter;
            if (presenter == null || child == null)
                return;
            int index = -1;
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(presenter); i++)
            {
                if (ReferenceEquals(VisualTreeHelper.GetChild(presenter, i), child))
                    index = i;
            }
            if (index < 0 || index >= _view.Columns.Count)
                return;
            var column = _view.Columns[index] as Column;
            object item = presenter.Content ?? presenter.DataContext;
            CurrentColumn = column;
            CurrentCell = new GridViewCell { Column = column, DataContext = item, Content = column != null ? column.GetValue(item) : null };
            // Raised after the click has selected the row, as a cell selection change.
            Dispatcher.BeginInvoke(DispatcherPriority.Input, new Action(() =>
            {
                var handler = SelectedCellsChanged;
                if (handler != null)
                    handler(this, new GridViewSelectedCellsChangedEventArgs());
            }));
        }

        #endregion
    }

    /// <summary>
    /// Reads a dictionary entry (the key is the converter parameter) for generated columns.
    /// </summary>
    internal class DictionaryValueConverter : IValueConverter
    {
        public static readonly DictionaryValueConverter Instance = new DictionaryValueConverter();

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var dictionary = value as IDictionary<string, object>;
            object result;
            return dictionary != null && dictionary.TryGetValue((string)parameter, out result) ? result : null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Binding.DoNothing;
        }
    }
}
