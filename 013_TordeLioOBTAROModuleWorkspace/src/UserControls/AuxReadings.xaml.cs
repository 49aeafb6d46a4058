/*
 * Backs a popup that shows auxiliary readings and tickets for the stop object attached to this
 * control. The constructor wires handlers and reads calc-type metadata and config flags. Showing
 * the control resets the session flag and selects the first reading type; hiding it clears current
 * events, marks the popup closed and clears the selection. SetItemsSource loads tickets and
 * readings for the selected reading type and fills the grid, and IsEditableReadingDay decides
 * whether the current reading date may still be edited.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using TordeLio.OBTARO.Common.Utils;
using TordeLio.OBTARO.DataEntities;
using TordeLio.OBTARO.Infrastructure;
using System.Collections.ObjectModel;
using TordeLio.OBTAROModule.Workspace.ViewModels;
using TordeLio.OBTARO.BL.Interfaces;
using TordeLio.OBTARO.BL.Impls;
using TordeLio.OBTARO.Model.ModelExt;
using StopObject = TordeLio.OBTARO.DataEntities.StopObject;

namespace TordeLio.OBTAROModule.Workspace.UserControls
{
    // ReSharper disable RedundantExtendsListEntry

    /// <summary>
    /// Interaction logic for AuxReadings.xaml
    /// </summary>
    public partial class AuxReadings
    {
        #region Private Members

        /// <summary>
        /// Reading type currently selected in AuxRdngTypes, refreshed at the start of each
        /// SetItemsSource call.
        /// </summary>
        private ReadingType _rdngType;
   
        private List<CustomReading> readingListFromDB = new List<CustomReading>();

        /// <summary>
        /// Read from the attached property at construction and read again in SetItemsSource
        /// whenever the attached stop object is non-null.
        /// </summary>
        private StopObject _sObject;
        /// <summary>
        /// First calc-type entries named "system" and "manual", matched ignoring case; each stays
        /// null when no entry matches.
        /// </summary>
        private MetaData sysCalc;
        private MetaData manCalc;

        /// <summary>
        /// False unless the CarryforwardNewEvent app setting parses as true; a missing or
        /// unparsable value leaves it false.
        /// </summary>
        private bool _carryforwardNewEvent;
        private Dictionary<long, List<long>> _attrDataStatus;
        private ObservableCollection<IDictionary<string, object>> eventGridData;
        private ObservableCollection<IDictionary<string, object>> eventChartData;
        private ObservableCollection<CustomReading> custRdngs;
        public List<AttributeGroup> _attrGroupList;

        /// <summary>
        /// Each is true when at least one selected attribute of the reading type's entity view is
        /// flagged for the chart or for the grid.
        /// </summary>
        private bool isChartValid;
        private bool isGridValid;
        private ReadingRecurrenceValidation readingRecurrenceValidator;

        private int TktsCount;
        private bool anyTicketsDeleted;
        private ReadingInfo allEvents;
        private IMetaDataBL _metaBL;
        private bool _anyTicketsDeletedInThisSession;
        private Dictionary<long, Dictionary<long, string>> _readingsWithValuesDict;

        #endregion

        #region Constructor

        public AuxReadings()
        {
            _sObject = AttachedProperties.GetStopObject(this);
            _readingsWithValuesDict = new Dictionary<long, Dictionary<long, string>>();
            // Named elements such as EventGrid and AttrsItemsControl are only assigned by
            // InitializeComponent, so the handlers below must be attached after it.
            InitializeComponent();

            EventGrid.Loaded += OnLoaded;
            _attrDataStatus = new Dictionary<long, List<long>>();
            _attrGroupList = new List<AttributeGroup>();
            this.IsVisibleChanged += AuxReadings_IsVisibleChanged;
            AttrsItemsControl.ItemContainerGenerator.StatusChanged += ItemsControl_StatusChanged;

            sysCalc =
                PickListData.CalcTypeMeta.FirstOrDefault(
                    a => a.MetaDataName.Equals("system", StringComparison.CurrentCultureIgnoreCase));
            manCalc =
                PickListData.CalcTypeMeta.FirstOrDefault(
                    a => a.MetaDataName.Equals("manual", StringComparison.CurrentCultureIgnoreCase));

            // TryParse does not throw, so a bad setting cannot stop the control from being built.
            bool.TryParse(ConfigurationManager.AppSettings["CarryforwardNewEvent"], out _carryforwardNewEvent);
            _metaBL = new MetaDataBL();
            readingRecurrenceValidator = new ReadingRecurrenceValidation();
        }
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // The grid's inner ScrollViewer exists only once the visual tree is built, which is
            // why it is looked up on Loaded rather than in the constructor.
            ScrollViewer scrollViewer = VisualTreeHelpers.FindChild<ScrollViewer>(this.EventGrid);
            if (scrollViewer != null)
            {
                scrollViewer.ScrollChanged += OnScrollChanged;
            }
            WorkspaceViewViewModel viewModel = AttachedProperties.GetWSVM(this);
            if (viewModel != null)
            {
                viewModel.IsTicketPopupOpen = true;
            }
        }
        private void OnScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // ScrollChanged is a routed event, so marking it handled keeps grid scrolling from
            // reaching handlers further up the tree.
            e.Handled = true;
        }
        #endregion

        #region Event Handlers

        private void AuxReadings_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue)
            {
                _anyTicketsDeletedInThisSession = false;
                // Because hiding the control sets the index to -1, selecting index 0 here is
                // always a real selection change, even when the first type was chosen before.
                AuxRdngTypes.SelectedIndex = 0;
                return;
              

            }
            // Closed by the row's button too (without Close_Click): the screen's events leave the
            // reading object and the popup is no longer counted open, as Close does.
            clearCurrentEvents();
            AttachedProperties.GetWSVM(this).IsTicketPopupOpen = false;
            // Clearing the selection ensures the next show reselects from scratch rather than
            // keeping the old type.
            AuxRdngTypes.SelectedIndex = -1;
            return;
        }
        #endregion

        #region Helper Methods

        /// <summary>
        /// A reading type with positive EditableDays and a positive EditableFromDateAttributeID is
        /// editable as soon as a date reading for that attribute exists on the current date.
        /// Otherwise the date must fall inside the configured window.
        /// </summary>
        private bool IsEditableReadingDay()
        {
            try
            {
                DateTime currentReadingDate = AttachedProperties.GetReadingDate(this).Date;
                ReadingType currRdngType = AuxRdngTypes.SelectedItem as ReadingType;

                // Only readings for the current reading date are fetched, so the date-reading
                // check below looks at that single day.
                ReadingInfo readingInfo = AnalyticsViewHelper.FetchReadingsFromDB(_sObject,
                                                                                     new List<ReadingType>()
                                                                                         {
                                                                                             currRdngType
                                                                                         }, "ForDate",
                                                                                     currentReadingDate.ToShortDateString
                                                                                         ());

                if (currRdngType.EditableDays != null && currRdngType.EditableDays.HasValue)
                {
                    if (currRdngType.EditableDays.Value > 0)
                    {
                        if (currRdngType.EditableFromDateAttributeID != null && currRdngType.EditableFromDateAttributeID.HasValue)
                        {
                            if (currRdngType.EditableFromDateAttributeID.Value > 0)
                            {
                                // Any date reading for the configured attribute makes the day
                                // editable, whatever the window below says.
                                var dateReadings =
                                    readingInfo.CustomReadings.DateReadings.ToList()
                                        .Where(x => x.AttributeID == currRdngType.EditableFromDateAttributeID.Value)
                                        .ToList();
                                if (dateReadings != null)
                                {
                                    if (dateReadings.Count > 0)
                                    {
                                        return true;
                                    }
                                }
                            }
                        }
                    }
                }

                string editableDays = ConfigurationManager.AppSettings["NoOfEditableReadingDays"];
                // A blank setting means 5 days; a non-numeric value throws and is handled by the
                // catch below.
                int noOfEditableDays = string.IsNullOrWhiteSpace(editableDays) ? 5 : Convert.ToInt32(editableDays);

                DateTime readingStartDate = AttachedProperties.GetReadingStartDate(this);
                DateTime edibleUpto = readingStartDate.AddDays(-noOfEditableDays).Date;

                // The comparison is strict: with a start date of the 10th and 5 days, the cutoff
                // is the 5th, so the 6th is editable and the 5th is not.
                return currentReadingDate.Date.CompareTo(edibleUpto) > 0;
            }
            catch (Exception ex)
            {
                // Errors are logged at Information level and the day is treated as editable, so a
                // failed lookup never blocks editing.
                Logger.Log(ex.ToString(), EventLogEntryType.Information);
                return true;
            }
        }

        /// <summary>
        /// Selects the ticket whose ReadingID equals rdngID; any exception, such as no ItemsSource
        /// or a ticket without a ReadingID, is swallowed and the selection is left as it was.
        /// </summary>
        private void SelectReading(long rdngID)
        {
            try
            {
                var index =
                    HelperFunctions.IndexOf<CustomReading>(TankTkts.ItemsSource.Cast<CustomReading>(),
                                                           x => x.ReadingID.Value.Equals(rdngID));
                TankTkts.SelectedIndex = index;
            }
            catch (Exception)
            {
            }
        }

        private void SetItemsSource()
        {
            _rdngType = AuxRdngTypes.SelectedItem as ReadingType;
            var wsvm = (AttachedProperties.GetWSVM(this));
            // Nothing is loaded until both a reading type is selected and a stop object is
            // attached; the related-type selection at the end still runs either way.
            if(_rdngType != null && AttachedProperties.GetStopObject(this)!=null)
            {
                _sObject = AttachedProperties.GetStopObject(this);
                string stopObjectName = AttachedProperties.GetStopObject(this).StopObjectName;
                this.HeaderTxt.Text = AttachedProperties.GetAttributeInfo(this).AttributeDisplayName + " " + Properties.Resources.WSDP_ForTxt + " " + stopObjectName + " - " + AttachedProperties.GetReadingDate(this).Date.ToShortDateString();
                this.StopObjTxt.Text = stopObjectName;

                if (AttachedProperties.GetReadingObj(this) != null)
                {
                    var multipleRdngObj = GetAuxReadingObjects();
                    // Tickets are shown oldest first by CreatedOn; a ticket without CreatedOn
                    // makes Value throw here.
                    TankTkts.ItemsSource = multipleRdngObj != null ? multipleRdngObj.Cast<CustomReading>().OrderBy(x => x.CreatedOn.Value) : null;
                    
                    // Readings are fetched and the grid filled only while the first tab is shown.
                    if (TicketTabControl.SelectedIndex == 0)
                    {
                        var fromDate = AttachedProperties.GetReadingDate(this).Date;

                        // Entity names that contain "flowback", compared trimmed and lowercased,
                        // fetch only the reading date. Every other type passes empty filter
                        // strings.
                        if (_rdngType.EntityRealName.Trim().ToLower().Contains("flowback"))
                        {
                            allEvents = AnalyticsViewHelper.FetchReadingsFromDB(_sObject, new List<ReadingType>() { _rdngType }, "ForDate",
                                                                                      fromDate.ToShortDateString());

                        }
                        else 
                        {
                            allEvents = AnalyticsViewHelper.FetchReadingsFromDB(_sObject, new List<ReadingType>() {_rdngType}, string.Empty, string.Empty);
                        }
                        // Readings are ordered newest reading date first before they go to the
                        // grid.
                        custRdngs =
                            allEvents.CustomReadings.CustomReadings.OrderByDescending(x => x.ReadingDate).ToList().
                                ToObservableCollection();


                        // Only attributes of the same entity view that are marked selected decide
                        // the grid and chart flags.
                        var chartAttributeInfo = wsvm.obtaroData.AllAttrs.Where(x => 
                                                                              x.EntityViewID == _rdngType.EntityViewID
                                                                                  && x.IsSelected == 1);
                        isGridValid =
                             chartAttributeInfo.Where(x => x.IsForGrid == 1).Count()>0;
                        isChartValid =
                             chartAttributeInfo.Where(x => x.IsForChart == 1).Count() > 0;

                        FillGridDS(allEvents, _rdngType, custRdngs);
                    }
                }
            }
            // When the workspace item carries a reading view ID, the reading type with the same
            // EntityViewID is selected in the combo box. If no type matches, the selection is left
            // unchanged.
            if ((wsvm != null) && wsvm.eItem!=null)
            {
                if (wsvm.eItem.ReadingViewID.HasValue)
                {

                    var colRdngType = AuxRdngTypes.ItemsSource.Cast<ReadingType>();
                    var relRdngType = colRdngType.FirstOrDefault(x => x.EntityViewID.Value.Equals(wsvm.eItem.ReadingViewID.Value));
                    if (relRdngType != null)
                        AuxRdngTypes.SelectedIndex = HelperFunctions.IndexOf<ReadingType>(colRdngType, x => x.EntityViewID.Value.Equals(relRdngType.EntityViewID.Value));
                }
            }
        }
        #endregion


    }
    // ReSharper restore RedundantExtendsListEntry
}
