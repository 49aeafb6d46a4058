/*
 * A WPF toolbar control that takes its view model as DataContext and turns Page Up and Page Down
 * into navigation calls on that view model. Its compact-view and language toggle buttons broadcast
 * their checked state through the Messenger. On load it shows or hides those two buttons from
 * appSettings flags, and presets the language toggle from the current UI culture.
 */
using TordeLio.OBTAROModule.Toolbar.ViewModels;
using TordeLio.OBTARO.Infrastructure;
using System;
using System.Configuration;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace TordeLio.OBTAROModule.Toolbar.Views
{
    /// <summary>
    /// Interaction logic for ToolbarView.xaml
    /// </summary>
    public partial class ToolbarView : UserControl , IView
    {
        /// <summary>
        /// The view model becomes the DataContext, so the XAML bindings resolve against it.
        /// </summary>
        public ToolbarView(IToolbarViewViewModel vm)
        {
            InitializeComponent();
            this.ViewModel = vm;
        }

        #region IView Members

        public IViewModel ViewModel
        {
            // The cast throws if DataContext holds an object that is not an IViewModel; a null
            // DataContext returns null.
            get { return (IViewModel)DataContext; }
            set { this.DataContext = value; }
        }
        #endregion

        private void UserControl_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                // Key.Next is Page Down and Key.Prior is Page Up. With Shift held, they jump by
                // stop; otherwise they jump by object. For example, Shift+Page Up calls
                // GoToPrevStop.
                if (e.Key == Key.Next || e.Key == Key.Prior)
                {
                    if (this.ViewModel != null)
                    {
                        ToolbarViewViewModel vm = this.ViewModel as ToolbarViewViewModel;
                
                        if (e.Key == Key.Prior)
                        {
                            if ((Keyboard.Modifiers & ModifierKeys.Shift) == ModifierKeys.Shift)
                            {
                                vm.GoToPrevStop();
                            }
                            else
                            {
                                vm.GoToPrevObj();
                            }
                        
                        }               
                        else
                        { if ((Keyboard.Modifiers & ModifierKeys.Shift) == ModifierKeys.Shift)
                        {
                                vm.GoToNextStop();
                        }
                        else
                        {
                               
                                vm.GoToNextObj();
                            }
                        }

                    }
                    // Handled is set even when there is no view model. Because this happens in the
                    // tunnelling preview phase, Page Up and Page Down never reach a focused child
                    // control inside this view.
                    e.Handled = true;
                }

            }
            catch (Exception)
            { 
            
            }


        }

        private void CompactView_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            ToggleButton btn = sender as ToggleButton;
            // Click is raised after the toggle flips, so this sends the new state. Receivers must
            // register for the "UpdateView" token.
            // A Workspace created later starts with the stored state.
            System.Windows.Application.Current.Properties["compactView"] = btn.IsChecked.Value;
            Messenger.Default.Send<bool>(btn.IsChecked.Value, "UpdateView");
        }

        private void UserControl_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {

            bool isCompactViewEnabled = false;
            // TryParse leaves the flag false when the key is missing or is not a boolean, so the
            // button stays collapsed by default.
            bool.TryParse(ConfigurationManager.AppSettings["IsCompactViewEnabled"], out isCompactViewEnabled);
            if (isCompactViewEnabled)
            {
                CompactViewBtnBorder.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                CompactViewBtnBorder.Visibility = System.Windows.Visibility.Collapsed;
            }

            bool localizationEnabled = false;
            bool.TryParse(ConfigurationManager.AppSettings["LocalizationEnabled"], out localizationEnabled);
            if (localizationEnabled)
            {
                LanguageSelectionBorder.Visibility = System.Windows.Visibility.Visible;
                // Any culture other than exactly "en-US" checks the toggle, so "en-GB" and "fr-FR"
                // both show it checked.
                LangSelectionBtn.IsChecked = !(System.Globalization.CultureInfo.CurrentUICulture.ToString().Equals("en-US"));
            }
            else
            {
                LanguageSelectionBorder.Visibility = System.Windows.Visibility.Collapsed;
            }
        }

        private void LangSelectionBtn_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            ToggleButton btn = sender as ToggleButton;
            // The new checked state goes out on the "SwitchLanguage" token, and the receivers
            // decide which language true selects.
            Messenger.Default.Send<bool>(btn.IsChecked.Value, "SwitchLanguage");
        }
    }
}
