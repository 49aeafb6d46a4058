/*
 * Holds helpers for the workspace screens: choosing which reading-type attributes a ticket shows,
 * picking a ticket data template, splitting a gauge reading in inches into feet, inches and a
 * fraction, converting times between UTC and a time zone, and moving keyboard focus after pending
 * UI work. The ticket attribute filter and the template selector both read the workspace view
 * model's attribute list and the PickListData lookups. Behaviour is driven by AppSettings flags,
 * which are re-read on every call, so changing the config file alters later results without
 * restarting the logic. Gauge conversion flows from toNearestSixteenth into InchFractions.
 */
namespace TordeLio.OBTAROModule.Workspace
{
    using TordeLio.OBTARO.DataEntities;
    using TordeLio.OBTARO.Common.Utils;
    using System;
    using System.Collections.Generic;
    using System.Configuration;
    using System.Diagnostics;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using TordeLio.OBTAROModule.Workspace.ViewModels;

    /// <summary>
    /// Turns a reading type plus a ticket object into the list of attribute definitions to display,
    /// applying oil, water and transfer filtering for tank run tickets.
    /// </summary>
    internal class TicketObjectToAttributes 
    {
        /// <summary>
        /// Returns a List of AttributeInfo, or null when inputs are missing, no dictionary key
        /// matches, or an exception is caught; callers must handle null as well as an empty list.
        /// </summary>
        public static object GetAttributesForTicket(ReadingType rdngType, Dictionary<Tuple<long, long>,
            List<AttributeInfo>> rdToAttr, object value, WorkspaceViewViewModel wsvvm = null,
            bool isOilTkt = false, bool isWaterTkt = false, bool getAllAttrs = false)
        {
            try
            {
                // An empty dictionary is treated the same as a missing one, so no attributes are
                // returned.
                if (value == null || rdngType == null || rdToAttr == null || rdToAttr.Count == 0)
                {
                    return null;
                }
                var etyName = rdngType.EntityRealName;
                // With the view model's custom-changes flag on, tank run tickets skip the
                // dictionary entirely and read from the view model's full attribute list instead.
                if (wsvvm != null && wsvvm.IsWhitingCustomChangesEnabled && etyName.Equals("TankRunTicket", StringComparison.CurrentCultureIgnoreCase))
                {
                    if (wsvvm.SelectedTankRunTicketReadingType != null)
                    {
                        // Keeps attributes of the currently selected tank run ticket view that are
                        // selected and not hidden, dropping TicketTime.
                        return wsvvm.obtaroData.AllAttrs.Where(x => x.EntityViewID.Value.Equals(wsvvm.SelectedTankRunTicketReadingType.EntityViewID.Value)
                        && x.IsSelected.Value.Equals(1L) && x.IsHidden.Value.Equals(0L) && !x.AttributeName.Equals("TicketTime")).ToList();
                    }
                    return null;
                }
                else if (rdToAttr.Keys != null && rdToAttr.Keys.Any(x => x.Item1 == rdngType.EntityID && x.Item2 == rdngType.EntityViewID))
                {
                    // The key is rebuilt from the reading type's entity and view IDs; Tuple
                    // equality is by value, so this finds the entry matched by the Any check
                    // above.
                    var attrs = rdToAttr[new Tuple<long, long>(rdngType.EntityID.Value, rdngType.EntityViewID.Value)]
                        .Where(a => a.EntityViewID.Value.Equals(rdngType.EntityViewID.Value) && a.IsHidden.Value.Equals(0L)).ToList();
                    if (etyName.Equals("TankRunTicket", StringComparison.CurrentCultureIgnoreCase))
                    {
                        bool appSettingConfigFlag = false;
                        bool appSettingRangeFlag = false, tankToTankFlag = false, dontFilterTicketAttributes = false;
                        TankRunTicket tktToFilter = null;
                        List<string> waterAttributesToBeBanned = new List<string>();
                        List<string> oilAttributesToBeBanned = new List<string>();
                        // A missing or unparsable setting leaves its flag false, so the default
                        // lists below apply.
                        bool.TryParse(ConfigurationManager.AppSettings["FilterTicketAttributesForQUARODOR"], out appSettingConfigFlag);
                        bool.TryParse(ConfigurationManager.AppSettings["FilterTicketAttributesForRange"], out appSettingRangeFlag);
                        bool.TryParse(ConfigurationManager.AppSettings["TransferTktBetweenTanks"], out tankToTankFlag);
                        bool.TryParse(ConfigurationManager.AppSettings["DontFilterTicketAttributes"], out dontFilterTicketAttributes);
                        // Explicit oil or water arguments take priority; only when neither is
                        // passed is the ticket's own IsOilTicket or IsWaterTicket consulted.
                        if (!isWaterTkt && !isOilTkt && value is TordeLio.OBTARO.DataEntities.TankRunTicket)
                        {
                            tktToFilter = ((TordeLio.OBTARO.DataEntities.TankRunTicket)value);
                        }
                        // FilterTicketAttributesForQUARODOR takes precedence over
                        // FilterTicketAttributesForRange. Under it the water list is empty, so oil
                        // tickets show every selected attribute.
                        if (appSettingConfigFlag)
                        {
                            waterAttributesToBeBanned = new List<string>();
                            oilAttributesToBeBanned = new List<string>(new string[] { "grossoilvol", "netoilvol", "topclose", "topopen", "observedgravity", "temperatureopen", "temperatureclose",
                           "observedtemperature", "grossadjoilvol", "topclosevol", "topopenvol", "purchaserid", "basesaltandwater", "userdecimal1", "sealposition",
                            "onsealnumber", "offsealnumber", "userbit1", "userbit2", "userbit3", "userbit4", "userbit5" });
                        }
                        else if (appSettingRangeFlag)
                        {
                            // Under the range flag the ban lists also remove user-defined decimal
                            // fields, split between water and oil tickets.
                            waterAttributesToBeBanned = new List<string>(new string[] {"grosswatervol", "netwatervol", "bottomclose", "bottomopen", "isoilticket", "iswaterticket",
                            "userdecimal1", "userdecimal3"});
                            oilAttributesToBeBanned = new List<string>(new string[] {"grossoilvol", "netoilvol", "topclose", "topopen", "observedgravity","grossadjoilvol",
                          "topclosevol", "topopenvol", "userdecimal4", "userdecimal2"});
                        }
                        else
                        {
                            // Default lists: water-side columns are banned on oil tickets and
                            // oil-side columns on water tickets; both lists also ban the
                            // ticket-kind flags.
                            waterAttributesToBeBanned = new List<string>(new string[] {"grosswatervol", "netwatervol", "bottomclose", "bottomopen", "isoilticket", "iswaterticket"});
                            oilAttributesToBeBanned = new List<string>(new string[] {"grossoilvol", "netoilvol", "topclose", "topopen","apigravity", "observedgravity","temperatureopen",
                           "temperatureclose", "observedtemperature", "grossadjoilvol", "topclosevol", "topopenvol", "isoilticket", "iswaterticket"});
                        }
                        // The transfer lookups are found by display name among all visible
                        // attributes, before the IsSelected filter, so they can be removed even if
                        // selected.
                        var destAttrInfo = attrs.FirstOrDefault(x => x.AttributeTypeName.ToLower().Equals("lookup") && x.AttributeDisplayName.ToLower().Contains("destination"));
                        var srcAttrInfo = attrs.FirstOrDefault(x => x.AttributeTypeName.ToLower().Equals("lookup") && x.AttributeDisplayName.ToLower().Contains("source"));
                        // Returns every selected attribute with no ban list or transfer filtering
                        // applied.
                        if (getAllAttrs)
                        {
                            return attrs.Where(x => x.IsSelected.HasValue && x.IsSelected.Value.Equals(1L)).ToList();
                        }
                        // The oil check runs first, so a ticket flagged as both oil and water is
                        // filtered as oil.
                        if (isOilTkt || (tktToFilter != null && tktToFilter.IsOilTicket.HasValue &&
                           tktToFilter.IsOilTicket.Value == 1))
                        {
                            // Names are lowercased before the lookup because the ban lists are
                            // lowercase; for example, with default settings an oil ticket with
                            // selected GrossOilVol and GrossWaterVol keeps only GrossOilVol.
                            var filteredattrs = attrs.Where(x => x.IsSelected.HasValue && x.IsSelected.Value.Equals(1L) &&
                               (dontFilterTicketAttributes || !waterAttributesToBeBanned.Contains(x.AttributeName.ToLower()))).ToList();
                            // Transfer filtering needs the config flag, both source and
                            // destination lookup attributes, and an actual TankRunTicket value.
                            if (tankToTankFlag && srcAttrInfo != null && destAttrInfo != null && value is TankRunTicket)
                            {
                                tktToFilter = (TankRunTicket)value;
                                // Ticket types are matched by their metadata names, so both must
                                // exist in PickListData or no transfer filtering happens.
                                var srcType = PickListData.TankRunTicketTypes.FirstOrDefault(x => x.MetaDataName.ToLower().Equals("transfer source"));
                                var destType = PickListData.TankRunTicketTypes.FirstOrDefault(x => x.MetaDataName.ToLower().Equals("transfer destination"));
                                if (srcType != null && destType != null)
                                {
                                    // A transfer-source ticket hides the source lookup and keeps
                                    // the destination; a destination ticket does the reverse.
                                    if (tktToFilter.RunTicketTypeID == srcType.MetaDataID)
                                    {
                                        filteredattrs = filteredattrs.Where(x => !x.AttributeName.Equals(srcAttrInfo.AttributeName)).ToList();
                                    }
                                    else if (tktToFilter.RunTicketTypeID == destType.MetaDataID)
                                    {
                                        filteredattrs = filteredattrs.Where(x => !x.AttributeName.Equals(destAttrInfo.AttributeName)).ToList();
                                    }
                                    else
                                    {
                                        // Any other ticket type hides both transfer lookups,
                                        // compared here by AttributeID rather than name.
                                        filteredattrs = filteredattrs.Where(x => !Equals(x.AttributeID, destAttrInfo.AttributeID) &&
                                        !Equals(x.AttributeID, srcAttrInfo.AttributeID)).ToList();
                                    }
                                }
                            }

                            return filteredattrs;
                        }
                        // Mirrors the oil branch with the oil ban list and the same transfer
                        // filtering.
                        if (isWaterTkt || (tktToFilter != null && tktToFilter.IsWaterTicket.HasValue
                            && tktToFilter.IsWaterTicket.Value == 1))
                        {
                            var filteredattrs = attrs.Where(x => x.IsSelected.HasValue && x.IsSelected.Value.Equals(1L) &&
                            (dontFilterTicketAttributes || !oilAttributesToBeBanned.Contains(x.AttributeName.ToLower()))).ToList();
                            if (tankToTankFlag && srcAttrInfo != null && destAttrInfo != null && value is TankRunTicket)
                            {
                                tktToFilter = (TankRunTicket)value;
                                var srcType = PickListData.TankRunTicketTypes.FirstOrDefault(x => x.MetaDataName.ToLower().Equals("transfer source"));
                                var destType = PickListData.TankRunTicketTypes.FirstOrDefault(x => x.MetaDataName.ToLower().Equals("transfer destination"));
                                if (srcType != null && destType != null)
                                {
                                    if (tktToFilter.RunTicketTypeID == srcType.MetaDataID)
                                    {
                                        filteredattrs = filteredattrs.Where(x => !x.AttributeName.Equals(srcAttrInfo.AttributeName)).ToList();
                                    }
                                    else if (tktToFilter.RunTicketTypeID == destType.MetaDataID)
                                    {
                                        filteredattrs = filteredattrs.Where(x => !x.AttributeName.Equals(destAttrInfo.AttributeName)).ToList();
                                    }
                                    else
                                    {
                                        filteredattrs = filteredattrs.Where(x => !Equals(x.AttributeID, destAttrInfo.AttributeID) &&
                                        !Equals(x.AttributeID, srcAttrInfo.AttributeID)).ToList();
                                    }
                                }
                            }
                            return filteredattrs;
                        }
                        // A tank run ticket that is neither oil nor water gets all visible
                        // attributes, including unselected ones.
                        return attrs;
                    }
                    else
                    {
                        // Other entities get the visible attributes of their view with no
                        // selection filter.
                        return attrs;
                    }
                }
                else
                {
                    return null;
                }
            }
            catch (Exception ex)
            {
                // The exception is logged and swallowed; the caller receives null.
                Logger.Log("Exception at TktObjToAttrConverter", EventLogEntryType.Error, ex);
            }
            return null;
        }
    }

