/*
 * Shows a modal ticket-type picker and returns the user's choice as a string, or an empty string
 * when the dialog is not confirmed. PromptSync resets the shared static value and creates a new
 * window, kept in a static field. It then sets up either the multiple-day view (a calendar with
 * blacked-out past dates and a type combo) or the single-day view (a list of custom reading types
 * or default radio buttons), and shows the window modally. The click handlers write into the
 * static ticketType and reach controls through inst, so PromptSync must create the window before
 * any handler runs.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using AutoMapper.Internal;
using TordeLio.OBTARO.DataEntities;
using TordeLio.OBTAROModule.Workspace.ViewModels;

namespace TordeLio.OBTAROModule.Workspace.Views
{
    public partial class TicketTypeView : Window
    {
        #region Private Properties

        /// <summary>
        ///     Defines instance and dependant values
        /// </summary>
        public static string ticketType = string.Empty;

        /// <summary>
        /// Window created by the latest PromptSync call; the handlers use it instead of this.
        /// </summary>
        private static TicketTypeView inst;
        private readonly bool isTicketTransferAllowed;

        #endregion Private Properties

        #region Public Constructor

        public TicketTypeView()
        {
            InitializeComponent();
            // TryParse leaves the flag false when the setting is missing or is not a boolean.
            bool.TryParse(ConfigurationManager.AppSettings["TransferTktBetweenTanks"],
                out isTicketTransferAllowed);
        }

        /// <summary>
        ///     Radio Buton Click Event
        /// </summary>
        private void WaterTypeBtn_Checked(object sender, RoutedEventArgs e)
        {
            // Each radio handler overwrites the shared value, so the last button checked decides
            // the result.
            ticketType = "Water";
        }

        /// <summary>
        ///     Radio Buton Click Event
        /// </summary>
        private void OilTypeBtn_Checked(object sender, RoutedEventArgs e)
        {
            ticketType = "Oil";
        }

        /// <summary>
        ///     Radio Buton Click Event
        /// </summary>
        private void WaterTransferTypeBtn_Checked(object sender, RoutedEventArgs e)
        {
            ticketType = "WaterTransfer";
        }

        /// <summary>
        ///     Radio Buton Click Event
        /// </summary>
        private void OilTransferTypeBtn_Checked(object sender, RoutedEventArgs e)
        {
            ticketType = "OilTransfer";
        }

        /// <summary>
        ///     Ok Button Click Event
        /// </summary>
        private void ButtonYes_Click(object sender, RoutedEventArgs e)
        {
            // In multiple-day mode the result is "date;type", with spaces stripped from the combo
            // text ("Oil Run" becomes "OilRun"). A null date adds nothing before the semicolon. In
            // single-day mode the value set by a radio or list click is kept; with no click it
            // stays empty even though the dialog is confirmed.
            if (inst.multipleDayView.Visibility == Visibility.Visible)
            {
                ticketType = inst.CalenderPicker.SelectedDate + ";"
                             + inst.TicketTypeSelectorCombo.Text.ToString().Replace(" ", "");
            }

            // Setting DialogResult closes the window and ends the ShowDialog call in PromptSync.
            inst.DialogResult = true;
        }

        #endregion Public Constructor

        #region Public Methods

        /// <summary>
        ///     Prompt to show the ticket type selector
        /// </summary>
        public static string PromptSync(double parentLeft, double parentTop, List<string> optionsToShow,
            WorkspaceViewViewModel wsvvm, DateTime selDate, bool isMultipleDayTicketEnabled,
            string ticketTypeDecider = "",
            ReadingType readingType = null)
        {
            // Clearing first stops a previous call's choice from being returned again.
            ticketType = string.Empty;
            inst = new TicketTypeView();
            if (isMultipleDayTicketEnabled)
            {
                inst.multipleDayView.Visibility = Visibility.Visible;

                // For MultipleDayTicket entry, the calender picker should support past multiple dates
                var minDate = DateTime.Now.Date;
                // A reading-type editing window applies only when its key is non-blank and
                // EditableDays is positive; otherwise the route's display count sets the range.
                if (readingType != null
                    && !string.IsNullOrWhiteSpace(readingType.EditableFromDateAttributeKey.ToNullSafeString())
                    && readingType.EditableDays != null && readingType.EditableDays > 0)
                {
                    // Example: latest reading display date 10 Mar and EditableDays 3 give 7 Mar.
                    // The route's LatestReadingDisplayDate must have a value, or .Value throws.
                    var historyStartDate =
                        wsvvm.SelectedRoute.LatestReadingDisplayDate.Value.Date.AddDays(
                            -readingType.EditableDays.Value).Date;

                    if (readingType.EditableFromDateAttributeKey.ToString()
                            .Equals("ReadingDate") ||
                        readingType.EditableFromDateAttributeKey.ToString()
                            .Equals("TicketDate"))
                    {
                        minDate = historyStartDate;

                        inst.CalenderPicker.SelectedDate = minDate;
                        inst.CalenderPicker.DisplayDate = minDate;
                        // The blackout ends the day before minDate, so minDate itself stays
                        // selectable and is preselected.
                        inst.CalenderPicker.BlackoutDates.Add(new CalendarDateRange(
                            new DateTime(2000, 1, 1),
                            minDate.AddDays(-1)));
                    }
                    else
                    {
                        // Any other key falls back to the route's ReadingDisplayCount, which must
                        // have a value.
                        var maxHistoryLoad =
                            (int) wsvvm.SelectedRoute.ReadingDisplayCount.Value;
                        var latestReadingDisplayDate =
                            wsvvm.SelectedRoute.LatestReadingDisplayDate.Value;
                        var reqHistoryStartDate =
                            latestReadingDisplayDate.AddDays(-maxHistoryLoad).Date;
                        minDate = reqHistoryStartDate;
                        inst.CalenderPicker.SelectedDate = selDate;
                        inst.CalenderPicker.DisplayDate = selDate;
                        // Here the blackout includes minDate itself. Example: latest date 10 Mar
                        // and count 5 black out up to 5 Mar, so 6 Mar is the first selectable day.
                        inst.CalenderPicker.BlackoutDates.Add(
                            new CalendarDateRange(new DateTime(2000, 1, 1),
                                minDate));
                    }
                }
                else
                {
                    // Same range as the fallback branch above, used when the reading type gives no
                    // editing window.
                    var maxHistoryLoad =
                        (int) wsvvm.SelectedRoute.ReadingDisplayCount.Value;
                    var latestReadingDisplayDate =
                        wsvvm.SelectedRoute.LatestReadingDisplayDate.Value;
                    var reqHistoryStartDate =
                        latestReadingDisplayDate.AddDays(-maxHistoryLoad).Date;
                    minDate = reqHistoryStartDate;
                    inst.CalenderPicker.SelectedDate = selDate;
                    inst.CalenderPicker.DisplayDate = selDate;
                    inst.CalenderPicker.BlackoutDates.Add(
                        new CalendarDateRange(new DateTime(2000, 1, 1), minDate));
                }

                // With the combo hidden its text is empty, so ButtonYes_Click returns just the
                // date followed by ";".
                if (wsvvm.EnableRunTicketsAsButtonAttr)
                {
                    inst.TicketTypeSel.Visibility = Visibility.Hidden;
                }
                else
                {
                    foreach (var s in optionsToShow)
                    {
                        inst.TicketTypeSelectorCombo.Items.Add(s);
                    }
                    // Water is tested before oil, so a decider containing both texts locks the
                    // combo to water. IndexOf gives -1, leaving no selection, when the text is not
                    // among the options.
                    if (ticketTypeDecider != "" && ticketTypeDecider.Contains(Properties.Resources.WSDP_WaterTktTxt))
                    {
                        inst.TicketTypeSelectorCombo.SelectedIndex =
                            optionsToShow.IndexOf(Properties.Resources.WSDP_WaterTktTxt);
                        inst.TicketTypeSelectorCombo.IsEnabled = false;
                    }
                    else if (ticketTypeDecider != "" && ticketTypeDecider.Contains(Properties.Resources.WSDP_OilTktTxt))
                    {
                        inst.TicketTypeSelectorCombo.SelectedIndex =
                            optionsToShow.IndexOf(Properties.Resources.WSDP_OilTktTxt);
                        inst.TicketTypeSelectorCombo.IsEnabled = false;
                    }
                    else
                    {
                        inst.TicketTypeSelectorCombo.IsEnabled = true;
                        inst.TicketTypeSelectorCombo.SelectedIndex = 0;
                    }
                }
            }
            else
            {
                inst.singleDayView.Visibility = Visibility.Visible;

                if (wsvvm.IsWhitingCustomChangesEnabled)
                {
                    inst.TicketTypeList.Visibility = Visibility.Visible;
                    inst.DefaultTicketTypeList.Visibility = Visibility.Collapsed;
                    var selStopObject = wsvvm.SelectedStopObject;
                    // Only active, non-custom tankrunticket reading types qualify, with the name
                    // matched case-insensitively. Both ViewObjectSubTypeID and ObjectSubTypeID
                    // must equal the selected stop's subtype.
                    var readingTypes =
                        wsvvm.obtaroData.ReadingTypes.Where(
                            x =>
                                x.IsActive.Value == 1 && x.IsCustom.Value == 0 &&
                                x.EntityRealName.ToLower().Equals(@"tankrunticket") &&
                                x.ViewObjectSubTypeID.Value ==
                                selStopObject.ObjectSubTypeID.Value &&
                                x.ObjectSubTypeID.Value == selStopObject.ObjectSubTypeID.Value)
                            .Distinct()
                            .ToList();

                    // Each item's radio button reports its ReadingType through
                    // TicketTypeSelector_Click.
                    inst.TicketTypeList.ItemsSource = readingTypes;
                }
                else
                {
                    inst.TicketTypeList.Visibility = Visibility.Collapsed;
                    inst.DefaultTicketTypeList.Visibility = Visibility.Visible;
                    // Each default button is shown when its caption (the text AddTicket_Click
                    // passes) is in optionsToShow; the button still returns its key ("Oil",
                    // "Water", "OilTransfer" or "WaterTransfer").
                    inst.OilTypeBtn.Visibility = optionsToShow.Contains(Properties.Resources.WSDP_OilTktTxt)
                        ? Visibility.Visible
                        : Visibility.Collapsed;
                    inst.WaterTypeBtn.Visibility = optionsToShow.Contains(Properties.Resources.WSDP_WaterTktTxt)
                        ? Visibility.Visible
                        : Visibility.Collapsed;
                    inst.OilTransferTypeBtn.Visibility = optionsToShow.Contains(Properties.Resources.WSDP_OilTransferTktTxt)
                        ? Visibility.Visible
                        : Visibility.Collapsed;
                    inst.WaterTransferTypeBtn.Visibility = optionsToShow.Contains(Properties.Resources.WSDP_WaterTransferTktTxt)
                        ? Visibility.Visible
                        : Visibility.Collapsed;
                    inst.singleDayView.Visibility = Visibility.Visible;
                }
            }
            // Launch pop-up
            inst.Topmost = true;
            inst.Top = parentTop;
            inst.Left = parentLeft;
            // Blocks until a handler sets DialogResult or the window is closed some other way.
            inst.ShowDialog();

            // Cancel, or closing the window without a result, gives false or null, and both return
            // an empty string.
            switch (inst.DialogResult)
            {
                case true:
                    return ticketType;
                case false:
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        ///     Allows the window to get draggable
        /// </summary>
        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove needs the left button held down, hence the button check.
            if (e.ChangedButton == MouseButton.Left) DragMove();
        }

        /// <summary>
        ///     Cancel a Ticket Type modal
        /// </summary>
        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            // A false result makes PromptSync return an empty string whatever was clicked.
            inst.DialogResult = false;
        }

        /// <summary>
        ///     Releases the mouse capture once a date is selected.
        /// </summary>
        private void CalenderPicker_SelectedDatesChanged(object sender, SelectionChangedEventArgs e)
        {
            // Without this the calendar keeps the mouse capture taken while picking a date, and
            // the first click on another control is swallowed.
            Mouse.Capture(null);
        }

        /// <summary>
        /// Captures the selected Ticket Type
        /// </summary>
        private void TicketTypeSelector_Click(object sender, RoutedEventArgs e)
        {
            // In the custom list the result is the reading type's EntityViewID as text (42 becomes
            // "42"), not a keyword such as "Oil". The sender's DataContext must be a ReadingType
            // with an EntityViewID.
            ticketType = (((RadioButton) sender).DataContext as ReadingType).EntityViewID.Value.ToString();
        }

        #endregion Public Methods
    }
}
