using System.Windows.Controls;

namespace TordeLio.OBTARO.Windows.UserControls
{
    /// <summary>
    /// The ribbon band under the Shell's header row.
    /// </summary>
    public partial class ShellHeaderRibbon : UserControl
    {
        public ShellHeaderRibbon()
        {
            InitializeComponent();
        }
    }
}
