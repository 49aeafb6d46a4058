/*
 * Hosts the action items control in its own window. The "CloseActionItems" string message or the
 * close button closes that window, and a left-button press on the control drags it.
 */
using TordeLio.OBTARO.Infrastructure;
using System.Windows.Controls;
using System.Windows.Input;

namespace TordeLio.OBTARO.Windows.Views
{
    /// <summary>
    /// Interaction logic for ActionItemsView.xaml
    /// </summary>
    public partial class ActionItemsView : UserControl
    {
        public ActionItemsView()
        {
            InitializeComponent();
            // The registration is tied to this instance, and the message payload is ignored.
            Messenger.Default.Register<string>(this, (a) =>
            {
                Close();
            }, "CloseActionItems");
        }

        private void Close()
        {
            System.Windows.Window.GetWindow(this).Close();
        }

        private void ActControlClose_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            System.Windows.Window.GetWindow(this).Close();
        }

        private void UC_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
            {
                System.Windows.Window.GetWindow(this).DragMove();
            }
        }
    }
}
