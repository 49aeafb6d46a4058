using Microsoft.Practices.Prism.Regions;
using TordeLio.OBTARO.BL.AppLevelData;
using TordeLio.OBTARO.BL.Impls;
using TordeLio.OBTARO.BL.StopTotals;
using TordeLio.OBTARO.Common.Requests;
using TordeLio.OBTARO.Common.Utils;
using TordeLio.OBTARO.DataEntities;
using TordeLio.OBTARO.Infrastructure;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Dynamic;
using System.Linq;
using Unity;

namespace TordeLio.OBTAROModule.Analytics.ViewModels
{
    /// <summary>
    /// End-of-route report: for the selected route and day, one row per stop with its stop totals
    /// and, under it, one row per well with its casing and tubing pressures and latest well test.
    /// Rows are dictionaries: stop rows carry "StopID", well rows "WellID"; "Stop" is the name
    /// (wells indented with "----"). RouteTotals holds the sum of each column over the stops.
    /// </summary>
    public class EndOfReportViewModel : ViewModelBase, IEndOfReportViewModel, INavigationAware
    {
        private readonly IUnityContainer container;
        private IFDGData obtaroData;
        private readonly StopTotalValueBL stopTotalBL = new StopTotalValueBL();
        private List<Stop> routeStops = new List<Stop>();
        private Route selectedRoute;
        private DateTime reportDate = DateTime.Today;
        private List<IDictionary<string, object>> eorData;
        private List<IDictionary<string, object>> routeTotals;
        private bool isBusy;

        /// <summary>
        /// Column name to display index, saved with EORSequenceHelper so the column order is kept.
        /// </summary>
        public Dictionary<string, long> columnIndexList;

        /// <summary>
        /// Builds the report off the UI thread. The argument is true when the route changed, so
        /// its stops are read again; false when only the day changed.
        /// </summary>
        public BackgroundWorker reportRunnerBGWorker;

        public EndOfReportViewModel(IFDGData _obtaroData, IUnityContainer _container)
        {
            obtaroData = _obtaroData;
            container = _container;
            columnIndexList = EORSequenceHelper.GetEORReportColumnIndexDetails();
            reportRunnerBGWorker = new BackgroundWorker();
            reportRunnerBGWorker.DoWork += (s, e) =>
            {
                if ((bool)e.Argument || routeStops.Count == 0)
                {
                    routeStops = SelectedRoute == null ? new List<Stop>() :
                        obtaroData.LocalStops.Where(x => x.RouteID == SelectedRoute.RouteID).OrderBy(x => x.RouteSequence).ToList();
                }
                e.Result = BuildReport();
            };
            reportRunnerBGWorker.RunWorkerCompleted += (s, e) =>
            {
                if (e.Error != null)
                {
                    Logger.Log(e.Error.ToString(), System.Diagnostics.EventLogEntryType.Error);
                }
                else
                {
                    var report = (Tuple<List<IDictionary<string, object>>, List<IDictionary<string, object>>>)e.Result;
                    EORData = report.Item1;
                    RouteTotals = report.Item2;
                }
                IsBusy = false;
            };
            SelectedRoute = Routes == null ? null : Routes.FirstOrDefault();
        }

