using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using TordeLio.OBTARO.Common.Utils;
using TordeLio.OBTARO.DataEntities;
using TordeLio.OBTARO.Infrastructure;
using TordeLio.OBTARO.Model.ModelExt;
using TordeLio.OBTAROModule.Workspace.UserControls;
using TordeLio.OBTAROModule.Workspace.ViewModels;

namespace TordeLio.OBTAROModule.Workspace.Views
{
    /// <summary>
    /// The readings of the selected stop object and reading type (WSDataGrid), one row per reading,
    /// one cell per attribute. Plain values are shown and written back here; sub readings,
    /// downtime, time and gauge values open their popups.
    /// </summary>
    public partial class WorkspaceDataPanel : UserControl
    {
        public WorkspaceDataPanel()
        {
            InitializeComponent();
        }

        private WorkspaceViewViewModel WSVM => (WorkspaceViewViewModel)DataContext;

        private static object RowReading(FrameworkElement ctrl) => VisualTreeHelpers.FindAncestor<Grid>(ctrl, "ItemGrid").DataContext;

        private void ValueControl_Loaded(object sender, RoutedEventArgs e)
        {
            var ctrl = (Control)sender;
            // Loaded runs on the collapsed editors too: only the one the cell's kind shows (by the template's triggers) is filled.
            if (ctrl.Visibility != Visibility.Visible || ((UIElement)ctrl.Parent).Visibility != Visibility.Visible)
                return;
            var attr = (AttributeInfo)ctrl.DataContext;
            var reading = RowReading(ctrl);
            var value = ReadValue(reading, attr);
            var cmb = ctrl as ComboBox;
            if (ctrl is ToggleButton)
            {
                // A downtime, time or gauge cell shows the stored value as its popup does after a save ("..." while it has none it can show).
                var kind = (string)VisualTreeHelpers.FindAncestor<StackPanel>(ctrl, "Cell").Tag;
                var shown = value == null ? null : DisplayValueHelper.GetDisplayValue(value, kind == "gauge" ? "inch" : kind == "time" ? "seconds" : "downtime", WSVM.SelectedStopObject);
                if (!string.IsNullOrEmpty(shown))
                    ((ToggleButton)ctrl).Content = shown;
            }
            else if (cmb != null)
            {
                List<PickList> picks;
                WSVM.ReadingTypeToPicklists.TryGetValue(new Tuple<long, long>(attr.ReadingTypeID.Value, attr.EntityViewID.Value), out picks);
                cmb.ItemsSource = picks?.Where(x => x.MetaDataID == attr.PicklistOptionSetID).ToList();
                cmb.SelectedValue = value == null ? null : (object)Convert.ToInt64(value);
            }
            else if (!IsTypedValue(reading, attr))
            {
                // Bound to the reading's own property: code that sets a box and pushes it (run ticket
                // totals, recalculated values) writes the reading; typed edits go through WriteValue.
                ctrl.SetBinding(TextBox.TextProperty, new Binding(attr.AttributeName) { Source = reading, Mode = BindingMode.TwoWay, UpdateSourceTrigger = UpdateSourceTrigger.Explicit, ConverterCulture = CultureInfo.CurrentCulture });
            }
            else
            {
                ((TextBox)ctrl).Text = value?.ToString();
            }
        }

        private void ValueControl_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            var txt = (TextBox)sender;
            WriteValue(txt, string.IsNullOrWhiteSpace(txt.Text) ? null : txt.Text.Trim());
        }

