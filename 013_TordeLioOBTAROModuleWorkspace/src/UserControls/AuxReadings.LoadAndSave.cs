/*
 * Loads the auxiliary event readings of the selected reading type for one stop object and date,
 * decides whether they may still be edited, and saves them when the popup is left.
 * GetAuxReadingObjects sets the add button and calls GetReadingsFromDB, which fetches the
 * readings, records the visit and, once the edit window has passed, rewires SaveAndClose to a
 * close-only handler. TankPopupClose_Click updates sync flags from the validation entries in
 * _attrDataStatus, calls SaveEvents to persist the valid events and refresh the ticket counts, and
 * closes the popup only when no event is still invalid. The stop object, date and shared
 * ReadingInfo all come from attached properties on the control.
 */
using TordeLio.OBTARO.BL.Impls;
using TordeLio.OBTARO.BL.Interfaces;
using TordeLio.OBTARO.Common.Utils;
using TordeLio.OBTARO.DataEntities;
using TordeLio.OBTARO.Infrastructure;
using TordeLio.OBTARO.Model;
using TordeLio.OBTARO.Model.ModelExt;
using StopObject = TordeLio.OBTARO.DataEntities.StopObject;
using TordeLio.OBTAROModule.Workspace.ViewModels;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using TordeLio.OBTAROModule.Workspace.Properties;
using System.Data;

namespace TordeLio.OBTAROModule.Workspace.UserControls
{
    /// <summary>
    /// Interaction logic for AuxReadings.xaml
    /// </summary>
    public partial class AuxReadings : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Returns the global readings for the selected type and date, and as a side effect may
        /// switch SaveAndClose into a close-only button when any reading is older than the type's
        /// EditableDays allow.
        /// </summary>
        private IEnumerable GetReadingsFromDB()
        {
            // Stored in the field rather than a local, so the stop object read here stays on the
            // instance after the call.
            _sObject = AttachedProperties.GetStopObject(this);
            WorkspaceViewViewModel wsvm = AttachedProperties.GetWSVM(this);
            ReadingType currRdngType = AuxRdngTypes.SelectedItem as ReadingType;
            DateTime forDate = AttachedProperties.GetReadingDate(this).Date;

            // The fetch is filtered on the "ForDate" attribute, compared as the date's short
            // string, so its format follows the current culture.
            ReadingInfo currRdngInfo = AnalyticsViewHelper.FetchReadingsFromDB(_sObject, new List<ReadingType> { currRdngType }, "ForDate", forDate.ToShortDateString());

            // EntityID and EntityViewID are read with .Value, so the selected type must carry
            // both; IsCustom goes through Convert.ToBoolean.
            FillAttributesForReadings(_sObject.StopObjectType, currRdngType.EntityRealName, currRdngType.EntityID.Value, currRdngType.EntityViewID.Value, currRdngInfo, Convert.ToBoolean(currRdngType.IsCustom));

            // Each stop object and entity pair is recorded once; the entity name is compared after
            // ToLower on both sides, so case differences do not add a second entry.
            if (!wsvm.obtaroData.VisitedObjectReadings.Exists(a => a.Key.Equals(_sObject.StopObjectID.Value) && a.Value.ToLower().Equals(currRdngType.EntityRealName.ToLower())))
            {
                wsvm.obtaroData.VisitedObjectReadings.Add(new KeyValuePair<long, string>(_sObject.StopObjectID.Value, currRdngType.EntityRealName));
            }
            // Computed before the editability check so that both the early return and the final
            // return hand back the same data.
            IEnumerable GlobalRdngAsRdngInfo = FillGlobalReadingsData(currRdngType, currRdngInfo);

            // Two lock rules: for any key other than ReadingDate or TicketDate, the edit window
            // starts at a date attribute's value; for those two keys it starts at each reading's
            // own ReadingDate.
            if (!currRdngType.EditableFromDateAttributeKey.Equals("ReadingDate", StringComparison.InvariantCultureIgnoreCase) && !currRdngType.EditableFromDateAttributeKey.Equals("TicketDate", StringComparison.InvariantCultureIgnoreCase))
            {
                // Resolves the attribute ID for the key and writes it back into currRdngType
                // through ref.
                FetchEditableFromDateAttributeID(wsvm.obtaroData.AllAttrs, ref currRdngType);

                // The lock only applies with a positive EditableDays and a resolved, positive
                // attribute ID; otherwise the readings stay editable.
                if (currRdngType.EditableDays.HasValue && currRdngType.EditableDays.Value > 0 && currRdngType.EditableFromDateAttributeID.HasValue && currRdngType.EditableFromDateAttributeID.Value > 0)
                {
                    List<DateReading> allRdngsList = currRdngInfo.CustomReadings.DateReadings.Where(x => x.AttributeID == currRdngType.EditableFromDateAttributeID.Value).ToList();
                    if (allRdngsList != null && allRdngsList.Count > 0)
                    {
                        DateTime currentSystemDate = DateTime.Now;

                        // CompareTo returning 1 means today is strictly after the attribute date
                        // plus EditableDays. With a date of the 1st and EditableDays 3, the 4th is
                        // still editable and the 5th locks; readings with a null date are ignored.
                        if (allRdngsList.Any(x => (x.Value.HasValue ? currentSystemDate.Date.CompareTo(x.Value.Value.Date.AddDays(currRdngType.EditableDays.Value)) == 1 : false)))
                        {
                            // The save handler is removed before the close handler is added, so
                            // clicking no longer saves.
                            SaveAndClose.Content = "CLOSE";
                            SaveAndClose.Click -= new RoutedEventHandler(TankPopupClose_Click);
                            SaveAndClose.Click += new RoutedEventHandler(Close_Click);
                            // Returns at once, skipping the rest of the method.
                            return GlobalRdngAsRdngInfo;
                        }
                    }
                }
            }
            else
            {
                if (currRdngType.EditableDays.HasValue && currRdngType.EditableDays.Value > 0)
                {
                    List<CustomReading> allRdngsList = currRdngInfo.CustomReadings.CustomReadings.ToList();
                    if (allRdngsList != null && allRdngsList.Count > 0)
                    {
                        DateTime currentSystemDate = DateTime.Now;

                        // Same rule using each reading's ReadingDate; one expired reading is
                        // enough to lock the whole screen.
                        if (allRdngsList.Any(x => currentSystemDate.Date.CompareTo(x.ReadingDate.Date.AddDays(currRdngType.EditableDays.Value)) == 1))
                        {
                            SaveAndClose.Content = "CLOSE";
                            SaveAndClose.Click -= new RoutedEventHandler(TankPopupClose_Click);
                            SaveAndClose.Click += new RoutedEventHandler(Close_Click);
                        }
                    }
                }
            }

            return GlobalRdngAsRdngInfo;
        }

