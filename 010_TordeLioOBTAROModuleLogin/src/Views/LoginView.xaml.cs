/*
 * Fills the password box from saved LoginInfo entries and shows a warning while Caps Lock is on.
 * The username auto-complete box drives it: on load a single saved entry is prefilled, choosing or
 * leaving the box with a known username restores that entry's stored password, and any typing
 * clears it. Each password change is pushed into the view model, which is also the DataContext.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using TordeLio.OBTARO.Common.Utils;
using TordeLio.OBTARO.DataEntities;
using TordeLio.OBTARO.Infrastructure;
using TordeLio.OBTAROModule.Login.ViewModels;
namespace TordeLio.OBTAROModule.Login.Views
{
    /// <summary>
    /// Interaction logic for LoginView.xaml
    /// </summary>
    public partial class LoginView : UserControl, IView
    {
        public LoginView(ILoginViewViewModel vm)
        {
            InitializeComponent();

            this.txtPassword.KeyDown += new KeyEventHandler(this.txtPassword_KeyDown);
            this.txtPassword.GotKeyboardFocus += txtPassword_GotKeyboardFocus;
            // Goes through the ViewModel property, so the view model becomes the DataContext for
            // the XAML bindings.
            this.ViewModel = vm;
        }

        void txtPassword_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            capsWarnBox.Text = "⚠";
            // Hidden rather than Collapsed keeps the warning's layout space, so the form does not
            // shift when it appears.
            if (Keyboard.GetKeyStates(Key.CapsLock) == KeyStates.Toggled)
            {
                capsWarnBox.Visibility = Visibility.Visible;
            }
            else
            {
                capsWarnBox.Visibility = Visibility.Hidden;
            }
        }

        void txtPassword_KeyDown(object sender, KeyEventArgs e)
        {
            capsWarnBox.Text = "⚠";
            // The second test reads the toggle state from the event itself when the key pressed is
            // Caps Lock.
            if (Keyboard.GetKeyStates(Key.CapsLock) == KeyStates.Toggled ||
                (e.Key == Key.Capital && e.IsToggled))
            {
                capsWarnBox.Visibility = Visibility.Visible;
            }
            else
            {
                capsWarnBox.Visibility = Visibility.Hidden;
            }
        }

        public IViewModel ViewModel
        {
            // Hard cast: a DataContext that is not an IViewModel throws here.
            get { return (IViewModel)DataContext; }
            set { DataContext = value; }
        }

        private void UsernameBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // A selection that is not a LoginInfo, or a sender of another type, throws; the
                // catch only logs it, at Information level.
                var items = (LoginInfo)(sender as Telerik.Windows.Controls.RadAutoCompleteBox).SelectedItem;
                if (items != null)
                {
                    txtPassword.Password = HelperFunctions.Base64Decode(items.Password);
                }
            }
            catch (Exception ex)
            {
                Logger.Log( ex.ToString(), EventLogEntryType.Information);
            }
        }

        private void UsernameBox_LostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                var box = sender as Telerik.Windows.Controls.RadAutoCompleteBox;
                string uname = box.SearchText;
                IEnumerable<LoginInfo> items = (IEnumerable<LoginInfo>)box.ItemsSource;
                if (items != null && items.Count() > 0)
                {
                    // Exact, case-sensitive match on the typed text, first hit wins: with entries
                    // "ana" and "Ana", typing "Ana" loads the second entry's password. An entry
                    // with a null Username throws and is logged.
                    LoginInfo curItem = items.FirstOrDefault(x => x.Username.Equals(uname));
                    if (curItem != null)
                    {
                        txtPassword.Password = HelperFunctions.Base64Decode(curItem.Password);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Log(ex.ToString(), EventLogEntryType.Information);
            }
        }

        private void UsernameBox_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {

                var box = sender as Telerik.Windows.Controls.RadAutoCompleteBox;
                IEnumerable<LoginInfo> items = (IEnumerable<LoginInfo>)box.ItemsSource;
                // Prefill happens only for exactly one saved entry; with none or several the box
                // is left empty.
                if(items!=null && items.Count() == 1)
                {
                    LoginInfo i = items.First();
                    
                    if(i!=null)
                    {
                        // Password is set after SearchText; in the other order,
                        // UsernameBox_SearchTextChanged would clear it if the box raises that
                        // event for this assignment.
                        box.SearchText = i.Username;
                        this.txtPassword.Password = HelperFunctions.Base64Decode(i.Password);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Log(ex.ToString(), EventLogEntryType.Information);
            }
        }

        private void UsernameBox_SearchTextChanged(object sender, EventArgs e)
        {
            // A password restored for one name does not stay in the box once the username is
            // edited.
            txtPassword.Password = string.Empty;
        }

        private void txtPassword_PasswordChanged(object sender, RoutedEventArgs e)
        {
            // PasswordBox.Password cannot be bound, so each change is handed to the view model here.
            (this.ViewModel as LoginViewViewModel).Password = txtPassword.Password;
        }




    }
}
