/*
 * Edits one gauge reading of a stop object as feet, inches and a fraction, and stores it as a
 * single decimal inch value. FillPopupValues reads the current value from the DataContext property
 * or from a custom DecimalReading, splits it into the four text boxes, and keeps those strings as
 * a baseline. When the control is hidden without the close button, any box that differs from that
 * baseline triggers SaveValues. SaveValues converts the boxes back to inches, validates the result
 * against a custom formula and the tank's highest strapping height, writes it, marks it as manual
 * input, updates the visible toggle button and closes the popup. The attribute, the reading set
 * and the parent popup are cached on Loaded and used by the save path.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using TordeLio.OBTARO.BL.Impls;
using TordeLio.OBTARO.Common.Requests;
using TordeLio.OBTARO.Common.Utils;
using TordeLio.OBTARO.DataEntities;
using TordeLio.OBTARO.Infrastructure;
using TordeLio.OBTAROModule.Workspace.ViewModels;
using TordeLio.OBTARO.Model.ModelExt;
using Route = TordeLio.OBTARO.DataEntities.Route;
using StopObject = TordeLio.OBTARO.DataEntities.StopObject;

namespace TordeLio.OBTAROModule.Workspace.UserControls
{
    /// <summary>
    /// Interaction logic for GaugeValuePopup.xaml
    /// </summary>
    public partial class GaugeValuePopup : UserControl
    {
        #region Local/Private Variables

        /// <summary>
        /// Guards the LayoutUpdated handler so the popup is filled from it at most once.
        /// </summary>
        private bool loadedAlready = false;
        private WorkspaceViewViewModel wsvvm;
        private AttributeInfo attr;
        /// <summary>
        /// Baseline texts of the four boxes, set by AssignValues and compared with the boxes on
        /// hide. The empty feet and inch values and the "0" numerator match what FillPopupValues
        /// shows for a missing reading, so an untouched empty popup does not save.
        /// </summary>
        private string feetVal = string.Empty;
        private string inchVal = string.Empty;
        private string numVal = "0";
        /// <summary>
        /// Also the denominator shown for an empty reading. It is replaced first by the
        /// MaxGaugeDenominator setting and then by nonzero object-level metadata.
        /// </summary>
        private string denVal = "64";
        /// <summary>
        /// readingVal holds the inch value last read or saved. fullRdngs holds the ReadingInfo
        /// cached on Loaded, stored as object and cast back in SaveValues.
        /// </summary>
        private object readingVal, fullRdngs;
        /// <summary>
        /// Cached on Loaded; SaveValues closes this popup after a successful save.
        /// </summary>
        private Popup parentPopup;
        /// <summary>
        /// Set by the close button so the hide handler discards edits; FillPopupValues resets it.
        /// </summary>
        bool isCloseClicked = false;

        private List<string> _coreReadingsWithCustomAttributes = new List<string>() { "DualPhaseOilWaterTankReading" };

        #endregion

        public GaugeValuePopup()
        {
            InitializeComponent();

            // LayoutUpdated fires for layout passes anywhere in the tree, so the flag limits
            // filling to the first pass in which this control has a size and is not yet Loaded.
            this.LayoutUpdated += (o, e) =>
            {
                if (!loadedAlready && !this.IsLoaded)
                {
                    if (this.ActualHeight > 0 || this.ActualWidth > 0)
                    {
                        FillPopupValues();
                        loadedAlready = true;
                    }
                }
            };
            this.IsVisibleChanged += new DependencyPropertyChangedEventHandler(GaugeValue_IsVisibleChanged);

            // When present, the configured value replaces the default "64" as text; it is not
            // checked to be a number here.
            if (ConfigurationManager.AppSettings["MaxGaugeDenominator"] != null)
            {
                denVal = ConfigurationManager.AppSettings["MaxGaugeDenominator"];
            }

            bool editableDenominator = false;
            // TryParse leaves false when the setting is missing or not a boolean, so the
            // denominator box is disabled by default.
            Boolean.TryParse(ConfigurationManager.AppSettings["IsGaugeDenominatorEditable"], out editableDenominator);
            DenominatorTxtBox.IsEnabled = editableDenominator;
        }

        /// <summary>
        /// This event handles the visibility change of the popup.
        /// It fills the values when shown as a child screen and
        /// saves changed values when the popup gets hidden.
        /// </summary>
        /// <param name="sender"> </param>
        /// <param name="e"> e holds the old and new visibility</param>
        private void GaugeValue_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Exceptions are swallowed so a visibility change never surfaces an error.
            try
            {
                // Only popups tagged "ChildScreen" are refilled each time they appear; the others
                // rely on the one-time LayoutUpdated fill.
                if ((bool)e.NewValue && this.Tag != null && this.Tag.ToString().Equals("ChildScreen"))
                {
                    FillPopupValues();
                }

                // OldValue true means the control is being hidden. The save runs only if some box
                // differs from its baseline, e.g. feetVal "3" with the feet box now "4"; opening
                // and closing without edits writes nothing.
                if ((bool)e.OldValue && !isCloseClicked)
                {
                    if (validateField(feetVal, FeetTxtBox.Text) || validateField(inchVal, InchTxtBox.Text)
                         || validateField(numVal, NumeratorTxtBox.Text) || validateField(denVal, DenominatorTxtBox.Text))
                    {
                        SaveValues();
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// This method checks whether default values of popup and
        /// changed values of popup are same or not.Returns true if
        /// they are different else false.
        /// </summary>
        /// <param name="defaultVal"> Original value of textbox</param>
        /// <param name="changedVal"> Value after changing textbox</param>
        /// <returns>Returns true if
        /// they are different else false.</returns>
        bool validateField(object defaultVal, object changedVal)
        {
            // changedVal.ToString().Equals(defaultVal) uses Equals(object), which is true only
            // when defaultVal is a string with the same text. A null baseline counts as changed
            // only when the box is non-empty.
            bool returnval = false;
            if (defaultVal == null && changedVal != null && !changedVal.ToString().Equals(""))
            {
                returnval = true;
            }
            else if (defaultVal != null && changedVal != null && !changedVal.ToString().Equals(defaultVal))
            {
                returnval = true;
            }
            return returnval;
        }

        /// <summary>
        /// This event fills the values in gauge popup on loading
        /// </summary>
        private void FillPopupValues()
        {
            // Reopening clears the close flag so the next hide can save again.
            isCloseClicked = false;

            //Clear validations if any
            foreach (TextBox innerTextBox in VisualTreeHelpers.FindVisualChildren<TextBox>(this))
            {
                innerTextBox.ToolTip = null;
                ValidationsHelper.ValidationClear(innerTextBox);
            }

            // These locals shadow the fields of the same names and are read fresh here, while
            // SaveValues uses the fields cached in UserControl_Loaded.
            AttributeInfo attr = AttachedProperties.GetAttributeInfo(this);
            ReadingInfo fullRdngs = AttachedProperties.GetReadingObj(this);
            wsvvm = AttachedProperties.GetWSVM(this);


            // Falls back to the view model's readings when none is attached to the control.
            if (fullRdngs == null && AttachedProperties.GetWSVM(this) != null)
            {
                fullRdngs = AttachedProperties.GetWSVM(this).ObjReadings;
            }

            FormulaEngineIntegrationObjectBL feiObject = new FormulaEngineIntegrationObjectBL();

            if (attr != null)
            {
                object reading = DataContext;

                // The metadata key comes from configuration; an empty key is passed when it is not
                // configured.
                object maxDenominator = feiObject.GetObjLevelMetadataValue(wsvvm.SelectedStopObject, ConfigurationManager.AppSettings["EAVMaxGaugeDenominatorKey"] ?? "", "");

                // A nonzero metadata value replaces denVal, which is both the denominator shown
                // for an empty reading and the denominator baseline, until AssignValues overwrites
                // it.
                if (wsvvm != null && maxDenominator != null && !ObjReflectionHelper.IsValuesEqual(maxDenominator, 0))
                {
                    denVal = maxDenominator.ToString();
                }

                if (attr.IsCustom != null)
                {
                    if (attr.IsCustom != null)
                    {
                        // Custom attributes (IsCustom 1) whose entity is not listed in
                        // CoreReadingsWithCustomAttributes keep their value in
                        // CustomReadings.DecimalReadings, keyed by ReadingID and AttributeID. All
                        // other attributes are read from the reading's property named
                        // AttributeName by reflection.
                        if (attr.IsCustom == 1 && !wsvvm.CoreReadingsWithCustomAttributes.Contains(attr.AttributeEntityName))
                        {
                            if (fullRdngs != null && fullRdngs.CustomReadings != null)
                            {
                                // The unboxing cast requires ReadingID to be exactly a long.
                                long readingID = (long)ObjReflectionHelper.GetValueForProperty(reading, "ReadingID");

                                DecimalReading rd = fullRdngs.CustomReadings.DecimalReadings.FirstOrDefault(x => x.ReadingID.Value == readingID && x.AttributeID.Value == attr.AttributeID.Value);

                                // If no matching custom entry exists, the reading has no gauge
                                // (not the value of the reading the popup showed before).
                                readingVal = null;
                                if (rd != null && rd.Value.HasValue)
                                {
                                    readingVal = rd.Value.Value;
                                }
                            }
                        }
                        else
                            readingVal = ObjReflectionHelper.GetValueForProperty(reading, attr.AttributeName);
                    }
                }
                else
                    readingVal = ObjReflectionHelper.GetValueForProperty(reading, attr.AttributeName);

                // Convert.ToDecimal accepts both the double from a DecimalReading and a numeric
                // core property.
                if (readingVal != null)
                {
                    AssignValues(Convert.ToDecimal(readingVal), wsvvm.SelectedStopObject);
                }
                else
                {
                    // No stored value shows a blank form with a zero numerator and the current
                    // denominator.
                    FeetTxtBox.Text = string.Empty;
                    InchTxtBox.Text = string.Empty;
                    NumeratorTxtBox.Text = "0";
                    DenominatorTxtBox.Text = denVal;
                }
            }

            // Puts the cursor in the feet box so typing can start at once.
            FeetTxtBox.Focus();

        }

        private void SaveValues()
        {
            try
            {
                // Returns 0 when the denominator box is empty or zero.
                decimal inchvalue = CalculateInches();
                readingVal = inchvalue;

                // An open ticket popup decides both the ShouldSync flag and whether calculated
                // formulas are recomputed.
                bool ticketOpen = (wsvvm != null && wsvvm.IsTicketPopupOpen);
                bool isCustomVal = false;

                // Uses the readings cached on Loaded, falling back to the view model's readings.
                ReadingInfo fullRdngs = (ReadingInfo)this.fullRdngs;
                if (fullRdngs == null && wsvvm != null)
                {
                    fullRdngs = wsvvm.ObjReadings;
                }

                object gaugeReading = this.DataContext;
                // Failed validation writes nothing and leaves the popup open, with error tooltips
                // on the boxes.
                bool isValidated = _ValidateValue(gaugeReading, inchvalue, attr, fullRdngs);

                ObjReflectionHelper.GetValueForProperty(gaugeReading, "ShouldSync");
                if (isValidated)
                {
                    if (ticketOpen)
                    {
                        ObjReflectionHelper.SetValueFromObject(gaugeReading, "ShouldSync", 1);
                    }

                    // IsCompleted is set on both the custom and core paths.
                    ObjReflectionHelper.SetValueFromObject(gaugeReading, "IsCompleted", 1);

                    if (attr.IsCustom != null)
                    {
                        if (attr.IsCustom != null)
                        {
                            // Same custom/core split as FillPopupValues, so a value is saved where
                            // it was read from.
                            if (attr.IsCustom == 1 && !wsvvm.CoreReadingsWithCustomAttributes.Contains(attr.AttributeEntityName))
                            {
                                isCustomVal = true;

                                if (fullRdngs != null && fullRdngs.CustomReadings != null)
                                {
                                    long readingID = (long)ObjReflectionHelper.GetValueForProperty(gaugeReading, "ReadingID");
                                    DecimalReading decimalReading = fullRdngs.CustomReadings.DecimalReadings.FirstOrDefault(x => x.ReadingID.Value == readingID && x.AttributeID.Value == attr.AttributeID.Value);

                                    // The first save of a custom value adds a new entry with
                                    // CustomReading 0. Edited entries get ColorCodeYellow, like
                                    // core values.
                                    if (decimalReading == null)
                                    {
                                        decimalReading = new DecimalReading()
                                        {
                                            ReadingID = readingID,
                                            CustomReading = 0,
                                            AttributeID = attr.AttributeID,
                                            Value = Convert.ToDouble(inchvalue),
                                            ColorCode = (long)ColorCodes.ColorCodeYellow
                                        };

                                        fullRdngs.CustomReadings.DecimalReadings.Add(decimalReading);
                                    }
                                    else
                                    {
                                        decimalReading.Value = Convert.ToDouble(inchvalue);
                                        decimalReading.ColorCode = (long)ColorCodes.ColorCodeYellow;
                                    }
                                }
                            }
                            else
                            {
                                // Core path: writes the inch value to the reading's property and
                                // marks that attribute's entry in ColorCodeDict.
                                ObjReflectionHelper.SetValueFromObject(gaugeReading, attr.AttributeName, inchvalue);

                                var colorCodeDict = ObjReflectionHelper.GetValueForProperty(gaugeReading, "ColorCodeDict") as Dictionary<string, byte>;
                                if (colorCodeDict != null)
                                {
                                    colorCodeDict[attr.AttributeName] = (byte)ColorCodes.ColorCodeYellow;
                                }
                            }
                        }
                    }
                    else
                    {
                        ObjReflectionHelper.SetValueFromObject(gaugeReading, attr.AttributeName, inchvalue);

                        var colorCodeDict = ObjReflectionHelper.GetValueForProperty(gaugeReading, "ColorCodeDict") as Dictionary<string, byte>;
                        if (colorCodeDict != null)
                        {
                            colorCodeDict[attr.AttributeName] = (byte)ColorCodes.ColorCodeYellow;
                        }
                    }

                    // First throws when no "manual" entry exists. The catch below logs that, but
                    // the value written above stays.
                    long? manualinputid = PickListData.DataInputMeta.First(a => a.MetaDataName.Equals("manual", StringComparison.CurrentCultureIgnoreCase)).MetaDataID;

                    ObjReflectionHelper.SetValueFromObject(gaugeReading, "Datainputmethodid", manualinputid);
                    AttachedProperties.SetInchValue(this, inchvalue);

                    //close popup
                    ToggleButton toggleButtonChk = null;
                    // The first visible ToggleButton under the popup's parent is treated as the
                    // button that opened this popup.
                    foreach (ToggleButton tgButtonChk in VisualTreeHelpers.FindVisualChildren<ToggleButton>(parentPopup.Parent))
                    {
                        if (tgButtonChk.IsVisible)
                        {
                            toggleButtonChk = tgButtonChk;
                            break;
                        }
                    }
                    if (parentPopup != null && toggleButtonChk != null)
                    {
                        //re-calculating all calculated fields from both core and custom readings for current and previous route.
                        if (ticketOpen)
                        {
                            // Recomputation gets the attributes selected in the same entity view
                            // as the edited one.
                            FormulaCalculationHelper.UpdateCalculatedFormulas(gaugeReading, attr, VisualTreeHelpers.FindAncestor<ItemsControl>(toggleButtonChk),
                                                                              wsvvm.obtaroData, fullRdngs, isCustomVal
                                                                              , wsvvm.obtaroData.AllAttrs.Where(x => x.EntityViewID == attr.EntityViewID && x.IsSelected == 1).ToList(),
                                                                              wsvvm.SelectedStopObject);
                        }

                        // The button shows the formatted inches in the same brush GetColorCode
                        // returns for manual input.
                        toggleButtonChk.Content = DisplayValueHelper.GetDisplayValue(inchvalue, "inch", wsvvm.SelectedStopObject);
                        toggleButtonChk.Foreground = (SolidColorBrush)new BrushConverter().ConvertFrom("#FF8000");

                        // Closing hides this control and so raises IsVisibleChanged.
                        parentPopup.IsOpen = false;
                        toggleButtonChk.Focus();
                    }
                }
            }
            catch (Exception e)
            {
                // Failures are logged and not rethrown, so the popup simply stays as it is.
                Logger.Log("Exception at saving gauge value", EventLogEntryType.Error, e);
            }

        }

        private void AssignValues(decimal reading, StopObject stpObj)
        {
            // toNearestSixteenth returns the feet, inches, numerator and denominator strings for
            // the stop object. They become both the box texts and the baseline, so an unedited
            // hide does not save.
            Tuple<string, string, string, string> vals = InchPopupHelper.toNearestSixteenth(reading, stpObj);

            FeetTxtBox.Text = vals.Item1;
            InchTxtBox.Text = vals.Item2;
            NumeratorTxtBox.Text = vals.Item3;
            DenominatorTxtBox.Text = vals.Item4;

            feetVal = vals.Item1;
            inchVal = vals.Item2;
            numVal = vals.Item3;
            denVal = vals.Item4;
        }

        private void InchSave_Click(object sender, RoutedEventArgs e)
        {
            SaveValues();
        }

        private bool _ValidateValue(object ReadingObj, decimal valToValidate, AttributeInfo AttrInfo, ReadingInfo ObjReadings)
        {
            try
            {

                // The view model is read again from the attached property here rather than taken
                // from wsvvm.
                WorkspaceViewViewModel wsVM = AttachedProperties.GetWSVM(this);

                Route selRoute = wsVM.SelectedRoute;
                StopObject selStpObj = wsVM.SelectedStopObject;
                RequestContext context = new RequestContext();
                context.RouteID = long.Parse(ObjReflectionHelper.GetValueForProperty(selRoute, "RouteID").ToString());
                context.TankStrappingID = long.Parse(ObjReflectionHelper.GetValueForProperty(selStpObj, "TankStrappingID").ToString());
                var tankStrappings = wsVM.ObjReadings.TankLists.TankStrappings;
                string errorString = string.Empty;
                FormulaEngineIntegrationObjectBL obtaroBL = new FormulaEngineIntegrationObjectBL();
                long stopObjectId = long.Parse(ObjReflectionHelper.GetValueForProperty(selStpObj, "StopObjectID").ToString());

                // The custom formula runs only when it is non-blank. On failure, every text box
                // gets errorString as its tooltip and is marked invalid.
                if (!string.IsNullOrWhiteSpace(AttrInfo.CustomValidationFormula) &&
                                        !obtaroBL.ValidateAgainstCustomFormula(ReadingObj, AttrInfo, wsVM.obtaroData, ref errorString, stopObjectId, ObjReadings, valToValidate, false,
                                                                            wsVM.obtaroData.AllAttrs.Where(x => x.EntityViewID == AttrInfo.EntityViewID && x.IsSelected == 1).ToList(),
                                                                            sObj: selStpObj))
                {
                    foreach (TextBox innerTextBox in VisualTreeHelpers.FindVisualChildren<TextBox>(this))
                    {
                        innerTextBox.ToolTip = errorString;
                        ValidationsHelper.ValidationMarkInvalid(innerTextBox, errorString);
                    }
                    return false;
                }

                // The highest ToHeight in the strapping table is the limit, and only values
                // strictly above it are rejected. For example, with a highest ToHeight of 240, 20
                // ft 1 in (241) is rejected and 240 is accepted.
                if (tankStrappings.Count() > 0)
                {
                    var lastStrapping = tankStrappings.OrderByDescending(x => x.ToHeight).First();
                    var lastMax = lastStrapping.ToHeight;
                    var maxVal = decimal.Parse(lastMax.ToString());
                    if (valToValidate > maxVal)
                    {
                        decimal dispVal;
                        dispVal = 0;

                        string displayValue = string.Empty;

                        // The message shows the limit in the inch display format; the limit part
                        // is empty when it cannot be parsed.
                        if (lastMax.HasValue)
                        {
                            if (lastMax.HasValue)
                            {
                                if (decimal.TryParse(lastMax.Value.ToString(), out dispVal))
                                {
                                    displayValue = DisplayValueHelper.GetDisplayValue(dispVal, "inch", wsVM.SelectedStopObject);
                                }
                            }
                        }

                        foreach (TextBox innerTextBox in VisualTreeHelpers.FindVisualChildren<TextBox>(this))
                        {
                            innerTextBox.ToolTip = Properties.Resources.WSDP_GaugeValValidationMsg1 + " " + displayValue + " " + Properties.Resources.WSDP_GaugeValValidationMsg2;
                            ValidationsHelper.ValidationMarkInvalid(innerTextBox, Properties.Resources.WSDP_GaugeValValidationMsg1 + " " + displayValue + " " + Properties.Resources.WSDP_GaugeValValidationMsg2);
                        }
                        return false;
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                // Any exception, such as a missing selected route or an ID that cannot be parsed,
                // is logged at Information level and counts as valid, so the save goes ahead.
                Logger.Log(ex.ToString(), EventLogEntryType.Information);
                return true;
            }
        }

        private decimal CalculateInches()
        {
            int feet = 0, inches = 0;
            double numer = 0, den = 1;

            int.TryParse(FeetTxtBox.Text, out feet);
            int.TryParse(InchTxtBox.Text, out inches);
            double.TryParse(NumeratorTxtBox.Text, out numer);
            // TryParse sets its out value to 0 on failure, overriding the initial den of 1. An
            // empty denominator therefore gives 0, and the method returns 0.
            double.TryParse(DenominatorTxtBox.Text, out den);

            // Example: 5 ft, 3 in, 7/16 gives 60 + 3 + 0.4375 = 63.4375. The fraction is computed
            // in double before the cast.
            if (den != 0)
                return feet * 12 + inches + (decimal)(numer / den);
            return 0;
        }

        private void CommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Closes through MoveAway without setting isCloseClicked, so the hide handler still
            // saves changed values, unlike the close button.
            MoveAway();
        }

        private void MoveAway()
        {
            // Looks up the enclosing popup afresh rather than using the cached field. It closes
            // the popup and returns focus to the first visible toggle button under its parent.
            Popup parentPopup = VisualTreeHelpers.FindAncestor_Popup<Popup>(this);
            if (parentPopup != null)
            {
                ToggleButton toggleButtonChk = null;
                foreach (ToggleButton tgButtonChk in VisualTreeHelpers.FindVisualChildren<ToggleButton>(parentPopup.Parent))
                {
                    if (tgButtonChk.IsVisible)
                    {
                        toggleButtonChk = tgButtonChk;
                        break;
                    }
                }
                parentPopup.IsOpen = false;
                if (toggleButtonChk != null)
                {
                    toggleButtonChk.Focus();
                }
            }
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            // Set before closing so the hide handler, which checks this flag, discards the edits.
            isCloseClicked = true;
            MoveAway();
        }

        private void TxtBoxGrid_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            var visualElement = e.OriginalSource as FrameworkElement;
            // While Alt is held, WPF reports Key.System and puts the real key in SystemKey; this
            // is what lets Alt+Enter be recognised.
            var key = e.Key == Key.System ? e.SystemKey : e.Key;
            // Tab and Shift+Tab are handled here so focus moves between neighbouring elements
            // without default tab processing.
            if (key == Key.Tab)
            {
                if ((Keyboard.Modifiers & ModifierKeys.Shift) == ModifierKeys.Shift)
                {
                    e.Handled = true;
                    visualElement.MoveFocus(new TraversalRequest(FocusNavigationDirection.Previous));
                }
                else
                {
                    e.Handled = true;
                    visualElement.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                }
            }
            // Enter acts like Tab and Alt+Enter like Shift+Tab; marking the event handled stops
            // the default key processing.
            if (key == Key.Enter)
            {
                if ((Keyboard.Modifiers & ModifierKeys.Alt) == ModifierKeys.Alt)
                {
                    e.Handled = true;
                    visualElement.MoveFocus(new TraversalRequest(FocusNavigationDirection.Previous));
                    return;
                }
                e.Handled = true;
                visualElement.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
            }
        }

        private void IntegerValidationTextBox(object sender, TextCompositionEventArgs e)
        {
            Regex regex = new Regex("[^0-9]+");
            if (!string.IsNullOrWhiteSpace(e.Text))
            {
                // Handled blocks any input containing a non-digit: "7" passes, while "." and "-"
                // are blocked. Whitespace-only text is skipped, so this handler does not block it.
                e.Handled = regex.IsMatch(e.Text);
            }
        }

        private void OnTBLostFocus(object sender, RoutedEventArgs e)
        {
            // Recolours the box by the DataContext's DataInputMethodID; nothing changes when that
            // value is null.
            var val = ObjReflectionHelper.GetValueForProperty(DataContext, "DataInputMethodID");
            if (val != null)
            {
                (sender as TextBox).Foreground = GetColorCode(val);
            }
        }

        private SolidColorBrush GetColorCode(object dataInputMethodID)
        {
            // Matching uses object.Equals against MetaDataID.Value, so a boxed ID of another
            // numeric type matches no entry and falls through to Pink. Names are compared ignoring
            // case, checked in the order manual, carryforward, scada.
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
            else
            {
                return Brushes.Pink;
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Caches the fields SaveValues uses. An exception leaves them as they were.
                attr = AttachedProperties.GetAttributeInfo(this);
                fullRdngs = AttachedProperties.GetReadingObj(this);
                parentPopup = VisualTreeHelpers.FindAncestor_Popup<Popup>(this);
            }
            catch (Exception)
            {

            }
        }

    }
}
