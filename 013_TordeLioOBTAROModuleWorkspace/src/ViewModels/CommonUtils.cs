using System.Windows.Media;

namespace TordeLio.OBTAROModule.Workspace.ViewModels
{
    public static class CommonUtils
    {
        /// <summary>
        /// Brush for a value's colour code, with the colours ColorCodeConverter uses: 4 orange,
        /// 5 blue, 6 green, 7 rosy brown, any other code black.
        /// </summary>
        public static SolidColorBrush GetColorFromCode(long? colorCode)
        {
            switch (colorCode)
            {
                case 4: return (SolidColorBrush)new BrushConverter().ConvertFromString("#FF8000");
                case 5: return (SolidColorBrush)new BrushConverter().ConvertFromString("#034FD3");
                case 6: return (SolidColorBrush)new BrushConverter().ConvertFromString("#1A9C0A");
                case 7: return (SolidColorBrush)new BrushConverter().ConvertFromString("#BC8F8F");
                default: return Brushes.Black;
            }
        }
    }
}