        private void Picklist_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var cmb = (ComboBox)sender;
            if (cmb.IsKeyboardFocusWithin)
                WriteValue(cmb, cmb.SelectedValue);
        }

        /// <summary>
        /// Custom attributes live in the typed value lists keyed by the reading's ReadingID, except
        /// on the core readings that hold them as properties (as in the value popups).
        /// </summary>
        private bool IsTypedValue(object reading, AttributeInfo attr) =>
            attr.IsCustom == 1 && !WSVM.CoreReadingsWithCustomAttributes.Contains(attr.AttributeEntityName);

        private static long? ReadingID(object reading) => (long?)reading.GetValueForProperty("ReadingID");

        private static IList TypedList(ReadingInfo readings, AttributeInfo attr)
        {
            var values = readings.CustomReadings;
            switch ((attr.AttributeDataType ?? string.Empty).ToLower())
            {
                case "decimal": return values.DecimalReadings;
                case "int": case "integer": return values.IntegerReadings;
                case "bit": return values.BitReadings;
                case "datetime": return values.DateReadings;
                case "text": return values.TextReadings;
                default: return values.StringReadings;
            }
        }

        private object TypedEntry(AttributeInfo attr, long? readingID) =>
            TypedList(WSVM.ObjReadings, attr).Cast<object>().FirstOrDefault(x => Equals(x.GetValueForProperty("ReadingID"), readingID) && Equals(x.GetValueForProperty("AttributeID"), attr.AttributeID));

        private object ReadValue(object reading, AttributeInfo attr)
        {
            if (!IsTypedValue(reading, attr))
                return reading.GetValueForProperty(attr.AttributeName);
            return TypedEntry(attr, ReadingID(reading))?.GetValueForProperty("Value");
        }

        /// <summary>Writes a value the user entered into the row's reading and marks the reading as entered by hand.</summary>
        private void WriteValue(FrameworkElement ctrl, object value)
        {
            var attr = (AttributeInfo)ctrl.DataContext;
            var reading = RowReading(ctrl);
            if (Equals(ReadValue(reading, attr)?.ToString(), value?.ToString()))
                return;
            // The rules a bound cell runs (required, range, custom formula), given the cell's context; a failing one keeps the value out.
            var proxy = new BindingProxy { WSVM = WSVM, Attribute = attr, Reading = reading, ReadingType = WSVM.SelectedReadingType, InputEle = ctrl, ObjReading = WSVM.ObjReadings, SelectedRoute = WSVM.SelectedRoute, SelectedStopObject = WSVM.SelectedStopObject };
            var failed = new ValidationRule[] { new RequiredValidationRule { Proxy = proxy }, new DataValidationRule { Proxy = proxy }, new FormulaValidationRule { Proxy = proxy } }
                .Select(rule => rule.Validate(value, CultureInfo.CurrentCulture)).FirstOrDefault(result => !result.IsValid);
            if (failed != null)
            {
                ctrl.ValidationMarkInvalid(failed.ErrorContent?.ToString());
                return;
            }
            ctrl.ValidationClear();
            if (IsTypedValue(reading, attr))
            {
                var readingID = ReadingID(reading);
                var entry = TypedEntry(attr, readingID);
                if (entry == null)
                {
                    var list = TypedList(WSVM.ObjReadings, attr);
                    entry = Activator.CreateInstance(list.GetType().GetGenericArguments()[0]);
                    entry.SetValueFromObject("ReadingID", readingID);
                    entry.SetValueFromObject("AttributeID", attr.AttributeID);
                    list.Add(entry);
                    // A change of reading type rebuilds the grid from the object's loaded readings.
                    TypedList(WSVM.LoadedReadings, attr).Add(entry);
                }
                entry.SetValueFromObject("Value", value);
                entry.SetValueFromObject("ColorCode", (long)ColorCodes.ManuallyChanged);
            }
            else
            {
                reading.SetValueFromObject(attr.AttributeName, value);
                var colorCodes = reading.GetValueForProperty("ColorCodeDict") as Dictionary<string, byte>;
                if (colorCodes != null)
                    colorCodes[attr.AttributeName] = (byte)ColorCodes.ManuallyChanged;
            }
            MarkEntered(ctrl, reading, attr);
        }

        /// <summary>
        /// The grid's gauge popup hands a saved value back through InchValue (it marks and recomputes
        /// only in the ticket popup); the value it wrote is then taken up as a typed one.
        /// </summary>
        private void GaugePopup_Loaded(object sender, RoutedEventArgs e)
        {
            var inchValue = DependencyPropertyDescriptor.FromProperty(AttachedProperties.InchValueProperty, typeof(GaugeValuePopup));
            inchValue.RemoveValueChanged(sender, GaugeValue_Saved);
            inchValue.AddValueChanged(sender, GaugeValue_Saved);
        }

        private void GaugeValue_Saved(object sender, EventArgs e)
        {
            var popup = (FrameworkElement)((FrameworkElement)sender).Parent;
            MarkEntered(popup, popup.DataContext, AttachedProperties.GetAttributeInfo(popup));
        }

        /// <summary>The value of each open time popup's cell when it was shown (the popups stay open side by side).</summary>
        private readonly Dictionary<object, object> shownTimes = new Dictionary<object, object>();

        /// <summary>
        /// The grid's time popup writes a valid time when it is hidden or saved (it marks and recomputes
        /// only in the ticket popup; its own handler runs first): a value changed while shown is taken up as entered.
        /// </summary>
        private void TimeContent_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var popup = VisualTreeHelpers.FindAncestor_Popup<Popup>((DependencyObject)sender);
            var attr = AttachedProperties.GetAttributeInfo(popup);
            var value = ReadValue(popup.DataContext, attr);
            if ((bool)e.NewValue)
                shownTimes[sender] = value;
            else if (shownTimes.Remove(sender, out var shown) && !Equals(shown, value))
                MarkEntered(popup, popup.DataContext, attr);
        }

        /// <summary>Marks the row's reading as entered by hand and recomputes the attributes calculated from the entered one.</summary>
        private void MarkEntered(FrameworkElement ctrl, object reading, AttributeInfo attr)
        {
            reading.SetValueFromObject("DataInputMethodID", WSVM.obtaroData.DataInpMethods.First(a => a.MetaDataName.Equals("manual", StringComparison.CurrentCultureIgnoreCase)).MetaDataID);
            reading.SetValueFromObject("ModifiedBy", WSVM.LoggedInUserID);
            reading.SetValueFromObject("ModifiedOn", DateTime.Now);
            reading.SetValueFromObject("AuthorityLevelID", WSVM.UserAuthLevelID);
            reading.SetValueFromObject("IsCompleted", 1L);
            reading.SetValueFromObject("ShouldSync", 1L);
            // The attributes calculated from this one are recomputed by the formula engine and shown in the row, as the value popups of the row do.
            FormulaCalculationHelper.UpdateCalculatedFormulas(reading, attr, VisualTreeHelpers.FindAncestor<ItemsControl>(ctrl), WSVM.obtaroData, WSVM.ObjReadings,
                WSVM.SelectedReadingType.IsCustom == 1, WSVM.obtaroData.AllAttrs.Where(x => x.EntityViewID == attr.EntityViewID && x.IsSelected == 1).ToList(), WSVM.SelectedStopObject);
        }
    }
}
