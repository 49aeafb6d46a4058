/*
 * Handles an edit to one run-ticket attribute control and spreads its effects.
 * DoColorCodesAndFormulae validates the value, rounds decimals and writes it with audit fields
 * into ItemGrid's data context. It then flags the attribute as manually changed in the context's
 * ColorCodeDict, resets child picklists, applies valid/invalid attribute rules and recalculates
 * formula dependents through UpdateCalculatedFormulas. The methods share the selected ticket in
 * TankTkts, the curAttrs list and the AttrsItemsControl controls, which are found by their Tag.
 * ItemsControl_StatusChanged waits until attribute containers exist before filling them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using TordeLio.OBTARO.BL.Impls;
using TordeLio.OBTARO.Common.Utils;
using static TordeLio.OBTARO.Common.Utils.Enumerations;
using TordeLio.OBTARO.DataEntities;
using TordeLio.OBTARO.Infrastructure;
using TordeLio.OBTARO.Model.ModelExt;

namespace TordeLio.OBTAROModule.Workspace.UserControls
{
    public partial class TankRunTicket : UserControl, System.Windows.Markup.IComponentConnector, System.Windows.Markup.IStyleConnector
    {
        private void DoColorCodesAndFormulae(System.Windows.Controls.Control ctrl, object value, bool isGauge = false)
        {
            if (TankTkts.SelectedItem == null)
                return;
            
            // First throws if no data-input metadata entry is named "manual", so that entry must
            // be present before any edit is handled.
            long? attrDataInputMethodMetaID = PickListData.DataInputMeta.First(a => a.MetaDataName.Equals("manual", StringComparison.CurrentCultureIgnoreCase)).MetaDataID;

            // The control's Tag carries the attribute name, so every edited control needs a
            // non-null Tag.
            var attrName = ctrl.Tag.ToString();
            var wsViewModel = AttachedProperties.GetWSVM(this);
            if (wsViewModel.IsWhitingCustomChangesEnabled)
            {
                // _rdngType is only refreshed when custom changes are enabled; otherwise it keeps
                // its earlier value.
                _rdngType = wsViewModel.SelectedTankRunTicketReadingType;
            }

            ReadingInfo readingObj = AttachedProperties.GetReadingObj(this);

            var trt = TankTkts.SelectedItem as TordeLio.OBTARO.DataEntities.TankRunTicket;

            if (isGauge)
            {
                // For gauges the passed value is ignored and the ticket's current property value
                // is used instead.
                value = ObjReflectionHelper.GetValueForProperty(trt, attrName);
            }

            AttributeInfo attr = GetAttributeFromName(curAttrs, attrName);

            if (attr != null)
            {
                // Errors are cleared only when IsValueInvalid returns false; an invalid result
                // leaves the control's validation state as it is.
                if (!IsValueInvalid(attr, ctrl, value, trt.IsWaterTicket == 1, trt.IsOilTicket == 1))
                    ValidationsHelper.ValidationClear(ctrl);
                TrackIfASyncedRecordIsEdited(trt, attr, value);

                // The old value is read from the ticket before the new value is written below, so
                // this comparison sees the value as it was before the edit.
                var isValChanged = !ObjReflectionHelper.IsValuesEqual(ObjReflectionHelper.
                                                            GetValueForProperty(trt, attr.AttributeName), value);
                if (isValChanged)
                {
                    // A changed value marks the ticket completed; nothing here sets it back to 0.
                    trt.IsCompleted = 1;
                }

                if (!isGauge && attr.AttributeDataType.Equals("decimal", StringComparison.InvariantCultureIgnoreCase))
                {
                    double outVal = 0;
                    // Text that does not parse as a double leaves value unchanged and the box
                    // untouched.
                    if (!string.IsNullOrWhiteSpace(value.ToString()) && Double.TryParse(value.ToString(), out outVal))
                    {
                        if (attr.Precision != null && attr.Precision >= 0)
                        {
                            // AwayFromZero rounds midpoints outward, so 2.5 with Precision 0
                            // becomes 3 rather than 2. A null or negative Precision keeps the
                            // parsed number unrounded.
                            value = Math.Round(outVal, (Int32)(attr.Precision), MidpointRounding.AwayFromZero);
                        }
                        else
                            value = outVal;
                        (ctrl as TextBox).Text = value.ToString();
                    }
                }

                // Blank input is stored as null rather than as an empty string. Gauge values are
                // not written back because they were just read from the ticket.
                if (value == null || string.IsNullOrWhiteSpace(value.ToString()))
                {
                    ObjReflectionHelper.SetValueFromObject(ItemGrid.DataContext, attrName, null);
                }
                else if (!isGauge)
                {
                    ObjReflectionHelper.SetValueFromObject(ItemGrid.DataContext, attrName, value);
                }
                // The authority level, modifier, timestamp and "manual" input method are stamped
                // on every edit, gauge edits included.
                ObjReflectionHelper.SetValueFromObject(ItemGrid.DataContext, "AuthorityLevelID",
                                                         wsViewModel.UserAuthLevelID);
                ObjReflectionHelper.SetValueFromObject(ItemGrid.DataContext, "ModifiedBy", AttachedProperties.GetCreatedBy(this));
                ObjReflectionHelper.SetValueFromObject(ItemGrid.DataContext, "ModifiedOn", DateTime.Now);
                ObjReflectionHelper.SetValueFromObject(ItemGrid.DataContext, "DataInputMethodID", attrDataInputMethodMetaID);

                // Ticket number colour state is kept under the key TicketNumberCC. The rename
                // comes after the value writes, so those still used the real property name.
                if (attrName.Equals("TicketNumber", StringComparison.CurrentCultureIgnoreCase))
                    attrName = "TicketNumberCC";

                var colorCodeDict =
                    (Dictionary<string, byte>)ObjReflectionHelper.GetValueForProperty(ItemGrid.DataContext, "ColorCodeDict");

                // The indexer adds the key if missing or overwrites it, so repeated edits never
                // fail on duplicates.
                if (colorCodeDict != null)
                    colorCodeDict[attrName] = (byte)ColorCodes.ManuallyChanged;
                // The same brush is applied to recalculated boxes in UpdateCalculatedFormulas, so
                // edited and derived values look alike.
                ctrl.Foreground = (SolidColorBrush)new System.Windows.Media.BrushConverter().ConvertFrom("#FF8000");

                if (attr.AttributeTypeName.Equals("picklist", StringComparison.CurrentCultureIgnoreCase))
                {
                    // Any exception while resetting child picklists is caught, so formula handling
                    // below still runs.
                    try
                    {
                        // This query is lazy and is evaluated again by Count and by the loop. It
                        // selects attributes whose ParentID is this attribute.
                        var dependattrs = curAttrs.Where(x =>
                        {
                            if (x.ParentID != null)
                                return x.ParentID == attr.AttributeID;
                            return false;
                        });
                        // Children are reset only when the parent's value actually changed.
                        if (dependattrs.Count() > 0 & isValChanged)
                        {
                            foreach (var x in dependattrs)
                            {
                                var combo = AttrsItemsControl.FindChildByTag<Telerik.Windows.Controls.RadComboBox>(x.AttributeName);
                                // The child combo reloads its items so the list reflects the new
                                // parent value before the child is cleared.
                                combo.GetBindingExpression(Telerik.Windows.Controls.RadComboBox.ItemsSourceProperty).UpdateTarget();
                                
                                ObjReflectionHelper.SetValueFromObject(trt, x.AttributeName, (object)null);
                                
                                // The cleared child is validated with its now-null value.
                                if (!IsValueInvalid(x, combo, ObjReflectionHelper.GetValueForProperty(trt, x.AttributeName), trt.IsWaterTicket == 1, trt.IsOilTicket == 1))
                                    ValidationsHelper.ValidationClear(combo);
                                // A child stays enabled only while the parent holds a non-null
                                // value.
                                combo.IsEnabled = value != null;
                            }
                        }
                    }
                    catch (Exception err)
                    {
                    }
                }

                var fblObj = new FormulaEngineIntegrationObjectBL();

                if (wsViewModel.IsValidInvalidAttrsEnabled)
                {
                    var enableDisableAttrs = fblObj.GetInvalidOrValidAttrs(attr, curAttrs.ToList(), ItemGrid.DataContext,
                                                                           wsViewModel.obtaroData,
                                                                           wsViewModel.SelectedStopObject.StopObjectID.Value,
                                                                           wsViewModel.ObjReadings, null,
                                                                           false, wsViewModel.SelectedStopObject
                        );
                    // Item1 says whether the engine produced changes; only then are the attributes
                    // in Item2 enabled or disabled.
                    if (enableDisableAttrs.Item1)
                        MarkAttrsEnabledOrDisabled(enableDisableAttrs.Item2, trt, readingObj, AttrsItemsControl);
                }

                if (!isGauge)
                {
                    // Formulas are recalculated only for tickets with a calculation type and only
                    // when this attribute feeds some formula.
                    if ((trt.CalculationTypeID != null) &&
                        fblObj.CheckIfDependentAttribute(attr, FormulaLocations.Anywhere))
                    {
                        // The attribute set defaults to curAttrs. It becomes the selected
                        // attributes when run tickets are shown as buttons, or else the water or
                        // oil list when the ticket is of that kind and the list is non-empty.
                        var dependents =
                            curAttrs;

                        if (wsvvm.EnableRunTicketsAsButtonAttr)
                            dependents = allAttrsList.Where(x => x.IsSelected.Value.Equals(1)).ToList();
                        else if (trt.IsWaterTicket == 1 && _waterAttributes != null && _waterAttributes.Count() > 0)
                            dependents = _waterAttributes.ToList();
                        else if (trt.IsOilTicket == 1 && _oilAttributes != null && _oilAttributes.Count() > 0)
                            dependents = _oilAttributes.ToList();

                        UpdateCalculatedFormulas(fblObj, ItemGrid.DataContext, attr,
                                                 AttrsItemsControl,
                                                 dependents
                            );
                    }
                }

                try
                {
                    // Dependents are revalidated even for gauge edits, since their validity may
                    // depend on the new value.
                    var dependattrs = fblObj.GetDependentAttributes(curAttrs, attr.AttributeName);
                    if (dependattrs != null && dependattrs.Count > 0)
                    {
                        foreach (var x in dependattrs)
                        {
                            var ctrl1 = AttrsItemsControl.FindChildByTag<System.Windows.Controls.Control>(x.AttributeName);
                            if (!IsValueInvalid(x, ctrl1, ObjReflectionHelper.GetValueForProperty(trt, x.AttributeName), trt.IsWaterTicket == 1, trt.IsOilTicket == 1))
                                ValidationsHelper.ValidationClear(ctrl1);
                        }
                    }
                }
                catch (Exception err) { }
            }
        }

        /// <summary>
        /// Asks the formula engine to recalculate attributes that depend on attr and shows each
        /// recalculated value in its TextBox with the changed-value colour. Any exception is
        /// caught, so a formula failure leaves the edit itself in place.
        /// </summary>
        private void UpdateCalculatedFormulas(FormulaEngineIntegrationObjectBL fbl, object reading, AttributeInfo attr,
                                              FrameworkElement readingEle, List<AttributeInfo> allAttrs)
        {
            try
            {
                var wsVVM = AttachedProperties.GetWSVM(this);
                var colorCodeDict =
                    (Dictionary<string, byte>)ObjReflectionHelper.GetValueForProperty(reading, "ColorCodeDict");

                // The returned names are read back from reading below, so the engine is expected
                // to have written the new values into that object.
                List<string> dependentAttrNames = fbl.CalculateDependentAttributes(reading, true, attr,
                                                                      wsVVM.obtaroData, null, false, false,
                                                                      allAttrs, null, false, false,
                                                                      wsVVM.SelectedStopObject);

                if (dependentAttrNames != null && dependentAttrNames.Count > 0)
                {
                    foreach (var varDependantAttrName in dependentAttrNames)
                    {
                        var tb =
                            readingEle.FindChildByTag<TextBox>(varDependantAttrName);

                        // Only dependents shown in a TextBox are refreshed; others keep their
                        // value in the data object but get no colour flag.
                        if (tb != null)
                        {
                            var dependantAttrValue =
                                ObjReflectionHelper.
                                    GetValueForProperty(reading,
                                                        varDependantAttrName).ToString();
                            tb.Text = dependantAttrValue;
                            // Derived values are flagged as ManuallyChanged, the same code the
                            // edited attribute receives.
                            if (colorCodeDict != null)
                                colorCodeDict[varDependantAttrName] = (byte)ColorCodes.ManuallyChanged;
                            tb.Foreground = (SolidColorBrush)new System.Windows.Media.BrushConverter().ConvertFrom("#FF8000");
                        }
                    }
                }
            }
            catch (Exception err)
            {
            }
        }

        /// <summary>
        /// Fills the controls for the selected ticket once the item containers for the attributes
        /// have been generated. Other generator states are ignored.
        /// </summary>
        private void ItemsControl_StatusChanged(object sender, EventArgs e)
        {
            if (AttrsItemsControl.ItemContainerGenerator.Status == System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated)
            {
                var trt = (TordeLio.OBTARO.DataEntities.TankRunTicket)TankTkts.SelectedItem;

                if (trt != null)
                {
                    // Queued at ContextIdle so FillUIItems runs after higher-priority dispatcher
                    // work such as layout and rendering, when the generated controls can be found.
                    this.Dispatcher.BeginInvoke((Action)delegate
                    {
                        FillUIItems(trt);
                    }, System.Windows.Threading.DispatcherPriority.ContextIdle);
                }
            }
        }
    }
}
