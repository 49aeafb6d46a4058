// Stand-in for the Extended WPF Toolkit (Xceed.Wpf.Toolkit) DateTimePicker: a WPF DatePicker whose
// Value (date and time) follows the picked date, keeping the time of day it had.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/toolkit", "Xceed.Wpf.Toolkit")]

namespace Xceed.Wpf.Toolkit
{
    /// <summary>
    /// Unlike the toolkit's DateTimePicker, which derives from its DateTimeUpDown and lets the user
    /// edit the time of day in its drop-down, this stub is a plain WPF DatePicker. Only the date
    /// can be picked, and the time of day comes only from a Value set in code.
    /// </summary>
    public class DateTimePicker : DatePicker
    {
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(DateTime?), typeof(DateTimePicker),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnValueChanged));

        private bool _syncing;

        public DateTime? Value
        {
            get { return (DateTime?)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var picker = (DateTimePicker)d;
            if (picker._syncing)
                return;
            picker._syncing = true;
            try
            {
                var value = (DateTime?)e.NewValue;
                picker.SelectedDate = value.HasValue ? value.Value.Date : (DateTime?)null;
            }
            finally
            {
                picker._syncing = false;
            }
        }

        protected override void OnSelectedDateChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectedDateChanged(e);
            if (_syncing)
                return;
            _syncing = true;
            try
            {
                TimeSpan time = Value.HasValue ? Value.Value.TimeOfDay : TimeSpan.Zero;
                Value = SelectedDate.HasValue ? SelectedDate.Value.Date + time : (DateTime?)null;
            }
            finally
            {
                _syncing = false;
            }
        }
    }
}
