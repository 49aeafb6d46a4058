/*
 * Reset-password screen bound to the shared login view model. The button passes the two password
 * boxes and the verification code to SendResetPassword. The PasswordChanged handlers show or hide
 * the placeholder text blocks in code, because PasswordBox.Password cannot be bound.
 */
using System.Windows;
using System.Windows.Controls;
using TordeLio.OBTARO.Infrastructure;
using TordeLio.OBTAROModule.Login.ViewModels;

namespace TordeLio.OBTAROModule.Login.Views
{
    /// <summary>
    /// Interaction logic for ResetPasswordView.xaml
    /// </summary>
    public partial class ResetPasswordView : UserControl
    {
        public IViewModel ViewModel
        {
            get { return (IViewModel)this.DataContext; }
            set { this.DataContext = value; }
        }
        public ResetPasswordView(ILoginViewViewModel vm)
        {
            this.ViewModel = vm;
            this.InitializeComponent();
        }

        private void resetPasswordBtn_Click(object sender, RoutedEventArgs e)
        {
            // The cast assumes the concrete LoginViewViewModel; any other IViewModel would yield
            // null here. The raw password strings go to the view model unchecked.
            if (this.ViewModel != null)
                (this.ViewModel as LoginViewViewModel).SendResetPassword(this.newPassword.Password, this.confirmPassword.Password, this.verificationCode.Text);
        }

        private void newPassword_PasswordChanged(object sender, RoutedEventArgs e)
        {
            // The hint hides once any character is typed and comes back when the box is cleared.
            if (newPassword.Password.Length > 0)
                NewPasswordTB.Visibility = Visibility.Collapsed;
            else
                NewPasswordTB.Visibility = Visibility.Visible;
        }

        private void confirmPassword_PasswordChanged(object sender, RoutedEventArgs e)
        {
            // Same placeholder toggle, for the confirmation box.
            if (confirmPassword.Password.Length > 0)
                ConfirmPasswordTB.Visibility = Visibility.Collapsed;
            else
                ConfirmPasswordTB.Visibility = Visibility.Visible;
        }
    }
}
