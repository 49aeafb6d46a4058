// Stand-in for the classic Telerik RadChart (Telerik.Windows.Controls.RadChart and
// Telerik.Windows.Controls.Charting), with the members the OBTARO code uses. RadChart draws one line
// per SeriesMapping over its ItemsSource (X from the XValue/XCategory mapping, Y from the YValue
// mapping, each series scaled to its own range), a legend, and a tooltip per point from the series'
// ItemToolTipFormat (#Y, #X{format}) that ChartArea.ItemToolTipOpening may rewrite.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Telerik.Windows.Controls.Charting;

namespace Telerik.Windows.Controls.Charting
{
    /// <summary>
    /// Imitates the classic RadChart with a plain WPF control. RadChart.Rebuild turns each
    /// SeriesMapping over ItemsSource into a DataSeries in ChartArea.DataSeries. It runs again when
    /// ItemsSource or SeriesMappings change, or when the legend or title is refreshed. OnRender
    /// draws those series and records where each point lands, so OnMouseMove can show a tooltip for
    /// the nearest point. Most axis and interactivity settings are only stored as properties.
    /// </summary>
    public enum DataPointMember
    {
        XValue,
        YValue,
        XCategory
    }

    public enum InteractivityScope
    {
        None,
        Item,
        Series
    }

    public enum ChartSelectionMode
    {
        None,
        Single,
        Multiple
    }

    public class ItemMapping
    {
        public ItemMapping(string fieldName, DataPointMember dataPointMember)
        {
            FieldName = fieldName;
            DataPointMember = dataPointMember;
        }

        public string FieldName { get; set; }

        public DataPointMember DataPointMember { get; set; }
    }

    /// <summary>
    /// Nothing in this stub reads these settings, so hovering or clicking a point gives no
    /// highlight or selection, unlike Telerik, where they turn on item hover and selection.
    /// </summary>
    public class InteractivitySettings
    {
        public InteractivityScope HoverScope { get; set; }

        public InteractivityScope SelectionScope { get; set; }

        public ChartSelectionMode SelectionMode { get; set; }
    }

    public class SeriesDefinition
    {
        public SeriesDefinition()
        {
            InteractivitySettings = new InteractivitySettings();
        }

        public string AxisName { get; set; }

        public string SeriesName { get; set; }

        public bool ShowItemToolTips { get; set; }

        public Style SeriesItemLabelStyle { get; set; }

        public string ItemToolTipFormat { get; set; }

        public InteractivitySettings InteractivitySettings { get; private set; }
    }

    public class LineSeriesDefinition : SeriesDefinition
    {
    }

    public class SeriesMapping
    {
        public SeriesMapping()
        {
            ItemMappings = new Collection<ItemMapping>();
        }

        public string LegendLabel { get; set; }

        public SeriesDefinition SeriesDefinition { get; set; }

        public Collection<ItemMapping> ItemMappings { get; private set; }
    }

    public class SeriesMappingCollection : ObservableCollection<SeriesMapping>
    {
        public int RemoveAll(Predicate<SeriesMapping> match)
        {
            var removed = this.Where(m => match(m)).ToList();
            foreach (var mapping in removed)
                Remove(mapping);
            return removed.Count;
        }
    }

    public class DataPoint
    {
        public double XValue { get; set; }

        public string XCategory { get; set; }

        public double YValue { get; set; }

        public DataSeries DataSeries { get; set; }
    }

    public class DataSeries : ObservableCollection<DataPoint>
    {
        public string LegendLabel { get; set; }

        public SeriesDefinition Definition { get; set; }
    }

    public class AxisStyles
    {
        public Style ItemLabelStyle { get; set; }
    }

    /// <summary>
    /// Only Title, AutoRange, MinValue and MaxValue affect drawing here. Step, IsDateTime,
    /// DefaultLabelFormat and LabelRotationAngle are stored but never read, and no tick labels are
    /// drawn, whereas Telerik draws formatted, rotated axis labels from these settings.
    /// </summary>
    public class AxisX
    {
        public AxisX()
        {
            AutoRange = true;
            Step = 1;
        }