        /// <summary>
        /// Each sign-in registers the data of its user: the report kept in the region shows the
        /// routes of the user signed in, as My Routes does.
        /// </summary>
        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            var signedIn = container.Resolve<IFDGData>();
            // The Shell's notification popup and save-on-close check for the view name, as the other views set it.
            signedIn.CurrentView = "EndOfRouteReport";
            if (ReferenceEquals(signedIn, obtaroData))
                return;
            obtaroData = signedIn;
            OnPropertyChanged("Routes");
            SelectedRoute = Routes == null ? null : Routes.FirstOrDefault();
        }

        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            return true;
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
        }

        public ObservableCollection<Route> Routes
        {
            get { return obtaroData.LocalRoutes; }
        }

        public Route SelectedRoute
        {
            get { return selectedRoute; }
            set
            {
                selectedRoute = value;
                OnPropertyChanged("SelectedRoute");
            }
        }

        public DateTime ReportDate
        {
            get { return reportDate; }
            set
            {
                reportDate = value;
                OnPropertyChanged("ReportDate");
            }
        }

        public List<IDictionary<string, object>> EORData
        {
            get { return eorData; }
            set
            {
                eorData = value;
                OnPropertyChanged("EORData");
            }
        }

        public List<IDictionary<string, object>> RouteTotals
        {
            get { return routeTotals; }
            set
            {
                routeTotals = value;
                OnPropertyChanged("RouteTotals");
            }
        }

        public bool IsBusy
        {
            get { return isBusy; }
            set
            {
                isBusy = value;
                OnPropertyChanged("IsBusy");
            }
        }

        /// <summary>
        /// Computes the stop totals of the selected route's stops for the report day again from
        /// the readings, stores them, then rebuilds the report.
        /// </summary>
        public void RefreshEOR()
        {
            if (SelectedRoute == null || reportRunnerBGWorker.IsBusy)
            {
                return;
            }

            IsBusy = true;
            var stopIDs = routeStops.Select(x => x.StopID.Value).ToList();
            var computed = obtaroData.EnhancedStopTotals
                ? new NewStopTotalComputation().ComputeStopTotals(new NewStopTotalParams() { StartDate = ReportDate.Date, EndDate = ReportDate.Date })
                : stopTotalBL.ComputeStopTotals(ReportDate.Date, ReportDate.Date);
            if (computed.Success && computed.Result != null)
            {
                // Not from a restore: each value updates the stored one of its stop, day and
                // attribute, or is added.
                stopTotalBL.CreateMany(computed.Result.Where(x => stopIDs.Contains(x.StopID)), false);
            }
            reportRunnerBGWorker.RunWorkerAsync(false);
        }

        private Tuple<List<IDictionary<string, object>>, List<IDictionary<string, object>>> BuildReport()
        {
            var rows = new List<IDictionary<string, object>>();
            IDictionary<string, object> total = new ExpandoObject();
            if (SelectedRoute == null)
            {
                return Tuple.Create(rows, new List<IDictionary<string, object>>());
            }

            long routeID = SelectedRoute.RouteID.Value;
            DateTime day = ReportDate.Date;
            total["Stop"] = SelectedRoute.RouteName;

            // Stop total names by ID: the enhanced definitions shown in the report, else the
            // shared stop total attributes.
            Dictionary<long, string> totalNames = obtaroData.EnhancedStopTotals
                ? obtaroData.ObjReadings.NewStopTotalAttrs.Where(x => x.StopTotalID.HasValue && x.ShowInEOR.GetValueOrDefault() != 0)
                    .GroupBy(x => x.StopTotalID.Value).ToDictionary(x => x.Key, x => x.First().DisplayName)
                : obtaroData.ObjReadings.StopTotalAttrs.Where(x => x.StopTotalAttributeID.HasValue)
                    .GroupBy(x => x.StopTotalAttributeID.Value).ToDictionary(x => x.Key, x => x.First().StopTotalDISPLAYName);

            var totals = stopTotalBL.GetStopTotals(new RequestContext() { RouteID = routeID, FromDate = day, ToDate = day });
            var pressures = stopTotalBL.GetCasingTubingPressures(routeID, day);
            var wellTests = stopTotalBL.GetWellTestValues(routeID, day);

            foreach (Stop stop in routeStops)
            {
                IDictionary<string, object> stopRow = new ExpandoObject();
                stopRow["Stop"] = stop.StopName;
                stopRow["StopID"] = stop.StopID;
                if (totals.Success && totals.Result != null)
                {
                    foreach (StopTotalValue value in totals.Result.Where(x => x.StopID == stop.StopID && totalNames.ContainsKey(x.AttributeID)))
                    {
                        string name = totalNames[value.AttributeID];
                        stopRow[name] = value.Value;
                        total[name] = (total.ContainsKey(name) ? (decimal?)total[name] : 0) + value.Value.GetValueOrDefault();
                    }
                }
                rows.Add(stopRow);

                var wellIDs = new List<long>();
                if (pressures.Success && pressures.Result != null)
                {
                    wellIDs.AddRange(pressures.Result.Where(x => x.Item1 == stop.StopID).Select(x => x.Item2));
                }
                if (wellTests.Success && wellTests.Result != null)
                {
                    wellIDs.AddRange(wellTests.Result.Where(x => x.Item1 == stop.StopID).Select(x => x.Item2));
                }

                foreach (long wellID in wellIDs.Distinct())
                {
                    IDictionary<string, object> wellRow = new ExpandoObject();
                    var well = obtaroData.LocalStopObjects.FirstOrDefault(x => x.StopObjectID == wellID);
                    wellRow["Stop"] = "----" + (well != null ? well.StopObjectName : wellID.ToString());
                    wellRow["WellID"] = wellID;
                    var pressure = pressures.Success && pressures.Result != null ? pressures.Result.FirstOrDefault(x => x.Item2 == wellID) : null;
                    if (pressure != null)
                    {
                        wellRow["CasingPressure"] = pressure.Item3;
                        wellRow["TubingPressure"] = pressure.Item4;
                    }
                    var wellTest = wellTests.Success && wellTests.Result != null ? wellTests.Result.FirstOrDefault(x => x.Item2 == wellID) : null;
                    if (wellTest != null)
                    {
                        wellRow["24HourOil"] = wellTest.Item3;
                        wellRow["24HourWater"] = wellTest.Item4;
                        wellRow["24HourGas"] = wellTest.Item5;
                    }
                    rows.Add(wellRow);
                }
            }

            // The grids make their columns from the first row, so every row (and the total) carries
            // every value column, empty where it has none; the id key tells stop rows (StopID) from
            // well rows (WellID), as the view reads them.
            var columns = rows.SelectMany(x => x.Keys).Where(x => x != "StopID" && x != "WellID").Distinct().ToList();
            foreach (var row in rows.Concat(new[] { total }))
            {
                foreach (string column in columns.Where(x => !row.ContainsKey(x)))
                {
                    row[column] = null;
                }
            }

            return Tuple.Create(rows, new List<IDictionary<string, object>>() { total });
        }
    }
}
