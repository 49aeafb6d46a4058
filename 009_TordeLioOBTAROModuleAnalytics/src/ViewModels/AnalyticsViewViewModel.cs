/*
 * Loads report definitions from ReportQueries.xml, turns each into a ReportMetadata whose
 * parameters are found by scanning its query for @-names, and runs the first report during
 * construction. A run substitutes each parameter value into the query text, sends the query to
 * ExecuteRawQueryBL, and builds an id-to-label dictionary from the rows. It then publishes the
 * rows, that dictionary and the first id, and flips RefreshView so the view can redraw.
 * ExecuteReportCommand must exist before the first report is loaded, because the SelectedReport
 * setter raises its CanExecuteChanged.
 */
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Regions;
using TordeLio.OBTARO.BL.AppLevelData;
using TordeLio.OBTARO.BL.Impls;
using TordeLio.OBTARO.BL.Interfaces;
using TordeLio.OBTARO.Common.Responses;
using TordeLio.OBTARO.Infrastructure;
using TordeLio.OBTAROModule.Analytics.Model;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Xml.Linq;

namespace TordeLio.OBTAROModule.Analytics.ViewModels
{
    public class AnalyticsViewViewModel : ViewModelBase, IAnalyticsViewViewModel
    {
        #region Priviate ReadOnly Fields
        private IFDGData obtaroData;
        #endregion

        #region Private Members
        private bool _refreshView = false;
        private bool _isBusy = false;
        private bool _showLoader = true;
        private long selectedEntityForAnalysis;
        private bool isAnalyticsSectionVisible = false;
        private XDocument repQueries;

        private DataView reportResults;
        private ObservableCollection<ReportMetadata> reportMeta;
        private Dictionary<long, string> entityList;
        private ReportMetadata selectedReport;
        #endregion

