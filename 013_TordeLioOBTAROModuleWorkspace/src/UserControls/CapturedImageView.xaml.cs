/*
 * Shows one of two captured images in a user control, choosing at construction which of the two
 * named image elements is visible, and closes its host window when either button is clicked.
 */
using System.Windows;
using System.Windows.Controls;

namespace TordeLio.OBTAROModule.Workspace.UserControls
{
    /// <summary>
    /// Interaction logic for CapturedImageView.xaml
    /// </summary>
    public partial class CapturedImageView : UserControl
    {
        public CapturedImageView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Exactly one image is left visible, and the other is Collapsed rather than Hidden so it
        /// takes no layout space.
        /// </summary>
        public CapturedImageView(bool isTicketImageView)
        {
            InitializeComponent();

            if (isTicketImageView)
            {
                CapturedObjImage.Visibility = Visibility.Collapsed;
                CapturedTktImage.Visibility = Visibility.Visible;
            }
            else
            {
                CapturedObjImage.Visibility = Visibility.Visible;
                CapturedTktImage.Visibility = Visibility.Collapsed;
            }
        }

        private void Close()
        {
            // The control must sit inside a Window, because GetWindow returns null otherwise.
            Window.GetWindow(this).Close();
        }

        private void cancelButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void deleteButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
        }
    }
}
