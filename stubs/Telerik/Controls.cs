// Stand-in for Telerik UI for WPF (Telerik.Windows.Controls): RadBusyIndicator, RadAutoCompleteBox,
// RadComboBox, RadDataPager and the ParentOfType extension, each on the closest WPF control, with
// only the members the OBTARO code and XAML use.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Telerik.Windows.Controls
{
    /// <summary>
    /// Shows its content; while IsBusy is true a translucent layer with BusyContent covers it.
    /// </summary>
    public class RadBusyIndicator : ContentControl
    {
        public static readonly DependencyProperty IsBusyProperty =
            DependencyProperty.Register("IsBusy", typeof(bool), typeof(RadBusyIndicator), new PropertyMetadata(false));

        public static readonly DependencyProperty BusyContentProperty =
            DependencyProperty.Register("BusyContent", typeof(object), typeof(RadBusyIndicator), new PropertyMetadata("Loading..."));

        public RadBusyIndicator()
        {
            var root = new FrameworkElementFactory(typeof(Grid));
            root.AppendChild(new FrameworkElementFactory(typeof(ContentPresenter)));

            var overlay = new FrameworkElementFactory(typeof(Border));
            overlay.SetValue(Border.BackgroundProperty, new SolidColorBrush(Color.FromArgb(0x80, 0xFF, 0xFF, 0xFF)));
            overlay.SetBinding(UIElement.VisibilityProperty, new System.Windows.Data.Binding("IsBusy")
            {
                RelativeSource = System.Windows.Data.RelativeSource.TemplatedParent,
                Converter = new BooleanToVisibilityConverter()
            });
            var busy = new FrameworkElementFactory(typeof(ContentPresenter));
            busy.SetValue(FrameworkElement.HorizontalAlignmentProperty, HorizontalAlignment.Center);
            busy.SetValue(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Center);
            busy.SetValue(ContentPresenter.ContentProperty, new TemplateBindingExtension(BusyContentProperty));
            overlay.AppendChild(busy);
            root.AppendChild(overlay);

            Template = new ControlTemplate(typeof(RadBusyIndicator)) { VisualTree = root };
        }

        public bool IsBusy
        {
            get { return (bool)GetValue(IsBusyProperty); }
            set { SetValue(IsBusyProperty, value); }
        }

        public object BusyContent
        {
            get { return GetValue(BusyContentProperty); }
            set { SetValue(BusyContentProperty, value); }
        }
    }

    /// <summary>
    /// An editable combo box: SearchText is the typed text, SearchTextChanged fires when it changes.
    /// </summary>
    public class RadAutoCompleteBox : ComboBox
    {
        public RadAutoCompleteBox()
        {
            IsEditable = true;
        }

        public event EventHandler SearchTextChanged;

        public string SearchText
        {
            get { return Text; }
            set { Text = value; }
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            if (e.Property == TextProperty)
            {
                var handler = SearchTextChanged;
                if (handler != null)
                    handler(this, EventArgs.Empty);
            }
        }
    }

    public class RadComboBox : ComboBox
    {
    }

    /// <summary>
    /// Placeholder for the grid pager (the code only shows and hides it).
    /// </summary>
    public class RadDataPager : Control
    {
    }

    public static class ParentOfTypeExtensions
    {
        /// <summary>
        /// The nearest ancestor of type T, following the logical parent where there is one (so a
        /// popup's child finds the Popup) and the visual parent otherwise.
        /// </summary>
        public static T ParentOfType<T>(this DependencyObject element) where T : DependencyObject
        {
            DependencyObject current = element;
            while (current != null)
            {
                DependencyObject parent = null;
                var fe = current as FrameworkElement;
                if (fe != null)
                    parent = fe.Parent;
                if (parent == null && (current is Visual || current is System.Windows.Media.Media3D.Visual3D))
                    parent = VisualTreeHelper.GetParent(current);
                if (parent == null)
                    parent = LogicalTreeHelper.GetParent(current);
                if (parent is T)
                    return (T)parent;
                current = parent;
            }
            return null;
        }
    }
}
