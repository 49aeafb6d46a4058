/*
 * Backs the error list view, whose RadGridView shows ErrorReading rows from the shell view model's
 * shared data. Column filters persist across openings: on load they are rebuilt from the JSON in
 * FilterSettings, and on unload they are serialized and saved only when the text changed. After
 * each data load the filtered rows are copied to FilteredErrorRecords, and the exception commands
 * learn whether a filter narrows the list. A "ClearFilters" message or an empty saved setting
 * clears every column filter.
 */
using Newtonsoft.Json;
using TordeLio.OBTARO.DataEntities;
using TordeLio.OBTARO.Infrastructure;
using TordeLio.OBTARO.Windows.RadGridExtensions;
using TordeLio.OBTARO.Windows.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Telerik.Windows.Controls;
using Telerik.Windows.Data;

namespace TordeLio.OBTARO.Windows.Views
{
    /// <summary>
    /// Interaction logic for ErrorItems.xaml
    /// </summary>
    public partial class ErrorItems : UserControl
    {
        public ErrorItems()
        {            
            InitializeComponent();                

            // Each column gets its custom filtering control in the constructor, before the Loaded
            // handler restores saved filters.
            foreach (var column in ErrorGrid.Columns)
            {
                column.FilteringControl = new FilteringControlExtensions(column);
            }

            // The message payload is ignored; any "ClearFilters" message resets the grid.
            Messenger.Default.Register<string>(this, (a) =>
            {
                ClearFilters();
            }, "ClearFilters");
        }

        private void Close()
        {
            System.Windows.Window.GetWindow(this).Close();
        }

        private void ActControlClose_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Window.GetWindow(this).Close();
        }

        private void UC_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
            {
                System.Windows.Window.GetWindow(this).DragMove();
            }
        }

        private void ErrorFix_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            ShellViewModel svm = this.DataContext as ShellViewModel;
            if (svm != null && svm.obtaroDataGlobal != null)
            {
                // The sender must be a TextBlock whose DataContext is the row's ErrorReading; any
                // other sender throws.
                ErrorReading er = (sender as System.Windows.Controls.TextBlock).DataContext as ErrorReading;
                svm.obtaroDataGlobal.CurrentError = er;
                // The current error is stored and the window closed before NavigateToError is
                // sent, so a receiver finds CurrentError already set.
                System.Windows.Window.GetWindow(this).Close();
                Messenger.Default.Send<ErrorReading>(er, "NavigateToError");
            }
        }

        private void ErrorGrid_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            // A failure while restoring filters is swallowed, and the grid keeps whatever filters
            // it has.
            try
            {
                RadGridView grid = sender as RadGridView;
                ShellViewModel svm = this.DataContext as ShellViewModel;

                svm.DeriveOBTARODataInstance();

                if (svm != null && svm.obtaroDataGlobal != null)
                {
                    // Saved filters are a JSON array of FilterSetting. An empty or blank string
                    // means nothing was saved, so the grid is cleared.
                    if (!string.IsNullOrWhiteSpace(svm.obtaroDataGlobal.FilterSettings))
                    {
                        IEnumerable<FilterSetting> setting = JsonConvert.DeserializeObject<IEnumerable<FilterSetting>>(svm.obtaroDataGlobal.FilterSettings);
                        FilterSettingsManager.LoadColumnFilters(grid, setting);
                    }
                    else
                    {
                        ClearFilters();
                    }
                }
            }
            catch (Exception ex)
            {
            }
        }

        private void ClearFilters()
        {
            // Suspending notifications makes clearing all columns one filter change instead of one
            // per column.
            ErrorGrid.FilterDescriptors.SuspendNotifications();
            foreach (var column in ErrorGrid.Columns)
            {
                column.ClearFilters();
            }
            ErrorGrid.FilterDescriptors.ResumeNotifications();
        }

        private void ErrorGrid_Unloaded(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                ShellViewModel svm = this.DataContext as ShellViewModel;
                if (svm != null && svm.obtaroDataGlobal != null)
                {
                    // The snapshot is taken from the grid that is being unloaded.
                    string settings = JsonConvert.SerializeObject(
                        FilterSettingsManager.SaveColumnFilters(sender as RadGridView));

                    // The comparison ignores case. Unchanged settings skip SaveFilterSettings,
                    // while a null stored value never equals the snapshot and is always saved.
                    if (!settings.Equals(svm.obtaroDataGlobal.FilterSettings, StringComparison.CurrentCultureIgnoreCase))
                    {
                        svm.obtaroDataGlobal.FilterSettings = settings;
                        svm.SaveFilterSettings();
                    }
                }
            }
            catch (Exception ex)
            {

            }
        }

        private void ErrorGrid_DataLoaded(object sender, EventArgs e)
        {
            ShellViewModel svm = this.DataContext as ShellViewModel;
            if (svm != null)
            {
                if (svm.obtaroDataGlobal != null)
                {
                    // Applies the grid's own filter descriptors as a query over the full source
                    // collection, which gives the rows the grid currently shows.
                    var filteredErrors = (ErrorGrid.ItemsSource as Telerik.Windows.Data.QueryableCollectionView).SourceCollection.AsQueryable().Where((ErrorGrid.ItemsSource as Telerik.Windows.Data.QueryableCollectionView).FilterDescriptors);
                    svm.obtaroDataGlobal.FilteredErrorRecords = filteredErrors.Cast<ErrorReading>().ToList<ErrorReading>();
                }

                // Differing counts mean a filter hides some rows: 40 errors with 12 shown passes
                // true. Equal counts, including the case with no filter, pass false.
                if (svm.obtaroDataGlobal.ErrorRecords.Count != svm.obtaroDataGlobal.FilteredErrorRecords.Count)
                {
                    svm.RaiseCanExecuteChangedForExceptions(true);
                    return;
                }

                svm.RaiseCanExecuteChangedForExceptions(false);
            }
        }
    }
}
