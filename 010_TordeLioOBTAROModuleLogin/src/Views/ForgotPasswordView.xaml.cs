/*
 * Shows the forgot-password screen, bound to the shared login view model.
 */
using System.Windows.Controls;
using TordeLio.OBTARO.Infrastructure;
using TordeLio.OBTAROModule.Login.ViewModels;

namespace TordeLio.OBTAROModule.Login.Views
{
    /// <summary>
    /// Interaction logic for ForgotPasswordView.xaml
    /// </summary>
    public partial class ForgotPasswordView : UserControl
    {
        public IViewModel ViewModel
        {
            get { return (IViewModel)this.DataContext; }
            set { this.DataContext = value; }
        }
        public ForgotPasswordView(ILoginViewViewModel vm)
        {
            // DataContext is set before InitializeComponent, so the XAML bindings find the view
            // model as soon as they are built.
            this.ViewModel = vm;
            this.InitializeComponent();
        }
    }
}
