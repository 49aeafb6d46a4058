/*
 * Recomputes a tank's daily reading from its run tickets, and handles the ticket popup's close and
 * save buttons. CalculateUnderlyingTankReading finds the tank's standard reading type and loads
 * that day's reading. It then sums each ticket-dependent calculated attribute over the non-deleted
 * tickets, reruns dependent formulas, validates the reading and writes it back. The button
 * handlers share the _anyTicketsUpdatedInThisSession flag and wsvvm.IsTicketPopupOpen: one close
 * path hides the popup without saving, while the others call SaveTickets. GetUnderlyingReading
 * walks the visual tree from the popup to the grid that hosts it.
 */
namespace TordeLio.OBTAROModule.Workspace.UserControls
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using TordeLio.OBTARO.BL.Impls;
    using TordeLio.OBTARO.Common.Requests;
    using TordeLio.OBTARO.Common.Utils;
    using TordeLio.OBTARO.DataEntities;
    using TordeLio.OBTARO.Infrastructure;
    using TordeLio.OBTARO.RestAPI.CommonUtils;
    using TankRunTicketEntity = TordeLio.OBTARO.DataEntities.TankRunTicket;

    /// <summary>
    /// Interaction logic for TankRunTicket.xaml
    /// </summary>
    public partial class TankRunTicket : UserControl
    {
        /// <summary>
        /// The first ticket alone supplies the tank ID and date for every lookup. An empty list
        /// throws inside the try and is only logged.
        /// </summary>
        private void CalculateUnderlyingTankReading(List<TankRunTicketEntity> trts, Boolean isOnDelete = false)
        {
            FormulaEngineIntegrationObjectBL fobl = null;

            try
            {
                var wsvm = AttachedProperties.GetWSVM(this);
                fobl = new FormulaEngineIntegrationObjectBL();
                // Loads the tank object for its ObjectSubTypeID, which is needed to list reading
                // types; if this call fails, nothing is computed.
                var obtaroApiResultTank = new StopObjectBL().GetStopObjByID(new RequestContext { StopObjectID = trts.First().TankID });
                if (obtaroApiResultTank.Success)
                {
                    var rdngTypes = StopObjectUtils.GetAllReadingTypesForObject(trts.First().TankID
                        , "Tank", 3L, obtaroApiResultTank.Result.First().ObjectSubTypeID.Value, wsvm.obtaroData).ToList();

                    // Drops the ticket entity itself and any custom reading types, so the first
                    // type left is used as the tank's standard reading.
                    rdngTypes = rdngTypes.Where(x => !x.EntityRealName.Equals(nameof(TankRunTicket), StringComparison.CurrentCultureIgnoreCase) && x.IsCustom == 0).ToList();

                    var readingType = rdngTypes.FirstOrDefault();

                    object tankReading = null;
                    DualPhaseOilWaterTankReadingBL dphtrBL = null;
                    SinglePhaseOilTankObjectBL soBL = null;
                    SinglePhaseWaterTankObjectBL swBL = null;

                    if (readingType != null)
                    {
                        // These are the reading view's selected attributes, used later for
                        // carry-forward and for validation.
                        var allAttrs = wsvm.obtaroData.AllAttrs.Where(x => x.EntityViewID.Value.Equals(readingType.EntityViewID.Value) && x.IsSelected.Value.Equals(1L)).ToList();

                        // fetch tank reading for date
                        if (readingType.EntityRealName.Equals(nameof(DualPhaseOilWaterTankReading), StringComparison.CurrentCultureIgnoreCase))
                        {
                            dphtrBL = new DualPhaseOilWaterTankReadingBL();
                            // ForDate mode with the ticket's date (time part stripped) fetches
                            // that day's reading. Only the first result is used; if there is none,
                            // tankReading stays null and nothing is written.
                            var dphtrApiReading = dphtrBL.GetMany(new RequestContext { Mode = "ForDate", StopObjectID = trts.First().TankID, ForDate = trts.First().TicketDate.Value.Date.ToString() });
                            if (dphtrApiReading.Success)
                                tankReading = dphtrApiReading.Result.FirstOrDefault();
                        }
                        else if (readingType.EntityRealName.Equals(nameof(SinglePhaseOilTankReading), StringComparison.CurrentCultureIgnoreCase))
                        {
                            soBL = new SinglePhaseOilTankObjectBL();
                            var spstrApiReading = soBL.GetMany(new RequestContext { Mode = "ForDate", StopObjectID = trts.First().TankID, ForDate = trts.First().TicketDate.Value.Date.ToString() });
                            if (spstrApiReading.Success)
                                tankReading = spstrApiReading.Result.FirstOrDefault();
                        }

                        else if (readingType.EntityRealName.Equals(nameof(SinglePhaseWaterTankReading), StringComparison.CurrentCultureIgnoreCase))
                        {
                            swBL = new SinglePhaseWaterTankObjectBL();
                            var spswtrApiReading = swBL.GetMany(new RequestContext { Mode = "ForDate", StopObjectID = trts.First().TankID, ForDate = trts.First().TicketDate.Value.Date.ToString() });
                            if (spswtrApiReading.Success)
                                tankReading = spswtrApiReading.Result.FirstOrDefault();
                        }

                        if (tankReading != null)
                        {
                            // Per-attribute color codes for the reading; this may be null, which
                            // is checked before each update.
                            var tankReadingColorCodeDict = (Dictionary<String, Byte>)tankReading.GetValueForProperty("ColorCodeDict");

                            // Only calculated attributes whose formula mentions tankrunticket
                            // (case-insensitive) are totalled from the tickets.
                            var dependentAttrsWithCalc = wsvm.obtaroData.AllAttrs
                                .Where(x => x.EntityViewID == readingType.EntityViewID && x.IsSelected == 1L && x.IsCalculated == 1L && x.CalculationFormula.ToLower().Contains("tankrunticket"));

                            Boolean shouldResync = false;

                            // When carrying forward, auto fields are first pulled from the
                            // previous reading. Its result alone can trigger a save, even if no
                            // attribute depends on tickets.
                            if (_carryforwardNewEvent)
                            {
                                shouldResync = new FormulaEngineIntegrationObjectBL().PullAutoFieldsFromPrevRdng(tankReading, wsvm.ObjReadings, wsvm.obtaroData, readingType, true, wsvm.UserAuthLevelID, true, allAttrs, wsvm.ObjReadingsOutsideRestoreWindow, obtaroApiResultTank.Result.First());
                            }

                            foreach (var depAttr in dependentAttrsWithCalc)
                            {
                                Double totalValue = 0;

                                // On delete, the stored value is the starting point. For example,
                                // a stored 150 with remaining tickets worth 40 and 60 becomes 150
                                // - 40 - 60 = 50. A null stored value starts from 0.
                                if (isOnDelete)
                                {
                                    var underlyingValue = tankReading.GetValueForProperty(depAttr.AttributeName);
                                    totalValue = underlyingValue != null ? Double.Parse(underlyingValue.ToString()) : 0;

                                    // Tickets with IsDeleted = 1 are skipped. A ticket whose
                                    // formula lookup fails or returns null contributes nothing.
                                    trts.Where(x => !x.IsDeleted.HasValue || x.IsDeleted.Value != 1).ToList().ForEach(x =>
                                    {
                                        var result = fobl.GetValueForDependentAttribute(x, depAttr, wsvm.ObjReadings, readingType, wsvm.obtaroData, _rdngType);
                                        if (result.Item1 && result.Item2 != null)
                                        {
                                            totalValue -= Double.Parse(result.Item2.ToString());
                                        }
                                    });

                                    tankReading.SetValueFromObject(depAttr.AttributeName, totalValue);
                                }
                                else
                                {
                                    // Otherwise the attribute becomes the plain sum and replaces
                                    // whatever the reading held; for example, tickets worth 40 and
                                    // 60 give 100.
                                    trts.Where(x => !x.IsDeleted.HasValue || x.IsDeleted.Value != 1).ToList().ForEach(x =>
                                    {
                                        var result = fobl.GetValueForDependentAttribute(x, depAttr, wsvm.ObjReadings, readingType, wsvm.obtaroData, _rdngType);
                                        if (result.Item1 && result.Item2 != null)
                                        {
                                            totalValue += Double.Parse(result.Item2.ToString());
                                        }
                                    });

                                    tankReading.SetValueFromObject(depAttr.AttributeName, totalValue);
                                }

                                shouldResync = true;

                                // Reruns the formulas that depend on the new total, across the
                                // view's selected attributes, so derived fields match it.
                                fobl.CalculateDependentAttributes(tankReading, true, depAttr, wsvm.obtaroData, null, false, false,
                                    wsvm.obtaroData.AllAttrs.Where(x => x.EntityViewID == readingType.EntityViewID && x.IsSelected == 1L).ToList(),
                                    null, false, false, wsvm.SelectedStopObject);

                                if (tankReadingColorCodeDict != null)
                                {
                                    // Recolors the changed field with the after-manual-change
                                    // code.
                                    tankReadingColorCodeDict[depAttr.AttributeName] = (Byte)ColorCoding.REALTIME_AFTER_MAN_CHANGE;
                                }
                            }

                            if (shouldResync)
                            {
                                // Validation stops at the first invalid attribute. One failure
                                // sets ShouldSync to 0, but the reading is still saved.
                                var isInvalid = false;
                                foreach (var attr in allAttrs)
                                {
                                    isInvalid = IsValueInvalid(attr, null, tankReading.GetValueForProperty(attr.AttributeName), false, false, allAttrs, null, tankReading);
                                    if (isInvalid)
                                        break;
                                }

                                if (!isInvalid)
                                {
                                    tankReading.SetValueFromObject("ShouldSync", 1);
                                }
                                else
                                {
                                    tankReading.SetValueFromObject("ShouldSync", 0);
                                }

                                // The saved reading is stamped as manual input, with the logged-in
                                // user and local time. First throws if no manual entry exists,
                                // which lands in the catch without saving.
                                tankReading.SetValueFromObject("DatainputmethodID", PickListData.DataInputMeta.First(x => x.MetaDataName.ToLower().Equals("manual")).MetaDataID);
                                tankReading.SetValueFromObject("ModifiedBy", wsvm.obtaroData.LoggedInUser);
                                tankReading.SetValueFromObject("ModifiedOn", DateTime.Now);

                                // Only the branch that loaded the reading created a BL object, so
                                // the non-null one decides which reading type is stored.
                                if (dphtrBL != null)
                                {
                                    dphtrBL.CreateMany(new List<DualPhaseOilWaterTankReading> { tankReading as DualPhaseOilWaterTankReading });
                                }
                                else if (swBL != null)
                                {
                                    swBL.CreateMany(new List<SinglePhaseWaterTankReading> { tankReading as SinglePhaseWaterTankReading });
                                }

                                if (soBL != null)
                                {
                                    soBL.CreateMany(new List<SinglePhaseOilTankReading> { tankReading as SinglePhaseOilTankReading });
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are only logged, so callers get no signal that the reading was not
                // updated.
                Logger.Log($"Exception calculating tankreading via underlying destination ticket", EventLogEntryType.Error, ex);
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            var valuesUnsaved = false;
            var list = TankTkts.Items.Cast<TankRunTicketEntity>().ToList();
            if (list.Count > 0)
            {
                SetShouldSyncs();
                foreach (var trt in list)
                {
                    // Any ticket with IsCompleted set, whatever its value, counts as unsaved and
                    // triggers the prompt once.
                    if (trt.IsCompleted.HasValue)
                    {
                        valuesUnsaved = true;
                        break;
                    }
                }

                if (valuesUnsaved)
                {
                    // A false result returns early and leaves the popup open; only confirmation
                    // goes on to close it.
                    if (!CustomMessageBoxView.Show(Properties.Resources.WSDP_UnsavedDataWarMsg, Properties.Resources.Alert_Btn, MessageBoxButton.OKCancel, Properties.Resources.Yes_Btn, -1, Properties.Resources.No_Btn))
                        return;
                }
            }

            // Close does not save: hiding the popup drops the tickets never stored (PK 0).
            var popup = VisualTreeHelpers.FindAncestor_Popup<Popup>(this);
            // Without a popup ancestor, the click does nothing.
            if (popup != null)
            {
                wsvvm.IsTicketPopupOpen = false;
                popup.IsOpen = false;
                // Grids are refreshed only if a ticket changed during this popup session.
                if (_anyTicketsUpdatedInThisSession)
                    wsvvm.RefreshGrids();
            }
        }

        void TankScreenClose_Click(object sender, RoutedEventArgs e)
        {
            var popup = VisualTreeHelpers.FindAncestor_Popup<Popup>(this);
            if (popup != null)
            {
                var wsvm = AttachedProperties.GetWSVM(this);
                var list = TankTkts.Items.Cast<TankRunTicketEntity>();
                // Saves when tickets are listed or something changed this session. The popup
                // closes only when SaveTickets reports success; otherwise it stays open.
                if ((list != null && list.Count() > 0) || _anyTicketsUpdatedInThisSession)
                {
                    if (SaveTickets())
                    {
                        wsvvm.RefreshGrids();
                        wsvvm.IsTicketPopupOpen = false;
                        popup.IsOpen = false;
                    }
                }
                else
                {
                    // Nothing to save, so the popup just closes.
                    wsvvm.IsTicketPopupOpen = false;
                    popup.IsOpen = false;
                }
            }
        }

        private object GetUnderlyingReading()
        {
            // The popup's Parent is read directly, so this needs the control to sit inside a
            // popup. The result is the DataContext of the ItemGrid around the TankRunTicket toggle
            // button, or null if no such grid is found.
            var toggleButton = VisualTreeHelpers.FindChild<ToggleButton>(VisualTreeHelpers.FindAncestor_Popup<Popup>(this).Parent, "TankRunTicket");
            var grid = VisualTreeHelpers.FindAncestor<Grid>(toggleButton, nameof(ItemGrid));
            if (grid != null)
                return grid.DataContext;
            return null;
        }

        void TankPopupClose_Click(object sender, RoutedEventArgs e)
        {
            // Saves without closing the popup and ignores SaveTickets' result.
            SaveTickets();
        }
    }
}
