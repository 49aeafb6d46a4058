/*
 * Handles the add-ticket button of the auxiliary readings control and checks single attribute
 * values entered on tickets. AddTicket_Click reads the view model, stop object, reading date and
 * shared reading info from attached properties, then applies the recurrence-limit and
 * multiple-readings rules before it builds a new CustomReading. That reading is registered in
 * _attrDataStatus through AddCurrReadingToValidationDict and appended to the shared CustomReadings
 * list. It may also receive carried-forward values from a previous event before TankTkts is
 * refreshed and the new ticket selected. IsValueInvalid runs the required, numeric range, tank
 * height, string length and custom formula rules in that order, marking the control and returning
 * true at the first failure.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TordeLio.OBTARO.DataEntities;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using TordeLio.OBTARO.Common.Responses;
using TordeLio.OBTARO.Common.Utils;
using TordeLio.OBTARO.Infrastructure;
using TordeLio.OBTARO.BL.Impls;
using TordeLio.OBTARO.Common.Requests;
using TordeLio.OBTARO.Common;
using TordeLio.OBTARO.BL;
using TordeLio.OBTARO.BL.AppLevelData;
using TordeLio.OBTAROModule.Workspace.ViewModels;
using TordeLio.OBTAROModule.Workspace.Properties;
using TordeLio.OBTARO.Model.ModelExt;
using StopObject = TordeLio.OBTARO.DataEntities.StopObject;
using TordeLio.OBTARO.BL.Interfaces;

namespace TordeLio.OBTAROModule.Workspace.UserControls
{
    public partial class AuxReadings : UserControl
    {
        /// <summary>
        /// Creates a ticket only when AuxRdngTypes has items; with an empty list the else branch
        /// shows the missing-metadata message and closes the hosting popup instead.
        /// </summary>
        private void AddTicket_Click(object sender, RoutedEventArgs e)
        {
            // An empty reading-type list is treated as missing metadata, since no ticket type can
            // be chosen.
            if (this.AuxRdngTypes.Items.Count > 0)
            {
                var vm = AttachedProperties.GetWSVM(this);
                //get the metadata
                var dataInptMethodID = PickListData.DataInputMeta.First(a => a.MetaDataName.Equals("manual", StringComparison.CurrentCultureIgnoreCase)).MetaDataID;
                StopObject sObject = AttachedProperties.GetStopObject(this);
                // When nothing is selected, or the selection is not a ReadingType, the cast yields
                // null and the whole creation block below is skipped, so only the tab switch takes
                // effect.
                var currRdngType = this.AuxRdngTypes.SelectedItem as ReadingType;
                long authLevelID = AttachedProperties.GetWSVM(this).UserAuthLevelID;

                //if the tab control index is 2 i.e. notes are selected,
                //change it to 1 i.e. add ticket
                this.TicketTabControl.SelectedIndex = 1;
                //get the date and objectid
                DateTime rdngDate = AttachedProperties.GetReadingDate(this);
                // rdngInfo is the shared reading container; the new ticket, and any previous event
                // fetched from the database, are added to its collections, so other code holding
                // the same object sees them.
                ReadingInfo rdngInfo = AttachedProperties.GetReadingObj(this);
                var routeID = AttachedProperties.GetRouteID(this);

                // Stays null unless the selected reading type is custom (IsCustom equal to 1).
                CustomReading custRdng = null;

                if (currRdngType != null)
                {
                    // The first ticket of the day for this object and reading type gets number 1.
                    long rdngNo = 1;
                    //Get the readings data to get the latest reading number
                    IEnumerable<CustomReading> currRdngs = rdngInfo.CustomReadings.CustomReadings.Where(x => x.ReadingEntityID.Equals(currRdngType.EntityID.Value) && x.StopObjectID.Equals(sObject.StopObjectID.Value) && x.ObjectTypeID.Equals(sObject.StopObjectTypeID.Value) && x.ReadingDate.Date.Equals(rdngDate.Date));

                    // RecurrenceLimitType is looked up only when it is set, so a reading type without
                    // a recurrence limit skips the recurrence check.
                    OBTAROApiResult<MetaData> metaViewOutPut = currRdngType.RecurrenceLimitType.HasValue ? _metaBL.GetMetadaByID(currRdngType.RecurrenceLimitType.Value) : null;
                    // The next number is one above the highest existing ReadingNumber, e.g.
                    // existing numbers 1 and 3 give 4; currRdngs is a deferred query, so each
                    // Count() runs the filter again over the current list.
                    if (currRdngs != null && currRdngs.Count() > 0)
                    {
                        rdngNo = currRdngs.OrderByDescending(x => x.ReadingNumber.Value).First().ReadingNumber.Value + 1;
                    }

                    // The recurrence check runs only when the limit metadata was found; its name
                    // is lowercased before it is handed to the validator as recLimit.
                    if (metaViewOutPut != null && metaViewOutPut.Result != null)
                    {
                        string recLimit = metaViewOutPut.Result.MetaDataName.ToLower();
                        // Loads stored readings for the stop object and reading type held in the
                        // control's _sObject and _rdngType fields, passing empty strings for the
                        // two remaining arguments.
                        var readingInfoRec = AnalyticsViewHelper.FetchReadingsFromDB(_sObject, new List<ReadingType> { this._rdngType }, string.Empty, string.Empty);

                        // Tickets already shown in TankTkts, including unsaved ones, are merged
                        // into the database list. A ticket is added only when its UUID is not
                        // already there, so the validator sees stored and pending readings once
                        // each.
                        var currRecordsList = this.TankTkts.Items.Cast<CustomReading>().ToObservableCollection();
                        var readingReccords = readingInfoRec.CustomReadings.CustomReadings;

                        foreach (CustomReading rdngs in currRecordsList)
                        {
                            bool readingNotFound = !readingInfoRec.CustomReadings.CustomReadings.Any(x => x.UUID.Equals(rdngs.UUID));
                            if (readingNotFound)
                            {
                                readingReccords.Add(rdngs);
                            }
                        }

                        // A false result ends the click with no ticket created and nothing added
                        // to rdngInfo.
                        bool validation = readingRecurrenceValidator.Validate(vm, readingReccords, rdngDate, recLimit, vm.SelectedStopObject, currRdngType);
                        if (!validation)
                        {
                            return;
                        }
                    }

                    //Check if multiple readings allow or not
                    if (currRdngType.AllowMultipleReadingDisplay.HasValue)
                    {
                        // A flag value of 0 allows one ticket per object, reading type and date:
                        // with one matching ticket already present, the warning is shown and
                        // nothing is added. When the flag has no value, any number of tickets is
                        // allowed.
                        if (currRdngType.AllowMultipleReadingDisplay.Value.Equals(0L) && currRdngs.Count() > 0)
                        {
                            readingRecurrenceValidator.invalidReading(vm, Properties.Resources.WSDP_AlreadyHaveTicketWarMsg);
                            return;
                        }
                    }

                    // One timestamp feeds ModifiedOn, CreatedOn and ReadingTime, so the three
                    // always agree.
                    DateTime currDateTime = DateTime.Now;

                    if (currRdngType != null)
                    {
                        //Create the reading object
                        if (currRdngType.IsCustom.HasValue)
                        {
                            // Only custom reading types produce a ticket; any other IsCustom value
                            // leaves custRdng null and the method ends without changes.
                            if (currRdngType.IsCustom.Value == 1)
                            {
                                // UUID comes from a new Guid, and ReadingID is a non-negative
                                // random int seeded from another Guid's hash. ShouldSync is -1 and
                                // IsCompleted is 0. The calculation type is the "system" metadata
                                // and the input method is "manual"; First throws
                                // InvalidOperationException when either metadata entry is absent.
                                custRdng = new CustomReading()
                                {
                                    UUID = Guid.NewGuid().ToString(),
                                    ReadingEntityID = currRdngType.EntityID.Value,
                                    ReadingEntityViewID = currRdngType.EntityViewID.Value,
                                    StopObjectID = sObject.StopObjectID.Value,
                                    ObjectTypeID = sObject.StopObjectTypeID.Value,
                                    ReadingNumber = rdngNo,
                                    ModifiedOn = currDateTime,
                                    StopID = sObject.StopID.Value,//unwrap this as well
                                    ReadingDate = rdngDate.Date,
                                    ShouldSync = -1,
                                    CalculationTypeID = PickListData.CalcTypeMeta.First(a => a.MetaDataName.Equals("system", StringComparison.CurrentCultureIgnoreCase)).MetaDataID,
                                    ReadingID = new Random(Guid.NewGuid().GetHashCode()).Next(),
                                    ReadingTime = currDateTime.ToString("HH:mm:ss"),
                                    DataInputMethodID = dataInptMethodID,
                                    CreatedOn = currDateTime,
                                    ModifiedBy = AttachedProperties.GetCreatedBy(this), //set current login user id
                                    CreatedBy = AttachedProperties.GetCreatedBy(this), //set current login user id
                                    IsCompleted = 0,
                                    AuthorityLevelID = authLevelID
                                };
                                // Sets up the required-attribute tracking for the new ReadingID
                                // before the ticket is shown and filled in.
                                this.AddCurrReadingToValidationDict(custRdng.ReadingID.Value, currRdngType);

                                //Add the reading to the list of readings
                                rdngInfo.CustomReadings.CustomReadings.Add(custRdng);

                                // The attributes returned here drive both the bulk-add button
                                // visibility and the carry-forward call below.
                                var attrs = FillDefaultValuesForTicket(custRdng, currRdngType);

                                //Show or hide add button accordingly
                                this.SaveAndApplyOnMultipleObjects.Visibility = IsBulkAddEnabled(attrs);

                                //CarryForward alert
                                List<CustomReading> currRdngList = (this.TankTkts.ItemsSource == null) ? new List<CustomReading>() : this.TankTkts.ItemsSource.Cast<CustomReading>().ToList();
                                // The carry-forward source is first the newest other ticket
                                // already in TankTkts. Only when there is none is it the previous
                                // reading fetched from the database.
                                if (_carryforwardNewEvent)
                                {
                                    var fe = new FormulaEngineIntegrationObjectBL();
                                    object prevEvent = null;
                                    if (currRdngList != null)
                                    {
                                        // Picks the ticket with the latest CreatedOn whose
                                        // ReadingID differs from the new one; the new ticket is
                                        // appended to this list only later, after carry-forward.
                                        prevEvent = currRdngList.Where(x => x.ReadingID.Value != custRdng.ReadingID.Value).OrderByDescending(a => a.CreatedOn.Value).FirstOrDefault();
                                    }
                                    if (prevEvent != null)
                                    {
                                        //Call the CarryForward Method of the ticket
                                        fe.CarryForward(prevEvent, custRdng, currRdngType, vm.obtaroData, rdngInfo, false, true, false, true, vm.UserAuthLevelID, false, null, false, attrs, null, null, false, vm.SelectedStopObject, false);
                                    }
                                    else
                                    {
                                        // Asks the database for the previous reading of the same
                                        // stop object, object type and entity relative to the new
                                        // ticket's date, even when that entity was not loaded on
                                        // the page.
                                        var customObjectBL = new CustomObjectBL();
                                        //Get previous reading from DB even if the entity is not fetched on the page
                                        OBTAROApiResult<CustomReading> prevEvent2 = customObjectBL.GetPreviousReading(sObject.StopObjectID.Value, sObject.StopObjectTypeID.Value, custRdng.ReadingDate, currRdngType.EntityID.Value);
                                        //Previous Event Fetched from DB
                                        if (prevEvent2.Success && prevEvent2.Result != null)
                                        {

                                            //Add the Fetched Event in the current readings
                                            if (rdngInfo.CustomReadings.CustomReadings.FirstOrDefault(x => x.ReadingID.Value.Equals(prevEvent2.Result.ReadingID)) == null)
                                            {
                                                // The fetched event and its typed values are added
                                                // only when no reading with the same ReadingID is
                                                // already in rdngInfo, so repeated adds do not
                                                // duplicate them.
                                                rdngInfo.CustomReadings.CustomReadings.Add(prevEvent2.Result);
                                                //Call action methods for the previous Event
                                                var decBL = new CustomDecimalObjectBL();
                                                var intBL = new CustomIntegerObjectBL();
                                                var dateBL = new CustomDateObjectBL();
                                                var boolBL = new CustomBitObjectBL();
                                                var stringBL = new CustomStringObjectBL();

                                                //Get all the readings
                                                OBTAROApiResult<IEnumerable<DecimalReading>> decRdng = decBL.GetEntitiesFromDB(prevEvent2.Result);
                                                OBTAROApiResult<IEnumerable<IntegerReading>> intRdng = intBL.GetEntitiesFromDB(prevEvent2.Result);
                                                OBTAROApiResult<IEnumerable<DateReading>> dateRdng = dateBL.GetEntitiesFromDB(prevEvent2.Result);
                                                OBTAROApiResult<IEnumerable<BitReading>> boolRdng = boolBL.GetEntitiesFromDB(prevEvent2.Result);
                                                OBTAROApiResult<IEnumerable<StringReading>> stringRdng = stringBL.GetEntitiesFromDB(prevEvent2.Result);

                                                //Add the readings
                                                if (decRdng != null && decRdng.Success && decRdng.Result != null && decRdng.Result.Count() > 0)
                                                {
                                                    // Each typed collection (decimal, integer, date,
                                                    // bit, string) is extended only when its call
                                                    // succeeded and returned at least one row; failed or
                                                    // empty results are skipped one by one.
                                                    rdngInfo.CustomReadings.DecimalReadings.AddRange(decRdng.Result);
                                                }
                                                if (intRdng != null && intRdng.Success && intRdng.Result != null && intRdng.Result.Count() > 0)
                                                {
                                                    rdngInfo.CustomReadings.IntegerReadings.AddRange(intRdng.Result);
                                                }
                                                if (dateRdng != null && dateRdng.Success && dateRdng.Result != null && dateRdng.Result.Count() > 0)
                                                {
                                                    rdngInfo.CustomReadings.DateReadings.AddRange(dateRdng.Result);
                                                }
                                                if (boolRdng != null && boolRdng.Success && boolRdng.Result != null && boolRdng.Result.Count() > 0)
                                                {
                                                    rdngInfo.CustomReadings.BitReadings.AddRange(boolRdng.Result);
                                                }
                                                if (stringRdng != null && stringRdng.Success && stringRdng.Result != null && stringRdng.Result.Count() > 0)
                                                {
                                                    rdngInfo.CustomReadings.StringReadings.AddRange(stringRdng.Result);
                                                }
                                            }

                                            //Call the CarryForward Method of the ticket to do stuff
                                            fe.CarryForward(prevEvent2.Result, custRdng, currRdngType, vm.obtaroData, rdngInfo, false, true, false, true, vm.UserAuthLevelID, false, null, false, attrs, null, null, false, vm.SelectedStopObject, false);
                                        }
                                    }
                                }

                                // The new ticket joins the list only after carry-forward, so it
                                // could not be chosen as its own previous event; Distinct drops
                                // repeated references before the list becomes the ItemsSource.
                                currRdngList.Add(custRdng);
                                //Update the listbox's source
                                this.TankTkts.ItemsSource = currRdngList.Distinct();
                                // Selecting the new ticket makes it the current item, which
                                // IsValueInvalid later passes to the formula engine.
                                this.TankTkts.SelectedItem = custRdng;
                            }
                        }
                    }

                }
            }
            else
            {
                // IsBusy is set and the loader hidden while the modal message is open, then both
                // are restored.
                var vm = AttachedProperties.GetWSVM(this);
                //Show message for Meta Data is not present that might break ticket add
                vm.IsBusy = true;
                vm.ShowLoader = false;
                CustomMessageBoxView.Show(Properties.Resources.WSDP_MetadataNotPresentErrMsg, "Notification", MessageBoxButton.OK, Properties.Resources.WSDP_Ok_Btn, -1, Properties.Resources.Cancel_Btn);
                vm.ShowLoader = true;
                vm.IsBusy = false;
                // Returns null when the control is not hosted in a popup; then no popup is closed
                // and IsTicketPopupOpen is left as is.
                Popup sWOParent = VisualTreeHelpers.FindAncestor_Popup<Popup>(this);
                if (sWOParent != null)
                {
                    vm.IsTicketPopupOpen = false;
                    sWOParent.IsOpen = false;
                }
            }
        }

        #region Validation related methods
        /// <summary>
        /// Maps a ReadingID to the IDs of its required, non-Boolean attributes for its entity and
        /// view pair. An ID already in _attrDataStatus keeps its list, so calling again for the
        /// same reading changes nothing.
        /// </summary>
        private void AddCurrReadingToValidationDict(long rdngID, ReadingType rdngType)
        {
            //If readingID exists in the dictionary, go for 'update' scenario
            if (!_attrDataStatus.ContainsKey(rdngID))
            {
                // The entry is created before the lookup, so a reading type with no required
                // attributes still gets an empty list.
                _attrDataStatus[rdngID] = new List<long>();
                var attrForRdngType = AttachedProperties.GetAttrsForRedingTypes(this);
                //get  all required attributes for current reading type 
                var rdngTypRqdAttrs = attrForRdngType[new Tuple<long, long>(rdngType.EntityID.Value, rdngType.EntityViewID.Value)];

                if (rdngTypRqdAttrs != null && rdngTypRqdAttrs.Count > 0)
                {
                    // Only attributes with IsRequired equal to 1 are tracked, and Boolean ones are
                    // left out.
                    foreach (var attr in rdngTypRqdAttrs.Where(x => x.IsRequired == 1 && x.AttributeTypeName != "Boolean"))
                    {
                        _attrDataStatus[rdngID].Add(attr.AttributeID.Value);
                    }
                }
            }
        }
        /// <summary>
        /// Returns the first attribute whose name matches ignoring case, or null when none matches.
        /// </summary>
        private AttributeInfo GetAttributeFromName(List<AttributeInfo> attrs, string attrName)
        {
            return attrs.FirstOrDefault(a => a.AttributeName.Equals(attrName, StringComparison.CurrentCultureIgnoreCase));
        }
        /// <summary>
        /// Returns true at the first failing rule, marking ctrl with the message when ctrl is
        /// non-null, and false when every rule passes. The order is: required value, then either
        /// the decimal rules or the string length rule, then the custom formula.
        /// </summary>
        private bool IsValueInvalid(AttributeInfo attr, Control ctrl, object value, IEnumerable<AttributeInfo> attrsList)
        {
            bool valueInvalid1 = false;
            bool manditoryHasValue = false;
            bool isTank = false;
            var curVm = AttachedProperties.GetWSVM(this);
            StopObject sObject = AttachedProperties.GetStopObject(this);
            var selectedTicket = this.TankTkts.SelectedItem;

            // isTank is set only for inch-type units on an entity whose name contains "TANK". The
            // height check also needs the selected stop object's type to be "tank".
            if (attr.UnitOfMeasure != null)
            {
                var uom = attr.UnitOfMeasure.ToUpper();

                if (uom.Equals("IN") || uom.Equals("INCH") || uom.Equals("INCHES") || uom.Equals("FT/INCHES"))
                {
                    if (attr.AttributeEntityName.ToUpper().Contains("TANK"))
                    {
                        isTank = true;
                    }
                }

            }

            // A colon marks a display string, which is converted with ParseDisplayString and
            // "seconds" before the numeric parse.
            bool isSeconds = value != null && value.ToString().Contains(':');

            // A required attribute with a null, empty or whitespace value fails at once with the
            // required-field message.
            if (attr.IsRequired != null && attr.IsRequired.Value == 1)
            {
                manditoryHasValue = true;
                if (value == null || string.IsNullOrWhiteSpace(value.ToString()))
                {
                    if (ctrl != null)
                    {
                        //mark the control invalid
                        ctrl.ValidationMarkInvalid(Properties.Resources.WSDP_ReqFieldErrMsg);
                    }
                    return true;
                }
            }

            // The decimal branch is chosen by AttributeDataType, while the string branch below is
            // chosen by AttributeTypeName.
            if (attr.AttributeDataType.Equals("decimal", StringComparison.CurrentCultureIgnoreCase))
            {
                double _val = Double.MinValue;

                if (value != null)
                {
                    if (isSeconds)
                    {
                        value = DisplayValueHelper.ParseDisplayString(value.ToString(), "seconds");
                    }

                    if (double.TryParse(value.ToString(), out _val))
                    {
                        // The range applies only when at least one bound is nonzero, and both
                        // bounds are inclusive. For example, with MinValue 0 and MaxValue 100, 150
                        // fails and 100 passes; with both bounds 0 no range is enforced.
                        if (attr.MinValue != 0 || attr.MaxValue != 0)
                        {
                            if (_val >= attr.MinValue && _val <= attr.MaxValue)
                            {

                            }
                            else
                            {
                                if (ctrl != null)
                                {
                                    ctrl.ValidationMarkInvalid(Properties.Resources.WSDP_MinMaxValidationErrMsg1 + attr.MinValue + " " + Properties.Resources.WSDP_MinMaxValidationErrMsg2 + " " + attr.MaxValue);
                                }
                                return true;
                            }
                        }

                        // The selected stop object is read by reflection from the
                        // SelectedStopObject property of the enclosing popup's DataContext and
                        // then cast to StopObject.
                        var selectedStopObj = TordeLio.OBTARO.Common.Utils.ObjReflectionHelper.GetValueForProperty(VisualTreeHelpers.FindAncestor_Popup<System.Windows.Controls.Primitives.Popup>(this).DataContext, "SelectedStopObject");

                        if (isTank && ((StopObject)selectedStopObj).StopObjectType.ToLower().Equals("tank"))
                        {
                            //Need to check shouldn't give value more than FromHeight - ToHeight range given in TankStrappings
                            var selectedRoute = TordeLio.OBTARO.Common.Utils.ObjReflectionHelper.GetValueForProperty(VisualTreeHelpers.FindAncestor_Popup<System.Windows.Controls.Primitives.Popup>(this).DataContext, "SelectedRoute");

                            var customRequestContext = new RequestContext();
                            customRequestContext.RouteID = long.Parse(TordeLio.OBTARO.Common.Utils.ObjReflectionHelper.GetValueForProperty(selectedRoute, "RouteID").ToString());
                            customRequestContext.TankStrappingID = long.Parse(TordeLio.OBTARO.Common.Utils.ObjReflectionHelper.GetValueForProperty(selectedStopObj, "TankStrappingID").ToString());

                            var tankStrappings = curVm.ObjReadings.TankLists.TankStrappings;

                            // The limit is the largest ToHeight among the view model's tank
                            // strappings. With a largest ToHeight of 120, a value of 130 fails,
                            // and the message shows 120 formatted as an inch display value.
                            if (tankStrappings.Count() > 0)
                            {
                                var tankStrapping = tankStrappings.OrderByDescending(x => x.ToHeight).First();

                                if (_val > tankStrapping.ToHeight)
                                {
                                    decimal maxVal = default(decimal);
                                    if (tankStrapping.ToHeight != null)
                                    {
                                        if (tankStrapping.ToHeight != null)
                                        {
                                            if (Decimal.TryParse(tankStrapping.ToHeight.Value.ToString(), out maxVal))
                                            {
                                                string htInDisplay = DisplayValueHelper.GetDisplayValue(maxVal, "inch", curVm.SelectedStopObject);

                                                ctrl.ValidationMarkInvalid(Properties.Resources.WSDP_GaugeValValidationMsg1 + " " + htInDisplay + " " + Properties.Resources.WSDP_GaugeValValidationMsg2);
                                                return true;
                                            }
                                        }
                                    }
                                }
                            }

                        }
                    }
                    else
                    {
                        // When the value does not parse as a number, any non-blank text is
                        // invalid. For an attribute marked not required (IsRequired equal to 0),
                        // blank text is reset to valid.
                        if (!string.IsNullOrWhiteSpace(value.ToString()))
                        {
                            valueInvalid1 = true;
                        }
                        if (attr.IsRequired != null && attr.IsRequired.Value == 0)
                        {
                            if (string.IsNullOrWhiteSpace(value.ToString()))
                            {
                                valueInvalid1 = false;
                            }
                        }
                    }
                }
                else
                {
                    // A null value is flagged here only for required attributes.
                    if (manditoryHasValue)
                    {
                        valueInvalid1 = true;
                    }
                }

                // All numeric failures collected above share the one numeric-value message.
                if (valueInvalid1)
                {
                    if (ctrl != null)
                    {
                        ctrl.ValidationMarkInvalid(Properties.Resources.WSDP_NumValueErrMsg);
                    }
                    return true;
                }
            }
            else if (attr.AttributeTypeName.Equals("String", StringComparison.CurrentCultureIgnoreCase))
            {
                //min chars and max chars are zero, i.e. user has not defined length
                //hence, validation is not required
                if (attr.MinLength == 0 && attr.MaxLength == 0)
                {
                }
                else
                {
                    // The length bounds are inclusive: with MinLength 2 and MaxLength 5, "abc"
                    // passes and "abcdef" fails. A null value skips the check.
                    if (value != null)
                    {
                        //validate length
                        if (value.ToString().Length >= attr.MinLength && value.ToString().Length <= attr.MaxLength)
                        {
                            //valid
                        }
                        else
                        {
                            if (ctrl != null)
                            {
                                ctrl.ValidationMarkInvalid(Properties.Resources.WSDP_StringLengthErrMsg1 + " " + attr.MinLength + " " + Properties.Resources.WSDP_MinMaxValidationErrMsg2 + " " + attr.MaxLength + " " + Properties.Resources.WSDP_StringLengthErrMsg2);
                            }
                            return true;
                        }
                    }
                }
            }

            #region Custom Formula Validation

            // The formula runs only after the built-in checks pass. The engine reports a failure
            // by returning true and filling tmpErrorMsg, which becomes the control's message.
            if (!string.IsNullOrWhiteSpace(attr.CustomValidationFormula))
            {
                var tmpErrorMsg = string.Empty;
                var fe = new FormulaEngineIntegrationObjectBL();
                if (fe.ValidateAgainstCustomFormula(selectedTicket, attr, curVm.obtaroData, ref tmpErrorMsg, sObject.StopObjectID.Value, curVm.ObjReadings, value, false, attrsList.ToList(), null, sObject))
                {
                    ctrl.ValidationMarkInvalid(tmpErrorMsg);
                    return true;
                }
            }
            #endregion

            // Reached only when every applicable rule passed.
            return false;
        }

        #endregion
    }
}
