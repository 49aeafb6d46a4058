using System.Windows.Controls;
using TordeLio.OBTARO.Infrastructure;
using TordeLio.OBTAROModule.Analytics.ViewModels;

namespace TordeLio.OBTAROModule.Analytics.Views
{
    /// <summary>
    /// The analytics reports. The rows shown are those of the entity picked from the report's
    /// entity list, whose key is the report's second column (as the view model builds the list).
    /// </summary>
    public partial class AnalyticsView : UserControl, IView
    {
        public AnalyticsView(IAnalyticsViewViewModel vm)
        {
            InitializeComponent();
            ViewModel = vm;
            // The view model toggles RefreshView once a run has set its results, entities and entity.
            var analytics = (AnalyticsViewViewModel)vm;
            analytics.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == "RefreshView")
                    ShowRowsOf(analytics.SelectedEntityForAnalysis);
            };
        }

        public IViewModel ViewModel
        {
            get { return (IViewModel)DataContext; }
            set { DataContext = value; }
        }

        private void EntityCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (EntityCombo.SelectedValue != null)
                ShowRowsOf(EntityCombo.SelectedValue);
        }

        private void ShowRowsOf(object entityID)
        {
            var results = ((AnalyticsViewViewModel)DataContext).ReportResults;
            if (results != null)
                results.RowFilter = string.Format("[{0}] = {1}", results.Table.Columns[1].ColumnName, entityID);
        }
    }
}