        private IEnumerable GetAuxReadingObjects()
        {
            try
            {
                // Hidden, not Collapsed, keeps the button's layout space while it is not shown.
                AddBtn.Visibility = IsEditableReadingDay() ? Visibility.Visible : Visibility.Hidden;
                return GetReadingsFromDB();
            }
            catch (Exception ex)
            {
                // Any failure in the fetch leaves the caller with a null items source instead of
                // an exception.
                return null;
            }
        }

        /// <summary>
        /// Collects, from the shared ReadingInfo, every undeleted event for this stop object,
        /// object type and date whose entity matches one of the reading types listed in
        /// AuxRdngTypes; an exception ends the scan and returns what was gathered so far.
        /// </summary>
        private List<CustomReading> GetAllEventsInScreen()
        {
            List<CustomReading> allCustReadingsInConext = new List<CustomReading>();

            try
            {
                StopObject sobj = AttachedProperties.GetStopObject(this);
                ReadingInfo rdngInfo = AttachedProperties.GetReadingObj(this);
                DateTime forDate = AttachedProperties.GetReadingDate(this).Date;

                foreach (ReadingType currRdngType in AuxRdngTypes.Items)
                {
                    // A view ID of 0 matches any view; IsDeleted counts as not deleted when it is
                    // null or 0.
                    allCustReadingsInConext.AddRange(rdngInfo.CustomReadings.CustomReadings.Where(x => x.StopObjectID == sobj.StopObjectID.Value && x.ObjectTypeID == sobj.StopObjectTypeID && x.ReadingDate.Date == forDate && x.ReadingEntityID == currRdngType.EntityID && (x.ReadingEntityViewID == currRdngType.EntityViewID || x.ReadingEntityViewID == 0) && (x.IsDeleted.HasValue ? x.IsDeleted.GetValueOrDefault() == 0 : true)).ToList());
                }
            }
            catch(Exception ex)
            {

            }

            return allCustReadingsInConext;
        }

