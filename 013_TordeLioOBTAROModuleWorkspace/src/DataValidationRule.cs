/*
 * Checks a value typed into a WPF binding against the attribute metadata that a BindingProxy
 * exposes: string length, numeric ranges, integer and date formats, and tank gauge heights against
 * tank strapping tables. Validate first normalizes the value: a picklist becomes its metadata ID,
 * an "H:M" entry becomes seconds, and a well downtime becomes days. It then picks checks by the
 * attribute's data type. Each failure clears the input element's tooltip through TryClearToolTip
 * and returns an invalid result whose message is built from resource strings. An exception
 * anywhere in Validate makes the value count as valid.
 */
#region Using

using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using TordeLio.OBTARO.Common.Requests;
using TordeLio.OBTARO.DataEntities;
using TordeLio.OBTARO.Model.ModelExt;
using TordeLio.OBTARO.Common.Utils;
using TordeLio.OBTAROModule.Workspace.Properties;

#endregion

namespace TordeLio.OBTAROModule.Workspace
{
    /// <summary>
    /// WPF validation rule whose checks are driven entirely by the attribute, reading and selection
    /// state held in Proxy rather than by its own settings.
    /// </summary>
    public class DataValidationRule : ValidationRule
    {
        /// <summary>
        /// Must be set before the binding validates, because every input Validate reads comes from
        /// it; if it is null, Validate throws and the outer catch returns a valid result.
        /// </summary>
        public BindingProxy Proxy { get; set; }

