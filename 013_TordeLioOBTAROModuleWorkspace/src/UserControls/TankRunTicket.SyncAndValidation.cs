/*
 * Decides, for each run ticket listed in TankTkts, whether it may sync, by checking its run-ticket
 * attribute values with IsValueInvalid and writing ShouldSync and IsCompleted back through
 * reflection. SetShouldSyncs picks each ticket's attribute set in one of three ways: all
 * run-ticket attributes when custom changes are enabled, a per-reading-type set when tickets act
 * as button attributes, or cached oil and water lists otherwise. IsValueInvalid runs its checks in
 * a fixed order, returns on the first failure and marks a control only when one is passed.
 * TrackIfASyncedRecordIsEdited compares an edited value with one stored in _readingsWithValuesDict
 * and flags the ticket for sync when it differs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using TordeLio.OBTARO.BL.AppLevelData;
using TordeLio.OBTARO.BL.Impls;
using TordeLio.OBTARO.Common.Utils;
using TordeLio.OBTARO.Common.Requests;
using TordeLio.OBTARO.DataEntities;
using TordeLio.OBTARO.Infrastructure;
using TordeLio.OBTARO.Model;
using TordeLio.OBTAROModule.Workspace.ViewModels;

namespace TordeLio.OBTAROModule.Workspace.UserControls
{
    /// <summary>
    /// Interaction logic for TankRunTicket.xaml
    /// </summary>
    public partial class TankRunTicket : UserControl
    {
        /// <summary>
        /// Recomputes ShouldSync for every listed ticket that already has a ShouldSync value;
        /// tickets whose ShouldSync is null are left untouched in both branches.
        /// </summary>
        private void SetShouldSyncs()
        {
            // Attribute sets keyed by a Tuple of EntityID and EntityViewID, which the lookups
            // below build from the current reading type.
            var attrsIndis = AttachedProperties.GetAttrsForRedingTypes(this);
            List<AttributeInfo> curStopObjAttrs = new List<AttributeInfo>();

            var wsVM = AttachedProperties.GetWSVM(this);

            // With custom changes enabled, reading types and oil or water splits are ignored and
            // every ticket is checked against the full run-ticket attribute list.
            if (wsVM.IsWhitingCustomChangesEnabled)
            {
                foreach (var item in TankTkts.Items)
                {
                    TordeLio.OBTARO.DataEntities.TankRunTicket currTkt = (TordeLio.OBTARO.DataEntities.TankRunTicket)item;

                    if (currTkt.ShouldSync != null)
                    {
                        bool isWaterTkt = currTkt.IsWaterTicket == 1;

                        bool isOilTkt = currTkt.IsOilTicket == 1;
                        var currTktTypeName = _metaBL.GetMetadaByID(currTkt.RunTicketTypeID.Value).Result.MetaDataName;
                        // The filter lower-cases the entity name, so "RunTickets" and "RUNTICKETS"
                        // both match; the result is stored in the curAttrs field and ordered by
                        // SortOrder, so attributes are checked in that order.
                        curAttrs = wsVM.obtaroData.AllAttrs.Where(x => x.AttributeEntityName.ToLower() == "runtickets").OrderBy(x => x.SortOrder).ToList();

                        bool isShouldSync = true;
                        foreach (AttributeInfo attr in curAttrs)
                        {
                            var crtVal = ObjReflectionHelper.GetValueForProperty(currTkt, attr.AttributeName);

                            // The loop stops at the first invalid attribute, so a ticket fails as
                            // soon as one value fails.
                            if (IsValueInvalid(attr, null, crtVal, isWaterTkt, isOilTkt, curAttrs, currTkt, null))
                            {
                                isShouldSync = false;
                                break;
                            }
                        }

                        if (isShouldSync)
                        {
                            // A passing ticket only gets ShouldSync 1; IsCompleted keeps whatever
                            // value it had.
                            ObjReflectionHelper.SetValueFromObject(currTkt, "ShouldSync", 1);
                        }
                        else
                        {
                            // A failing ticket is cleared on both flags, so it is neither synced
                            // nor counted as completed.
                            ObjReflectionHelper.SetValueFromObject(currTkt, "ShouldSync", 0);
                            ObjReflectionHelper.SetValueFromObject(currTkt, "IsCompleted", 0);
                        }
                    }
                }
            }
            else
            {
                // Outside button mode, curStopObjAttrs is filled only when attrsIndis holds an
                // entry for the current reading type; otherwise it stays empty.
                if (!wsVM.EnableRunTicketsAsButtonAttr && _rdngType != null && attrsIndis != null && attrsIndis.Keys != null && attrsIndis.Keys.Any(x => x.Item1 == _rdngType.EntityID.Value && x.Item2 == _rdngType.EntityViewID.Value))
                {
                    curStopObjAttrs =
                        attrsIndis[new Tuple<long, long>(_rdngType.EntityID.Value, _rdngType.EntityViewID.Value)].Where(x => x.AttributeEntityName.ToLower() == "runtickets").ToList();
                }

                if (!wsVM.EnableRunTicketsAsButtonAttr)
                {
                    // The oil and water lists are kept in fields and built once; later calls reuse
                    // them and do not rebuild them from a newer curStopObjAttrs.
                    if (_oilAttributes == null || _waterAttributes == null)
                    {
                        if (_rdngType != null && curStopObjAttrs.Count > 0)
                        {
                            _oilAttributes = curStopObjAttrs.Where(x => x.IsOil == 1);
                            _waterAttributes = curStopObjAttrs.Where(x => x.IsWater == 1);
                        }
                    }
                }

                // With no attribute lists and button mode off, no ticket is touched.
                if (wsVM.EnableRunTicketsAsButtonAttr || _oilAttributes != null || _waterAttributes != null)
                {
                    foreach (var item in TankTkts.Items)
                    {
                        TordeLio.OBTARO.DataEntities.TankRunTicket ticket = (TordeLio.OBTARO.DataEntities.TankRunTicket)item;

                        if (ticket.ShouldSync != null)
                        {
                            List<AttributeInfo> attrsForAButton = new List<AttributeInfo>();
                            if (wsVM.EnableRunTicketsAsButtonAttr)
                            {
                                // In button mode the _rdngType field is switched to the reading
                                // type whose EntityViewID matches the ticket; if the ticket has no
                                // view ID or no match is found, the previous reading type stays,
                                // and the value carries over to later tickets.
                                _rdngType = (ticket.EntityViewID != null ? tankTktRdngTypes.Where(x => x.EntityViewID == ticket.EntityViewID).FirstOrDefault() : _rdngType) ?? _rdngType;

                                // A ticket whose reading type has no attribute set is skipped, so
                                // its ShouldSync keeps its old value.
                                if (_rdngType == null || attrsIndis == null || !attrsIndis.Keys.Any(x => x.Item1 == _rdngType.EntityID.Value && x.Item2 == _rdngType.EntityViewID.Value))
                                {
                                    continue;
                                }

                                attrsForAButton =
                                     attrsIndis[new Tuple<long, long>(_rdngType.EntityID.Value, _rdngType.EntityViewID.Value)].Where(x => x.AttributeEntityName.ToLower() == "runtickets").ToList();
                            }

                            bool isWaterTkt = ticket.IsWaterTicket == 1;

                            bool isOilTkt = ticket.IsOilTicket == 1;

                            // Outside button mode a water ticket uses _waterAttributes, otherwise
                            // an oil ticket uses _oilAttributes, otherwise the list is empty; a
                            // ticket flagged as both water and oil gets the water list.
                            IEnumerable<AttributeInfo> attrs = !wsVM.EnableRunTicketsAsButtonAttr ? !isWaterTkt ? !isOilTkt ? new List<AttributeInfo>() : _oilAttributes : _waterAttributes :
                                attrsForAButton.Where(x => x.AttributeEntityName.ToLower() == "runtickets");

                            bool isShouldSync = true;

                            // Looks up the ticket type whose Code matches the ZeroTTCustomFields
                            // enum name, ignoring case.
                            var anyTrtktTypRdngIsCurTktTyp = PickListData.TankRunTicketTypes.FirstOrDefault(x => x.Code.ToUpper().Equals(TankRunTicketTypeEnum.ZeroTTCustomFields.ToString(), StringComparison.CurrentCultureIgnoreCase));

                            // When transfer is allowed, tickets of that type skip validation and
                            // keep their current ShouldSync and IsCompleted.
                            if (isTicketTransferAllowed && anyTrtktTypRdngIsCurTktTyp != null && ticket.RunTicketTypeID != null && ticket.RunTicketTypeID == anyTrtktTypRdngIsCurTktTyp.MetaDataID)
                            {
                                continue;
                            }

                            // Attribute properties outside the chosen set are set to null on the
                            // ticket, for example oil-only attributes on a water ticket.
                            foreach (AttributeInfo attr in curStopObjAttrs.Where(x => !attrs.Contains(x)))
                            {
                                ObjReflectionHelper.SetValueFromObject(ticket, attr.AttributeName, null);
                            }
                            foreach (AttributeInfo attr in attrs)
                            {
                                var crtVal = ObjReflectionHelper.GetValueForProperty(ticket, attr.AttributeName);

                                if (IsValueInvalid(attr, null, crtVal, isWaterTkt, isOilTkt, attrs.ToList(), ticket, null))
                                {
                                    isShouldSync = false;
                                    break;
                                }
                            }

                            if (isShouldSync)
                            {
                                ObjReflectionHelper.SetValueFromObject(ticket, "ShouldSync", 1);
                            }
                            else
                            {
                                ObjReflectionHelper.SetValueFromObject(ticket, "ShouldSync", 0);
                                ObjReflectionHelper.SetValueFromObject(ticket, "IsCompleted", 0);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns true on the first failed check; with ctrl null it only reports the result, and
        /// trtkt, when given, replaces the selected ticket in the duplicate and formula checks.
        /// </summary>
        bool IsValueInvalid(AttributeInfo attr, Control ctrl, object value, bool isWaterTkt, bool isOilTkt, List<AttributeInfo> attrsList = null, 
            TordeLio.OBTARO.DataEntities.TankRunTicket trtkt = null, object reading = null)
        {
            bool isInvalid = false;
            bool checkForEmptyVal = false;

            var wsVM = AttachedProperties.GetWSVM(this);

            var currStopObj = AttachedProperties.GetStopObject(this);

            // The selected ticket is used as the fallback for trtkt, and the ticket number check
            // runs only when one is selected.
            var currTkt = TankTkts.SelectedItem as TordeLio.OBTARO.DataEntities.TankRunTicket;


            bool isVolume = false;
            // An inch unit ("IN", "INCH", "INCHES" or "FT/INCHES", any case) on an attribute whose
            // entity name contains "TANK" is treated as a gauge, which enables the strapping
            // height check further down.
            if (attr.UnitOfMeasure != null)
            {
                if (attr.UnitOfMeasure.ToUpper().Equals("IN") || attr.UnitOfMeasure.ToUpper().Equals("INCH") || attr.UnitOfMeasure.ToUpper().Equals("INCHES")
                    || attr.UnitOfMeasure.ToUpper().Equals("FT/INCHES"))
                {
                    if (attr.AttributeEntityName.ToUpper().Contains("TANK"))
                    {
                        isVolume = true;
                    }
                }
            }

            // A required attribute with a null or whitespace value fails at once, before any other
            // check.
            if (attr.IsRequired != null)
            {
                if (attr.IsRequired == 1)
                {
                    checkForEmptyVal = true;
                    if (value == null || string.IsNullOrWhiteSpace(value.ToString()))
                    {
                        if (ctrl != null)
                        {
                            ValidationsHelper.ValidationMarkInvalid(ctrl, Properties.Resources.WSDP_FillReqFieldsWarMsg);
                        }
                        return true;
                    }
                }
            }

            if (currTkt != null && attr.AttributeName.ToLower().Equals("ticketnumber"))
            {
                var tktsForEnding = TankTkts.Items.Cast<TordeLio.OBTARO.DataEntities.TankRunTicket>();
                // An empty number counts as a duplicate when the list has more than one ticket and
                // another ticket also has a null or empty number; for example, with three tickets
                // of which two are blank, each blank one fails.
                var isDupTktNum = value == null && tktsForEnding.Count() > 1 && tktsForEnding.Any(x => x.TicketID != (trtkt == null ? currTkt.TicketID : trtkt.TicketID) && (x.TicketNumber == null || x.TicketNumber.Equals("")));

                // A filled number is compared, ignoring case, with the numbers of the other
                // tickets; the ticket itself is excluded by TicketID.
                var isExstTktPrsnt = value != null && tktsForEnding.Count() > 1 && tktsForEnding.Any(x => x.TicketID != (trtkt == null ? currTkt.TicketID : trtkt.TicketID) && x.TicketNumber != null && x.TicketNumber.ToString().Equals(value.ToString(), StringComparison.CurrentCultureIgnoreCase));

                if (isDupTktNum || isExstTktPrsnt)
                {
                    if (ctrl != null)
                    {
                        ValidationsHelper.ValidationMarkInvalid(ctrl, Properties.Resources.WSDP_AlreadyHaveTicketWarMsg);
                    }
                    return true;
                }
            }

            if (attr.AttributeDataType.Equals("decimal", StringComparison.CurrentCultureIgnoreCase))
            {
                double valueToCheck = double.MinValue;
                if (value != null)
                {
                    if (double.TryParse(value.ToString(), out valueToCheck))
                    {
                        // The range check is skipped when MinValue and MaxValue are both 0, and a
                        // null bound is open; with Min 0 and Max 100, 150 fails and 100 passes.
                        if (!(attr.MinValue == 0 && attr.MaxValue == 0)
                            && !((attr.MinValue == null || valueToCheck >= attr.MinValue) && (attr.MaxValue == null || valueToCheck <= attr.MaxValue)))
                        {
                            if (ctrl != null)
                            {
                                ValidationsHelper.ValidationMarkInvalid(ctrl, Properties.Resources.WSDP_MinMaxValidationErrMsg1 + attr.MinValue + " " + Properties.Resources.WSDP_MinMaxValidationErrMsg2 + " " + attr.MaxValue);
                            }
                            return true;
                        }

                        if (isVolume)
                        {
                            // Route and stop object are read by reflection from the DataContext of
                            // the enclosing Popup.
                            var route = ObjReflectionHelper.GetValueForProperty(VisualTreeHelpers.FindAncestor_Popup<Popup>(this).DataContext, "SelectedRoute");
                            var so = ObjReflectionHelper.GetValueForProperty(VisualTreeHelpers.FindAncestor_Popup<Popup>(this).DataContext, "SelectedStopObject");

                            RequestContext context = new RequestContext();
                            // long.Parse throws if RouteID or TankStrappingID is missing or not
                            // numeric.
                            context.RouteID = long.Parse(ObjReflectionHelper.GetValueForProperty(route, "RouteID").ToString());
                            context.TankStrappingID = long.Parse(ObjReflectionHelper.GetValueForProperty(so, "TankStrappingID").ToString());
                            var sortedTst = wsVM.ObjReadings.TankLists.TankStrappings;
                            if (sortedTst.Count() > 0)
                            {
                                // The row with the highest ToHeight sets the largest allowed
                                // gauge; with a top ToHeight of 240, a value of 250 fails and the
                                // message shows 240 formatted for inches by DisplayValueHelper.
                                var selSortedTstItem = sortedTst.OrderByDescending(x => x.ToHeight).First();

                                if (valueToCheck > selSortedTstItem.ToHeight)
                                {
                                    decimal heightInInches = 0;
                                    if (selSortedTstItem.ToHeight != null && decimal.TryParse(selSortedTstItem.ToHeight.Value.ToString(), out heightInInches))
                                    {
                                        string heightDispPropInInches = DisplayValueHelper.GetDisplayValue(heightInInches, "inch", wsVM.SelectedStopObject);
                                        ValidationsHelper.ValidationMarkInvalid(ctrl, Properties.Resources.WSDP_GaugeValValidationMsg1 + heightDispPropInInches + " " + Properties.Resources.WSDP_GaugeValValidationMsg2);
                                        return true;
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // An unparsable value fails when it has text; a blank value passes when
                        // IsRequired is 0, and also when IsRequired is null, since isInvalid is
                        // never set for it.
                        if (!string.IsNullOrWhiteSpace(value.ToString()))
                        {
                            isInvalid = true;
                        }

                        if (attr.IsRequired != null && attr.IsRequired == 0)
                        {
                            if (string.IsNullOrWhiteSpace(value.ToString()))
                            {
                                isInvalid = false;
                            }
                        }
                    }
                }
                else if (checkForEmptyVal)
                {
                    isInvalid = true;
                }

                if (isInvalid)
                {
                    if (ctrl != null)
                    {
                        ValidationsHelper.ValidationMarkInvalid(ctrl, Properties.Resources.WSDP_NumValueErrMsg);
                    }
                    return true;
                }
            }
            else if (attr.AttributeTypeName.Equals("String", StringComparison.CurrentCultureIgnoreCase) &&
               !(attr.MinLength == 0 && attr.MaxLength == 0) && value != null
                && !(value.ToString().Length >= attr.MinLength && value.ToString().Length <= attr.MaxLength))
            {
                    // Reached when the type is String, the lengths are not both 0, the value is
                    // not null and its length is outside them; with MinLength 1 and MaxLength 10,
                    // an 11-character value fails.
                    if (ctrl != null)
                    {
                        ValidationsHelper.ValidationMarkInvalid(ctrl, Properties.Resources.WSDP_StringLengthErrMsg1 + attr.MinLength + " " + Properties.Resources.WSDP_MinMaxValidationErrMsg2 + " " + attr.MaxLength + " " + Properties.Resources.WSDP_StringLengthErrMsg2);
                    }

                    return true;
                }

                // The custom formula runs only after every earlier check has passed.
                if (!string.IsNullOrWhiteSpace(attr.CustomValidationFormula))
                {
                    List<AttributeInfo> attrs1 = new List<AttributeInfo>();
                    // A supplied reading takes attrsList; otherwise the items control's attributes
                    // are used, then attrsList, and an empty list if neither exists.
                    if (reading != null)
                    {
                        attrs1 = attrsList;
                    }
                    else if (AttrsItemsControl.ItemsSource != null)
                    {
                        attrs1 = AttrsItemsControl.ItemsSource.Cast<AttributeInfo>().ToList();
                    }
                    else if (attrsList != null)
                    {
                        attrs1 = attrsList;
                    }

                    // Passed by ref; when the formula fails it holds the message shown on the
                    // control.
                    var customValidationFormula = string.Empty;

                    FormulaEngineIntegrationObjectBL bl = new FormulaEngineIntegrationObjectBL();

                    // Requires the stop object's StopObjectID to have a value.
                    if (bl.ValidateAgainstCustomFormula(trtkt ?? currTkt, attr, wsVM.obtaroData, ref customValidationFormula, currStopObj.StopObjectID.Value, wsVM.ObjReadings, value, false, attrs1.ToList(), null, currStopObj))
                    {
                        if (ctrl != null)
                        {
                            ValidationsHelper.ValidationMarkInvalid(ctrl, customValidationFormula);
                        }
                        return true;
                    }
                }

            return false;
        }

        /// <summary>
        /// Acts only when the ticket has stored values in _readingsWithValuesDict and its
        /// ShouldSync is null.
        /// </summary>
        private void TrackIfASyncedRecordIsEdited(object currTkt, AttributeInfo attr, object value)
        {
            // The TicketID property must hold a boxed long for this cast.
            var currTktId = (long)ObjReflectionHelper.GetValueForProperty(currTkt, "TicketID");

            var currShouldSync = ObjReflectionHelper.GetValueForProperty(currTkt, "ShouldSync");

            if (_readingsWithValuesDict.ContainsKey(currTktId) && currShouldSync == null)
            {
                string currAttrVal = _readingsWithValuesDict[currTktId][attr.AttributeID.Value];

                // A stored empty value replaced by null or an empty string is not an edit, so the
                // ticket stays unflagged.
                if (string.IsNullOrEmpty(currAttrVal))
                {
                    if (value == null || value == (object)string.Empty)
                    {
                        return;
                    }
                }

                // Clearing a stored value to null, or giving a value to an empty one, sets both
                // ShouldSync and IsCompleted to 1.
                if ((!string.IsNullOrEmpty(currAttrVal) && value == null) ||
                                ((string.IsNullOrEmpty(currAttrVal) && (value != null || value != (object)string.Empty))))
                {
                    ObjReflectionHelper.SetValueFromObject(currTkt, "ShouldSync", 1);
                    ObjReflectionHelper.SetValueFromObject(currTkt, "IsCompleted", 1);
                }
                else if (!currAttrVal.ToString().ToLower().Equals(value.ToString().ToLower()))
                {
                    // Otherwise the values are compared as lower-cased strings, so "ABC" and "abc"
                    // count as unchanged.
                    ObjReflectionHelper.SetValueFromObject(currTkt, "ShouldSync", 1);
                    ObjReflectionHelper.SetValueFromObject(currTkt, "IsCompleted", 1);
                }
            }
        }
    }
}
