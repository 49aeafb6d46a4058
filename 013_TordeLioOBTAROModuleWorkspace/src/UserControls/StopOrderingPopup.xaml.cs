/*
 * A popup control for choosing a stop sequence. Each of its three click handlers writes a fixed
 * string into SelectedStopSequence on the WorkspaceViewViewModel taken from DataContext. It then
 * closes the enclosing Popup found by walking up the visual tree. When the grid becomes visible,
 * the visibility handler reads that same string back and checks the matching button, so the stored
 * strings and the substrings it tests must stay in step.
 */
namespace TordeLio.OBTAROModule.Workspace.UserControls
{
    using System;
    using System.Diagnostics;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;

    using TordeLio.OBTARO.Common.Utils;
    using TordeLio.OBTARO.Infrastructure;
    using TordeLio.OBTAROModule.Workspace.ViewModels;

    /// <summary>
    /// Interaction logic for StopOrderingPopup.xaml
    /// </summary>
    public partial class StopOrderingPopup : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the StopOrderingPopup class.
        /// </summary>
        public StopOrderingPopup()
        {
            // Loads the XAML, which creates the DefaultBtn, DRBtn and Custom fields that the
            // visibility handler sets.
            this.InitializeComponent();
        }

        /// <summary>
        /// Event Handler For DRBtn_Click
        /// </summary>
        /// <param name="sender">change event sender</param>
        /// <param name="e">checked changed arguments</param>
        private void DRBtn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var popup = VisualTreeHelpers.FindAncestor_Popup<Popup>(this);
                // If DataContext is not a WorkspaceViewViewModel, the as cast yields null and the
                // next line throws, which the catch below logs.
                var workspaceViewModel = this.DataContext as WorkspaceViewViewModel;
                workspaceViewModel.SelectedStopSequence = "DynamicRouting";
                // Closing comes last, so the new sequence is already stored even when popup is
                // null and this line throws.
                popup.IsOpen = false;
            }
            catch (Exception exc)
            {
                // Failures are only logged at Information level; the click otherwise has no
                // further effect.
                Logger.Log(exc.ToString(), EventLogEntryType.Information);
            }
        }

        /// <summary>
        /// Event Handler For DefaultBtn_Click
        /// </summary>
        /// <param name="sender">change event sender</param>
        /// <param name="e">checked changed arguments</param>
        private void DefaultBtn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var popup = VisualTreeHelpers.FindAncestor_Popup<Popup>(this);
                var workspaceViewModel = this.DataContext as WorkspaceViewViewModel;
                // This value must contain "Default" for Grid_IsVisibleChanged to check DefaultBtn
                // again.
                workspaceViewModel.SelectedStopSequence = "Default";
                popup.IsOpen = false;
            }
            catch (Exception exc)
            {
                Logger.Log(exc.ToString(), EventLogEntryType.Information);
            }
        }

        /// <summary>
        /// Event Handler For Custom_Click
        /// </summary>
        /// <param name="sender">change event sender</param>
        /// <param name="e">checked changed arguments</param>
        private void Custom_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var popup = VisualTreeHelpers.FindAncestor_Popup<Popup>(this);
                var workspaceViewModel = this.DataContext as WorkspaceViewViewModel;
                // This value is later matched by its "User" substring.
                workspaceViewModel.SelectedStopSequence = "UserSequence";
                popup.IsOpen = false;
            }
            catch (Exception exc)
            {
                Logger.Log(exc.ToString(), EventLogEntryType.Information);
            }
        }

        /// <summary>
        /// Grid_IsVisibleChanged Event Handler
        /// </summary>
        /// <param name="sender">sender event</param>
        /// <param name="e">event arguments</param>
        private void Grid_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Only the change to visible is handled; hiding leaves the check states as they are.
            if ((bool)e.NewValue)
            {
                var workspaceViewModel = this.DataContext as WorkspaceViewViewModel;
                // The substring tests run in this order, so "DynamicRouting" reaches the second
                // branch. A value matching none leaves every button unchanged.
                if (workspaceViewModel.SelectedStopSequence.Contains("Default"))
                {
                    this.DefaultBtn.IsChecked = true;
                }
                else if (workspaceViewModel.SelectedStopSequence.Contains("Dynamic"))
                {
                    this.DRBtn.IsChecked = true;
                }
                else if (workspaceViewModel.SelectedStopSequence.Contains("User"))
                {
                    this.Custom.IsChecked = true;
                }
            }
        }
    }
}
