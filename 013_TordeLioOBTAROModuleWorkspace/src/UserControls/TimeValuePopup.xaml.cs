/*
 * Edits a time inside a popup in one of two modes, chosen by the control's Name. For
 * "RdngTimePopup" and "ReadingTimeValPopup" it edits a clock time (hour, minute, AM/PM) on the
 * data object's ReadingTime. Otherwise it edits a duration in hours and minutes, stored as seconds
 * on an attribute property or on a custom decimal or integer reading. UserControl_Loaded caches
 * the popup, attribute, readings and data object that SaveValues later uses. FillPopupValues loads
 * the value and snapshots it, so that hiding the popup auto-saves edits unless Close was clicked.
 */
using TordeLio.OBTARO.Common.Utils;
using TordeLio.OBTARO.DataEntities;
using TordeLio.OBTARO.Infrastructure;
using TordeLio.OBTARO.Model.ModelExt;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Controls.Primitives;
using System.Windows.Data;

namespace TordeLio.OBTAROModule.Workspace.UserControls
{
    public partial class TimeValuePopup : UserControl
    {
        #region Variables
        /// <summary>
        /// Set once the LayoutUpdated handler has filled the popup, so that handler fills only once
        /// however often layout runs.
        /// </summary>
        bool loadedAlready = false;
        private Popup parentPopup;
        /// <summary>
        /// Copied from Name in UserControl_Loaded; SaveValues chooses between clock-time and
        /// duration mode by comparing this string.
        /// </summary>
        string popupName = string.Empty;
        /// <summary>
        /// Cached in UserControl_Loaded and used by SaveValues; FillPopupValues reads its own local
        /// copies from the attached properties instead.
        /// </summary>
        AttributeInfo attr;
        /// <summary>
        /// fullRdngs and readingObj are captured at load for SaveValues; readingVal holds the time
        /// string last loaded in clock-time mode.
        /// </summary>
        object fullRdngs, readingVal, readingObj;
        /// <summary>
        /// hourText, minText and merIndex are a snapshot of the loaded values; the visibility
        /// handler compares the current inputs against them to decide whether to auto-save.
        /// </summary>
        string hourText = string.Empty;
        string minText = string.Empty;
        int merIndex;
        /// <summary>
        /// Set by Close_Click so the hide that follows discards edits; FillPopupValues resets it on
        /// every fill.
        /// </summary>
        bool isCloseClicked;
        /// <summary>
        /// Refreshed from the attached property on each fill; it supplies the ticket-popup flag,
        /// the core-reading list used to tell custom attributes apart, and the data passed to
        /// formula recalculation.
        /// </summary>
        private TordeLio.OBTAROModule.Workspace.ViewModels.WorkspaceViewViewModel wsvm = null;
        #endregion

        public TimeValuePopup()
        {
            InitializeComponent();

            // LayoutUpdated fires many times, so the guard limits this to one fill, made before
            // Loaded has been raised and only once the control has a nonzero size.
            this.LayoutUpdated += (o, e) =>
            {
                if (!loadedAlready && !this.IsLoaded) //For first load.. not the first show of the window
                {
                    if (this.ActualHeight > 0 || this.ActualWidth > 0)
                    {
                        FillPopupValues();
                        loadedAlready = true;
                    }
                }
            };

            // Handles the later shows of the popup (refill) and its hides (auto-save).
            this.IsVisibleChanged += TimeValue_IsVisibleChanged;
        }

        void TimeValue_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                // On becoming visible, only a control whose Tag is "ChildScreen" refills; others
                // keep what was loaded earlier.
                if (Convert.ToBoolean(e.NewValue))
                {
                    if (this.Tag != null && this.Tag.ToString().Equals("ChildScreen"))
                    {
                        FillPopupValues();
                    }
                }

                // OldValue true means the control is going from visible to hidden. Example: loaded
                // "7", "30", index 0; the user types 45 minutes, "30" differs from "45", and
                // SaveValues runs.
                if (Convert.ToBoolean(e.OldValue) && !isCloseClicked)
                {
                    if (validateField(hourText, HoursTxtBox.Text) || validateField(minText, MinutesTxtBox.Text) || validateField(merIndex, MeridianSelector.SelectedIndex))
                    {
                        SaveValues();
                    }
                }
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// Compares by string form, so "07" against "7" counts as a change. With a null default,
        /// only a non-empty changed value counts; a null changed value never counts. For the
        /// meridian it compares index strings such as "0" and "1".
        /// </summary>
        bool validateField(object defaultVal, object changedVal)
        {
            bool flag = false;
            if (defaultVal == null && changedVal != null && !changedVal.ToString().Equals(""))
            {
                flag = true;
            }
            else if (defaultVal != null && changedVal != null && !changedVal.ToString().Equals(defaultVal.ToString()))
            {
                flag = true;
            }
            return flag;
        }
        #region Load and Basic Operations

