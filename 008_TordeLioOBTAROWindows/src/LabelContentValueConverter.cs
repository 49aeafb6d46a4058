/*
 * Formats a Telerik chart series-item label. Given the label's TextBlock, it reads the shown text
 * from the enclosing ContentPresenter and the series name from the PART_SeriesItemLabel control's
 * data point. Inch and second series are reformatted through DisplayValueHelper; other series keep
 * the text, and null input or any error gives an empty string.
 */
using TordeLio.OBTARO.Infrastructure;
using TordeLio.OBTAROModule.Workspace;
using System;
using System.Globalization;
using System.Windows.Controls;
using System.Windows.Data;
using Telerik.Windows.Controls.Charting;

namespace TordeLio.OBTARO.Windows
{
    public class LabelContentValueConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                if (value != null)
                {
                    var textBlock = value as TextBlock;
                    // The bound value is the TextBlock itself, not its text. The label text comes
                    // from the content of the nearest ContentPresenter.
                    var content = VisualTreeHelpers.FindAncestor<ContentPresenter>(textBlock).Content.ToString();

                    var seriesItemLabel = VisualTreeHelpers.FindAncestor<Control>(value as TextBlock, "PART_SeriesItemLabel");
                    var datapoint = (DataPoint)seriesItemLabel.DataContext;
                    var ds = datapoint.DataSeries;
                    string legend = ds.LegendLabel;
                    string seriesName = (string)ds.Definition.SeriesName;

                    if (seriesName != null)
                    {
                        // "inch" is checked before "sec", so a name containing both is formatted
                        // as inches.
                        if (seriesName.ToLower().Contains("inch"))
                        {
                            return DisplayValueHelper.GetDisplayValue(Decimal.Parse(content), "inch");
                        }
                        else if (seriesName.ToLower().Contains("sec"))
                        {
                            // A "k" marks thousands: "2.5 k" splits to "2.5", and multiplying by
                            // 1000 gives 2500 seconds. Decimal.Parse uses the current culture.
                            return DisplayValueHelper.GetDisplayValue(
                                content.Contains("k") ? Decimal.Parse(content.Split(' ')[0]) * 1000 : Decimal.Parse(content),
                                "seconds");
                        }
                    }
                    return content;
                }
                return "";
            }
            catch (Exception ex)
            {
                // Unparsable text or a missing ancestor ends here with an empty label.
                return "";
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
