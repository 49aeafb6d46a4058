/*
 * Lets the user pick which equipment types to show, working on a copy of the view model's
 * EquipmentTypesList. Cancel closes the popup without touching the view model. Submit writes the
 * selection back only when at least one stop object has a ProductTypeID among the selected type
 * IDs; otherwise it shows a notification and leaves the popup open. The "select all" checkbox and
 * the per-item checkboxes keep each other in step through their Checked and Unchecked handlers.
 */
using TordeLio.OBTARO.Infrastructure;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using TordeLio.OBTARO.Common.Utils;
using TordeLio.OBTAROModule.Workspace.ViewModels;
using System.Windows;
using TordeLio.OBTARO.BL;
using TordeLio.OBTARO.DataEntities;
using TordeLio.OBTAROModule.Workspace.Properties;

namespace TordeLio.OBTAROModule.Workspace.UserControls
{
    /// <summary>
    /// Interaction logic for EquipmentTypeSelectorPopup.xaml
    /// </summary>
    public partial class EquipmentTypeSelectorPopup : UserControl
    {
        /// <summary>
        /// Working list bound to ItemList; it is replaced with a fresh DeepCopy each time the popup
        /// becomes visible.
        /// </summary>
        List<EquipmentTypeMetadata> eTypelist = new List<EquipmentTypeMetadata>();
        public EquipmentTypeSelectorPopup()
        {
            InitializeComponent();
        }

        #region Events Handling
        private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Runs only when the control turns visible, so reopening the popup discards
            // unsubmitted edits.
            if (e.NewValue.Equals(true) && this.DataContext != null)
            {                
                var _vm = this.DataContext as TordeLio.OBTAROModule.Workspace.ViewModels.WorkspaceViewViewModel;
                eTypelist = _vm.EquipmentTypesList.DeepCopy<List<EquipmentTypeMetadata>>();
                this.ItemList.ItemsSource = eTypelist;
                // Checks "select all" only when the number of selected items equals the size of
                // the view model's list.
                if(eTypelist.Where(a => a.IsSelected).Count().Equals(_vm.EquipmentTypesList.Count()))
                {
                    SelectAllTypes.IsChecked = true;
                }
                else
                {
                    SelectAllTypes.IsChecked = false;
                }
            }
        }

        #endregion

        #region Button Click Events

        /// <summary>
        /// Apply the user selction
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Submit_Click(object sender, RoutedEventArgs e)
        {
            Popup parentPopup = VisualTreeHelpers.FindAncestor_Popup<Popup>(this);
            if (parentPopup != null)
            {
                var _vm = this.DataContext as TordeLio.OBTAROModule.Workspace.ViewModels.WorkspaceViewViewModel;
                List<long> selectedListId = eTypelist.Where(a => a.IsSelected).Select(b => b.MetaDataId.Value).ToList();
                // Commits only if some stop object's ProductTypeID is among the selected IDs. For
                // example, selecting IDs {3, 7} commits when any stop object has ProductTypeID 7.
                if (_vm.StopObjects.Any(x => selectedListId.IndexOf(x.ProductTypeID.Value) >= 0))
                {
                    _vm.EquipmentTypesList = eTypelist.DeepCopy<List<EquipmentTypeMetadata>>();
                    parentPopup.IsOpen = false;
                    // Switches the object-type filter to the Equipment value, as its integer text,
                    // before redisplaying the stop objects.
                    _vm.SelectedOTFilter = ((int)OBTARO.Common.Utils.Enumerations.ObjectType.Equipment).ToString();
                    _vm.DisplayStopObjects();
                }
                else
                {
                    // Sets IsBusy and hides the loader around the message box, then restores both
                    // afterwards.
                    _vm.IsBusy = true;
                    _vm.ShowLoader = false;
                    CustomMessageBoxView.Show(Properties.Resources.WSSP_EquipmentTypeErrorTxt, "Notification",
                                                                        System.Windows.MessageBoxButton.OK,
                                                                        Properties.Resources.WSDP_Ok_Btn, -1, "");
                    _vm.ShowLoader = true;
                    _vm.IsBusy = false;
                    TordeLio.OBTARO.Common.Utils.Logger.Log("No Objects matched", EventLogEntryType.Information);
                }
            }
        }

        /// <summary>
        /// Close the popup
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            Popup parentPopup = VisualTreeHelpers.FindAncestor_Popup<Popup>(this);
            if (parentPopup != null)
            {
                parentPopup.IsOpen = false;
            }
        }


        /// <summary>
        /// Selects every item in the working list.
        /// </summary>
        private void SelectAllTypes_Checked(object sender, RoutedEventArgs e)
        {
            if (this.DataContext != null)
            {
                foreach (var a in eTypelist)
                {
                    a.IsSelected = true;
                }
            }
        }

        private void SelectAllTypes_Unchecked(object sender, RoutedEventArgs e)
        {
            if (this.DataContext != null)
            {
                var _vm = this.DataContext as TordeLio.OBTAROModule.Workspace.ViewModels.WorkspaceViewViewModel;
                // Clears the items only when all of them are currently selected. Unchecking one
                // item also unchecks "select all" through EquipementTypeItem_Unchecked. With five
                // types, unchecking one leaves four selected, 4 ≠ 5, so the other four stay
                // checked.
                if (eTypelist.Where(x => x.IsSelected).Count().Equals(_vm.EquipmentTypesList.Count()))
                {
                    foreach (var a in eTypelist)
                    {
                        a.IsSelected = false;
                    }
                }
            }
        }

        private void EquipementTypeItem_Checked(object sender, RoutedEventArgs e)
        {
            if (this.DataContext != null)
            {
                var _vm = this.DataContext as TordeLio.OBTAROModule.Workspace.ViewModels.WorkspaceViewViewModel;
                // When the last unselected item is checked, "select all" is checked too. Its
                // Checked handler then sets every item to selected, which changes nothing.
                if (eTypelist.Where(x => x.IsSelected).Count().Equals(_vm.EquipmentTypesList.Count()))
                {
                    SelectAllTypes.IsChecked = true;
                }
            }
        }

        private void EquipementTypeItem_Unchecked(object sender, RoutedEventArgs e)
        {
            if (this.DataContext != null)
            {
                // Any single item being unchecked clears "select all".
                SelectAllTypes.IsChecked = false;
            }
        }
        #endregion
    }
}
