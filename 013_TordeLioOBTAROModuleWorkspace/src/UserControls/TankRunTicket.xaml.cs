/*
 * Copies tank run ticket data from the tickets of one day into the matching inventory reading of
 * this tank control. SetValuesToInventory takes the reading from a grid's DataContext, or, when no
 * grid is given, from GetUnderlyingReadingForDate by tank and calendar date. Depending on the
 * reading's input method and the global gauge-copy setting, it copies close gauges from one chosen
 * ticket and reruns cascading formulae. It then totals ticket-based calculated attributes into the
 * reading and stamps it as completed and modified. Reading fields are read and written by property
 * name through reflection, and the reading list, reading type, view model and stop object all come
 * from attached properties on this control.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Data;
using System.Diagnostics;
using System.Windows.Controls.Primitives;
using TordeLio.OBTARO.DataEntities;
using TordeLio.OBTARO.Common.Utils;
using TordeLio.OBTARO.Model.ModelExt;
using StopObject = TordeLio.OBTARO.DataEntities.StopObject;
using TordeLio.OBTAROModule.Workspace.ViewModels;
using TordeLio.OBTARO.Infrastructure;
using TordeLio.OBTARO.BL.Impls;

namespace TordeLio.OBTAROModule.Workspace.UserControls
{
    /// <summary>
    /// Interaction logic for TankRunTicket.xaml
    /// </summary>
    public partial class TankRunTicket : UserControl
    {
        /// <summary>
        /// returns true if the gauge values of the reading were updated from a run ticket
        /// </summary>
        private bool SetValuesToInventory(Grid readingGrid, DateTime tktAddedForDate, bool isTicketFromAnotherDay = false)
        {
            // Kept as object because the reading can be any of the tank reading types, so every
            // field is reached by name through ObjReflectionHelper.
            object rdng;
            bool hasGaugesUpdated = false;
            // True only when the reading was found by date instead of taken from a grid; this
            // later picks the branch that writes totals straight to the object instead of through
            // on-screen text boxes.
            bool hasUnderlyingReadingAdded = false;
            var fobl = new FormulaEngineIntegrationObjectBL();

            try
            {
                rdng = null;

                // With no grid the lookup can yield null when no reading exists for that tank and
                // day; the method then does nothing and returns false.
                if (readingGrid == null)
                {
                    rdng = GetUnderlyingReadingForDate(tktAddedForDate);
                    hasUnderlyingReadingAdded = true;
                }
                else
                    rdng = readingGrid.DataContext;

                if (rdng != null)
                {
                    var attachedPropRdngType = AttachedProperties.GetReadingType(this);
                    var objReadings = AttachedProperties.GetReadingObj(this);
                    WorkspaceViewViewModel wsvm = AttachedProperties.GetWSVM(this);

                    // Each ID is found by case-insensitive metadata name; First throws if a name
                    // is absent, which the outer catch logs, and false is returned.
                    long? carryForwardID = PickListData.DataInputMeta.First(a => a.MetaDataName.Equals("carryforward", StringComparison.CurrentCultureIgnoreCase)).MetaDataID;
                    long? interpolateID = PickListData.DataInputMeta.First(a => a.MetaDataName.Equals("interpolate", StringComparison.CurrentCultureIgnoreCase)).MetaDataID;
                    long? scadaID = PickListData.DataInputMeta.First(a => a.MetaDataName.Equals("scada", StringComparison.CurrentCultureIgnoreCase)).MetaDataID;
                    long? manualID = PickListData.DataInputMeta.First(a => a.MetaDataName.Equals("manual", StringComparison.CurrentCultureIgnoreCase)).MetaDataID;
                    long? masscarryForwardID = PickListData.AuthLevelMeta.First(a => a.MetaDataName.Equals("masscarryforward", StringComparison.CurrentCultureIgnoreCase)).MetaDataID;

                    DateTime selectedRdngDate = AttachedProperties.GetReadingDate(this);
                    var stopObjID = AttachedProperties.GetStopObject(this).StopObjectID.Value;
                    var trtList = objReadings.TankLists.TankRunTickets.Cast<TordeLio.OBTARO.DataEntities.TankRunTicket>();
                    // Tickets are matched to the reading by calendar date only, so time of day is
                    // ignored. A ticket with no TicketDate is left out.
                    trtList = trtList.Where(x => x.TicketDate.HasValue && x.TicketDate.Value.Date.Equals(((DateTime)(ObjReflectionHelper.GetValueForProperty(rdng, "ReadingDate"))).Date));

                    // Do TktCount action again if user deleted TRT from SMDV from readingInfo DTO
                    ObjReflectionHelper.SetValueFromObject(rdng, "TicketsCount", trtList.Where(x => x.IsDeleted == null || x.IsDeleted != 1).Count());

                    // The ticket count has already been written by this point, so even this early
                    // exit leaves TicketsCount current for the day.
                    if (trtList.Count() == 0 && !_anyTicketsUpdatedInThisSession)
                        return hasGaugesUpdated;

                    // The ShouldSync value is used as a marker: -1 triggers pulling auto fields
                    // from the previous reading and counts toward gauge copying, and null is
                    // replaced with 1 further down.
                    var dataInputMethodID = ObjReflectionHelper.GetValueForProperty(rdng, "ShouldSync");
                    var datainputMethodIDObj = ObjReflectionHelper.GetValueForProperty(rdng, "DatainputMethodID");
                    var authLevelIDObj = ObjReflectionHelper.GetValueForProperty(rdng, "AuthorityLevelID");

                    // Deferred query over the selected attributes of this reading type's entity
                    // view; each ToList below enumerates it again.
                    var tankRdngAttrs = wsvm.obtaroData.AllAttrs.Where(x => x.EntityViewID.Value == attachedPropRdngType.EntityViewID && x.IsSelected == 1);
                    var colorDict = (Dictionary<string, byte>)ObjReflectionHelper.GetValueForProperty(rdng, "ColorCodeDict");

                    try
                    {
                        // Gauges are copied if copying is off and ShouldSync is -1 or the method
                        // is interpolate or carry-forward; or if copying is on, a method is set,
                        // and either the authority level is mass carry-forward or the method is
                        // neither SCADA nor manual and is interpolate, carry-forward or ShouldSync
                        // -1. Example: copying on, method manual, authority level not mass
                        // carry-forward gives no copy.
                        if ((!wsvm.GlobalConfig.IsTicketGaugeCopyAllowed &&
                        ((dataInputMethodID != null && (long)dataInputMethodID == -1) ||
                        (long)datainputMethodIDObj == interpolateID || (long)datainputMethodIDObj == carryForwardID)) ||
                        (wsvm.GlobalConfig.IsTicketGaugeCopyAllowed && datainputMethodIDObj != null &&
                        ((authLevelIDObj != null && (long)authLevelIDObj == masscarryForwardID) ||
                        (((long)datainputMethodIDObj != scadaID && (long)datainputMethodIDObj != manualID) &&
                        ((long)datainputMethodIDObj == interpolateID || (long)datainputMethodIDObj == carryForwardID ||
                        (dataInputMethodID != null && (long)dataInputMethodID == -1))))))
                        {
                            var liveTrtList = trtList.Where(x => x.IsDeleted == null || x.IsDeleted != 1);
                            // Picks the newest live ticket, by CreatedOn when copying is allowed
                            // and by ModifiedOn otherwise; if every ticket is deleted First
                            // throws, the empty catch below takes it, and the gauges stay
                            // unchanged.
                            var trt = wsvm.GlobalConfig.IsTicketGaugeCopyAllowed ? liveTrtList.OrderByDescending(y => y.CreatedOn.Value).First() : liveTrtList.OrderByDescending(y => y.ModifiedOn.Value).First();
                            if (trt != null)
                            {
                                wsvm.IsTicketsUpdateRunning = wsvm.GlobalConfig.IsTicketGaugeCopyAllowed ? 2 : 0;

                                // Auto fields are pulled from the previous reading before the
                                // ticket gauges are written, so the ticket values are the ones
                                // left standing.
                                if (dataInputMethodID != null && (long)dataInputMethodID == -1)
                                {
                                    fobl.PullAutoFieldsFromPrevRdng(rdng, wsvm.ObjReadings, wsvm.obtaroData, attachedPropRdngType, authLevelID: wsvm.UserAuthLevelID, attrsList: tankRdngAttrs.ToList(), rdngsOutsideWindow: wsvm.ObjReadingsOutsideRestoreWindow, sobj: wsvm.SelectedStopObject);
                                }

                                var gaugeBtns = VisualTreeHelpers.FindVisualChildren<ToggleButton>(readingGrid, "DTGaugeButton");

                                if (trt.TopClose.HasValue)
                                {
                                    ObjReflectionHelper.SetValueFromObject(rdng, "TopClose", trt.TopClose);
                                    // Color code 4 is the value this method gives every field it
                                    // fills from tickets, both gauges and totals.
                                    colorDict["TopClose"] = 4;
                                    UpdateParentReadingGaugeUIElements(trt.TopClose, gaugeBtns, "TopClose");
                                }

                                if (trt.BottomClose.HasValue)
                                {
                                    ObjReflectionHelper.SetValueFromObject(rdng, "BottomClose", trt.BottomClose);
                                    colorDict["BottomClose"] = 4;
                                    UpdateParentReadingGaugeUIElements(trt.BottomClose, gaugeBtns, "BottomClose");
                                }

                                // Attributes are matched by lower-cased name; recalculating from
                                // each gauge makes dependent values follow the new gauge, and a
                                // missing attribute just skips its recalculation.
                                var tcAttr = tankRdngAttrs.FirstOrDefault(x => x.AttributeName.ToLower().Equals("topclose"));
                                var tbAttr = tankRdngAttrs.FirstOrDefault(x => x.AttributeName.ToLower().Equals("bottomclose"));

                                if (tcAttr != null)
                                {
                                    fobl.CalculateCascadingFormulae(tcAttr, rdng, tankRdngAttrs.ToList(), wsvm.obtaroData, wsvm.ObjReadings, wsvm.obtaroData.ReadingTypes.ToList(), sobj: wsvm.SelectedStopObject);
                                }

                                if (tbAttr != null)
                                {
                                    fobl.CalculateCascadingFormulae(tbAttr, rdng, tankRdngAttrs.ToList(), wsvm.obtaroData, wsvm.ObjReadings, wsvm.obtaroData.ReadingTypes.ToList(), sobj: wsvm.SelectedStopObject);
                                }

                                // The only place the result becomes true, so the return value
                                // reports gauge copying and not the totals written below.
                                hasGaugesUpdated = true;
                            }
                        }
                    }
                    catch (Exception ex) { }

                    if (dataInputMethodID == null) ObjReflectionHelper.SetValueFromObject(rdng, "ShouldSync", 1);

                    // Grid branch: the on-screen label and total boxes are refreshed, and totals
                    // reach the reading through their bindings.
                    if (!hasUnderlyingReadingAdded)
                    {
                        var totalTextBoxes = VisualTreeHelpers.FindVisualChildren<TextBox>(readingGrid, "inpTxt");
                        var tktButton = VisualTreeHelpers.FindChild<ToggleButton>(readingGrid, "TankRunTicket");

                        //Update runticket count
                        if (tktButton != null)
                        {
                            var tktText = VisualTreeHelpers.FindChild<TextBlock>(tktButton, "TktLabelTxt");
                            if (tktText != null)
                            {
                                // UpdateTarget re-reads the label's bound source so it can show
                                // the ticket count set earlier.
                                var tktBInding = tktText.GetBindingExpression(TextBlock.TextProperty);
                                tktBInding.UpdateTarget();
                            }
                        }

                        foreach (var totalTextBox in totalTextBoxes)
                        {
                            AttributeInfo attr = (AttributeInfo)totalTextBox.DataContext;

                            // Only calculated attributes whose formula mentions tankrunticket are
                            // summed over live tickets. Example: two live tickets giving 120.5 and
                            // 80 put 200.5 in the box. Each part is parsed from its string form
                            // with the current culture.
                            if (attr.IsCalculated != null && attr.IsCalculated.Value == 1 && attr.CalculationFormula.ToLower().Contains("tankrunticket"))
                            {
                                var totalValue = 0.0;
                                trtList.Where(x => x.IsDeleted == null || x.IsDeleted != 1).ToList().ForEach(delegate(TordeLio.OBTARO.DataEntities.TankRunTicket x)
                                {
                                    var resp = fobl.GetValueForDependentAttribute(x, attr, objReadings, attachedPropRdngType,wsvm.obtaroData, _rdngType, tankRdngAttrs.ToList(),null);
                                    if (resp.Item1 == true && resp.Item2 != null)
                                    {
                                        totalValue += double.Parse(resp.Item2.ToString());
                                    }
                                });

                                totalTextBox.Text = totalValue.ToString();
                                var inputTextBoxBinding = totalTextBox.GetBindingExpression(TextBox.TextProperty);
                                // Setting Text alone does not reach the reading; UpdateSource
                                // pushes the new total through the binding into the reading
                                // object.
                                inputTextBoxBinding.UpdateSource();

                                if (colorDict != null)
                                    colorDict[attr.AttributeName] = 4;
                            }
                        }
                    }
                    else
                    {
                        // No-grid branch: there is no binding to carry values, so totals are set
                        // on the reading directly and dependent formulae and carry-forward are run
                        // here by hand.
                        foreach (var attr in tankRdngAttrs)
                        {
                            if (attr.IsCalculated != null && attr.IsCalculated.Value == 1 && attr.CalculationFormula.ToLower().Contains("tankrunticket"))
                            {
                                var totalValue = 0.0;
                                trtList.Where(x => x.IsDeleted == null || x.IsDeleted != 1).ToList().ForEach(delegate(TordeLio.OBTARO.DataEntities.TankRunTicket x)
                                {
                                    var resp = fobl.GetValueForDependentAttribute(x, attr, objReadings, attachedPropRdngType, wsvm.obtaroData, _rdngType, tankRdngAttrs.ToList(),null);
                                    if (resp.Item1 == true && resp.Item2 != null)
                                    {
                                        totalValue += double.Parse(resp.Item2.ToString());
                                    }
                                });

                                // If ticket is not associated to any inventory reading
                                // Ex: if user adds ticket for 3/4 when readings are for 2/4, don't lose 2/4 inventory value
                                var tempTotalValue = ObjReflectionHelper.GetValueForProperty(rdng, attr.AttributeName);
                                // For a ticket from another day the reading's current value is
                                // kept and added to. Example: reading holds 50 and tickets total
                                // 30, giving 80; otherwise the value becomes 30.
                                if (tempTotalValue != null && isTicketFromAnotherDay)
                                {
                                    totalValue += Convert.ToDouble(tempTotalValue);
                                }

                                ObjReflectionHelper.SetValueFromObject(rdng, attr.AttributeName, totalValue);

                                // Recalculation runs only when other attributes depend on this one
                                // in calculated formulae.
                                if (fobl.CheckIfDependentAttribute(attr, Enumerations.FormulaLocations.Calculated, tankRdngAttrs))
                                    fobl.CalculateCascadingFormulae(attr, rdng, tankRdngAttrs.ToList(), wsvm.obtaroData, wsvm.ObjReadings, wsvm.obtaroData.ReadingTypes.ToList(), sobj: wsvm.SelectedStopObject);

                                // When the attribute takes part in carry-forward, the changed
                                // reading is pushed on through mass carry-forward so later
                                // readings follow it.
                                if (fobl.CheckIfAnyCarryForward(attr, tankRdngAttrs, onlyAuto: false))
                                    fobl.PushMassCF(rdng, objReadings, wsvm.obtaroData, attachedPropRdngType, authLevelID: wsvm.UserAuthLevelID, allAttrs: tankRdngAttrs.ToList(), sobj: wsvm.SelectedStopObject);
                            }
                        }
                    }

                    // These stamps are also applied when the day has no tickets but tickets were
                    // changed earlier in this session.
                    ObjReflectionHelper.SetValueFromObject(rdng, "IsCompleted", 1);
                    ObjReflectionHelper.SetValueFromObject(rdng, "ModifiedOn", System.DateTime.Now);
                    ObjReflectionHelper.SetValueFromObject(rdng, "ModifiedBy", wsvm.LoggedInUserID);
                    if (!wsvm.GlobalConfig.IsTicketGaugeCopyAllowed)
                    {
                        // With copying off the reading becomes manual at the user's authority
                        // level, so on a later call the method test above no longer matches
                        // interpolate or carry-forward.
                        ObjReflectionHelper.SetValueFromObject(rdng, "DatainputMethodID", manualID);
                        ObjReflectionHelper.SetValueFromObject(rdng, "AuthorityLevelID", wsvm.UserAuthLevelID);
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are logged, and the method returns whatever the gauge flag held when the
                // failure happened.
                Logger.Log("Exception setting runticket volumes to inventory reading", EventLogEntryType.Error, ex);
            }

            return hasGaugesUpdated;
        }

        /// <summary>
        /// Sets the content of the first toggle button whose attribute name matches propName
        /// exactly (case-sensitive), formatted for display in inches, then refreshes its content
        /// binding. A button without AttributeInfo as its DataContext throws, and the error is
        /// logged at Information level only.
        /// </summary>
        private void UpdateParentReadingGaugeUIElements(decimal? propValue, IEnumerable<ToggleButton> tglBtns, string propName)
        {
            try
            {
                foreach (ToggleButton btn in tglBtns)
                {
                    if ((btn.DataContext as AttributeInfo).AttributeName.Equals(propName))
                    {
                        btn.Content = DisplayValueHelper.GetDisplayValue(propValue,"inch",null);
                        BindingExpression be = btn.GetBindingExpression(System.Windows.Controls.ContentControl.ContentProperty);
                        be.UpdateTarget();

                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Log(ex.ToString(), EventLogEntryType.Information);
            }
        }

        /// <summary>
        /// Finds the reading of the attached tank whose date part equals the ticket date, choosing
        /// the list by the reading type's lower-cased real name. The three checks are separate, so
        /// if a name contained more than one key the last match wins; null is returned when no list
        /// or reading matches.
        /// </summary>
        private object GetUnderlyingReadingForDate(DateTime tktAddedForDate)
        {
            object rdng = null;

            ReadingInfo objReadings = AttachedProperties.GetReadingObj(this);
            ReadingType attachedPropRdngType = AttachedProperties.GetReadingType(this);
            StopObject sobj = AttachedProperties.GetStopObject(this);

            if (attachedPropRdngType.EntityRealName.ToLower().Contains("singlephaseoil"))
            {
                rdng = objReadings.TankLists.SinglePhaseOilTankReadings.FirstOrDefault(x => x.TankID == sobj.StopObjectID.Value && x.ReadingDate.Date.Equals(tktAddedForDate.Date));
            }

            if (attachedPropRdngType.EntityRealName.ToLower().Contains("singlephasewater"))
            {
                rdng = objReadings.TankLists.SinglePhaseWaterTankReadings.FirstOrDefault(x => x.TankID == sobj.StopObjectID.Value && x.ReadingDate.Date.Equals(tktAddedForDate.Date));
            }

            if (attachedPropRdngType.EntityRealName.ToLower().Contains("dualphaseoilwater"))
            {
                rdng = objReadings.TankLists.DualPhaseOilWaterTankReadings.FirstOrDefault(x => x.TankID == sobj.StopObjectID.Value && x.ReadingDate.Date.Equals(tktAddedForDate.Date));
            }

            return rdng;
        }
    }
}