        /// <summary>
        /// Saves the events on screen, then closes the popup only if the sender is SaveAndClose and
        /// nothing failed validation; other buttons wired here save without closing.
        /// </summary>
        private void TankPopupClose_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                StopObject sobj = AttachedProperties.GetStopObject(this);
                ReadingInfo rdngInfo = AttachedProperties.GetReadingObj(this);
                ReadingType currRdngType = AttachedProperties.GetReadingType(this);
                var attrList = AttachedProperties.GetAttrsForRedingTypes(this);
                DateTime forDate = AttachedProperties.GetReadingDate(this).Date;
                long currRouteID = AttachedProperties.GetRouteID(this).RouteID.Value;
                Popup ctrl = VisualTreeHelpers.FindAncestor_Popup<Popup>(this);

                // Only the ticket selected in TankTkts has its sync flag updated, and only when it
                // has a validation entry and a ShouldSync value.
                if(_attrDataStatus != null)
                {
                    var tankData = TankTkts.SelectedItem;
                    if (tankData != null)
                    {
                        // The unboxing cast requires ReadingID to hold a long.
                        long readingId = (long)ObjReflectionHelper.GetValueForProperty(tankData, "ReadingID");
                        var status = ObjReflectionHelper.GetValueForProperty(tankData, "ShouldSync");
                        if (_attrDataStatus.ContainsKey(readingId)  && status !=null)
                        {
                            var data = _attrDataStatus[readingId];
                            ObjReflectionHelper.SetValueFromObject(this.DataContext, "ShouldSync", 1);
                            // An empty validation entry marks the ticket for sync (1); any
                            // remaining issue sets it to 0, while the data context is set to 1
                            // either way.
                            if (data.Count == 0)
                            {
                                ObjReflectionHelper.SetValueFromObject(tankData, "ShouldSync", 1);
                            }
                            else
                            {
                                ObjReflectionHelper.SetValueFromObject(tankData, "ShouldSync", 0);
                            }
                        }
                    }
                }
                   

