/*
 * Drives the ticket list inside the TankRunTicket control: loading, selection, and closing the
 * popup. The Loaded handler reads the stop object, the tank run-ticket reading types and the
 * auxiliary reading type from attached properties, then calls SetItemsSource. Each selection
 * change then does several things for the selected ticket: it normalises the selection, sets
 * per-item button visibility, resolves the reading type and its attributes, shows or hides the
 * calculation-type panel, writes the header and resolves the ticket image path. Fields such as
 * _rdngType, tankTktRdngTypes, curAttrs, allAttrsList, _oilAttributes and _waterAttributes carry
 * state between these handlers, so selection relies on Loaded having run first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.IO;
using TordeLio.OBTARO.DataEntities;
using TordeLio.OBTARO.Infrastructure;
using TordeLio.OBTARO.RestAPI;
using TordeLio.OBTAROModule.Workspace.ViewModels;


namespace TordeLio.OBTAROModule.Workspace.UserControls
{
    public partial class TankRunTicket : UserControl
    {
        private void TankTkts_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ListBox lb = (ListBox)sender;
            // In case Method is called from elsewhere while Selected index is -1, set it back to 0 automatically!
            if (lb.ItemsSource != null && lb.ItemsSource.Cast<TordeLio.OBTARO.DataEntities.TankRunTicket>().Count() > 0 && lb.ItemsSource.Cast<TordeLio.OBTARO.DataEntities.TankRunTicket>().Count() > 0 && lb.SelectedIndex < 0)
            {
                // If the list has tickets but nothing is selected, the first ticket is selected so
                // the rest of this call works on a real item.
                lb.SelectedIndex = 0;
            }

            // Ticket types are matched by lowercased name. If no such type exists, meta stays null
            // and no ticket is marked non-deletable.
            MetaData meta = PickListData.TankRunTicketTypes.FirstOrDefault(x => x.MetaDataName.ToLower().Equals("transfer destination"));
            VirtualizingStackPanel vsp;
            // Only containers the virtualizing panel has realised are visited, so off-screen items
            // keep whatever button state they had.
            vsp = VisualTreeHelpers.FindChild<VirtualizingStackPanel>((DependencyObject)lb);

            if (vsp != null)
            {
                for (int v = 0; v < vsp.Children.Count; v++)
                {
                    // Takes the first Button found inside each item container.
                    Button btn = VisualTreeHelpers.FindChild<Button>((DependencyObject)vsp.Children[v]);
                    bool isNonDeletableTransferTicket = false;
                    TordeLio.OBTARO.DataEntities.TankRunTicket trt = (TordeLio.OBTARO.DataEntities.TankRunTicket)((vsp.Children[v] as ListBoxItem).DataContext);
                    // A ticket of the transfer-destination type is protected only when ticket
                    // transfer is allowed.
                    if (isTicketTransferAllowed && meta != null)
                    {
                        if (trt.RunTicketTypeID != null && trt.RunTicketTypeID == meta.MetaDataID)
                            isNonDeletableTransferTicket = true;
                    }
                    // The button shows only when the selected ticket's reading day is editable,
                    // this container has focus, and its ticket is not protected. Hidden keeps the
                    // button's layout space.
                    if (btn != null)
                        btn.Visibility = (IsEditableReadingDay((TordeLio.OBTARO.DataEntities.TankRunTicket)lb.SelectedItem)) && vsp.Children[v].IsFocused && !isNonDeletableTransferTicket ? Visibility.Visible : Visibility.Hidden;
                }
            }

            bool isCalculated = false;
            Popup p = VisualTreeHelpers.FindAncestor_Popup<Popup>(this);
            if (lb.SelectedItem != null && lb.SelectedIndex >= 0)
            {
                TordeLio.OBTARO.DataEntities.TankRunTicket tkt = ((TordeLio.OBTARO.DataEntities.TankRunTicket)lb.SelectedItem);
                tankTktID = tkt.TicketID.Value;
                // With an EntityViewID on the ticket, the reading type is looked up by view ID
                // among the tank ticket types. Otherwise the previous _rdngType is kept.
                _rdngType = tkt.EntityViewID.HasValue ? (tankTktRdngTypes.Where(x => x.EntityViewID.Value.Equals(tkt.EntityViewID.Value)).FirstOrDefault()) : _rdngType;

                var crtAttrs = AttachedProperties.GetAttrsForRedingTypes(this);
                // The dictionary key is (EntityID, EntityViewID). The indexer throws
                // KeyNotFoundException when no entry has that pair.
                curAttrs = crtAttrs[new Tuple<long, long>(_rdngType.EntityID.Value, _rdngType.EntityViewID.Value)];

                allAttrsList = curAttrs.OrderBy(x => x.Sequence).ToList();
                WorkspaceViewViewModel wsvvm = AttachedProperties.GetWSVM(this);

                // Here the attribute set follows the ticket type instead. The type's metadata name
                // is fetched and waited on via Result. It is matched case-insensitively against
                // reading types of the selected stop object's subtype. The view's selected,
                // non-hidden attributes, minus TicketTime, are bound straight to
                // AttrsItemsControl.
                if (wsvvm.IsWhitingCustomChangesEnabled == true)
                {
                    string matadataName = _metaBL.GetMetadaByID(tkt.RunTicketTypeID.Value).Result.MetaDataName;
                    ReadingType currRdngType = wsvvm.obtaroData.ReadingTypes.Where(x => x.EntityDisplayName.ToLower().Equals(matadataName.ToLower())
                                                                                           && x.ViewObjectSubTypeID.Value.Equals(wsvvm.SelectedStopObject.ObjectSubTypeID.Value)
                                                                                           && x.ObjectSubTypeID.Value.Equals(wsvvm.SelectedStopObject.ObjectSubTypeID.Value)).FirstOrDefault();


                    curAttrs = wsvvm.obtaroData.AllAttrs.Where(a => a.EntityViewID.Value.Equals(currRdngType.EntityViewID.Value) && a.IsSelected.Value.Equals(1) && a.IsHidden.Value.Equals(0) && !a.AttributeName.Equals("TicketTime")).OrderBy(x => x.Sequence).ToList();
                    AttrsItemsControl.ItemsSource = curAttrs;
                }
                else
                {

                    // The oil and water lists are cached. They are rebuilt only when either one is
                    // null or empty.
                    if (_oilAttributes == null || _waterAttributes == null || _oilAttributes.Count().Equals(0) || _waterAttributes.Count().Equals(0))
                    {
                        Dictionary<Tuple<long, long>, List<AttributeInfo>> rdngType2Attr = AttachedProperties.GetAttrsForRedingTypes(this);

                        // Entering the loop only when a matching key exists means the loop below
                        // always finds its entry.
                        if (_rdngType != null && rdngType2Attr != null && rdngType2Attr.Keys != null && rdngType2Attr.Keys.Any(x => x.Item1 == _rdngType.EntityID && x.Item2 == _rdngType.EntityViewID))
                        {
                            foreach (KeyValuePair<Tuple<long, long>, List<AttributeInfo>> kvp in rdngType2Attr)
                            {
                                if (kvp.Key.Item1.Equals(_rdngType.EntityID.Value) && kvp.Key.Item2.Equals(_rdngType.EntityViewID.Value))
                                {
                                    // In button-attribute mode allAttrsList is replaced and the
                                    // loop keeps scanning. The other branch builds the oil and
                                    // water lists and stops at the first match.
                                    if (wsvvm.EnableRunTicketsAsButtonAttr)
                                    {
                                        allAttrsList = kvp.Value.Where(a => a.EntityViewID.Value.Equals(_rdngType.EntityViewID.Value)).ToList();
                                    }
                                    else
                                    {
                                        var atts = kvp.Value.Where(a => a.EntityViewID.Value.Equals(_rdngType.EntityViewID.Value));
                                        // Both lists hold attributes with IsSelected equal to 1,
                                        // compared by lowercased name. The oil list drops names in
                                        // waterAttributesToBeBanned, and the water list drops
                                        // names in oilAttributesToBeBanned.
                                        _oilAttributes = atts.Where(x => x.IsSelected.HasValue && x.IsSelected.Value.Equals((long)1) && !waterAttributesToBeBanned.Contains(x.AttributeName.ToLower()));
                                        _waterAttributes = atts.Where(x => x.IsSelected.HasValue && x.IsSelected.Value.Equals((long)1) && !oilAttributesToBeBanned.Contains(x.AttributeName.ToLower()));
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }

                // isCalculated is true when any attribute in the set that applies has IsCalculated
                // equal to 1. For example, an oil ticket with one such oil attribute makes the
                // panel visible.
                if (wsvvm.EnableRunTicketsAsButtonAttr)
                {
                    var cAtts = allAttrsList.Where(x => x.IsCalculated.HasValue && x.IsCalculated.Value.Equals((long)1));
                    isCalculated = cAtts != null && cAtts.Count() > 0;
                }
                else
                {
                    //If IsWaterTicket and IsOilTicket are both NULL set isCalculated = false
                    if (tkt.IsOilTicket.HasValue && tkt.IsOilTicket.Value.Equals((long)1) && _oilAttributes != null)
                    {
                        var cAtts = _oilAttributes.Where(x => x.IsCalculated.HasValue && x.IsCalculated.Value.Equals((long)1));
                        isCalculated = cAtts != null && cAtts.Count() > 0;
                    }
                    else if (tkt.IsWaterTicket.HasValue && tkt.IsWaterTicket.Value.Equals((long)1) && _waterAttributes != null)
                    {
                        var cAtts = _waterAttributes.Where(x => x.IsCalculated.HasValue && x.IsCalculated.Value.Equals((long)1));
                        isCalculated = cAtts != null && cAtts.Count() > 0;
                    }
                }

                calcTypeStackPanel.Visibility = isCalculated ? Visibility.Visible : Visibility.Collapsed;
                // The toggle is checked only when the ticket's CalculationTypeID equals sysCalc's
                // MetaDataID. A missing ID or null sysCalc leaves it unchecked.
                CalculationTypeToggle.IsChecked = tkt.CalculationTypeID.HasValue && sysCalc != null && tkt.CalculationTypeID.Value.Equals(sysCalc.MetaDataID.Value);
                // The date part is formatted with ToShortDateString, so it follows the current
                // culture.
                HeaderTxt.Text = Properties.Resources.WSDP_RunTktHdrMsg + _sObject.StopObjectName + Properties.Resources.WSDP_WellTestHdrTxt2 + tkt.TicketDate.Value.Date.ToShortDateString();
            }
            else
            {
                HeaderTxt.Text = Properties.Resources.WSDP_RunTktHdrMsg + _sObject.StopObjectName;
            }


            // Image lookup happens only inside a popup, and the view model comes from the popup's
            // DataContext. A pointer matches on the current tankTktID and the ticket date with the
            // time ignored. With no match the path is cleared.
            if (p != null)
            {
                WorkspaceViewViewModel wsvvm = (WorkspaceViewViewModel)p.DataContext;
                if (lb.SelectedItem != null && lb.SelectedIndex >= 0 && wsvvm.obtaroData != null && wsvvm.obtaroData.LocalTicketImagePointers != null)
                {
                    DateTime tktDate = ((TordeLio.OBTARO.DataEntities.TankRunTicket)lb.SelectedItem).TicketDate.Value.Date;
                    TicketImagePointer tptr = wsvvm.obtaroData.LocalTicketImagePointers.FirstOrDefault(x => x.TicketID.Value.Equals(tankTktID) && x.TicketDate.Value.Date.Equals(tktDate));
                    if (tptr != null)
                    {
                        wsvvm.SelectedTicketImagePath = DownloadTicketImage(tptr);
                    }
                    else
                        wsvvm.SelectedTicketImagePath = null;
                }
                else
                    wsvvm.SelectedTicketImagePath = null;
            }
        }

        /// <summary>
        /// ImageURL is treated as a local file path. The image is downloaded only when that file is
        /// absent, and the path is returned either way.
        /// </summary>
        private string DownloadTicketImage(TicketImagePointer tptr)
        {
            if (!File.Exists(tptr.ImageURL))
            {
                TicketImageHelperAPI tImageAPI = new TicketImageHelperAPI();
                tImageAPI.DownloadImage(tptr);
            }
            return tptr.ImageURL;
        }



        /// <summary>
        /// Nothing happens unless the control is visible and a stop object is attached.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if ((sender as UserControl).IsVisible && AttachedProperties.GetStopObject(this) != null)
            {
                StopObject stopObj = AttachedProperties.GetStopObject(this);
                _sObject = AttachedProperties.GetStopObject(this);
                _tankDisposition = stopObj.Disposition;

                WorkspaceViewViewModel wsvvm = AttachedProperties.GetWSVM(this);

                // Keeps only reading types for TankRunTicket entities on Tank objects, compared
                // case-insensitively. The selection handler later searches this list by view ID.
                tankTktRdngTypes = wsvvm.obtaroData.ReadingTypes.Where(a => a.EntityRealName.Equals("TankRunTicket", StringComparison.CurrentCultureIgnoreCase) && a.ObjectTypeName.Equals("Tank", StringComparison.CurrentCultureIgnoreCase)).ToList();

                if (wsvvm != null && wsvvm.EnableRunTicketsAsButtonAttr)
                {
                    TicketRdngTypesCombo.Visibility = System.Windows.Visibility.Visible;
                    // Child reading types are ordered by SequenceNumber, and the first one is
                    // preselected.
                    TicketRdngTypesCombo.ItemsSource = wsvvm.ChildReadingTypes.OrderBy(x => x.SequenceNumber.Value);
                    TicketRdngTypesCombo.SelectedIndex = 0;
                }
                else
                {
                    TicketRdngTypesCombo.Visibility = System.Windows.Visibility.Collapsed;
                }

                // The auxiliary reading type is set before SetItemsSource, which is the default
                // the selection handler falls back to.
                _rdngType = AttachedProperties.GetAuxReadingType(this);

                SetItemsSource();
            }
        }

        /// <summary>
        /// Decides whether the second tab and the view toggle are offered, from the attribute flags
        /// of the current reading type.
        /// </summary>
        private void ConfigureAnalyticsViewAttributes()
        {
            WorkspaceViewViewModel wsViewModel = AttachedProperties.GetWSVM(this);
            var crtAttrs = AttachedProperties.GetAttrsForRedingTypes(this);
            curAttrs = crtAttrs[new Tuple<long, long>(_rdngType.EntityID.Value, _rdngType.EntityViewID.Value)];
            allAttrsList = curAttrs.OrderBy(x => x.Sequence).ToList();

            // In button-attribute mode the attributes with IsSelected equal to 1 are used.
            // Otherwise TicketObjectToAttributes chooses them.
            if (wsvvm.EnableRunTicketsAsButtonAttr)
                attrToShow = allAttrsList.Where(x => x.IsSelected.Value.Equals((long)1)).ToList();
            else
                attrToShow = (List<AttributeInfo>)TicketObjectToAttributes.GetAttributesForTicket(_rdngType, wsViewModel.ReadingTypeToAttrs, _rdngType, wsViewModel, false, false, true);
            if (attrToShow != null)
            {
                // The second tab is hidden only when no attribute is for the grid or the chart.
                // The view toggle is hidden whenever none is for the chart. For example, grid
                // attributes without chart ones keep the tab but hide the toggle.
                isGridValid = attrToShow.Where(x => x.IsForGrid == 1).Count() > 0;
                isChartValid = attrToShow.Where(x => x.IsForChart == 1).Count() > 0;
                if (!isGridValid && !isChartValid)
                {
                    (TicketTabControl.Items[1] as TabItem).Visibility = System.Windows.Visibility.Collapsed;
                }
                if (!isChartValid)
                {
                    ViewToggleButton.Visibility = System.Windows.Visibility.Collapsed;
                }
            }
            else
            {
                (TicketTabControl.Items[1] as TabItem).Visibility = System.Windows.Visibility.Collapsed;
            }
        }

        /// <summary>
        /// The view model's IsTicketPopupOpen flag is cleared together with closing the popup.
        /// Outside a popup the click does nothing.
        /// </summary>
        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Popup p = VisualTreeHelpers.FindAncestor_Popup<Popup>(this);
            if (p != null)
            {
                wsvvm.IsTicketPopupOpen = false;
                p.IsOpen = false;
            }
        }
    }
}
