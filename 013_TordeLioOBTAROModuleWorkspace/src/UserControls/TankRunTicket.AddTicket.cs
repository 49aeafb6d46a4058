/*
 * Handles the Add Ticket button on the tank run ticket control: it works out whether the new run
 * ticket is oil or water, builds a TankRunTicket entity and shows it in the ticket list. The
 * ticket kind comes from one of four routes: a picker driven by the workspace view model's
 * custom-changes flag, a general picker gated by app settings, or fixed oil-only or water-only
 * pickers chosen from the product or tank subtype name. An orphan-ticket setting can then fill in
 * a kind when none was chosen, and a per-reading-type rule can refuse a second ticket on the same
 * date. The new entity goes both into the attached reading object's ticket list and into a fresh
 * ItemsSource list for the TankTkts control, which is then made the selected item.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Configuration;
using System.Windows.Controls.Primitives;
using TordeLio.OBTARO.DataEntities;
using TordeLio.OBTARO.Infrastructure;

namespace TordeLio.OBTAROModule.Workspace.UserControls
{
    public partial class TankRunTicket : UserControl
    {
        #region Event Declaration

        /// <summary>
        /// Reads the attached properties, the PickListData lookups and the fields _rdngType,
        /// isTicketTransferAllowed and isMultipleDayTicketEnabled. It writes tankTktID,
        /// selRunTicketReadingType and allAttrsList. It returns early, without adding anything,
        /// when a picker is dismissed with a blank result or the same-date rule blocks the ticket.
        /// </summary>
        private void AddTicket_Click(object sender, RoutedEventArgs e)
        {
            // With no aux reading type attached, nothing is built; the else branch at the end
            // reports missing metadata and closes the enclosing popup.
            if (AttachedProperties.GetAuxReadingType(this) != null)
            {
                // First throws if PickListData.DataInputMeta has no entry named "manual"
                // (case-insensitive), so that entry must be present before any ticket can be
                // added.
                var selectetInputMethod = PickListData.DataInputMeta.First(a => a.MetaDataName.Equals("manual", StringComparison.CurrentCultureIgnoreCase)).MetaDataID;
                // The oil and water flags are stored on the ticket as 0/1 longs. Each branch below
                // sets at most one of them to 1.
                long oilTkt = 0L;
                long waterTkt = 0L;
                var activeReading = AttachedProperties.GetReadingType(this);

                var stopObject = AttachedProperties.GetStopObject(this);

                // A missing or blank TicketTypeDecider setting falls back to "ProdType". With
                // "ProdType" the product subtype name decides oil or water; with "SubType" the
                // tank type name does.
                var ticketTypeDecide = ConfigurationManager.AppSettings["TicketTypeDecider"];
                if (string.IsNullOrWhiteSpace(ticketTypeDecide))
                    ticketTypeDecide = "ProdType";
                // Seeded from a new Guid's hash, so clicks in quick succession get different
                // seeds. Next() yields a non-negative int below int.MaxValue, which becomes the
                // new ticket's TicketID.
                tankTktID = new Random(Guid.NewGuid().GetHashCode()).Next();
                // Both lookups use First, so the stop object's ObjectSubTypeID and
                // ProductSubTypeID must each match an entry in the pick lists, or this throws.
                var tankType = PickListData.TankTypes.First(x => x.MetaDataID.Value.Equals(stopObject.ObjectSubTypeID.Value));
                var pickSubType = PickListData.ProdSubTypeMeta.First(x => x.MetaDataID.Value.Equals(stopObject.ProductSubTypeID.Value));
                var userAuthLevelId = AttachedProperties.GetWSVM(this).UserAuthLevelID;
                var showTicketType = Convert.ToString(ConfigurationManager.AppSettings["ShowTicketTypeSelector"]);

                var runTicketType = String.Empty;

                DateTime selectedReadingDate = AttachedProperties.GetReadingDate(this);
                var ticketsSelectedDate = selectedReadingDate.Date;
                // Slot 0 holds the ticket date text and slot 1 the ticket type text. Both are
                // filled after the picker step, from either a split picker result or the reading
                // date.
                var runticketDate = new string[2] ;
                if (pickSubType != null)
                {
                    #region getting production ticket type code

                    var wsvvm = AttachedProperties.GetWSVM(this);
                    // The custom-changes route takes priority over the showTicketType rules. Its
                    // picker gets an empty list and a null reading type, and its result is matched
                    // against reading type EntityViewIDs.
                    if (wsvvm.IsWhitingCustomChangesEnabled)
                    {
                        List<string> ticketTypes = new System.Collections.Generic.List<string>();
                        // Every picker is placed 35 pixels to the right of the clicked button's
                        // top-left screen point.
                        var childTabs = Views.TicketTypeView.PromptSync(((Button)sender).PointToScreen(new Point(0, 0)).X + 35, ((Button)sender).PointToScreen(new Point(0, 0)).Y, ticketTypes, AttachedProperties.GetWSVM(this), ticketsSelectedDate, isMultipleDayTicketEnabled, "", null);
                        runTicketType = childTabs;
                        if (string.IsNullOrEmpty(runTicketType)) return;
                        // Picks the reading type whose EntityViewID, as a string, equals the
                        // picker result and whose subtype equals the selected stop object's. It is
                        // also pushed onto the view model as SelectedTankRunTicketReadingType.
                        selRunTicketReadingType = wsvvm.obtaroData.ReadingTypes.Where(x => x.EntityViewID.Value.ToString().Equals(runTicketType) && x.ObjectSubTypeID.Value.Equals(wsvvm.SelectedStopObject.ObjectSubTypeID.Value)).FirstOrDefault();
                        wsvvm.SelectedTankRunTicketReadingType = selRunTicketReadingType;
                        // The metadata name of that reading type's subtype decides the kind, and
                        // "oil" is tested before "water". A name containing neither leaves both
                        // flags 0, which is left to the orphan setting.
                        if (_metaBL.GetMetadaByID(selRunTicketReadingType.ObjectSubTypeID.Value).Result.MetaDataName.ToLower().Contains("oil"))
                        {
                            oilTkt = 1;
                            waterTkt = 0;
                        }
                        else if (_metaBL.GetMetadaByID(selRunTicketReadingType.ObjectSubTypeID.Value).Result.MetaDataName.ToLower().Contains("water"))
                        {
                            oilTkt = 0;
                            waterTkt = 1;
                        }
                    }
                    #endregion

                    else if (showTicketType.ToLower().Equals("both") ||
                             (showTicketType.ToLower().Equals("onlyoil") &&
                              ((ticketTypeDecide == "ProdType" && pickSubType.MetaDataName.ToLower().Contains("oil")) ||
                               (ticketTypeDecide == "SubType" && tankType.MetaDataName.ToLower().Contains("oil")))) ||
                             (showTicketType.ToLower().Equals("onlywater") &&
                              ((ticketTypeDecide == "ProdType" && pickSubType.MetaDataName.ToLower().Contains("water")) ||
                               (ticketTypeDecide == "SubType" && tankType.MetaDataName.ToLower().Contains("water")))) ||
                             (showTicketType.ToLower().Equals("dual") &&
                              ((ticketTypeDecide == "ProdType" && pickSubType.MetaDataName.ToLower().Contains("dual")) ||
                               (ticketTypeDecide == "SubType" && tankType.MetaDataName.ToLower().Contains("dual")))) ||
                             ((ticketTypeDecide == "ProdType" && !pickSubType.MetaDataName.ToLower().Contains("oil") && !pickSubType.MetaDataName.ToLower().Contains("water")) ||
                              (ticketTypeDecide == "SubType" && !tankType.MetaDataName.ToLower().Contains("oil") && !tankType.MetaDataName.ToLower().Contains("water"))))
                    {
                        // Reached when the setting is "both", or when the onlyoil, onlywater or
                        // dual setting matches the deciding name, or when that name contains
                        // neither "oil" nor "water". For example, with "onlyoil", "ProdType" and a
                        // product name containing "oil", this general picker opens. With
                        // "onlywater" and the same product, every clause fails and the oil-only
                        // branch below runs instead.
                        var points = AddBtn.PointToScreen(new Point(0, 0));
                        List<string> runTicketTypesList = new List<string>();
                        // In button mode the choice of kind comes from attribute defaults of
                        // _rdngType, not from the picker's text.
                        if (wsvvm.EnableRunTicketsAsButtonAttr)
                        {
                            if (_rdngType!=null)
                            {
                                var childTabs = Views.TicketTypeView.PromptSync(((Button)sender).PointToScreen(new Point(0, 0)).X + 35, ((Button)sender).PointToScreen(new Point(0, 0)).Y, runTicketTypesList, AttachedProperties.GetWSVM(this), ticketsSelectedDate, isMultipleDayTicketEnabled, "", _rdngType);
                                runTicketType = childTabs;
                                if (!string.IsNullOrWhiteSpace(runTicketType))
                                {
                                    // The full attribute list for the reading type's entity view,
                                    // ordered by Sequence, is kept in allAttrsList.
                                    allAttrsList = wsvvm.obtaroData.AllAttrs.Where(a => a.EntityViewID.Value.Equals(_rdngType.EntityViewID.Value)).OrderBy(x => x.Sequence).ToList();
                                    AttributeInfo waterTicketattr  = allAttrsList.Where(x => x.AttributeName.Equals("IsWaterTicket")).FirstOrDefault();
                                    AttributeInfo oilTicketattr  =  allAttrsList.Where(x => x.AttributeName.Equals("IsOilTicket")).FirstOrDefault();

                                    // A flag becomes 1 only when its attribute exists and its
                                    // DefaultValue equals "true" in any casing. Both flags can
                                    // therefore end up 1, or both 0.
                                    waterTkt = waterTicketattr!=null && waterTicketattr.DefaultValue!=null && waterTicketattr.DefaultValue.ToLower().Equals("true") ? 1 : 0;
                                    oilTkt = oilTicketattr!=null && oilTicketattr.DefaultValue!=null && oilTicketattr.DefaultValue.ToLower().Equals("true") ? 1 : 0;
                                }
                            }
                            else
                            {
                                // IsBusy is set and the loader hidden around the modal message,
                                // then restored. runTicketType stays empty here, so no ticket is
                                // added further down.
                                wsvvm.IsBusy = true;
                                wsvvm.ShowLoader = false;
                                CustomMessageBoxView.Show(Properties.Resources.WSDP_MetadataNotPresentErrMsg, "Notification", MessageBoxButton.OK, Properties.Resources.WSDP_Ok_Btn, -1, Properties.Resources.Cancel_Btn);
                                wsvvm.ShowLoader = true;
                                wsvvm.IsBusy = false;
                            }
                        }
                        else
                        {
                            // Transfer variants are offered only when isTicketTransferAllowed is
                            // set.
                            runTicketTypesList = new List<string>() { Properties.Resources.WSDP_OilTktTxt, Properties.Resources.WSDP_WaterTktTxt }; 
                            if (isTicketTransferAllowed)
                            {
                                runTicketTypesList.Add(Properties.Resources.WSDP_OilTransferTktTxt);
                                runTicketTypesList.Add(Properties.Resources.WSDP_WaterTransferTktTxt);
                            }
                            runTicketType = Views.TicketTypeView.PromptSync(((Button)sender).PointToScreen(new Point(0, 0)).X + 35, ((Button)sender).PointToScreen(new Point(0, 0)).Y, runTicketTypesList, AttachedProperties.GetWSVM(this), ticketsSelectedDate, isMultipleDayTicketEnabled, "", _rdngType);
                            if (string.IsNullOrWhiteSpace(runTicketType)) return;
                            // Any choice whose upper-cased text contains "WATER" makes a water
                            // ticket; every other choice, transfer entries included, makes an oil
                            // ticket.
                            if (runTicketType.ToUpper().Contains("WATER"))
                            {
                                waterTkt = 1;
                                oilTkt = 0;
                            }
                            else
                            {
                                waterTkt = 0;
                                oilTkt = 1;
                            }
                        }                                                
                    }
                    else if ((ticketTypeDecide == "ProdType" && pickSubType.MetaDataName.ToLower().Contains("oil")) ||
                                      (ticketTypeDecide == "SubType" && tankType.MetaDataName.ToLower().Contains("oil")))
                    {
                        // Oil-only route: a picker result is required only when transfer tickets
                        // can be chosen. Otherwise the picker is shown with the oil ticket text as
                        // its extra string argument, and the flags are set to oil either way.
                        List<string> runTicketTypesList = new List<string>() { Properties.Resources.WSDP_OilTktTxt };
                        if (isTicketTransferAllowed)
                        {
                            var points = AddBtn.PointToScreen(new Point(0, 0));
                            runTicketTypesList.Add(Properties.Resources.WSDP_OilTransferTktTxt);
                            runTicketType = Views.TicketTypeView.PromptSync(((Button)sender).PointToScreen(new Point(0, 0)).X + 35, ((Button)sender).PointToScreen(new Point(0, 0)).Y, runTicketTypesList, AttachedProperties.GetWSVM(this), ticketsSelectedDate, isMultipleDayTicketEnabled, "", _rdngType);
                            if (string.IsNullOrWhiteSpace(runTicketType)) return;
                        }
                        else
                        {
                            // No blank-result return on this path, so an empty result still sets
                            // the oil flag but later skips the ticket creation block.
                            runTicketType = Views.TicketTypeView.PromptSync(((Button)sender).PointToScreen(new Point(0, 0)).X + 35, ((Button)sender).PointToScreen(new Point(0, 0)).Y, runTicketTypesList, AttachedProperties.GetWSVM(this), ticketsSelectedDate, isMultipleDayTicketEnabled, Properties.Resources.WSDP_OilTktTxt, _rdngType);                      
                        }
                        oilTkt = 1;
                        waterTkt = 0;
                    }
                    else if ((ticketTypeDecide == "ProdType" && pickSubType.MetaDataName.ToLower().Contains("water")) ||
                                      (ticketTypeDecide == "SubType" && tankType.MetaDataName.ToLower().Contains("water")))
                    {
                        // Water-only route, the same as the oil-only one with the water texts and
                        // the water flag.
                        List<string> runTicketTypesList = new List<string>() { Properties.Resources.WSDP_WaterTktTxt };
                        if (isTicketTransferAllowed)
                        {
                            var points = AddBtn.PointToScreen(new Point(0, 0));
                            runTicketTypesList.Add(Properties.Resources.WSDP_WaterTransferTktTxt);

                            runTicketType = Views.TicketTypeView.PromptSync(((Button)sender).PointToScreen(new Point(0, 0)).X + 35, ((Button)sender).PointToScreen(new Point(0, 0)).Y, runTicketTypesList, AttachedProperties.GetWSVM(this), ticketsSelectedDate, isMultipleDayTicketEnabled, "", _rdngType);      
                            if (string.IsNullOrWhiteSpace(runTicketType)) return;
                        }
                        else
                        {
                            runTicketType = Views.TicketTypeView.PromptSync(((Button)sender).PointToScreen(new Point(0, 0)).X + 35, ((Button)sender).PointToScreen(new Point(0, 0)).Y, runTicketTypesList, AttachedProperties.GetWSVM(this), ticketsSelectedDate, isMultipleDayTicketEnabled, Properties.Resources.WSDP_WaterTktTxt, _rdngType);
                        }

                        oilTkt = 0;
                        waterTkt = 1;
                    }
                }
                
                // Runs for every route. When no flag was set, ConsiderOrphanTicket ("Oil" or
                // "Water", any casing) chooses one; any other value leaves both at 0 and the
                // ticket is still created.
                if (oilTkt == 0 && waterTkt == 0)
                {
                    var orphanVal = ConfigurationManager.AppSettings["ConsiderOrphanTicket"];
                    if (!string.IsNullOrWhiteSpace(orphanVal))
                    {
                        if (orphanVal.Equals("Oil", StringComparison.CurrentCultureIgnoreCase))
                            oilTkt = 1;
                        else if (orphanVal.Equals("Water", StringComparison.CurrentCultureIgnoreCase))
                            waterTkt = 1;
                    }
                }

                // With multi-day tickets the picker result is expected as "date;type". Without
                // them, the current reading date is used with the whole picker result as the type.
                if (isMultipleDayTicketEnabled)
                {
                    runticketDate = runTicketType.Split(';').ToArray();
                }
                else
                {
                    runticketDate[0] = AttachedProperties.GetReadingDate(this).ToString();
                    runticketDate[1] = runTicketType;
                }

                if (!string.IsNullOrEmpty(runTicketType))
                {
                    // Combines the chosen date with the current time in 12-hour form with an AM/PM
                    // marker, only for the same-date comparison below.
                    DateTime ticketDate = DateTime.Parse(Convert.ToDateTime(runticketDate[0]).ToString("yyyy-MM-dd") + " " + DateTime.Now.ToString("hh:mm:ss tt"));
                    long allowMultipleTickets;
                    // A null AllowMultipleReadingDisplay means no limit; a value of 0 allows at
                    // most one ticket per date.
                    if (_rdngType.AllowMultipleReadingDisplay != null)
                    {
                        allowMultipleTickets = (long)_rdngType.AllowMultipleReadingDisplay.Value;
                        if (allowMultipleTickets.Equals(0)) // dont add new ticket
                        {
                            // Counts existing tickets on the attached reading object whose
                            // TicketDate falls on the same calendar day. Tickets without a
                            // TicketDate are ignored.
                            var ticketsCount = AttachedProperties.GetReadingObj(this).TankLists.TankRunTickets.Where(x => x.TicketDate.HasValue && x.TicketDate.Value.Date.Equals(ticketDate.Date)).Count();
                            
                            if (ticketsCount > 0)
                            {
                                wsvvm.IsBusy = true;
                                wsvvm.ShowLoader = false;
                                CustomMessageBoxView.Show(Properties.Resources.WSDP_AlreadyHaveTicketWarMsg, "Notification", MessageBoxButton.OK, Properties.Resources.WSDP_Ok_Btn, -1, Properties.Resources.Cancel_Btn);
                                wsvvm.ShowLoader = true;
                                wsvvm.IsBusy = false;
                                return;
                            }
                        }
                    }

                    // The new ticket starts unsynced and incomplete: ShouldSync is -1, IsDeleted 0
                    // and IsCompleted 0. Its calculation type must be named "system" in
                    // CalcTypeMeta.
                    var tmp = new TordeLio.OBTARO.DataEntities.TankRunTicket();

                    tmp.UUID = System.Guid.NewGuid().ToString();

                    var ticketDate1 = Convert.ToDateTime(runticketDate[0]);
                    // The ticket and accounting dates both take the chosen date with the current
                    // 24-hour time, so at 14:05:09 the time part reads "14:05:09".
                    tmp.TicketDate = DateTime.Parse(ticketDate1.ToString("yyyy-MM-dd") + " " + DateTime.Now.ToString("HH:mm:ss"));
                    tmp.AccountingDate = DateTime.Parse(ticketDate1.ToString("yyyy-MM-dd") + " " + DateTime.Now.ToString("HH:mm:ss"));
                    tmp.TicketTime = DateTime.Now.ToString("HH:mm:ss");

                    tmp.TankID = AttachedProperties.GetStopObject(this).StopObjectID.Value;
                    tmp.CreatedBy = AttachedProperties.GetCreatedBy(this);
                    tmp.ModifiedBy = AttachedProperties.GetCreatedBy(this);

                    tmp.CalculationTypeID = PickListData.CalcTypeMeta.First(a => a.MetaDataName.Equals("system", StringComparison.CurrentCultureIgnoreCase)).MetaDataID;
                    tmp.DataInputMethodID = selectetInputMethod;
                    tmp.CreatedOn = DateTime.Now;
                    tmp.ModifiedOn = DateTime.Now;
                    tmp.TicketID = tankTktID;
                    tmp.ShouldSync = -1L;
                    tmp.IsDeleted = 0L;

                    tmp.IsOilTicket = oilTkt;
                    tmp.IsWaterTicket = waterTkt;
                    tmp.Disposition = stopObject.Disposition;
                    tmp.IsCompleted = 0L;
                    tmp.AuthorityLevelID = userAuthLevelId;
                    tmp.ReadingNumber = -1L; //Setting -1 as duplicate rows were being craeted. Due to ItemsSource value and values in _rdngType.TanlList.TankRunTickets were ont in sync.
                    tmp.EntityViewID = (long)_rdngType.EntityViewID;
                    // Runs after all the fixed fields are set, and receives the type part of the
                    // picker result, not the full "date;type" text.
                    FillDefaultValuesForTicket(tmp, runticketDate[1]);

                    List<TordeLio.OBTARO.DataEntities.TankRunTicket> trTkts;
                    // Copies the current items into a new list. Assigning a new list instance as
                    // ItemsSource makes the control rebind and show the added row.
                    if (TankTkts.ItemsSource == null)
                        trTkts = new List<TordeLio.OBTARO.DataEntities.TankRunTicket>();
                    else
                    {
                        trTkts = TankTkts.ItemsSource.Cast<TordeLio.OBTARO.DataEntities.TankRunTicket>().ToList();

                    }
                    trTkts.Add(tmp);
                    // The same entity is added to the attached reading object's TankRunTickets,
                    // which the same-date check above counts.
                    AttachedProperties.GetReadingObj(this).TankLists.TankRunTickets.Add(tmp);

                    TankTkts.ItemsSource = trTkts;

                    // Selecting the new row leaves it ready for editing in the control.
                    TankTkts.SelectedItem = tmp;
                }
            }
            else
            {
                var wsvm = AttachedProperties.GetWSVM(this);
                wsvm.IsBusy = true;
                wsvm.ShowLoader = false;
                CustomMessageBoxView.Show(Properties.Resources.WSDP_MetadataNotPresentErrMsg, "Notification", MessageBoxButton.OK, Properties.Resources.WSDP_Ok_Btn, -1, Properties.Resources.Cancel_Btn);
                wsvm.ShowLoader = true;
                wsvm.IsBusy = false;


                // The control may be hosted in a Popup. If so, both the popup and the view model's
                // IsTicketPopupOpen flag are closed after the message.
                var popup = VisualTreeHelpers.FindAncestor<Popup>(this);
                if (popup != null)
                {
                    wsvm.IsTicketPopupOpen = false;
                    popup.IsOpen = false;
                }
            }
        }
        #endregion

        #region Helper Function

        /// <summary>
        /// Case-insensitive (current culture) match on AttributeName; returns the first match, or
        /// null when there is none.
        /// </summary>
        private AttributeInfo GetAttributeFromName(List<AttributeInfo> attrs, string attrName)
        {
            return attrs.FirstOrDefault(a => a.AttributeName.Equals(attrName, StringComparison.CurrentCultureIgnoreCase));
        }
        #endregion
    }
}