        /// <summary>
        /// Removes any locally set tooltip from the proxy's input element when that element is a
        /// Control, so the invalid result's message is what shows; all exceptions are swallowed so
        /// tooltip trouble never changes the validation outcome.
        /// </summary>
        private void TryClearToolTip()
        {
            try
            {
                if (Proxy.InputEle != null && Proxy.InputEle is Control)
                    (Proxy.InputEle as Control).ClearValue(FrameworkElement.ToolTipProperty);
            }
            catch (Exception) { }
        }

        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            try
            {
                var AttrInfo = Proxy.Attribute;
                var ReadingObj = Proxy.Reading;
                // Reading .Value makes a stop object without an ID throw here, which the outer
                // catch turns into a valid result.
                var StopObjID = Proxy.SelectedStopObject.StopObjectID.Value;
                // A proxy reading of another type throws InvalidCastException, which also ends in
                // a valid result.
                ReadingInfo objReading = (ReadingInfo)Proxy.ObjReading;

                #region Null handling

                // MS.Internal.NamedObject is the WPF sentinel type for placeholder values such as
                // DependencyProperty.UnsetValue, so a binding that has no real reading yet is
                // accepted without checks.
                if (ReadingObj == null || ReadingObj.GetType().FullName.Equals("MS.Internal.NamedObject"))
                {
                    return new ValidationResult(true, null);
                }
                #endregion

                #region PickList Validation
                // A picklist selection is swapped for its metadata ID so that the later int path
                // parses a number; a null ID makes .Value throw and the value passes.
                if (AttrInfo.AttributeTypeName.Equals("Picklist", StringComparison.CurrentCultureIgnoreCase) && value != null && value is PickList)
                {
                    var i = (value as PickList).PickLists.MetaDataID;
                    value = i.Value;
                }
                #endregion

                #region String Length Validation
                if (AttrInfo.AttributeTypeName.Equals("String", StringComparison.CurrentCultureIgnoreCase))
                {
                    // Both lengths at 0 means no length rule. Otherwise both bounds are inclusive:
                    // with MinLength 2 and MaxLength 5, "abcdef" (6 characters) fails and "abc"
                    // passes.
                    if (AttrInfo.MinLength != 0 || AttrInfo.MaxLength != 0)
                    {
                        if (value != null)
                        {
                            if (!(value.ToString().Length >= AttrInfo.MinLength && value.ToString().Length <= AttrInfo.MaxLength))
                            {
                                TryClearToolTip();
                                return new ValidationResult(false,
                                   Resources.WSDP_StringLengthErrMsg1 +
                                        AttrInfo.MinLength +
                                        Resources.WSDP_MinMaxValidationErrMsg2 +
                                        AttrInfo.MaxLength + Resources.WSDP_StringLengthErrMsg2);
                            }
                        }
                    }
                }
                #endregion

                #region Range validation
                if (value != null)
                {

                    #region Decimal Validation, Downtime needs to Convert to Decimal

                    // The data type is compared case-sensitively, so only the exact text "decimal"
                    // reaches this branch.
                    if (AttrInfo.AttributeDataType.Equals("decimal"))
                    {
                        bool ischkEntity = false;
                        string strvalue = value.ToString();
                        // For inch-based units on tank entities, the number checked is the value
                        // already stored on the reading object, not the value argument.
                        if (!string.IsNullOrWhiteSpace(AttrInfo.UnitOfMeasure) && (AttrInfo.UnitOfMeasure.ToUpper().Equals("IN") || AttrInfo.UnitOfMeasure.ToUpper().Equals("INCH") || AttrInfo.UnitOfMeasure.ToUpper().Equals("INCHES") || AttrInfo.UnitOfMeasure.ToUpper().Equals("FT/INCHES")))
                        {
                            if (AttrInfo.AttributeEntityName.ToUpper().Contains("TANK"))
                            {
                                var val = ObjReflectionHelper.GetValueForProperty(ReadingObj, AttrInfo.AttributeName);
                                // Custom attributes keep their values in the reading's
                                // CustomReadings.DecimalReadings, found by matching ReadingID and
                                // AttributeID; if no row matches, FirstOrDefault returns null, the
                                // access throws, and the value passes.
                                if (AttrInfo.IsCustom == 1)
                                {
                                    var decreads =
                                   (ObservableCollection<DecimalReading>)ObjReflectionHelper.GetValueForProperty(ObjReflectionHelper.GetValueForProperty(this.Proxy.ObjReading, "CustomReadings"), "DecimalReadings");
                                    if (decreads != null)
                                        val = decreads.
                                          Where(
                                              x => x.ReadingID ==
                                                   (long)ObjReflectionHelper.GetValueForProperty(ReadingObj, "ReadingID") &&
                                                   x.AttributeID == AttrInfo.AttributeID).FirstOrDefault().Value;
                                }
                                // Sends the parsed number to the tank strapping check below
                                // instead of the MinValue/MaxValue check.
                                ischkEntity = true;
                                strvalue = val.ToString();
                            }
                        }

                        #region Convert HR:MN <-> Decimal formats for WellReading:DowntTime when Unit of Measure is Hours:Minutes = True

                        // WellReading.DownTime is read from the reading object as seconds and
                        // divided by 86400 to get days, for example 43200 gives 0.5. Any non-blank
                        // unit enables this, an empty stored downtime is accepted at once, and
                        // unparseable text is rejected.
                        if (!string.IsNullOrWhiteSpace(AttrInfo.UnitOfMeasure) && AttrInfo.AttributeEntityName.Equals("WellReading", StringComparison.CurrentCultureIgnoreCase) && AttrInfo.AttributeName.Equals("DownTime", StringComparison.CurrentCultureIgnoreCase))
                        {
                            var downtime = ObjReflectionHelper.GetValueForProperty(ReadingObj, AttrInfo.AttributeName);
                            double dt = Double.MinValue;
                            if (downtime != null && !string.IsNullOrWhiteSpace(downtime.ToString()))
                            {
                                if (double.TryParse(downtime.ToString(), out dt))
                                {
                                    dt = dt / (24 * 60 * 60);
                                    strvalue = dt.ToString();
                                }
                                else
                                {
                                    TryClearToolTip();
                                    return new ValidationResult(false, Resources.WSVM_WrongDTValErrTxt + (downtime.ToString() == null ? "NULL" : downtime.ToString()));
                                }
                            }
                            else
                                return new ValidationResult(true, null);

                        }

                        #endregion

                        #region Convert HR:MN <-> Decimal formats when Unit of Measure is Hours:Minutes = True

                        // An "H:M" entry becomes seconds, for example "1:30" gives 3600 + 1800 =
                        // 5400. Because this runs after the tank and downtime blocks, its result
                        // replaces theirs when several apply. Input without a colon throws
                        // IndexOutOfRangeException, which the local catch reports as a bad time.
                        if (!string.IsNullOrWhiteSpace(AttrInfo.UnitOfMeasure) && (AttrInfo.UnitOfMeasure.ToUpper().Equals("SEC") || AttrInfo.UnitOfMeasure.ToUpper().Equals("SECS") || AttrInfo.UnitOfMeasure.ToUpper().Equals("SECONDS")))
                        {
                            var dttmval = value.ToString();
                            if (!string.IsNullOrWhiteSpace(dttmval))
                            {
                                try
                                {
                                    var arry = dttmval.Split(':');
                                    double ds1 = (Convert.ToDouble(arry[0].ToString()) * 60 * 60) + (Convert.ToDouble(arry[1].ToString()) * 60);
                                    strvalue = ds1.ToString();
                                }
                                catch (Exception)
                                {
                                    TryClearToolTip();
                                    return new ValidationResult(false, Resources.WSVM_WrongTimeValErrTxt + (dttmval == null ? "NULL" : dttmval.ToString()));
                                }
                            }
                            else
                                return new ValidationResult(true, null);
                        }
                        #endregion

                        // A blank strvalue skips every numeric check below and ends valid at the
                        // final return.
                        double res = Double.MinValue;
                        if (!string.IsNullOrWhiteSpace(strvalue) && double.TryParse(strvalue, out res))
                        {
                            if (ischkEntity)
                            {
                                #region Check with Tank Strapping

                                var route = Proxy.SelectedRoute;
                                var sto = Proxy.SelectedStopObject;
                                var reqCtxt = new RequestContext();
                                reqCtxt.RouteID = route.RouteID;
                                reqCtxt.TankStrappingID = sto.TankStrappingID;
                                // Built from the proxy's reading object; an empty strapping list
                                // leaves no height limit, so the value passes.
                                ObservableCollection<TankStrapping> tsds = objReading.TankLists.TankStrappings;
                                if (tsds.Count() > 0)
                                {
                                    // The row with the largest ToHeight gives the highest gauge
                                    // the tank table allows. With a top ToHeight of 120 and a
                                    // reading of 130, validation fails and the message shows 120
                                    // as an inch display value.
                                    var td = tsds.OrderByDescending(x => x.ToHeight).First();
                                    // ToHeight is nullable, and a comparison with null is false,
                                    // so a top row without a height lets any reading pass.
                                    if (res > td.ToHeight)
                                    {
                                        decimal val = 0;
                                        if (td.ToHeight != null)
                                            if (decimal.TryParse(td.ToHeight.Value.ToString(), out val))
                                            {
                                                string str = DisplayValueHelper.GetDisplayValue(val, "inch",
                                                    Proxy.SelectedStopObject);
                                                TryClearToolTip();
                                                return
                                                    new ValidationResult(false,
                                                        Resources.WSDP_GaugeValValidationMsg1 + str +
                                                        Resources.WSDP_GaugeValValidationMsg2);
                                            }
                                    }

                                #endregion
                                }
                            }
                            else
                            {
                                // MinValue and MaxValue both 0 means no range is configured, so
                                // any number is accepted.
                                if (AttrInfo.MinValue == 0 && AttrInfo.MaxValue == 0)
                                    return new ValidationResult(true, null);

                                // The bounds are nullable, and a null bound leaves that side of
                                // the range open.
                                if (!((AttrInfo.MinValue == null || res >= AttrInfo.MinValue) && (AttrInfo.MaxValue == null || res <= AttrInfo.MaxValue)))
                                {
                                    TryClearToolTip();
                                    return new ValidationResult(false,
                                        Resources.WSDP_MinMaxValidationErrMsg1 +
                                              AttrInfo.MinValue + Resources.WSDP_MinMaxValidationErrMsg2 + AttrInfo.MaxValue);
                                }
                            }
                        }
                        else if (!string.IsNullOrWhiteSpace(strvalue))
                        {
                            TryClearToolTip();
                            return new ValidationResult(false, Resources.WSDP_NumValueErrMsg);
                        }

                    }

                    #endregion

                    #region Integer Validation
                    else if (AttrInfo.AttributeDataType.Equals("int"))
                    {
                        // Same flow as the decimal path, except the converted seconds overwrite
                        // value itself before it is parsed as an int.
                        int intRes = int.MinValue;

                        #region Convert HR:MN <-> Decimal formats when Unit of Measure is Hours:Minutes = True

                        if (!string.IsNullOrWhiteSpace(AttrInfo.UnitOfMeasure) && (AttrInfo.UnitOfMeasure.ToUpper().Equals("SEC") || AttrInfo.UnitOfMeasure.ToUpper().Equals("SECS") || AttrInfo.UnitOfMeasure.ToUpper().Equals("SECONDS")))
                        {
                            var dttmval = value.ToString();
                            if (!string.IsNullOrWhiteSpace(dttmval))
                            {
                                try
                                {
                                    var arry = dttmval.Split(':');
                                    double ds1 = (Convert.ToDouble(arry[0].ToString()) * 60 * 60) + (Convert.ToDouble(arry[1].ToString()) * 60);
                                    // "1:30" becomes "5400", which then parses as an int; a
                                    // fractional result such as "0:0.5" giving "30" also parses.
                                    value = ds1.ToString();
                                }
                                catch (Exception)
                                {
                                    TryClearToolTip();
                                    return new ValidationResult(false, Resources.WSVM_WrongTimeValErrTxt + (dttmval == null ? "NULL" : dttmval.ToString()));
                                }
                            }
                            else
                                return new ValidationResult(true, null);
                        }
                        #endregion

                        // Picklist attributes arrive here as metadata IDs, so a parsed ID is
                        // accepted at once without any range check.
                        if (int.TryParse(value.ToString(), out intRes))
                        {
                            if (AttrInfo.AttributeTypeName.Equals("Picklist", StringComparison.CurrentCultureIgnoreCase))
                                return new ValidationResult(true, null);
                            
                            // Same open range as the decimal path: both bounds 0 skip the check,
                            // and a null bound leaves that side open.
                            if (AttrInfo.MinValue == 0 && AttrInfo.MaxValue == 0)
                                return new ValidationResult(true, null);
                            if (!((AttrInfo.MinValue == null || intRes >= AttrInfo.MinValue) && (AttrInfo.MaxValue == null || intRes <= AttrInfo.MaxValue)))
                            {
                                TryClearToolTip();
                                return new ValidationResult(false, Resources.WSDP_MinMaxValidationErrMsg1 + AttrInfo.MinValue +
                                                 Resources.WSDP_MinMaxValidationErrMsg2 + AttrInfo.MaxValue);
                            }
                        }
                        else if (!string.IsNullOrWhiteSpace(value.ToString()))
                        {
                            // Non-blank text that is not an int is rejected; blank text passes.
                            TryClearToolTip();
                            return new ValidationResult(false, Resources.WSDP_NumValueErrMsg);
                        }
                    }
                    #endregion

                    #region Date validation
                    else if (AttrInfo.AttributeDataType.Equals("datetime"))
                    {
                        DateTime dt = DateTime.MinValue;
                        // Only the format is checked, using DateTime.TryParse with the current
                        // culture; blank text passes and no date range applies.
                        if (!DateTime.TryParse(value.ToString(), out dt) && !string.IsNullOrWhiteSpace(value.ToString()))
                        {
                            TryClearToolTip();
                            return new ValidationResult(false, Resources.WSDP_DateFieldRequiredMsg);
                        }
                    }
                    #endregion
                }
                #endregion

                // Data types other than decimal, int and datetime, and a null value, pass with no
                // further checks.
                return new ValidationResult(true, null);
            }
            catch (Exception)
            {
                // Any exception, such as a missing proxy member, a failed cast or a missing custom
                // reading, makes the value count as valid.
                return new ValidationResult(true, null);
            }
        }
    }
}
