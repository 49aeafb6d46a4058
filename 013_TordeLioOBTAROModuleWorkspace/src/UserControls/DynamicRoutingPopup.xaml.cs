/*
 * Shows a popup listing the stop-object events for one stop object and lets the user mark each one
 * done. When the control loads, it filters the view model's LocalStopObjectEvents by the parent
 * criteria, the selected route and the object type. It binds that query to the items control. The
 * Done handler reuses the same query. Once every listed event is completed, it recolours a border
 * near the hosting popup and closes the popup.
 */
using TordeLio.OBTARO.Infrastructure;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using TordeLio.OBTARO.Common.Utils;
using TordeLio.OBTAROModule.Workspace.ViewModels;
using System.Windows;
using TordeLio.OBTARO.BL;
using TordeLio.OBTARO.DataEntities;
using TordeLio.OBTAROModule.Workspace.Properties;

namespace TordeLio.OBTAROModule.Workspace.UserControls
{
    /// <summary>
    /// Interaction logic for DynamicRoutingPopup.xaml
    /// </summary>
    public partial class DynamicRoutingPopup : UserControl
    {
        /// <summary>
        /// Deferred LINQ query built in UserControl_Loaded; every enumeration, including the All
        /// check in DRButtonDone_Click, re-runs the filter against the current
        /// LocalStopObjectEvents.
        /// </summary>
        IEnumerable<StopObjectEvent> events;
        public DynamicRoutingPopup()
        {
            InitializeComponent();
            // Sets the current thread's UI culture from the application-wide "cultureInfo"
            // property, so culture-aware lookups on this thread follow that setting.
            System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo(Application.Current.Properties["cultureInfo"].ToString());
        }

        #region Events Handling

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if ((sender as UserControl).IsVisible)
            {
                // Nothing is bound unless the attached ParentCriteria property has been set on
                // this control.
                if (AttachedProperties.GetParentCriteria(this) != null)
                {
                    WorkspaceViewViewModel wsvvm = (WorkspaceViewViewModel)this.DataContext;
                    Criteria parentCriteria = AttachedProperties.GetParentCriteria(this);

                    if ((wsvvm.obtaroData != null && wsvvm.obtaroData.LocalStopObjectEvents != null) && wsvvm.obtaroData.LocalStopObjectEvents.Count >= 0)
                    {
                        long objectTypeId = 0;
                        // Maps the criteria's object type name to the numeric stop-object type,
                        // ignoring case; any other name leaves objectTypeId at 0.
                        switch (parentCriteria.ObjType.ToUpper())
                        {
                            case "WELL":
                                objectTypeId = (long)OBTAROStopObjectType.Well;
                                break;
                            case "TANK":
                                objectTypeId = (long)OBTAROStopObjectType.Tank;
                                break;
                            case "METER":
                                objectTypeId = (long)OBTAROStopObjectType.Meter;
                                break;
                            case "EQUIPMENT":
                                objectTypeId = (long)OBTAROStopObjectType.Equipment;
                                break;
                        }
                        // SelectLevel picks which element of the tuple key is compared with the
                        // parent ID. For example, level 1 with parent ID 42 keeps entries whose
                        // key Item2 is 42 and whose RouteID and StopObjectTypeID match.
                        if (wsvvm.SelectLevel == 0)
                        {
                            events = wsvvm.obtaroData.LocalStopObjectEvents.Where(x => x.Key.Item1.Equals((long)parentCriteria.ID) && x.Value.RouteID.Value.Equals(wsvvm.SelectedRoute.RouteID.Value) && x.Value.StopObjectTypeID.Value.Equals(objectTypeId)).Select(y => y.Value);
                        }
                        else if (wsvvm.SelectLevel == 1)
                        {
                            events = wsvvm.obtaroData.LocalStopObjectEvents.Where(x => x.Key.Item2.Equals((long)parentCriteria.ID) && x.Value.RouteID.Value.Equals(wsvvm.SelectedRoute.RouteID.Value) && x.Value.StopObjectTypeID.Value.Equals(objectTypeId)).Select(y => y.Value);
                        }
                        else if (wsvvm.SelectLevel == 2)
                        {
                            events = wsvvm.obtaroData.LocalStopObjectEvents.Where(x => x.Key.Item3.Equals((long)parentCriteria.ID) && x.Value.RouteID.Value.Equals(wsvvm.SelectedRoute.RouteID.Value) && x.Value.StopObjectTypeID.Value.Equals(objectTypeId)).Select(y => y.Value);
                        }

                    }
                    // Assigned even if the filtering block was skipped, in which case the field
                    // keeps whatever query it held before.
                    this.StpObjEvtItemsControl.ItemsSource = events;

                }
            }
        }

        #endregion

        #region Button Click Events
        private void DRButtonDone_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Button buttonClicked = sender as Button;
                StopObjectEvent stopObjEvent = (StopObjectEvent)(sender as Button).DataContext;
                // Marks the bound event completed and inactive and sets its status text. The
                // button is then hidden so it cannot be pressed twice.
                stopObjEvent.IsCompleted = 1;
                stopObjEvent.IsActive = 0;
                stopObjEvent.Status = "Archived";
                buttonClicked.Visibility = Visibility.Collapsed;
                // Re-evaluates the filter and checks IsCompleted on every matching event; only
                // when all are 1 is the popup recoloured and closed.
                if (events.All(x => x.IsCompleted == 1))
                {
                    var w = VisualTreeHelpers.FindChild<System.Windows.Controls.Border>(VisualTreeHelpers.FindAncestor_Popup<Popup>(this).Parent);
                    w.Background = (SolidColorBrush)new BrushConverter().ConvertFrom("#00cfbb");

                    this.Close();
                }
            }
            catch (Exception ex)
            {
                // Any failure while marking or recolouring is logged at Information level and is
                // not rethrown.
                TordeLio.OBTARO.Common.Utils.Logger.Log("Not able to mark event as completed", EventLogEntryType.Information,ex);
            }            
        }
        #endregion

        #region Class Methods

        /// <summary>
        /// Closes the nearest Popup ancestor found by the helper; does nothing when the control is
        /// not hosted in one.
        /// </summary>
        private void Close()
        {
            Popup parentPopup = VisualTreeHelpers.FindAncestor_Popup<Popup>(this);
            if (parentPopup != null)
            {
                parentPopup.IsOpen = false;
            }
        }
        #endregion

    }
}