    /// <summary>
    /// Chooses a ticket template from the selected stop object and reading type, read from a
    /// BindingProxy resource named PassValues; returning null means no ticket template.
    /// </summary>
    public class TicketTemplateSelector : DataTemplateSelector
    {
        /// <summary>
        /// The container must be a FrameworkElement; the PassValues resource is looked up from it,
        /// so it must be reachable in that element's resource scope.
        /// </summary>
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            FrameworkElement element = container as FrameworkElement;
            object value = element.TryFindResource("PassValues");
            if (value != null)
            {
                StopObject stpObj;
                ReadingType rdType;
                bool isWellTestOn = false;
                bool.TryParse(ConfigurationManager.AppSettings["WellTestEnabled"], out isWellTestOn);
                bool getValuesFromFE = false;
                // The resource is assumed to be a BindingProxy; its stop object, reading type and
                // view model drive every branch below.
                var tempSelectedStopObject = (value as BindingProxy).SelectedStopObject;
                var tempReadingType = (value as BindingProxy).ReadingType;
                var wsvvm = (value as BindingProxy).WSVM;
                stpObj = tempSelectedStopObject;
                rdType = tempReadingType;
                bool.TryParse(ConfigurationManager.AppSettings["IsWhitingCustomChangesEnabled"], out getValuesFromFE);
                // Stop object and reading type must agree on object type; a well stop with a
                // non-well reading type falls through to the final null.
                if (stpObj.StopObjectType.ToLower().Equals("well"))
                {
                    if (rdType.ObjectTypeName.ToLower().Equals("well"))
                    {
                        // Well tests only apply to WellReading when WellTestEnabled parses as
                        // true.
                        if (rdType.EntityRealName.Equals("WellReading", StringComparison.CurrentCultureIgnoreCase) & isWellTestOn)
                        {
                            // Wells whose subtype code is SWD get no well-test template.
                            if (stpObj != null && PickListData.WellTypeCode != null && PickListData.WellTypeCode.FirstOrDefault(x => x.MetaDataID.Equals(stpObj.ObjectSubTypeID)) != null &&
                                PickListData.WellTypeCode.First(x => x.MetaDataID.Equals(stpObj.ObjectSubTypeID)).Code.Equals("SWD", StringComparison.CurrentCultureIgnoreCase))
                            {
                                return null;
                            }

                            // FindResource throws if the template key is missing, unlike
                            // TryFindResource used above.
                            return element.FindResource("WellTestOnDemandTemplate") as DataTemplate;
                        }
                        else
                        {
                            return null;
                        }
                    }
                }
                else if (stpObj.StopObjectType.ToLower().Equals("tank"))
                {
                    if (rdType.ObjectTypeName.ToLower().Equals("tank"))
                    {
                        // Seal and chemical readings, or run tickets shown as button attributes,
                        // get no ticket template.
                        if (rdType.EntityRealName.ToLower().Contains("sealreading") || rdType.EntityRealName.ToLower().Contains("chemical")
                            || wsvvm.EnableRunTicketsAsButtonAttr)
                        {
                            return null;
                        }
                        // The two modes test the same button condition with opposite outcomes: the
                        // custom-changes mode needs a ticket button to show the template, while
                        // the other mode shows it only when no selected ticket button exists.
                        if (wsvvm.IsWhitingCustomChangesEnabled)
                        {
                            // Attributes are taken from the view model's selected reading type
                            // view, not from rdType, and selection is ignored in this mode.
                            if (wsvvm.obtaroData.AllAttrs.Where(x => x.EntityViewID.Value == wsvvm.SelectedReadingType.EntityViewID.Value).ToList().Where(x => x.AttributeTypeName.ToLower().Equals("button")
                            && x.AttributeDisplayName.ToLower().Contains("ticket")).ToList().Count > 0)
                            {
                                return element.FindResource("tankTktTemplate") as DataTemplate;
                            }
                        }
                        else
                        {
                            // Counts only selected button attributes whose display name contains
                            // ticket.
                            if (wsvvm.obtaroData.AllAttrs.Where(x => x.EntityViewID.Value == wsvvm.SelectedReadingType.EntityViewID.Value &&
                            x.IsSelected.Value.Equals(1L)).ToList().Where(x => x.AttributeTypeName.ToLower().Equals("button")
                            && x.AttributeDisplayName.ToLower().Contains("ticket")).ToList().Count == 0)
                            {
                                return element.FindResource("tankTktTemplate") as DataTemplate;
                            }
                        }
                    }
                }
                else if (stpObj.StopObjectType.ToLower().Equals("meter") && rdType.ObjectTypeName.Equals("Meter"))
                {
                    // Only LACT meter readings get a ticket template; the meter type name
                    // comparison just above is case-sensitive.
                    if (rdType.EntityRealName.Equals("LACTMeterReading", StringComparison.CurrentCultureIgnoreCase))
                    {
                        return element.FindResource("lactTktTemplate") as DataTemplate;
                    }
                    else
                    {
                        return null;
                    }
                }
            }
            // Reached when PassValues is missing or no branch above returned a template.
            return null;
        }
    }

    /// <summary>
    /// Converts decimal inch readings into whole units plus a numerator and denominator for gauge
    /// entry popups.
    /// </summary>
    public class InchPopupHelper
    {
        /// <summary>
        /// Returns a tuple of whole part, numerator and denominator for a value, using a maximum
        /// denominator from the stop object's metadata, then config, then 64.
        /// </summary>
        static Tuple<int, int, int> InchFractions(double value, object stpObj = null)
        {
            int denominator = 64;
            object defDenominator = null;
            // Object-level metadata wins when it is present and non-zero; otherwise the config
            // value is used.
            if (stpObj != null
                && (defDenominator = new TordeLio.OBTARO.BL.Impls.FormulaEngineIntegrationObjectBL()
                        .GetObjLevelMetadataValue((StopObject)stpObj,
                        "MaxGaugeDenominator", string.Empty)) != null
                        && !ObjReflectionHelper.IsValuesEqual(defDenominator, 0))
            {
                // int.Parse throws on a non-integer metadata value; nothing here catches it.
                denominator = int.Parse(defDenominator.ToString());
            }
            else if (!int.TryParse(ConfigurationManager.AppSettings["MaxGaugeDenominator"], out denominator) || denominator == 0)
            {
                // A missing, unparsable or zero config value falls back to 64.
                denominator = 64;
            }

            var maxLimit = denominator;
            // The cast truncates toward zero, so -2.5 gives -2 with the fraction taken from the
            // absolute values.
            var integer = (int)value;
            // For example, 5.4375 with denominator 64 gives integer 5 and numerator round(0.4375 *
            // 64) = 28; 5.999 gives 64, a full unit.
            var modulus = (int)Math.Round((Math.Abs(value) - Math.Abs(integer)) * maxLimit, MidpointRounding.AwayFromZero);
            // divides repetitive even numbers as common denominators e.g. 14/32 => 7/16
            var isGaugeDenominatorEditable = false;
            // Reduction runs whenever the setting parses as a boolean; the parsed value itself is
            // not checked here.
            if (bool.TryParse(ConfigurationManager.AppSettings["IsGaugeDenominatorEditable"], out isGaugeDenominatorEditable))
            {
                // Halves while both stay even: 28/64 becomes 7/16; a numerator of 0 drives the
                // denominator down to 1.
                while (modulus % 2 == 0 && maxLimit % 2 == 0)
                {
                    modulus /= 2;
                    maxLimit /= 2;
                }
            }

            // A denominator above 1 means a real fraction or an unreduced result; the integer != 0
            // test returns the same tuple shape either way.
            if (maxLimit > 1)
            {
                if (integer != 0)
                {
                    return new Tuple<int, int, int>(integer, modulus, maxLimit);
                }

                return new Tuple<int, int, int>(0, modulus, maxLimit);
            }
            else
            {
                // Denominator 1 arises when the numerator was 0 or a full unit; 64/64 reduces to
                // 1/1 and carries into the whole part.
                if (modulus == maxLimit)
                {
                    // A carried fraction returns numerator 0 with the original denominator, not
                    // the reduced 1.
                    return new Tuple<int, int, int>(integer + 1, 0, denominator);
                }
                else
                {
                    // A zero fraction likewise reports the original denominator, e.g. (5, 0, 64).
                    return new Tuple<int, int, int>(integer, 0, denominator);
                }
            }
        }

        /// <summary>
        /// Splits a total in inches into feet, inches, numerator and denominator strings; the
        /// denominator comes from InchFractions and is not fixed at sixteen.
        /// </summary>
        public static Tuple<string, string, string, string> toNearestSixteenth(decimal aDouble, object stpObj = null)
        {
            int feets = 0, inches = 0;
            // Decimal division then an int cast truncates, so 65.4375 gives 5 feet.
            feets = (int)(aDouble / 12);
            // The remainder 5.4375 becomes (5, 28, 64), or (5, 7, 16) when reduction runs.
            var fractions = InchFractions((double)(aDouble % 12), stpObj);

            // When rounding carries the inches to 12, e.g. 11.999 becomes 12, a foot is added and
            // inches stay 0.
            if (fractions.Item1 == 12)
            {
                feets++;
            }
            else
            {
                inches = fractions.Item1;
            }

            return new Tuple<string, string, string, string>(feets.ToString(), inches.ToString(), fractions.Item2.ToString(), fractions.Item3.ToString());
        }
    }

    public class TimeUtils
    {
        /// <summary>
        /// Treats the input as UTC and converts it to the given zone, defaulting to the local zone.
        /// </summary>
        public static DateTime ConvertToTimeZone(DateTime dateTime, TimeZoneInfo toTimeZone = null)
        {
            if (toTimeZone == null)
            {
                toTimeZone = TimeZoneInfo.Local;
            }
            // TimeZoneInfo.ConvertTimeFromUtc throws ArgumentException when the input's Kind is
            // Local.
            return TimeZoneInfo.ConvertTimeFromUtc(dateTime, toTimeZone);
        }

        public static DateTime ConvertToUTCFromTimeZone(DateTime dateTime, TimeZoneInfo toTimeZone = null)
        {
            if (toTimeZone == null)
            {
                toTimeZone = TimeZoneInfo.Local;
            }
            // Despite the parameter name, the zone is the source zone of the input; the framework
            // throws when the input's Kind conflicts with that zone.
            return TimeZoneInfo.ConvertTimeToUtc(dateTime, toTimeZone);
        }
    }

    /// <summary>
    /// Moves keyboard focus asynchronously so it happens after the dispatcher has handled pending
    /// layout and input work.
    /// </summary>
    internal static class FocusHelper
    {
        /// <summary>
        /// Focuses the given element
        /// </summary>
        /// <param name="element">The element.</param>
        public static void Focus(UIElement element, UserControl placeHolder = null)
        {
            // The whole focus sequence runs inside the deferred action; exceptions are swallowed,
            // so a failed focus is silent.
            System.Action someAction = () =>
                {
                    try
                    {
                        if (element != null)
                        {
                            //To clear any existing previous focus
                            element.Focus();
                            Keyboard.ClearFocus();
                            // Keyboard.Focus returns the focused element; a null result with a
                            // placeholder given moves focus to the placeholder instead.
                            var focusableElement = Keyboard.Focus(element);
                            //If the element could not be focussed directly then put this in Focusable element to
                            //focus.Usefull in cases where the TextBox is inside the Expander.
                            if (focusableElement == null && placeHolder != null)
                            {
                                //To clear any existing previous focus
                                placeHolder.Focus();
                                Keyboard.ClearFocus();
                                Keyboard.Focus(placeHolder);
                            }
                        }
                    }
                    catch (System.Exception)
                    {

                    }
                };
            // ContextIdle priority delays the action until higher-priority work such as rendering
            // has run; Application.Current must exist when Focus is called.
            Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, someAction);
        }

        private delegate void MethodInvoker();
    }
}