        /// <summary>
        /// On load assign the controller parent and necessary values from the controller to model.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            UserControl userControl = sender as UserControl;

            // Clock-time popups show the AM/PM selector and need the wider 310 width; duration
            // popups hide it and use 230.
            if (userControl != null && (userControl.Name == "RdngTimePopup" || userControl.Name == "ReadingTimeValPopup"))
            {
                MeridianSelector.Visibility = Visibility.Visible;
                this.Width = 310;
            }
            else
            {
                MeridianSelector.Visibility = Visibility.Collapsed;
                this.Width = 230;
            }

            // SaveValues walks parentPopup.Parent to find the button to update, so it depends on
            // this having run first.
            parentPopup = VisualTreeHelpers.FindAncestor_Popup<Popup>(this);
            attr = AttachedProperties.GetAttributeInfo(this);
            fullRdngs = AttachedProperties.GetReadingObj(this);
            // SaveValues writes to this captured object, while FillPopupValues reads
            // this.DataContext afresh each time.
            readingObj = this.DataContext;
            popupName = this.Name;
        }

        /// <summary>
        /// Tab functionality on popup controls
        /// </summary>
        private void TxtBoxGrid_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            FrameworkElement element = e.OriginalSource as FrameworkElement;
            // While Alt is held, WPF reports keys as Key.System with the real key in SystemKey, so
            // Alt+Enter is detected here.
            Key key = (e.Key == Key.System ? e.SystemKey : e.Key);
            // Tab and Shift+Tab move focus next or previous, and Enter and Alt+Enter do the same.
            // Marking the event handled stops the default key handling inside the popup.
            if (key == Key.Tab)
            {
                if ((Keyboard.Modifiers & System.Windows.Input.ModifierKeys.Shift) == System.Windows.Input.ModifierKeys.Shift)
                {
                    e.Handled = true;
                    element.MoveFocus(new TraversalRequest(FocusNavigationDirection.Previous));
                }
                else
                {
                    e.Handled = true;
                    element.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                }
            }
            if (key == Key.Enter)
            {
                if ((Keyboard.Modifiers & System.Windows.Input.ModifierKeys.Alt) == System.Windows.Input.ModifierKeys.Alt)
                {
                    e.Handled = true;
                    element.MoveFocus(new TraversalRequest(FocusNavigationDirection.Previous));
                }
                else
                {
                    e.Handled = true;
                    element.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                }
            }
        }

        /// <summary>
        /// Assign controller value to model
        /// </summary>
        private void FillPopupValues()
        {
            wsvm = AttachedProperties.GetWSVM(this);
            isCloseClicked = false;

            #region Clear validations

            // Clears leftover error tooltips and validation marks from the previous save attempt
            // before new values are shown.
            var ctrls = VisualTreeHelpers.FindVisualChildren<TextBox>(this);
            foreach (var ctrl in ctrls)
            {
                ctrl.ToolTip = null;
                ValidationsHelper.ValidationClear(ctrl);
            }
            #endregion

            #region Start and End Time

            if (this != null)
            {
                if (this.Name == "RdngTimePopup" || this.Name == "ReadingTimeValPopup")
                {
                    if (this.DataContext != null)
                    {
                        object readingTime = ObjReflectionHelper.GetValueForProperty(this.DataContext, "ReadingTime");
                        if (readingTime != null)
                        {
                            string completeTimeStamp;
                            // A value with no space is taken as 24-hour "HH:mm:ss" and reformatted
                            // to 12-hour with a designator. For example, "14:05:00" becomes
                            // "02:05" followed by the current culture's PM designator. A value
                            // with a space is used as is.
                            if (!readingTime.ToString().Contains(' '))
                            {
                                DateTime date = DateTime.ParseExact(readingTime.ToString(), "HH:mm:ss", CultureInfo.CurrentCulture);
                                completeTimeStamp = date.ToString("hh:mm tt");
                            }
                            else
                            {
                                completeTimeStamp = readingTime.ToString();
                            }
                            readingVal = completeTimeStamp;
                            // Hours come from before the first colon and minutes from between that
                            // colon and the first space. Any designator not equal to the AM
                            // resource text selects index 1.
                            HoursTxtBox.Text = completeTimeStamp.Substring(0, completeTimeStamp.IndexOf(":"));
                            MinutesTxtBox.Text = completeTimeStamp.Substring(completeTimeStamp.IndexOf(":") + 1, completeTimeStamp.IndexOf(" ") - completeTimeStamp.IndexOf(":") - 1);
                            MeridianSelector.SelectedIndex = completeTimeStamp.Substring(completeTimeStamp.IndexOf(" ") + 1) == Properties.Resources.WSDP_AMTxt ? 0 : 1;
                        }
                    }
                }
                else
                {
                    #region Reading Value
                    // Re-reads the attribute and readings into locals that shadow the cached
                    // fields, so this fill sees the current attached values.
                    AttributeInfo attr = AttachedProperties.GetAttributeInfo(this);
                    ReadingInfo fullRdngs = AttachedProperties.GetReadingObj(this);

                    if (attr != null && this.DataContext != null)
                    {
                        long readingID;
                        object data = this.DataContext;
                        object reading = null;

                        // A custom attribute that is not one of the core readings is looked up in
                        // CustomReadings by ReadingID and AttributeID. Every other attribute is
                        // read by reflection from the property named AttributeName.
                        if (attr.IsCustom != null && attr.IsCustom.HasValue && attr.IsCustom.Value == 1 && !wsvm.CoreReadingsWithCustomAttributes.Contains(attr.AttributeEntityName))
                        {
                            if (fullRdngs != null && fullRdngs.CustomReadings != null)
                            {
                                readingID = (long)ObjReflectionHelper.GetValueForProperty(data, "ReadingID");
                                if (attr.AttributeTypeName.ToLower().Equals("decimal"))
                                {
                                    DecimalReading ed = fullRdngs.CustomReadings.DecimalReadings.FirstOrDefault(x => x.ReadingID.Value == readingID && x.AttributeID.Value == attr.AttributeID.Value);
                                    if (ed != null && ed.Value != null && ed.Value.HasValue)
                                    {
                                        reading = ed.Value.Value;
                                    }
                                }
                                // A Time attribute of data type int is kept, as the events popup stores it, among the IntegerReadings.
                                else if (attr.AttributeTypeName.ToLower().Equals("integer") || string.Equals(attr.AttributeDataType, "int", StringComparison.CurrentCultureIgnoreCase))
                                {
                                    IntegerReading ei = fullRdngs.CustomReadings.IntegerReadings.FirstOrDefault(x => x.ReadingID.Value == readingID && x.AttributeID.Value == attr.AttributeID.Value);
                                    if (ei != null && ei.Value != null && ei.Value.HasValue)
                                    {
                                        reading = ei.Value.Value;
                                    }
                                }
                            }
                        }
                        else
                        {
                            reading = ObjReflectionHelper.GetValueForProperty(data, attr.AttributeName);
                        }

                        // The stored value is in seconds. When nothing is stored, both boxes show
                        // "00".
                        if (reading != null)
                        {
                            AssignValues(Convert.ToInt64(reading));
                        }
                        else
                        {
                            HoursTxtBox.Text = "00";
                            MinutesTxtBox.Text = "00";
                        }
                    }
                    #endregion
                }
            }
            #endregion
            // The snapshot is taken after filling; in duration mode the hidden meridian index is
            // recorded too, so it still takes part in the change check.
            hourText = HoursTxtBox.Text;
            minText = MinutesTxtBox.Text;
            merIndex = MeridianSelector.SelectedIndex;
            HoursTxtBox.Focus();
        }

        /// <summary>
        /// Format values
        /// </summary>
        private void AssignValues(long reading)
        {
            // Splits seconds into whole hours and leftover minutes, dropping seconds, without
            // padding or wrapping at 24. Example: 5430 gives 1 hour and remainder 1830, which
            // gives 30 minutes, shown as "1" and "30"; 90000 shows "25".
            int intTemp = (int)(reading / 3600);
            HoursTxtBox.Text = intTemp.ToString();
            intTemp = (int)(reading % 3600) / 60;
            MinutesTxtBox.Text = intTemp.ToString();
        }
        #endregion

        /// <summary>
        ///  On click of save, save values in controller
        /// </summary>
        private void Save_Click(object sender, RoutedEventArgs e)
        {
            SaveValues();
        }

        /// <summary>
        /// Validates the inputs, writes them to readingObj in the mode given by popupName, then
        /// updates the display button and closes the popup on success. Failures are logged in the
        /// catch.
        /// </summary>
        private void SaveValues()
        {
            long readingID;
            try
            {
                // Ticket-popup mode changes the ShouldSync handling and enables formula
                // recalculation below.
                bool ticketPopupflag = wsvm != null && wsvm.IsTicketPopupOpen;
                ToggleButton txtBox = null;

                // The first visible ToggleButton under the popup's parent is taken as the button
                // that opened it; it gets the new text and the focus.
                foreach (var item in VisualTreeHelpers.FindVisualChildren<ToggleButton>(parentPopup.Parent))
                {
                    if (item.IsVisible)
                    {
                        txtBox = item;
                        break;
                    }
                }

                bool flag = true;
                string hoursMin = string.Empty;
                bool isCustomReading = false;

                ReadingInfo fullRdngs = (ReadingInfo)this.fullRdngs;
                // Finds the ID of the "manual" input method; First throws if there is none, which
                // ends in the catch with nothing saved.
                long? datainputMeth = PickListData.DataInputMeta.First(a => a.MetaDataName.Equals("manual", StringComparison.CurrentCultureIgnoreCase)).MetaDataID;

                if (popupName == "RdngTimePopup" || popupName == "ReadingTimeValPopup")
                {
                    if (readingObj != null)
                    {
                        // IsCompleted is set before validation, so it stays set even when the
                        // entered time is rejected.
                        ObjReflectionHelper.SetValueFromObject(readingObj, "IsCompleted", 1);
                        DateTime readingDate = (DateTime)ObjReflectionHelper.GetValueForProperty(readingObj, "ReadingDate");

                        string meridianselector = MeridianSelector.SelectedIndex == 0 ? Properties.Resources.WSDP_AMTxt : Properties.Resources.WSDP_PMTxt;

                        //Validations
                        flag = flag && !IsValueInvalid(HoursTxtBox, HoursTxtBox.Text) && !IsValueInvalid(MinutesTxtBox, MinutesTxtBox.Text);

                        if (flag)
                        {
                            // Example: hours "7", minutes "5", PM selected gives "07:05 PM", which
                            // parses to "19:05:00".
                            hoursMin = Convert.ToInt64(HoursTxtBox.Text).ToString("D2") + ":" + Convert.ToInt64(MinutesTxtBox.Text).ToString("D2") + " " + meridianselector;
                            string rdglTime = DateTime.ParseExact(hoursMin, "hh:mm tt", CultureInfo.CurrentCulture).ToString("HH:mm:ss");
                            object oldReadingTime = ObjReflectionHelper.GetValueForProperty(readingObj, "ReadingTime");
                            ObjReflectionHelper.SetValueFromObject(readingObj, "ReadingTime", rdglTime);
                            if (popupName != "ReadingTimeValPopup")
                            {
                                // Keeps the date part of ReadingDate and replaces its time of day
                                // with the new time; ReadingTimeValPopup leaves ReadingDate
                                // untouched.
                                ObjReflectionHelper.SetValueFromObject(readingObj, "ReadingDate", readingDate.Date.Add(TimeSpan.Parse(rdglTime)));
                            }
                            object shouldSync = ObjReflectionHelper.GetValueForProperty(readingObj, "ShouldSync");
                            // A ShouldSync of -1 is raised to 1, and so is any value when the time
                            // has changed from its previous value.
                            if (shouldSync != null && (long)shouldSync == -1)
                            {
                                ObjReflectionHelper.SetValueFromObject(readingObj, "ShouldSync", 1);
                            }

                            if (oldReadingTime == null || !oldReadingTime.ToString().Equals(rdglTime.ToString()))
                            {
                                ObjReflectionHelper.SetValueFromObject(readingObj, "ShouldSync", 1);
                            }
                            ObjReflectionHelper.SetValueFromObject(readingObj, "Datainputmethodid", datainputMeth);
                        }
                    }
                }
                else if (readingObj != null)
                {
                    ObjReflectionHelper.SetValueFromObject(readingObj, "IsCompleted", 1);
                    // Duration mode: a bad entry counts as 0 in CalculateSeconds, so only the
                    // min/max check can reject it here.
                    decimal seconds = CalculateSeconds();

                    flag = IsAttrValValid(attr, seconds);

                    object shouldSync = ObjReflectionHelper.GetValueForProperty(readingObj, "ShouldSync");
                    if (flag)
                    {
                        // Outside a ticket popup, ShouldSync is left as it was.
                        if (ticketPopupflag && shouldSync != null && (long)shouldSync == -1)
                        {
                            ObjReflectionHelper.SetValueFromObject(readingObj, "ShouldSync", 1);
                        }
                        // Uses the same custom-attribute test as FillPopupValues, so the value is
                        // written back where it was read from.
                        if (attr.IsCustom != null && attr.IsCustom.HasValue && attr.IsCustom.Value == 1 && !wsvm.CoreReadingsWithCustomAttributes.Contains(attr.AttributeEntityName))
                        {
                            isCustomReading = true;
                            if (fullRdngs != null && fullRdngs.CustomReadings != null)
                            {
                                readingID = (long)ObjReflectionHelper.GetValueForProperty(readingObj, "ReadingID");
                                if (attr.AttributeTypeName.ToLower().Equals("decimal"))
                                {
                                    DecimalReading ed = fullRdngs.CustomReadings.DecimalReadings.FirstOrDefault(x => x.ReadingID.Value == readingID && x.AttributeID.Value == attr.AttributeID.Value);
                                    if (ed == null)
                                    {
                                        // When no custom reading exists for this ReadingID and
                                        // AttributeID, one is created and added; otherwise the
                                        // existing one is updated. Both carry ColorCode 4.
                                        ed = new DecimalReading { ReadingID = readingID, CustomReading = 0, AttributeID = attr.AttributeID, Value = Convert.ToDouble(seconds), ColorCode = 4 };
                                        fullRdngs.CustomReadings.DecimalReadings.Add(ed);
                                    }
                                    else
                                    {
                                        ed.Value = Convert.ToDouble(seconds);
                                        ed.ColorCode = 4;
                                    }
                                }
                                else if (attr.AttributeTypeName.ToLower().Equals("integer") || string.Equals(attr.AttributeDataType, "int", StringComparison.CurrentCultureIgnoreCase))
                                {
                                    IntegerReading ei = fullRdngs.CustomReadings.IntegerReadings.FirstOrDefault(x => x.ReadingID.Value == readingID && x.AttributeID.Value == attr.AttributeID.Value);
                                    if (ei == null)
                                    {
                                        ei = new IntegerReading { ReadingID = readingID, CustomReading = 0, AttributeID = attr.AttributeID, Value = Convert.ToInt64(seconds), ColorCode = 4 };
                                        fullRdngs.CustomReadings.IntegerReadings.Add(ei);
                                    }
                                    else
                                    {
                                        ei.Value = Convert.ToInt64(seconds);
                                        ei.ColorCode = 4;
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Sets the attribute property to the decimal seconds by reflection,
                            // and sets the attribute's ColorCodeDict entry to 4, the same code the
                            // custom readings get.
                            ObjReflectionHelper.SetValueFromObject(readingObj, attr.AttributeName, seconds);
                            object colorCodeDict = ObjReflectionHelper.GetValueForProperty(readingObj, "ColorCodeDict");
                            if (colorCodeDict != null)
                                ((Dictionary<string, Byte>)colorCodeDict)[attr.AttributeName] = 4;
                        }

                        // Display text is the duration as "HH:MM" with no designator.
                        hoursMin = DisplayTime();
                        ObjReflectionHelper.SetValueFromObject(readingObj, "Datainputmethodid", datainputMeth);
                    }
                    else
                    {
                        // Rejected duration: the ticket popup clears ShouldSync to 0, the button
                        // shows the entered time marked with the min/max message, and the popup
                        // closes.
                        if (ticketPopupflag)
                        {
                            ObjReflectionHelper.SetValueFromObject(readingObj, "ShouldSync", 0);
                        }

                        if (parentPopup != null && txtBox != null)
                        {
                            txtBox.Content = DisplayTime();
                            ValidationsHelper.ValidationMarkInvalid(txtBox, Properties.Resources.WSDP_MinMaxValidationErrMsg1 + attr.MinValue.ToString() + " " + Properties.Resources.WSDP_MinMaxValidationErrMsg2 + " " + attr.MaxValue.ToString());
                            parentPopup.IsOpen = false;
                            txtBox.Focus();
                        }
                    }
                }

                // Runs only on success; the button's content, brush and validation state are reset
                // to show the saved value.
                if (parentPopup != null && txtBox != null && flag)
                {
                    if (ticketPopupflag && popupName != "RdngTimePopup" && popupName != "ReadingTimeValPopup")
                    {
                        // Only durations saved from a ticket popup recalculate the dependent
                        // formulas; clock times never do.
                        FormulaCalculationHelper.UpdateCalculatedFormulas(readingObj, attr, VisualTreeHelpers.FindAncestor<ItemsControl>(txtBox), wsvm.obtaroData, fullRdngs, isCustomReading, null, wsvm.SelectedStopObject);
                    }

                    txtBox.Content = hoursMin;
                    // Same brush that GetColorCode returns for the "manual" input method.
                    txtBox.Foreground = (SolidColorBrush)new BrushConverter().ConvertFrom("#FF8000");

                    ValidationsHelper.ValidationClear(txtBox);

                    parentPopup.IsOpen = false;
                    txtBox.Focus();
                    // UpdateTarget pulls the value from the binding source again, so a bound
                    // Content ends up showing the source value rather than hoursMin.
                    BindingExpression be = BindingOperations.GetBindingExpression(txtBox, ContentControl.ContentProperty);
                    if (be != null)
                    {
                        be.UpdateTarget();
                    }
                }
            }
            catch (Exception ex)
            {
                // Writes made before the exception stay on readingObj; nothing is rolled back.
                Logger.Log("Exception at saving time value", System.Diagnostics.EventLogEntryType.Error, ex);
            }
        }

        /// <summary>
        /// MinValue and MaxValue both 0 means no range is set. Otherwise the bounds are inclusive.
        /// Example: min 60, max 3600, and 5400 seconds fails.
        /// </summary>
        private bool IsAttrValValid(AttributeInfo attr, decimal rdngValue)
        {
            double currRdngVal = double.Parse(rdngValue.ToString());
            if (!((attr.MinValue == 0 && attr.MaxValue == 0) || (currRdngVal >= attr.MinValue && currRdngVal <= attr.MaxValue)))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Display values in Popup
        /// </summary>
        /// <returns></returns>
        private string DisplayTime()
        {
            // Writes "0" back into empty boxes, then pads each part to two digits: "1" and "5"
            // give "01:05". Hours above 99 show all their digits.
            if (String.IsNullOrWhiteSpace(HoursTxtBox.Text))
            {
                HoursTxtBox.Text = "0";
            }
            if (String.IsNullOrWhiteSpace(MinutesTxtBox.Text))
            {
                MinutesTxtBox.Text = "0";
            }

            return Convert.ToInt64(HoursTxtBox.Text).ToString("D2") + ":" + Convert.ToInt64(MinutesTxtBox.Text).ToString("D2");
        }

        #region Calculations
        /// <summary>
        /// Text that fails to parse counts as 0, and sec is never set, so seconds are always 0.
        /// Example: "1" and "30" give 3600 plus 1800, which is 5400.
        /// </summary>
        private decimal CalculateSeconds()
        {
            int hrs = 0, min = 0, sec = 0;
            int.TryParse(HoursTxtBox.Text, out hrs);
            int.TryParse(MinutesTxtBox.Text, out min);
            return (decimal)((hrs * 60 * 60) + (min * 60) + (sec));
        }
        #endregion

        /// <summary>
        /// Closes through MoveAway without setting isCloseClicked, so the hide that follows
        /// auto-saves any changed inputs.
        /// </summary>
        private void CommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            MoveAway();
        }

        /// <summary>
        /// Handle controls positioning on popup
        /// </summary>
        private void MoveAway()
        {
            // Looks up the popup again instead of using the cached field, so it works even before
            // UserControl_Loaded has run.
            Popup parentPopup = VisualTreeHelpers.FindAncestor_Popup<Popup>(this);
            if (parentPopup != null)
            {
                ToggleButton txtBox = null;

                foreach (var item in VisualTreeHelpers.FindVisualChildren<ToggleButton>(parentPopup.Parent))
                {
                    if (item.IsVisible)
                    {
                        txtBox = item;
                        break;
                    }
                }

                parentPopup.IsOpen = false;
                if (txtBox != null)
                {
                    txtBox.Focus();
                }
            }
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            // Must be set before MoveAway closes the popup, because closing raises the visibility
            // change that checks this flag.
            isCloseClicked = true;
            MoveAway();
        }

        /// <summary>
        /// Hours must be 1–12 and minutes 0–59, and empty text is invalid. A failing box gets its
        /// error message; controls with other names always pass. int.Parse throws on values too
        /// large for an int, which ends in SaveValues' catch.
        /// </summary>
        private bool IsValueInvalid(System.Windows.Controls.Control ctrl, string value)
        {
            bool incorrect = true;
            if (ctrl.Name == "HoursTxtBox")
            {
                if (!String.IsNullOrWhiteSpace(value))
                {
                    int hrs = int.Parse(value);
                    if (hrs <= 12 && hrs > 0)
                    {
                        incorrect = false;
                    }
                }
                if (incorrect)
                {
                    if (ctrl != null)
                        ValidationsHelper.ValidationMarkInvalid(ctrl, Properties.Resources.WSDP_TimeValueHrsErrMsg);
                    return true;
                }
            }
            else if (ctrl.Name == "MinutesTxtBox")
            {
                if (!String.IsNullOrWhiteSpace(value))
                {
                    int min = int.Parse(value);
                    if (min <= 59 && min >= 0)
                    {
                        incorrect = false;
                    }
                }
                if (incorrect)
                {
                    if (ctrl != null)
                        ValidationsHelper.ValidationMarkInvalid(ctrl, Properties.Resources.WSDP_TimeValueMinErrMsg);
                    return true;
                }
            }
            return false;
        }

        private void IntegerValidationTextBox(object sender, TextCompositionEventArgs e)
        {
            // Cancels any input text that contains a non-digit character, so typed letters or
            // signs never reach the boxes.
            Regex regex = new Regex("[^0-9]+");
            if (!string.IsNullOrWhiteSpace(e.Text))
            {
                e.Handled = regex.IsMatch(e.Text);
            }
        }

        private void OnTBLostFocus(object sender, RoutedEventArgs e)
        {
            // Colors the input by the data object's current DataInputMethodID once focus leaves; a
            // null ID leaves the color unchanged.
            object value = ObjReflectionHelper.GetValueForProperty(this.DataContext, "DataInputMethodID");
            if (value != null)
                ((TextBox)sender).Foreground = GetColorCode(value);
        }

        private void OnCBLostFocus(object sender, RoutedEventArgs e)
        {
            object value = ObjReflectionHelper.GetValueForProperty(this.DataContext, "DataInputMethodID");
            if (value != null)
                ((ComboBox)sender).Foreground = GetColorCode(value);
        }

        private SolidColorBrush GetColorCode(object dataInputMethodID)
        {
            // Matching uses object.Equals on the boxed ID, so an ID of a different numeric type
            // than MetaDataID's value never matches. Manual, carryforward and scada each get their
            // own brush, and any other ID gets Pink.
            if (PickListData.DataInputMeta.Any(x => dataInputMethodID.Equals(x.MetaDataID.Value) && x.MetaDataName.Equals("manual", StringComparison.InvariantCultureIgnoreCase)))
            {
                return (SolidColorBrush)new BrushConverter().ConvertFrom("#FF8000");
            }
            else if (PickListData.DataInputMeta.Any(x => dataInputMethodID.Equals(x.MetaDataID.Value) && x.MetaDataName.Equals("carryforward", StringComparison.InvariantCultureIgnoreCase)))
            {
                return (SolidColorBrush)new BrushConverter().ConvertFrom("#034FD3");
            }
            else if (PickListData.DataInputMeta.Any(x => dataInputMethodID.Equals(x.MetaDataID.Value) && x.MetaDataName.Equals("scada", StringComparison.InvariantCultureIgnoreCase)))
            {
                return (SolidColorBrush)new BrushConverter().ConvertFrom("#1A9C0A");
            }
            return Brushes.Pink;
        }
    }
}