                // Saving comes first: SaveEvents skips events with validation issues, and the
                // check below then reports those that were left unsaved.
                SaveEvents();
                if (!IsContainsInvalidAttributes())
                {
                    // Cleared only when every event is valid; on error the grid data stays so the
                    // user can correct it.
                    eventGridData = null;
                    if ((sender as Button).Name.Contains("SaveAndClose") && ctrl != null)
                    {
                        // Saved events are dropped from the in-memory readings before the popup
                        // closes.
                        clearCurrentEvents();
                        AttachedProperties.GetWSVM(this).IsTicketPopupOpen = false;
                        ctrl.IsOpen = false;
                    }
                }
                else
                {
                    // Refreshes the grid so the ticket list is shown again while the popup stays
                    // open.
                    TankTkts.Items.Refresh();
                }
            }
            catch (Exception ex)
            {
                Logger.Log("Exception saving events", EventLogEntryType.Error, ex);
            }
        }

        /// <summary>
        /// Removes the events gathered for the screen, with their string, integer, date, text, bit
        /// and decimal values, from the shared ReadingInfo; nothing happens when no reading type is
        /// selected.
        /// </summary>
        private void clearCurrentEvents()
        {
            ReadingType currRdngType = AuxRdngTypes.SelectedItem != null ? AuxRdngTypes.SelectedItem as ReadingType : null;
            if (currRdngType != null)
            {
                long currRouteID = AttachedProperties.GetRouteID(this).RouteID.Value;
                var sobj = AttachedProperties.GetStopObject(this);
                DateTime forDate = AttachedProperties.GetReadingDate(this).Date;
                ReadingInfo rdngInfo = AttachedProperties.GetReadingObj(this);

                List<CustomReading> allCustReadingsInConext = GetAllEventsInScreen();

                if (allCustReadingsInConext.Count > 0)
                {
                    // The ID list is built before any removal, so the order of the removals below
                    // does not change which rows match.
                    List<long?> readingIDs = allCustReadingsInConext.Select(x => x.ReadingID).ToList();
                    HelperFunctions.RemoveAll<StringReading>(rdngInfo.CustomReadings.StringReadings, a => readingIDs.IndexOf(a.ReadingID) >= 0);
                    HelperFunctions.RemoveAll<IntegerReading>(rdngInfo.CustomReadings.IntegerReadings, a => readingIDs.IndexOf(a.ReadingID) >= 0);
                    HelperFunctions.RemoveAll<DateReading>(rdngInfo.CustomReadings.DateReadings, a => readingIDs.IndexOf(a.ReadingID) >= 0);
                    HelperFunctions.RemoveAll<TextReading>(rdngInfo.CustomReadings.TextReadings, a => readingIDs.IndexOf(a.ReadingID) >= 0);
                    HelperFunctions.RemoveAll<BitReading>(rdngInfo.CustomReadings.BitReadings, a => readingIDs.IndexOf(a.ReadingID) >= 0);
                    HelperFunctions.RemoveAll<DecimalReading>(rdngInfo.CustomReadings.DecimalReadings, a => readingIDs.IndexOf(a.ReadingID) >= 0);
                    HelperFunctions.RemoveAll<CustomReading>(rdngInfo.CustomReadings.CustomReadings, a => readingIDs.IndexOf(a.ReadingID) >= 0);
                    // Their validation entries go too (as a deleted ticket's do): a dropped event is not listed again.
                    readingIDs.ForEach(x => _attrDataStatus.Remove(x.Value));
                }
            }
        }

        /// <summary>
        /// Builds one message listing each ticket whose validation entry is non-empty, as the
        /// type's display name, "__" and its reading time; with two such tickets the message has
        /// two lines. Returns false with no message when there are no entries or the grid has no
        /// source.
        /// </summary>
        private bool IsContainsInvalidAttributes()
        {
            bool containsInvalid = false;
            string invalidRdngs = "";

            IEnumerable AllRdngs = TankTkts.ItemsSource;
            List<CustomReading> allRdngsList = AllRdngs != null ? AllRdngs.Cast<CustomReading>().ToList() : null;
            if (_attrDataStatus.Count > 0 && allRdngsList !=null)
            {
                foreach (var rdng in _attrDataStatus)
                {
                    if (rdng.Value.Count > 0 && allRdngsList.Count > 0)
                    {
                        // The ticket is looked up in the grid's items by reading ID; First expects
                        // it to be there.
                        invalidRdngs = invalidRdngs + "\n " + (AuxRdngTypes.SelectedItem as ReadingType).EntityDisplayName + "__" + allRdngsList.Where(x => x.ReadingID.Value.Equals(rdng.Key)).First().ReadingTime.ToString();
                        containsInvalid = true;
                    }
                }

                if (containsInvalid)
                {
                    CustomMessageBoxView.Show(Properties.Resources.WSDP_EventsInvalidErrMsg + invalidRdngs, "Notification", System.Windows.MessageBoxButton.OK, Properties.Resources.WSDP_Ok_Btn, -1, Properties.Resources.Cancel_Btn);
                }
            }

            return containsInvalid;
        }

        /// <summary>
        /// Persists the valid events on screen, grouped by entity, together with their typed
        /// values, then refreshes the ticket counts on the workspace rows and the route's
        /// sub-reading counts. Errors are logged, not thrown.
        /// </summary>
        private void SaveEvents()
        {
            try
            {
                var sobj = AttachedProperties.GetStopObject(this);
                long currRouteID = AttachedProperties.GetRouteID(this).RouteID.Value;
                ReadingInfo rdngInfo = AttachedProperties.GetReadingObj(this);

                CustomObjectBL custRdngBl = new CustomObjectBL();
                CustomStringObjectBL custStrRdngBl = new CustomStringObjectBL();
                CustomIntegerObjectBL custIntRdngBl = new CustomIntegerObjectBL();
                CustomTextObjectBL custTxtRdngBl = new CustomTextObjectBL();
                CustomDateObjectBL custDtRdngBl = new CustomDateObjectBL();
                CustomDecimalObjectBL custDecRdngBl = new CustomDecimalObjectBL();
                CustomBitObjectBL custBitRdngBl = new CustomBitObjectBL();

                List<CustomReading> allCustReadingsInConext = GetAllEventsInScreen();

                // TktsCount ends up as events on screen minus events with open issues: 5 events
                // with 2 flagged gives 3.
                TktsCount = allCustReadingsInConext.Count;
                int UsedTktCount = _attrDataStatus.ToList().Where(z => z.Value.Count > 0).Count();
                TktsCount = (allCustReadingsInConext).Count - UsedTktCount;

                // Keeps events with no validation entry or an empty one; flagged events are not
                // saved.
                allCustReadingsInConext = allCustReadingsInConext.Where(x => !_attrDataStatus.ContainsKey(x.ReadingID.Value) || (_attrDataStatus.ContainsKey(x.ReadingID.Value) && !(_attrDataStatus[x.ReadingID.Value].Count() > 0))).ToList();

                if (allCustReadingsInConext.Count > 0)
                {
                    // The stop object is marked completed only when at least one event is saved.
                    sobj.IsCompleted = 1;

                    // One pass per distinct entity: IsCompleted is reset to null, the event rows
                    // are created, then each typed value list is filtered to that entity's reading
                    // IDs and created.
                    foreach (var eachViewToSave in allCustReadingsInConext.Select(x => x.ReadingEntityID).Distinct())
                    {
                        allCustReadingsInConext.Where(x => x.ReadingEntityID == eachViewToSave).ToList().ForEach(x => x.IsCompleted = null);

                        List<long> allRdngIDs = allCustReadingsInConext.Where(x => x.ReadingEntityID == eachViewToSave).Select(x => x.ReadingID.Value).ToList();

                        custRdngBl.CreateMany(allCustReadingsInConext.Where(x => x.ReadingEntityID == eachViewToSave).ToList(), false, false);
                        custStrRdngBl.CreateMany(rdngInfo.CustomReadings.StringReadings.Where(a => allRdngIDs.Contains(a.ReadingID.Value)).ToList(), false);
                        custIntRdngBl.CreateMany(rdngInfo.CustomReadings.IntegerReadings.Where(a => allRdngIDs.Contains(a.ReadingID.Value)).ToList(), false);
                        custDtRdngBl.CreateMany(rdngInfo.CustomReadings.DateReadings.Where(a => allRdngIDs.Contains(a.ReadingID.Value)).ToList(), false);
                        custTxtRdngBl.CreateMany(rdngInfo.CustomReadings.TextReadings.Where(a => allRdngIDs.Contains(a.ReadingID.Value)).ToList(), false);
                        custDecRdngBl.CreateMany(rdngInfo.CustomReadings.DecimalReadings.Where(a => allRdngIDs.Contains(a.ReadingID.Value)).ToList(), false);
                        custBitRdngBl.CreateMany(rdngInfo.CustomReadings.BitReadings.Where(a => allRdngIDs.Contains(a.ReadingID.Value)).ToList(), false);
                    }

                    // Finds this popup's AuxReadings toggle button and pushes the saved values
                    // into its row's inventory.
                    ToggleButton control = VisualTreeHelpers.FindAncestor_Popup<Popup>(this).Parent.FindChild<ToggleButton>("AuxReadings");
                    Grid trackingGrid = control.FindAncestor<Grid>("ItemGrid");
                    SetValuesToInventory(trackingGrid,false);

                    ItemsControl existingItems = control.FindAncestor<ItemsControl>();
                    // For each distinct date among the saved events, the workspace row whose
                    // ReadingDate matches has its ticket count updated on each AuxReadings button
                    // with the same AttributeID as this control.
                    IEnumerable<Grid> wsDataGridObjs = control.FindAncestor<ItemsControl>("WSDataGrid").FindVisualChildren<Grid>("ItemGrid");
                    Grid eachWSDataGridObj = new Grid();
                    List<DateTime> TktsAddedDates = new List<DateTime>();
                    TktsAddedDates = (from x in allCustReadingsInConext
                                      select x.ReadingDate.Date).Distinct().ToList();
                    foreach (DateTime tktAddedDate in TktsAddedDates)
                    {
                        eachWSDataGridObj = wsDataGridObjs.Where(x => ((DateTime)ObjReflectionHelper.GetValueForProperty(x.DataContext, "ReadingDate")).Date == tktAddedDate).FirstOrDefault();
                        IEnumerable<ToggleButton> AllReadingsCtrls = eachWSDataGridObj.FindVisualChildren<ToggleButton>("AuxReadings");
                        if (AllReadingsCtrls != null)
                        {
                            foreach (ToggleButton selectedReading in AllReadingsCtrls)
                            {
                                long attrId = (selectedReading.DataContext as AttributeInfo).AttributeID.Value;
                                if (attrId.Equals((control.DataContext as AttributeInfo).AttributeID.Value))
                                {
                                    UpdateTicketsCount(tktAddedDate, OperationType.Edit, selectedReading);
                                }
                            }
                        }
                    }

                    // Route-level sub-reading counts are recalculated once, after all entities are
                    // saved.
                    RouteBL rBL = new RouteBL();
                    rBL.SetCountsForSubReadings(currRouteID);
                }

            }
            catch (Exception exp)
            {
                // The error is only logged, so the caller still goes on to the validation check.
                Logger.Log("Error saving events while moving away from the events screen", EventLogEntryType.Error, exp);
            }
        }
    }
}