        public string Title { get; set; }

        public bool IsDateTime { get; set; }

        public bool AutoRange { get; set; }

        public double MinValue { get; set; }

        public double MaxValue { get; set; }

        public double Step { get; set; }

        public string DefaultLabelFormat { get; set; }

        public double LabelRotationAngle { get; set; }
    }

    /// <summary>
    /// Title, AxisName and AutoRange are ignored in this stub. OnRender scales every series to its
    /// own Y range, from the lower of 0 and its minimum up to its maximum. Telerik instead plots
    /// series on the shared Y axis, or on the additional axis named by the series definition's
    /// AxisName.
    /// </summary>
    public class AxisY
    {
        public AxisY()
        {
            AutoRange = true;
            AxisStyles = new AxisStyles();
        }

        public string Title { get; set; }

        public string AxisName { get; set; }

        public bool AutoRange { get; set; }

        public AxisStyles AxisStyles { get; private set; }
    }

    public class ItemToolTip2D : ContentControl
    {
    }

    public class ItemToolTipEventArgs : EventArgs
    {
        public ItemToolTipEventArgs(DataSeries dataSeries, DataPoint dataPoint)
        {
            DataSeries = dataSeries;
            DataPoint = dataPoint;
        }

        public DataSeries DataSeries { get; private set; }

        public DataPoint DataPoint { get; private set; }
    }

    public delegate void ItemToolTipEventHandler(ItemToolTip2D tooltip, ItemToolTipEventArgs e);

    public class ChartArea
    {
        public ChartArea()
        {
            AxisX = new AxisX();
            AxisY = new AxisY();
            AdditionalYAxes = new Collection<AxisY>();
            DataSeries = new ObservableCollection<DataSeries>();
        }

        public event ItemToolTipEventHandler ItemToolTipOpening;

        public AxisX AxisX { get; private set; }

        public AxisY AxisY { get; private set; }

        public Collection<AxisY> AdditionalYAxes { get; private set; }

        public ObservableCollection<DataSeries> DataSeries { get; private set; }

        internal void RaiseItemToolTipOpening(ItemToolTip2D tooltip, ItemToolTipEventArgs e)
        {
            var handler = ItemToolTipOpening;
            if (handler != null)
                handler(tooltip, e);
        }
    }

    public class ChartLegend
    {
        private readonly Action _refresh;

        internal ChartLegend(Action refresh)
        {
            _refresh = refresh;
        }

        public void Refresh()
        {
            _refresh();
        }
    }

    public class ChartTitle
    {
        private readonly Action _refresh;

        internal ChartTitle(Action refresh)
        {
            _refresh = refresh;
        }

        public void Refresh()
        {
            _refresh();
        }
    }

    public class ChartDefaultView
    {
        internal ChartDefaultView(Action refresh)
        {
            ChartArea = new ChartArea();
            ChartLegend = new ChartLegend(refresh);
            ChartTitle = new ChartTitle(refresh);
            ChartLegendPosition = Dock.Bottom;
        }

        public ChartArea ChartArea { get; private set; }

        public ChartLegend ChartLegend { get; private set; }

        public ChartTitle ChartTitle { get; private set; }

        /// <summary>
        /// Ignored in this stub, whose legend always sits in a row under the plot, whereas Telerik
        /// docks the legend on the side this value names.
        /// </summary>
        public Dock ChartLegendPosition { get; set; }
    }
}

namespace Telerik.Windows.Controls
{
    public class RadChart : Control
    {
        private static readonly Brush[] Palette =
        {
            Brushes.SteelBlue, Brushes.DarkOrange, Brushes.SeaGreen, Brushes.Crimson,
            Brushes.MediumPurple, Brushes.SaddleBrown, Brushes.DeepPink, Brushes.Gray
        };

        public static readonly DependencyProperty ItemsSourceProperty =
            DependencyProperty.Register("ItemsSource", typeof(IEnumerable), typeof(RadChart),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender, (d, e) => ((RadChart)d).Rebuild()));

