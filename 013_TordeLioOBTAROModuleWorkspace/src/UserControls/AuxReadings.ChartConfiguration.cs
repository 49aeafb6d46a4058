/*
 * Adds a ChartConfiguration dependency property, null by default, to the AuxReadings control,
 * along with two numeric fields.
 */
#region All using statements
using System.Windows;
using System.Windows.Controls;
using TordeLio.OBTARO.BL;
using TordeLio.OBTARO.Common;
using TordeLio.OBTARO.DataEntities;
using TordeLio.OBTARO.Infrastructure;
using TordeLio.OBTARO.Model;
using TordeLio.OBTAROModule.Workspace.UserControls;
using TordeLio.OBTARO.Common.Responses;
#endregion

namespace TordeLio.OBTAROModule.Workspace.UserControls
{
    /// <summary>
    /// Interaction logic for AuxReadings.xaml
    /// </summary>
    public partial class AuxReadings : UserControl
    {

        int passTwelveHourCount = 24;
        double stopVolumePresult = 0.00;

        #region " ChartConfiguration DP "

        /// <summary>
        /// The registered name must match the wrapper property's name so that XAML and bindings
        /// resolve it; it reads null until a value is set.
        /// </summary>
        static readonly DependencyProperty chartConfigurationProperty = DependencyProperty.Register("chartConfiguration", typeof(ChartConfiguration), typeof(AuxReadings),
                                                                                                new PropertyMetadata(null));

        public ChartConfiguration chartConfiguration
        {
            // The cast holds because the property system stores only null or values of the
            // registered type.
            get { return (ChartConfiguration)GetValue(chartConfigurationProperty); }
            // XAML and bindings may call SetValue directly and skip this setter, so extra logic
            // here would not always run.
            set { SetValue(chartConfigurationProperty, value); }
        }

        #endregion

    }
}
