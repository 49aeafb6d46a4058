/*
 * Validates grid cell input for reading attributes in a WPF workspace, using three ValidationRule
 * classes. FormulaValidationRule takes its context from a BindingProxy and first writes the
 * entered value into the bound reading, either as a typed custom-reading row or as a property set
 * by reflection. It then normalises the value and asks the workspace's FIBL object to check it
 * against the attribute's custom formula. A failure is reported either as a blocking error or as a
 * soft red-underline warning. TktValidationRule checks string length, numeric ranges and date
 * parsing against AttributeInfo limits, and TktRequiredValidationRule checks that required
 * attributes are filled.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using TordeLio.OBTARO.Common.Utils;
using TordeLio.OBTARO.DataEntities;
using TordeLio.OBTARO.Infrastructure;
using TordeLio.OBTARO.Model.ModelExt;
using TordeLio.OBTAROModule.Workspace.Properties;

namespace TordeLio.OBTAROModule.Workspace
{
    /// <summary>
    /// Formula check for one cell, with all its context read from Proxy. Proxy is read inside the
    /// try block of Validate, so a null Proxy, or a null member that a branch needs, ends in the
    /// catch, which logs the error and passes the input.
    /// </summary>
    public class FormulaValidationRule : ValidationRule
    {



        /// <summary>
        /// Supplies the attribute definition, the reading row and its reading type, the input
        /// element, the selected stop object and the workspace view model whose data and flags
        /// drive the check.
        /// </summary>
        public BindingProxy Proxy { get; set; }

        /// <summary>
        /// When the attribute has no formula, this returns a passing result. Otherwise it stores
        /// the value in the reading, converts it to the form the formula is given (rounded number,
        /// seconds, picklist ID or parsed inch value), and only then runs the formula. Because the
        /// store comes first, the reading objects keep the entered value even when the check fails.
        /// The outcome depends on WSVM.IsCustomValidationHardStop: hard-stop mode returns invalid,
        /// while soft mode styles a TextBox and returns valid with a ValidationErrorObject.
        /// </summary>
        public override ValidationResult Validate(object value, System.Globalization.CultureInfo cultureInfo)
        {
            try
            {
                AttributeInfo AttrInfo = this.Proxy.Attribute;
                object Reading = this.Proxy.Reading;
                object ObjReading = null;
                // A null reading passes without running the formula or touching any data. So does
                // a reading whose runtime type is WPF's internal MS.Internal.NamedObject, which is
                // a placeholder and not a data row.
                if (Reading == null || Reading.GetType().FullName.Equals("MS.Internal.NamedObject"))
                {
                    return new ValidationResult(true, null);
                }

                var WSVM = this.Proxy.WSVM;
                // All writing and formula work happens only when the attribute has a non-blank
                // formula. Attributes without one fall straight through to the passing result at
                // the end.
                if (!String.IsNullOrWhiteSpace(AttrInfo.CustomValidationFormula))
                {
                    ReadingType rt = this.Proxy.ReadingType;
                    FrameworkElement Ele = this.Proxy.InputEle;
                    long StopObjectID = this.Proxy.SelectedStopObject.StopObjectID.Value;
                    // The proxy's ObjReading is cast to ReadingInfo up front, even for standard
                    // reading types. Its CustomReadings lists hold the custom values written
                    // below, and the same object is also passed to the formula.
                    ReadingInfo ri = (ReadingInfo)this.Proxy.ObjReading;
                    String CustomValidationMessage = String.Empty;
                    // A null DailyReset is read as 0, so only an explicit value is used.
                    long IsDailyReset = this.Proxy.SelectedStopObject.DailyReset == null ? 0 : this.Proxy.SelectedStopObject.DailyReset.Value;
                    string AttrValue = string.Empty;
                      var shouldSync = ObjReflectionHelper.GetValueForProperty(Reading, "ShouldSync");
                      if (shouldSync != null && (long)shouldSync == (-1))
                      {
                          AttrValue = IsDailyReset== 1 ? AttrInfo.ResetValue : AttrInfo.DefaultValue;
                      }

                    // These are the fallback decimal places when AttrInfo.Precision is negative: 8
                    // for custom reading types and 4 for standard ones. For example, a custom
                    // attribute with Precision -1 rounds 1.123456789 to 1.12345679.
                    int decPrecision = 4;
                    int intPrecision = 8;

                    // Custom reading types keep their values in per-type lists on
                    // ri.CustomReadings (string, decimal, integer, bit and date). Each branch
                    // finds the row for this reading and attribute and updates it, or appends a
                    // new row with CustomReading 0 when none exists. Data type names are matched
                    // exactly, so a type outside these five writes nothing.
                    if (rt.IsCustom == 1)
                    {
                        var Precision = AttrInfo.Precision >= 0 ? AttrInfo.Precision : intPrecision;
                        CustomReading cr = (CustomReading)Reading;
                        if (AttrInfo.AttributeDataType.Equals("nvarchar"))
                        {
                            // Rows are matched on both ReadingID and AttributeID. If several rows
                            // match, only the first is updated.
                            StringReading dr = ri.CustomReadings.StringReadings.FirstOrDefault(a => a.ReadingID.Equals(cr.ReadingID) && a.AttributeID.Equals(AttrInfo.AttributeID));
                            if (dr != null)
                            {
                                // Whitespace-only text counts as blank, so the row stores null
                                // rather than spaces.
                                if (value == null || String.IsNullOrWhiteSpace(value.ToString()))
                                {
                                    dr.VALUE = null;
                                }
                                else
                                {
                                    dr.VALUE = value.ToString();
                                }
                            }
                            else
                            {
                                // A new row takes the text exactly as entered, without the
                                // blank-to-null conversion used for existing rows.
                                StringReading StringReading = new StringReading() { AttributeID = AttrInfo.AttributeID, VALUE = value.ToString(), CustomReading = 0, ReadingID = cr.ReadingID };
                                ri.CustomReadings.StringReadings.Add(StringReading);
                            }

                        }
                        else if (AttrInfo.AttributeDataType.Equals("decimal"))
                        {
                            DecimalReading dr = ri.CustomReadings.DecimalReadings.FirstOrDefault(a => a.ReadingID.Equals(cr.ReadingID) && a.AttributeID.Equals(AttrInfo.AttributeID));
                            if (dr != null)
                            {
                                var AttrVal = dr.Value;
                                // Rounding applies unless the unit is one of the listed inch or
                                // seconds units, compared case-insensitively; those units take the
                                // parse-only path below instead. A null unit counts as roundable,
                                // and a WellReading type is rounded whatever its unit.
                                if ((AttrInfo.UnitOfMeasure == null ||
                                     (!AttrInfo.UnitOfMeasure.Equals("in", StringComparison.InvariantCultureIgnoreCase)
                                      && !AttrInfo.UnitOfMeasure.Equals("inch", StringComparison.InvariantCultureIgnoreCase)
                                      && !AttrInfo.UnitOfMeasure.Equals("Ft/Inches", StringComparison.InvariantCultureIgnoreCase)
                                      && !AttrInfo.UnitOfMeasure.Equals("Inches", StringComparison.InvariantCultureIgnoreCase)
                                      && !AttrInfo.UnitOfMeasure.Equals("inch/64", StringComparison.InvariantCultureIgnoreCase)
                                      && !AttrInfo.UnitOfMeasure.ToUpper().Equals("SECS")
                                      && !AttrInfo.UnitOfMeasure.ToUpper().Equals("SEC")
                                      && !AttrInfo.UnitOfMeasure.ToUpper().Equals("SECONDS"))
                                     || rt.EntityRealName.Equals("WellReading", StringComparison.InvariantCultureIgnoreCase)))
                                {
                                    // With Precision 1, the value 1.25 becomes 1.3, because
                                    // MidpointRounding.AwayFromZero sends halves away from zero.
                                    // If the value cannot be converted to a double, the exception
                                    // is swallowed and the value is left as it was.
                                    try
                                    {
                                        // An attribute named downtime, in any case, skips rounding
                                        // here. In both paths below, a non-blank downtime value is
                                        // not written to the row; only a blank entry changes it,
                                        // by clearing it to null.
                                        if (!AttrInfo.AttributeName.Equals("downtime", StringComparison.CurrentCultureIgnoreCase))
                                        value = (Math.Round(Convert.ToDouble(value), (int)Precision, MidpointRounding.AwayFromZero));
                                    }
                                    catch (Exception ex)
                                    {

                                    }

                                    if (value == null || String.IsNullOrWhiteSpace(value.ToString()))
                                    {
                                        dr.Value = null;
                                    }
                                    else
                                    {
                                        if (!AttrInfo.AttributeName.Equals("downtime", StringComparison.CurrentCultureIgnoreCase))
                                            dr.Value = (double)value;
                                    }
                                }
                                else
                                {
                                    // For inch and seconds units, the text is parsed with
                                    // double.TryParse under the current culture and stored
                                    // unrounded. Text that does not parse leaves the row's
                                    // previous value in place.
                                    if (value == null || String.IsNullOrWhiteSpace(value.ToString()))
                                    {
                                        dr.Value = null;
                                    }
                                    else
                                    {
                                        if (!AttrInfo.AttributeName.Equals("downtime", StringComparison.CurrentCultureIgnoreCase))
                                        {
                                            double dVal = 0;
                                            if (Double.TryParse(value.ToString(), out dVal))
                                                dr.Value = dVal;
                                        }
                                    }
                                }
                            }
                            else
                            {

                                // A new decimal row is always rounded, without the unit check
                                // applied to existing rows. Empty text gives a null value.
                                double? dec = null;
                                if (value != null && !String.IsNullOrEmpty(value.ToString()))
                                {
                                    dec = Math.Round(Convert.ToDouble(value), (int)Precision, MidpointRounding.AwayFromZero);
                                }

                                DecimalReading dec1 = new DecimalReading() { AttributeID = AttrInfo.AttributeID, Value = dec, CustomReading = 0, ReadingID = cr.ReadingID };
                                ri.CustomReadings.DecimalReadings.Add(dec1);
                            }

                        }
                        //Time of Day  or no Dat - seconds
                        else if (AttrInfo.AttributeDataType.Equals("int") || AttrInfo.AttributeDataType.Equals("time"))
                        {
                            // A null UnitOfMeasure is treated as not a seconds unit.
                            if (AttrInfo.AttributeTypeName.Equals("Time", StringComparison.CurrentCultureIgnoreCase) || (AttrInfo.UnitOfMeasure != null && (AttrInfo.UnitOfMeasure.ToLower().Contains("second") || AttrInfo.UnitOfMeasure.ToLower().Contains("sec"))))
                            {
                                int hrs = 0;
                                int mins = 0;
                                int secs = 0;
                                // Time attributes, and units containing "sec", are split on ':'
                                // into hours, minutes and optional seconds. Any part that fails
                                // int.TryParse counts as 0, so "ab:10" gives 600.
                                string[] arrTime = value.ToString().Split(':');
                                if (arrTime.Length > 1)
                                {
                                    int.TryParse(arrTime[0], out hrs);
                                    int.TryParse(arrTime[1], out mins);
                                    if (arrTime.Length > 2)
                                        int.TryParse(arrTime[2], out secs);
                                    // For example, "02:15" stores 2*3600 + 15*60 = 8100. An entry
                                    // with no ':' is kept as a number of seconds.
                                    value = (hrs * 60 * 60) + (mins * 60) + secs;
                                }
                            }

                            IntegerReading ir = ri.CustomReadings.IntegerReadings.FirstOrDefault(a => a.ReadingID.Equals(cr.ReadingID) && a.AttributeID.Equals(AttrInfo.AttributeID));
                            if (ir != null)
                            {
                                var AttrVal = ir.Value;
                                // Picklist cells bind a PickList object, so the stored integer is
                                // its PickLists.MetaDataID. Lookup cells store the Lookup's
                                // LookupID, and other integer attributes convert the value itself
                                // with Convert.ToInt32.
                                if (AttrInfo.AttributeTypeName.Equals("Picklist", StringComparison.CurrentCultureIgnoreCase))
                                {
                                    if (value == null || String.IsNullOrWhiteSpace(value.ToString()))
                                    {
                                        ir.Value = null;
                                    }
                                    else
                                    {
                                        ir.Value = Convert.ToInt32((value as PickList).PickLists.MetaDataID);
                                    }
                                }
                                else if (AttrInfo.AttributeTypeName.Equals("Lookup", StringComparison.CurrentCultureIgnoreCase))
                                {
                                    if (value == null || String.IsNullOrWhiteSpace(value.ToString()))
                                    {
                                        ir.Value = null;
                                    }
                                    else
                                    {
                                        ir.Value = Convert.ToInt32((value as Lookup).LookupID);
                                    }
                                }
                                else
                                {
                                    if (value == null || String.IsNullOrWhiteSpace(value.ToString()))
                                    {
                                        ir.Value = null;
                                    }
                                    else
                                    {
                                        ir.Value = Convert.ToInt32(value);
                                    }
                                }
                            }
                            else
                            {
                                // A new integer row is created only when none exists. Existing
                                // rows are updated in place above.
                                if (value == null)
                                {
                                    IntegerReading na = new IntegerReading() { AttributeID = AttrInfo.AttributeID, Value = null, ReadingID = cr.ReadingID, CustomReading = 0 };
                                    ri.CustomReadings.IntegerReadings.Add(na);
                                }
                                else
                                {
                                    // A PickList value stores its MetaDataID, and any other value
                                    // goes through Convert.ToInt32.
                                    IntegerReading IR = new IntegerReading() { AttributeID = AttrInfo.AttributeID, Value = (value is PickList) ? Convert.ToInt32((value as PickList).PickLists.MetaDataID) : Convert.ToInt32(value), ReadingID = cr.ReadingID, CustomReading = 0 };
                                    ri.CustomReadings.IntegerReadings.Add(IR);
                                }
                            }
                        }
                        else if (AttrInfo.AttributeDataType.Equals("bit"))
                        {
                            BitReading dr = ri.CustomReadings.BitReadings.FirstOrDefault(a => a.ReadingID.Equals(cr.ReadingID) && a.AttributeID.Equals(AttrInfo.AttributeID));
                            if (dr != null)
                            {
                                if (value == null || String.IsNullOrWhiteSpace(value.ToString()))
                                {
                                    dr.Value = null;
                                }
                                else
                                {
                                    // Bit values are kept as Int64, so through Convert.ToInt64 a
                                    // bool true stores 1 and false stores 0.
                                    dr.Value = Convert.ToInt64(value);
                                }
                            }
                            else
                            {
                                BitReading BitReading = new BitReading() { AttributeID = AttrInfo.AttributeID, Value = Convert.ToInt64(value), CustomReading = 0, ReadingID = cr.ReadingID };
                                ri.CustomReadings.BitReadings.Add(BitReading);
                            }
                        }
                        else if (AttrInfo.AttributeDataType.Equals("datetime"))
                        {
                            DateReading dr = ri.CustomReadings.DateReadings.FirstOrDefault(a => a.ReadingID.Equals(cr.ReadingID) && a.AttributeID.Equals(AttrInfo.AttributeID));
                            if (dr != null)
                            {
                                if (value == null || String.IsNullOrWhiteSpace(value.ToString()))
                                {
                                    dr.Value = null;
                                }
                                else
                                {
                                    dr.Value = Convert.ToDateTime(value);
                                }
                            }
                            else
                            {
                                // Unlike the blank check for existing rows, only a null value
                                // gives a null date here; every other value goes through
                                // Convert.ToDateTime.
                                DateTime? date = null;
                                if (value != null)
                                {
                                    date = Convert.ToDateTime(value);
                                }
                                DateReading DateReading = new DateReading() { AttributeID = AttrInfo.AttributeID, Value = date, CustomReading = 0, ReadingID = cr.ReadingID };
                                ri.CustomReadings.DateReadings.Add(DateReading);
                            }
                        }

                    }
                    else
                    {
                        // Standard reading types use 4 decimal places by default. The value is
                        // written to the property of the reading object that is named by
                        // AttrInfo.AttributeName.
                        var Precision = AttrInfo.Precision >= 0 ? AttrInfo.Precision : decPrecision;
                        // ObjectTypeName and EntityRealName select the concrete reading class.
                        // Each cast also checks that the bound Reading really is that class: a
                        // mismatch throws InvalidCastException, which the outer catch logs before
                        // passing the input.
                        if (rt.ObjectTypeName.Equals("Well"))
                        {
                            if (rt.EntityRealName.Equals("WellReading"))
                            {
                                ObjReading = (WellReading)Reading;
                            }
                            else if (rt.EntityRealName.Equals("WellTestReading"))
                            {
                                ObjReading = (WellTest)Reading;
                            }
                            else
                            {
                                // An unrecognised entity name leaves ObjReading null, so the
                                // reflection calls below receive a null target.
                                ObjReading = null;
                            }
                        }
                        else if (rt.ObjectTypeName.Equals("Tank"))
                        {
                            if (rt.EntityRealName.Equals("SinglePhaseOilTankReading"))
                            {
                                ObjReading = (SinglePhaseOilTankReading)Reading;
                            }
                            else if (rt.EntityRealName.Equals("SinglePhaseWaterTankReading"))
                            {
                                ObjReading = (SinglePhaseWaterTankReading)Reading;
                            }
                            else if (rt.EntityRealName.Equals("DualPhaseOilWaterTankReading"))
                            {
                                ObjReading = (DualPhaseOilWaterTankReading)Reading;
                            }
                            else if (rt.EntityRealName.Equals("TankRunTicket"))
                            {
                                ObjReading = (TankRunTicket)Reading;
                            }
                            else
                            {
                                ObjReading = null;
                            }
                        }
                        else if (rt.ObjectTypeName.Equals("Meter"))
                        {
                            if (rt.EntityRealName.Equals("DigitalMeterGASReading"))
                            {
                                ObjReading = (DigitalMeterGasReading)Reading;
                            }
                            else if (rt.EntityRealName.Equals("DigitalMeterOilWaterReading"))
                            {
                                ObjReading = (DigitalMeterOilWaterReading)Reading;
                            }
                            else if (rt.EntityRealName.Equals("LACTMeterReading"))
                            {
                                ObjReading = (LactMeterReading)Reading;
                            }
                            else if (rt.EntityRealName.Equals("MeterLACTTicket"))
                            {
                                ObjReading = (MeterLactTicket)Reading;
                            }
                            else if (rt.EntityRealName.Equals("OdometerMeterReading"))
                            {
                                ObjReading = (OdoMeterReading)Reading;
                            }
                            else
                            {
                                ObjReading = null;
                            }
                        }
                        else
                        {
                            // Any object type other than Well, Tank or Meter is treated as
                            // equipment, whatever its EntityRealName.
                            ObjReading = (EquipmentReading)Reading;
                        }
                        var AttrVal = ObjReflectionHelper.GetValueForProperty(ObjReading, AttrInfo.AttributeName);
                        // Here the data type is compared ignoring case, while the custom branch
                        // above matches "decimal" exactly. The rule for which units are rounded is
                        // the same as for custom decimals.
                        if (AttrInfo.AttributeDataType.Equals("decimal", StringComparison.InvariantCultureIgnoreCase))
                        {
                            if ((AttrInfo.UnitOfMeasure == null ||
                                 (!AttrInfo.UnitOfMeasure.Equals("in", StringComparison.InvariantCultureIgnoreCase)
                                  && !AttrInfo.UnitOfMeasure.Equals("inch", StringComparison.InvariantCultureIgnoreCase)
                                  && !AttrInfo.UnitOfMeasure.Equals("Ft/Inches", StringComparison.InvariantCultureIgnoreCase)
                                  && !AttrInfo.UnitOfMeasure.Equals("Inches", StringComparison.InvariantCultureIgnoreCase)
                                  && !AttrInfo.UnitOfMeasure.Equals("inch/64", StringComparison.InvariantCultureIgnoreCase)
                                  && !AttrInfo.UnitOfMeasure.ToUpper().Equals("SECS")
                                  && !AttrInfo.UnitOfMeasure.ToUpper().Equals("SEC")
                                  && !AttrInfo.UnitOfMeasure.ToUpper().Equals("SECONDS"))
                                 || rt.EntityRealName.Equals("WellReading", StringComparison.InvariantCultureIgnoreCase)))
                            {
                                // No downtime exception applies on this path. An unconvertible
                                // value is left unchanged and is still written below.
                                try
                                {
                                    value = (Math.Round(Convert.ToDouble(value), (int)Precision, MidpointRounding.AwayFromZero));
                                }
                                catch (Exception ex)
                                {

                                }
                            }
                        }
                        // Blank or whitespace text is written as null. Anything else, possibly
                        // already rounded to a double, is passed to SetValueFromObject as it is.
                        if (value == null || String.IsNullOrWhiteSpace(value.ToString()))
                        {
                            ObjReflectionHelper.SetValueFromObject(ObjReading, AttrInfo.AttributeName, null);
                        }
                        else
                        {
                            ObjReflectionHelper.SetValueFromObject(ObjReading, AttrInfo.AttributeName, value);
                        }
                    }

                    if (!String.IsNullOrWhiteSpace(AttrInfo.UnitOfMeasure))
                    {
                        // For seconds units, text still in "h:m" form becomes seconds; for
                        // example, "1:30" gives 1*3600 + 30*60 = 5400, and any third seconds part
                        // is ignored. The reading was already written above, so this changes only
                        // what the formula receives. Values converted in the custom integer branch
                        // are already numbers and pass through.
                        if (AttrInfo.UnitOfMeasure.ToLower().Equals("seconds") || AttrInfo.UnitOfMeasure.ToLower().Equals("secs") || AttrInfo.UnitOfMeasure.ToLower().Equals("sec"))
                        {
                            if (value != null && value.ToString().Contains(":"))
                            {
                                value = Convert.ToInt32(value.ToString().Split(':')[0]) * 3600 + Convert.ToInt32(value.ToString().Split(':')[1]) * 60;
                            }
                        }
                    }

                    List<PickList> SelectedListValues = new List<PickList>();
                    // For picklist attributes, the formula receives the MetaDataID instead of the
                    // PickList object. It also gets the picklist options registered for this
                    // reading type and entity view; other attributes pass an empty list.
                    if (AttrInfo.AttributeTypeName.Equals("Picklist", StringComparison.CurrentCultureIgnoreCase))
                    {
                        if (value != null && value is PickList)
                        {
                            value = ((value as PickList).PickLists.MetaDataID.Value);
                        }
                        SelectedListValues = WSVM.ReadingTypeToPicklists[new Tuple<long, long>((long)AttrInfo.ReadingTypeID, (long)AttrInfo.EntityViewID)];
                    }
                    var fie = WSVM.obtaroData.FIBL;
                    // Inch units are parsed from display text by
                    // DisplayValueHelper.ParseDisplayString. This happens after the value was
                    // stored, so only the formula sees the parsed form.
                    if (AttrInfo.UnitOfMeasure != null && value != null && AttrInfo.UnitOfMeasure.ToLower().Contains("inch"))
                    {
                        value = DisplayValueHelper.ParseDisplayString(value.ToString(), "inch");
                    }
                    // The formula is evaluated with the reading, the attribute, the stop object
                    // ID, the custom readings, the normalised value and every selected attribute
                    // of the same entity view. On failure, the message to show comes back through
                    // CustomValidationMessage.
                    if (!fie.ValidateAgainstCustomFormula(Reading, AttrInfo, WSVM.obtaroData, ref CustomValidationMessage, StopObjectID, ri, value, false, WSVM.obtaroData.AllAttrs.Where(x => x.EntityViewID == AttrInfo.EntityViewID && x.IsSelected == 1).ToList(), SelectedListValues, this.Proxy.SelectedStopObject))
                    {
                        // Hard-stop mode blocks the edit. Picklist and Lookup cells are reported
                        // invalid only when WSVM._gridLoadedFirstTime is false; while it is true,
                        // they pass despite the failure.
                        if (WSVM.IsCustomValidationHardStop)
                        {
                            if (AttrInfo.AttributeTypeName.Equals("Picklist", StringComparison.CurrentCultureIgnoreCase) ||
                                AttrInfo.AttributeTypeName.Equals("Lookup", StringComparison.CurrentCultureIgnoreCase))
                            {
                                return new ValidationResult(!WSVM._gridLoadedFirstTime, CustomValidationMessage);
                            }
                            // Other cells have the element's existing validation state cleared
                            // through ValidationsHelper before the failing result is returned.
                            ValidationsHelper.ValidationClear(Ele as Control);
                            return new ValidationResult(false, CustomValidationMessage);
                        }
                        else
                        {
                            // Soft mode only warns: a TextBox gets a 1.5-pixel red underline,
                            // ultra-bold italic text and the message as its tooltip. Other element
                            // types get no warning and fall through to the passing result at the
                            // end.
                            if (Ele is TextBox)
                            {
                                TextDecoration underline = new TextDecoration(TextDecorationLocation.Underline, new Pen(Brushes.Red, 1.5), 0.0, TextDecorationUnit.Pixel, TextDecorationUnit.Pixel);
                                TextDecorationCollection mycoll = new TextDecorationCollection(new List<TextDecoration> { underline });
                                (Ele as TextBox).TextDecorations = mycoll;
                                (Ele as TextBox).FontWeight = FontWeights.UltraBold;
                                (Ele as TextBox).FontStyle = FontStyles.Italic;
                                (Ele as TextBox).ToolTip = CustomValidationMessage;
                                // The result stays valid, so WPF does not block the edit. Its
                                // ErrorContent carries a ValidationErrorObject marked soft, with
                                // the formula's message.
                                return new ValidationResult(true, new ValidationErrorObject(isHardValidation: false, isSoftValidation: true, msg: CustomValidationMessage));
                            }
                        }
                    }
                    else
                    {
                        // In hard-stop mode, a passing check returns at once and leaves the
                        // TextBox styling as it is. In soft mode, the warning styling from an
                        // earlier failure is undone below.
                        if (WSVM.IsCustomValidationHardStop)
                        {
                            return new ValidationResult(true, null);
                        }
                        if (Ele is TextBox)
                        {
                            (Ele as TextBox).TextDecorations = null;
                            (Ele as TextBox).FontWeight = FontWeights.Normal;
                            (Ele as TextBox).FontStyle = FontStyles.Normal;
                            (Ele as TextBox).ClearValue(FrameworkElement.ToolTipProperty);
                        }

                    }
                }

                return new ValidationResult(true, null);
            }
            catch (Exception ex)
            {
                // Any exception in the steps above, such as a failed cast or conversion, is logged
                // and the value is accepted. Writes already made to the reading objects stay in
                // place.
                Logger.Log("Error at custom validation formula", EventLogEntryType.Error, ex);
                return new ValidationResult(true, null);
            }


        }
        /// <summary>
        /// Error content used by the soft-warning path of FormulaValidationRule, which sets
        /// IsSoftValidation to true and IsHardValidation to false and carries the formula's
        /// message.
        /// </summary>
        public class ValidationErrorObject
        {
            public bool IsHardValidation { get; set; }
            public bool IsSoftValidation { get; set; }
            public string Message { get; set; }
            public ValidationErrorObject(bool isHardValidation, bool isSoftValidation, string msg)
            {
                IsHardValidation = isHardValidation;
                IsSoftValidation = isSoftValidation;
                Message = msg;
            }
        }


        /// <summary>
        /// Checks a ticket field against the limits in AttrInfo: string length, a numeric range for
        /// decimal and int, and parseability for decimal, int and datetime. Numbers and dates are
        /// parsed with the thread's current culture, not the cultureInfo argument.
        /// </summary>
        public class TktValidationRule : ValidationRule
        {



            public AttributeInfo AttrInfo { get; set; }

            public object ReadingObj { get; set; }
            public override ValidationResult Validate(object value, System.Globalization.CultureInfo cultureInfo)
            {
                // Length limits apply only to String attributes, and MinLength and MaxLength both
                // 0 means no limit. A null value passes. With limits 2 and 5, "abcdef" has length
                // 6 and fails with a message naming both bounds.
                if (AttrInfo.AttributeTypeName.Equals("String", StringComparison.CurrentCultureIgnoreCase))
                {
                    if (!(AttrInfo.MinLength == 0 && AttrInfo.MaxLength == 0))
                    {
                        if (value == null || (value.ToString().Length >= AttrInfo.MinLength && value.ToString().Length <= AttrInfo.MaxLength))
                        {
                        }
                        else
                        {
                            return new ValidationResult(false, Resources.WSDP_StringLengthErrMsg1 + AttrInfo.MinLength + Resources.WSDP_MinMaxValidationErrMsg2 + AttrInfo.MaxLength + Resources.WSDP_StringLengthErrMsg2);
                        }
                    }
                }
                // The type checks below run only on a non-null value, so an empty cell passes this
                // rule.
                if (value != null)
                {
                    // Text that is not a number fails for decimal attributes even when no range is
                    // set.
                    if (AttrInfo.AttributeDataType.Equals("decimal"))
                    {
                        String doubleVal = value.ToString();
                        double minmaxCheckVal = Double.MinValue;
                        bool isNumeric = double.TryParse(doubleVal, out minmaxCheckVal);
                        if (isNumeric)
                        {
                            // MinValue and MaxValue are nullable. When either is null no range
                            // is applied.
                            if (AttrInfo.MinValue.HasValue && AttrInfo.MaxValue.HasValue && !(AttrInfo.MinValue == 0 && AttrInfo.MaxValue == 0))
                            {
                                // Both bounds are inclusive. With MinValue 10 and MaxValue 100,
                                // the value 100 passes and 100.5 fails.
                                if ((minmaxCheckVal >= AttrInfo.MinValue && minmaxCheckVal <= AttrInfo.MaxValue))
                                {
                                }
                                else
                                {
                                    return new ValidationResult(false, Resources.WSDP_MinMaxValidationErrMsg1 + AttrInfo.MinValue.Value + Resources.WSDP_MinMaxValidationErrMsg2 + AttrInfo.MaxValue.Value);
                                }
                            }
                        }
                        else
                        {
                            return new ValidationResult(false, Resources.WSDP_NumValueErrMsg);
                        }

                    }
                    else if (AttrInfo.AttributeDataType.Equals("nvarchar"))
                    {
                    }
                    else if (AttrInfo.AttributeDataType.Equals("int"))
                    {
                        // Integer attributes must parse as an int, so "3.0", or a value beyond the
                        // Int32 range, fails as not numeric.
                        int convertValue;
                        bool isNumeric = int.TryParse(value.ToString(), out convertValue);
                        if (isNumeric)
                        {
                            // Picklist attributes skip the range check and only need to parse.
                            if (!AttrInfo.AttributeTypeName.Equals("Picklist", StringComparison.CurrentCultureIgnoreCase))
                            {
                                if (AttrInfo.MinValue.HasValue && AttrInfo.MaxValue.HasValue && !(AttrInfo.MinValue == 0 && AttrInfo.MaxValue == 0))
                                {
                                    if ((convertValue >= AttrInfo.MinValue && convertValue <= AttrInfo.MaxValue))
                                    {
                                    }
                                    else
                                    {
                                        return new ValidationResult(false, Resources.WSDP_MinMaxValidationErrMsg1 + AttrInfo.MinValue.Value + Resources.WSDP_MinMaxValidationErrMsg2 + AttrInfo.MaxValue.Value);
                                    }
                                }
                            }
                        }
                        else
                        {
                            return new ValidationResult(false, Resources.WSDP_NumValueErrMsg);
                        }
                    }
                    else if (AttrInfo.AttributeDataType.Equals("datetime"))
                    {
                        // Dates only have to parse; no range is checked.
                        DateTime convertValue = DateTime.MinValue;
                        bool chkDateTime = DateTime.TryParse(value.ToString(), out convertValue);
                        if (!chkDateTime)
                        {
                            return new ValidationResult(false, Resources.WSDP_DateFieldRequiredMsg);
                        }
                    }
                }
                return new ValidationResult(true, null);
            }
        }

        /// <summary>
        /// Rejects a missing value when AttrInfo.IsRequired is 1. The check is skipped when the
        /// bound reading is null or a WPF placeholder, or when its ShouldSync is -1.
        /// </summary>
        public class TktRequiredValidationRule : ValidationRule
        {
            public AttributeInfo AttrInfo { get; set; }

            public object ReadingObj { get; set; }
            public override ValidationResult Validate(object value, System.Globalization.CultureInfo cultureInfo)
            {
                if (ReadingObj != null && !ReadingObj.GetType().FullName.Equals("MS.Internal.NamedObject"))
                {
                    // A null IsRequired counts as not required.
                    if (AttrInfo.IsRequired == 1)
                    {
                        // A reading whose ShouldSync property reads -1 is exempt from the required
                        // check.
                        var shouldSync = ObjReflectionHelper.GetValueForProperty(ReadingObj, "ShouldSync");
                        if (shouldSync != null && (long)shouldSync == (-1))
                        {
                            return new ValidationResult(true, null);
                        }
                        // For inch units, a value whose text is exactly "0" also counts as
                        // missing, while "0.0" or "00" does not.
                        if (AttrInfo.UnitOfMeasure != null && (AttrInfo.UnitOfMeasure.Equals("in", StringComparison.CurrentCultureIgnoreCase) || AttrInfo.UnitOfMeasure.Equals("inch", StringComparison.CurrentCultureIgnoreCase) || AttrInfo.UnitOfMeasure.Equals("Ft/Inches", StringComparison.CurrentCultureIgnoreCase) || AttrInfo.UnitOfMeasure.Equals("inch", StringComparison.CurrentCultureIgnoreCase)))
                        {
                            if (value == null || value.ToString() == "0")
                            {
                                return new ValidationResult(false, Resources.WSDP_ReqFieldErrMsg);
                            }
                        }
                        // Only null or the empty string counts as missing, so a value made of
                        // spaces passes.
                        if (value == null || value.ToString() == String.Empty)
                        {
                            return new ValidationResult(false, Resources.WSDP_ReqFieldErrMsg);
                        }
                    }
                }
                return new ValidationResult(true, null);
            }
        }
    }
}