        private readonly List<Tuple<DataSeries, DataPoint, Point>> _plotted = new List<Tuple<DataSeries, DataPoint, Point>>();
        private Tuple<DataSeries, DataPoint, Point> _hovered;

        public RadChart()
        {
            SeriesMappings = new SeriesMappingCollection();
            SeriesMappings.CollectionChanged += (s, e) => Rebuild();
            DefaultView = new ChartDefaultView(Rebuild);
            MinHeight = 150;
            ClipToBounds = true;
        }

        public IEnumerable ItemsSource
        {
            get { return (IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        public SeriesMappingCollection SeriesMappings { get; private set; }

        public ChartDefaultView DefaultView { get; private set; }

        /// <summary>
        /// Builds ChartArea.DataSeries from the series mappings over the items.
        /// </summary>
        private void Rebuild()
        {
            var area = DefaultView == null ? null : DefaultView.ChartArea;
            if (area == null)
                return;
            area.DataSeries.Clear();
            var items = ItemsSource == null ? new List<object>() : ItemsSource.Cast<object>().ToList();
            foreach (var mapping in SeriesMappings)
            {
                var series = new DataSeries { LegendLabel = mapping.LegendLabel, Definition = mapping.SeriesDefinition ?? new LineSeriesDefinition() };
                for (int i = 0; i < items.Count; i++)
                {
                    var point = new DataPoint { DataSeries = series, XValue = i };
                    bool hasY = false;
                    foreach (var itemMapping in mapping.ItemMappings)
                    {
                        object value = ReadField(items[i], itemMapping.FieldName);
                        switch (itemMapping.DataPointMember)
                        {
                            case DataPointMember.XValue:
                                point.XValue = ToDouble(value, i);
                                break;
                            case DataPointMember.XCategory:
                                point.XCategory = Convert.ToString(value, CultureInfo.CurrentCulture);
                                point.XValue = i;
                                break;
                            case DataPointMember.YValue:
                                hasY = value != null;
                                point.YValue = ToDouble(value, 0);
                                break;
                        }
                    }
                    if (hasY)
                        series.Add(point);
                }
                area.DataSeries.Add(series);
            }
            InvalidateVisual();
        }

        private static object ReadField(object item, string field)
        {
            if (field == null || item == null)
                return null;
            var dictionary = item as IDictionary<string, object>;
            if (dictionary != null)
            {
                object value;
                return dictionary.TryGetValue(field, out value) ? value : null;
            }
            var property = item.GetType().GetProperty(field);
            return property != null ? property.GetValue(item, null) : null;
        }

        private static double ToDouble(object value, double fallback)
        {
            if (value is DateTime)
                return ((DateTime)value).ToOADate();
            try
            {
                return value == null ? fallback : Convert.ToDouble(value, CultureInfo.CurrentCulture);
            }
            catch (Exception)
            {
                return fallback;
            }
        }

        protected override void OnRender(DrawingContext dc)
        {
            base.OnRender(dc);
            _plotted.Clear();
            var bounds = new Rect(0, 0, ActualWidth, ActualHeight);
            dc.DrawRectangle(Background ?? Brushes.White, null, bounds);
            var area = DefaultView.ChartArea;
            var allSeries = area.DataSeries.Where(s => s.Count > 0).ToList();
            double legendHeight = allSeries.Count > 0 ? 20 : 0;
            var plot = new Rect(40, 10, Math.Max(0, ActualWidth - 50), Math.Max(0, ActualHeight - 40 - legendHeight));
            var axisPen = new Pen(Brushes.Black, 1);
            dc.DrawLine(axisPen, plot.BottomLeft, plot.TopLeft);
            dc.DrawLine(axisPen, plot.BottomLeft, plot.BottomRight);
            var typeface = new Typeface(FontFamily, FontStyles.Normal, FontWeights.Normal, FontStretches.Normal);
            double pixelsPerDip = VisualTreeHelper.GetDpi(this).PixelsPerDip;
            if (!string.IsNullOrEmpty(area.AxisX.Title))
                dc.DrawText(new FormattedText(area.AxisX.Title, CultureInfo.CurrentCulture, FlowDirection.LeftToRight, typeface, 11, Brushes.Black, pixelsPerDip), new Point(plot.Left, plot.Bottom + 4));
            if (allSeries.Count == 0 || plot.Width <= 0 || plot.Height <= 0)
                return;

            double minX, maxX;
            if (!area.AxisX.AutoRange && area.AxisX.MaxValue > area.AxisX.MinValue && allSeries.All(s => s.All(p => p.XCategory == null)))
            {
                minX = area.AxisX.MinValue;
                maxX = area.AxisX.MaxValue;
            }
            else
            {
                minX = allSeries.SelectMany(s => s).Min(p => p.XValue);
                maxX = allSeries.SelectMany(s => s).Max(p => p.XValue);
            }
            if (maxX <= minX)
                maxX = minX + 1;

            double legendX = plot.Left;
            for (int s = 0; s < allSeries.Count; s++)
            {
                var series = allSeries[s];
                var brush = Palette[s % Palette.Length];
                double minY = Math.Min(0, series.Min(p => p.YValue)), maxY = series.Max(p => p.YValue);
                if (maxY <= minY)
                    maxY = minY + 1;
                var points = series.OrderBy(p => p.XValue)
                    .Select(p => Tuple.Create(p, new Point(
                        plot.Left + (p.XValue - minX) / (maxX - minX) * plot.Width,
                        plot.Bottom - (p.YValue - minY) / (maxY - minY) * plot.Height)))
                    .ToList();
                var pen = new Pen(brush, 2);
                for (int i = 1; i < points.Count; i++)
                    dc.DrawLine(pen, points[i - 1].Item2, points[i].Item2);
                foreach (var p in points)
                {
                    dc.DrawEllipse(brush, null, p.Item2, 3, 3);
                    _plotted.Add(Tuple.Create(series, p.Item1, p.Item2));
                }
                var legend = new FormattedText(series.LegendLabel ?? string.Empty, CultureInfo.CurrentCulture, FlowDirection.LeftToRight, typeface, 11, brush, pixelsPerDip);
                dc.DrawRectangle(brush, null, new Rect(legendX, ActualHeight - legendHeight + 5, 10, 10));
                dc.DrawText(legend, new Point(legendX + 14, ActualHeight - legendHeight + 2));
                legendX += legend.Width + 30;
            }
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            Point position = e.GetPosition(this);
            var nearest = _plotted
                .Where(p => (p.Item3 - position).Length <= 6 && p.Item1.Definition != null && p.Item1.Definition.ShowItemToolTips)
                .OrderBy(p => (p.Item3 - position).Length)
                .FirstOrDefault();
            if (ReferenceEquals(nearest, _hovered))
                return;
            _hovered = nearest;
            if (nearest == null)
            {
                ToolTip = null;
                return;
            }
            var tooltip = new ItemToolTip2D { Content = FormatToolTip(nearest.Item1.Definition.ItemToolTipFormat, nearest.Item2) };
            DefaultView.ChartArea.RaiseItemToolTipOpening(tooltip, new ItemToolTipEventArgs(nearest.Item1, nearest.Item2));
            ToolTip = tooltip.Content;
        }

        private static string FormatToolTip(string format, DataPoint point)
        {
            if (string.IsNullOrEmpty(format))
                return point.YValue.ToString(CultureInfo.CurrentCulture);
            string text = format.Replace("#Y", point.YValue.ToString(CultureInfo.CurrentCulture));
            return Regex.Replace(text, @"#X(\{(?<f>[^}]*)\})?", m =>
            {
                if (point.XCategory != null)
                    return point.XCategory;
                string f = m.Groups["f"].Value;
                try
                {
                    return DateTime.FromOADate(point.XValue).ToString(string.IsNullOrEmpty(f) ? "g" : f, CultureInfo.CurrentCulture);
                }
                catch (Exception)
                {
                    return point.XValue.ToString(CultureInfo.CurrentCulture);
                }
            });
        }
    }
}