        #region Public Constructor
        public AnalyticsViewViewModel(IFDGData _obtaroData)
        {
            // Application.Current.Properties must hold "cultureInfo" before construction; a
            // missing entry makes ToString fail, and the view model is never built.
            Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo(Application.Current.Properties["cultureInfo"].ToString());
            this.ReportMeta = new ObservableCollection<ReportMetadata>();
            this.obtaroData = _obtaroData;
            // Created before LoadReportMetadata because that method assigns SelectedReport, whose
            // setter calls RaiseCanExecuteChanged on this command.
            this.ExecuteReportCommand = new DelegateCommand(this.ExecuteReport);
            //Deserialize Configurations
            this.repQueries = XDocument.Load("ReportQueries.xml");
            // Runs synchronously inside the constructor, including the first report's query.
            LoadReportMetadata();
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Recomputed on each read as tomorrow at midnight, the same value given to date parameters
        /// whose names contain END.
        /// </summary>
        public DateTime DisplayEndDate
        {
            get { return DateTime.Today.AddDays(1); }
        }

        #endregion

        #region Private Methods
        /// <summary>
        /// Loads metadata for reports from xml. Each report has its underlying query to run and glue to interpret
        /// the final result in the report metadata supplied
        /// </summary>
        private void LoadReportMetadata()
        {
            // Each direct child of Root is one report, and its element name becomes the report
            // name. XAxis, ObjType, Query, YAxis and GroupingProps must all be present, since
            // .Value is read on each of them. YAxis entries keep any surrounding spaces, while
            // GroupingProps entries are trimmed.
            foreach (var report in this.repQueries.Element("Root").Elements())
            {
                string xAxis = report.Element("XAxis").Value;
                string objType = report.Element("ObjType").Value;
                string query = report.Element("Query").Value;
                List<string> yAxes = report.Element("YAxis").Value.Split(',').ToList<string>();
                List<string> groupingProps = report.Element("GroupingProps").Value.Split(',').Select(x => x.Trim()).ToList<string>();
                List<ReportParameter> reportParameters = new List<ReportParameter>();

                // Only letters count as part of a name, so "@Well1" yields "Well". A placeholder
                // that appears twice yields two parameters. For "d >= @StartDate AND d < @EndDate"
                // the parameters are StartDate and EndDate.
                MatchCollection queryParamMatches = Regex.Matches(report.Element("Query").Value, @"@[a-zA-Z]*");

                if (queryParamMatches != null && queryParamMatches.Count > 0)
                {
                    foreach (var paramName in queryParamMatches)
                    {
                        string parameterName = paramName.ToString().Replace("@", "");
                        object defVal = null;
                        // Non-date parameters start as null, which keeps IsExecuteEnabled false
                        // until the view sets a value. A date name containing both START and END
                        // ends with the END default, because the second check overwrites the
                        // first.
                        ParamTypes paramType = this.GetParamType(parameterName);
                        if (paramType == ParamTypes.Date && parameterName.ToUpper().Contains("START"))
                        {
                            defVal = DateTime.Now.AddDays(-30).Date;
                        }

                        if (paramType == ParamTypes.Date && parameterName.ToUpper().Contains("END"))
                        {
                            defVal = DateTime.Now.AddDays(1).Date;
                        }

                        reportParameters.Add(new ReportParameter() { ParameterName = parameterName, ParameterType = paramType, ParameterValue = defVal });
                    }
                }

                // Underscores become spaces, so an element named StopLevel_Wells gives "StopLevel
                // Wells". That name still contains "stoplevel", which ExecuteReport uses to choose
                // its label format.
                this.ReportMeta.Add(new ReportMetadata() { ReportName = report.Name.LocalName.Replace("_", " "), Parameters = reportParameters, ReportQuery = query, XAxis = xAxis, YAxes = yAxes, GroupingProps = groupingProps, ObjType = objType });
            }

            // The first report is selected and run at once. It only produces results if all of its
            // parameters received date defaults.
            if (this.ReportMeta.Count > 0)
            {
                this.SelectedReport = this.ReportMeta.First();
                this.ExecuteReport();
            }
        }

        /// <summary>
        /// Get the type of parameter being passed into report
        /// </summary>
        /// <param name="parameterName"></param>
        /// <returns></returns>
        private ParamTypes GetParamType(string parameterName)
        {
            // The check is a case-insensitive substring test for DATE. "StartDate" is Date,
            // "WellId" is ID, and "Updated" is also Date because UPDATED contains DATE.
            return parameterName.ToUpper().Contains(ParamTypes.Date.ToString().ToUpper()) ? ParamTypes.Date : ParamTypes.ID;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Execute report is enabled when all parameters have value set
        /// </summary>
        /// <returns></returns>
        /// <remarks>By deifition a report can run without parameters too</remarks>
        private bool IsExecuteEnabled()
        {
            // TrueForAll on an empty list is true, so a report with no parameters is enabled. A
            // missing selection or a null Parameters list gives false.
            return (this.SelectedReport != null && this.SelectedReport.Parameters != null) ? this.SelectedReport.Parameters.TrueForAll(a => a.ParameterValue != null) : false;
        }

        /// <summary>
        /// Executes the report. When data is returned query result is set accordingly
        /// </summary>
        private void ExecuteReport()
        {
            if (this.IsExecuteEnabled())
            {
                string query = this.SelectedReport.ReportQuery;
                bool isStopObjectReport = this.SelectedReport.ReportName.ToLower().Contains("stoplevel");

                foreach (ReportParameter param in this.SelectedReport.Parameters)
                {
                    string paramVal;
                    if (param.ParameterType == ParamTypes.Date)
                    {
                        // Date values must be boxed DateTime for this cast and are written as
                        // yyyy-MM-dd, for example 2-digit month and day.
                        paramVal = ((DateTime)param.ParameterValue).ToString("yyyy-MM-dd");
                    }
                    else
                    {
                        paramVal = param.ParameterValue.ToString();
                    }

                    // Each placeholder is replaced as plain text at every occurrence, in the order
                    // the parameters were found in the query.
                    query = query.Replace("@" + param.ParameterName, paramVal);
                }

                OBTAROApiResult<DataTable> result = ((IExecuteRawQuery)new ExecuteRawQueryBL()).RunQuery(query);

                // Only a successful, non-empty result updates the published data. Otherwise the
                // section is hidden, and the previous ReportResults and EntityList stay assigned.
                if (result.Success && result.Result.DefaultView.Table.Rows.Count > 0)
                {
                    Dictionary<long, string> entityListRetVal = new Dictionary<long, string>();

                    foreach (DataRow row in result.Result.DefaultView.Table.Rows)
                    {
                        // Column 1 must hold a boxed long for this unboxing cast. When an id
                        // repeats, the first row's label is kept. Other reports get labels of the
                        // form column 2 + "--" + column 0, for example "R1--W7".
                        if (!entityListRetVal.ContainsKey((long)row.ItemArray[1]))
                        {
                            if (isStopObjectReport)
                            {
                                //StopObject And below level reports have WellID , WellName
                                entityListRetVal.Add((long)row.ItemArray[1], row.ItemArray[0].ToString());
                            }
                            else
                            {
                                //Except Stop Object report, all othered have RouteName , WellID, WellName
                                entityListRetVal.Add((long)row.ItemArray[1], row.ItemArray[2].ToString() + "--" + row.ItemArray[0].ToString());
                            }

                        }
                    }
                    this.EntityList = entityListRetVal;
                    this.ReportResults = result.Result.DefaultView;
                    // Defaults the selection to the first key the dictionary enumerates.
                    this.SelectedEntityForAnalysis = this.EntityList.Keys.First();
                    this.IsAnalyticsSectionVisible = true;
                    // Toggled instead of set to true, so its value changes after every successful
                    // run.
                    this.RefreshView = !this.RefreshView;
                }
                else
                {
                    this.IsAnalyticsSectionVisible = false;
                }
            }
        }
        #endregion

        #region Public Properties

        /// <summary>
        /// Unlike IsBusy and ShowLoader, this setter raises PropertyChanged even when the value is
        /// unchanged.
        /// </summary>
        public bool RefreshView
        {
            get
            {
                return _refreshView;
            }
            set
            {
                _refreshView = value;
                OnPropertyChanged("RefreshView");
            }
        }

        public bool IsBusy
        {
            get
            {
                return _isBusy;
            }
            set
            {
                if (_isBusy != value)
                {
                    _isBusy = value;
                    OnPropertyChanged("IsBusy");
                }
            }
        }

        public bool ShowLoader
        {
            get
            {
                return _showLoader;
            }
            set
            {
                if (_showLoader != value)
                {
                    _showLoader = value;
                    OnPropertyChanged("ShowLoader");
                }
            }

        }

        public long SelectedEntityForAnalysis
        {
            get
            {
                return selectedEntityForAnalysis;
            }
            set
            {
                selectedEntityForAnalysis = value;
                OnPropertyChanged("SelectedEntityForAnalysis");
            }
        }

        public bool IsAnalyticsSectionVisible
        {
            get
            {
                return isAnalyticsSectionVisible;
            }
            set
            {
                isAnalyticsSectionVisible = value;
                OnPropertyChanged("IsAnalyticsSectionVisible");
            }
        }

        public XDocument RepQueries
        {
            get { return this.repQueries; }
        }
        #endregion

        /// <summary>
        /// Returning true lets navigation reuse this instance for every request.
        /// </summary>
        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            return true;
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
        }

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            //inform global data of current view so that it can identify what data is queried from application level
            obtaroData.CurrentView = "Analytics";
        }

        public bool KeepAlive
        {
            get
            {
                return false;
            }
        }

        public DataView ReportResults
        {
            get
            {
                return reportResults;
            }
            set
            {
                reportResults = value;
                OnPropertyChanged("ReportResults");
            }
        }

        public ObservableCollection<ReportMetadata> ReportMeta
        {
            get
            {
                return reportMeta;
            }
            set
            {
                reportMeta = value;
                OnPropertyChanged("ReportMeta");
            }
        }

        public Dictionary<long, string> EntityList
        {
            get
            {
                return entityList;
            }
            set
            {
                entityList = value;
                OnPropertyChanged("EntityList");
            }
        }

        /// <summary>
        /// Selecting a report does not run it. It only refreshes the command's enabled state.
        /// </summary>
        public ReportMetadata SelectedReport
        {
            get
            {
                return selectedReport;
            }
            set
            {
                selectedReport = value;
                OnPropertyChanged("SelectedReport");
                this.ExecuteReportCommand.RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// Built without a can-execute predicate, so the command stays enabled, and ExecuteReport
        /// checks IsExecuteEnabled itself.
        /// </summary>
        public DelegateCommand ExecuteReportCommand { get; set; }
    }
}
