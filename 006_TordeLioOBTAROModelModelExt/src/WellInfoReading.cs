/*
 * Extends BaseReading with observable collections of well readings, well tests and downtime
 * events, plus a CallLog list, each created empty.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using TordeLio.OBTARO.DataEntities;

namespace TordeLio.OBTARO.Model.ModelExt
{
    public class WellInfoReading : BaseReading
    {
        public WellInfoReading()
        {
            Wells = new ObservableCollection<WellReading>();
            WellTests = new ObservableCollection<WellTest>();
            DownTimeEvents = new ObservableCollection<DownTimeEvent>();
            WellSubCounts = new List<CallLog>();
        }
        /// <summary>
        /// Only Wells uses a backing field. Its setter raises PropertyChanged with "Wells" on every
        /// assignment, even when the same collection is assigned again. The constructor's
        /// assignment also goes through the setter, but no handler is subscribed yet, so nothing
        /// fires.
        /// </summary>
        private ObservableCollection<WellReading> _wells;
        public ObservableCollection<WellReading> Wells
        {
            get { return _wells; }
            set { _wells = value; OnPropertyChanged("Wells"); }
        }

        public ObservableCollection<WellTest> WellTests { get; set; }

        public ObservableCollection<DownTimeEvent> DownTimeEvents { get; set; }

        public List<CallLog> WellSubCounts { get; set; }
    }
}
