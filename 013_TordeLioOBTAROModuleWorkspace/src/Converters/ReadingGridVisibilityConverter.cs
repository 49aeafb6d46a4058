/*
 * Computes visibility of reading-grid parts from the WorkspaceViewViewModel at values[0] and, for
 * as-required types, a date at values[2]. The selected type's minimum recurrence is matched
 * against PickListData.ReadingRecurrence entries. The parameter picks a rule for
 * infrequent-reading, bulk-edit or stop-total parts; otherwise an as-required grid is hidden for
 * dates not in AsReqdGridDates. "StopTotalBtnCheck" returns a bool instead of a Visibility, and
 * any exception is logged and gives Visible.
 */
namespace TordeLio.OBTAROModule.Workspace.Converters
{
    using TordeLio.OBTARO.Common.Utils;
    using TordeLio.OBTAROModule.Workspace.ViewModels;
    using System;
    using System.Configuration;
    using System.Globalization;
    using System.Linq;
    using System.Windows;
    using System.Windows.Data;

    internal class ReadingGridVisibilityConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter,
                              CultureInfo culture)
        {
            try
            {
                var wsvvm = (WorkspaceViewViewModel)values[0];

                Visibility _retVisibility = Visibility.Visible;
                // With no selected reading type, everything is shown.
                if (wsvvm.SelectedReadingType == null)
                    return _retVisibility;

                // First throws if no recurrence entry has the selected MetaDataID, and the catch
                // then returns Visible; the entry's VALUE, not its ID, is compared with the
                // as-required entry further down.
                var AsreqdRecurrence = PickListData.ReadingRecurrence.First(x => x.MetaDataID == wsvvm.SelectedReadingType.MinReadingRecurrence).VALUE.Value;
               
                //Infrequent readings
                var infrReadingid = PickListData.ReadingRecurrence.FirstOrDefault(
                        x => x.Code.ToLower().Contains("as required - infrequent"));
                var infrReadingidval = (infrReadingid != null)?infrReadingid.MetaDataID.Value:(long?) null;

                // Multi-reading display needs both the reading type flag and the
                // "MultiReadingsEnabled" app setting; a missing setting converts to false.
                var isInfrReadingMultiDisplayEnabled = System.Convert.ToBoolean(wsvvm.SelectedReadingType.AllowMultipleReadingDisplay.Value) 
                    ? System.Convert.ToBoolean(ConfigurationManager.AppSettings["MultiReadingsEnabled"]) : false;

                //Read out the value for infrequentBulkEdit here, so ONLY when it changes Xaml re-evaluates
                var _bulkEdit = wsvvm.IsInfequentReadingBulkEditEnabled;
                
                var _isInfr = wsvvm.IsInfequentReadingEnabled;

                // "InfrequentReading" hides the part when no infrequent recurrence exists or the
                // selected type uses another recurrence; otherwise the date check decides.
                if (parameter != null && parameter.ToString().Equals("InfrequentReading"))
                {
                    if (infrReadingidval == null || wsvvm.SelectedReadingType.MinReadingRecurrence != infrReadingidval)
                        return Visibility.Hidden;
                }
                else if (parameter != null && parameter.ToString() == "InfrequentReadingBulkEdit" && !_bulkEdit)
                {
                    // Collapsed takes no layout space; when bulk edit is on, this branch is
                    // skipped and the date check decides.
                    return Visibility.Collapsed;
                }
                else if (parameter != null && parameter.ToString() == "StopTotalVisibility")
                {
                    // For "StopTotalVisibility", a missing infrequent entry or an infrequent type
                    // shows the part at once; other types fall through to the date check.
                    if (infrReadingidval == null) return Visibility.Visible;
                    else if (wsvvm.SelectedReadingType.MinReadingRecurrence == infrReadingidval) return Visibility.Visible;
                }
                else if (parameter != null && parameter.ToString() == "StopTotalBtnCheck")
                {
                    // "StopTotalBtnCheck" gives true when no infrequent entry exists and false for
                    // an infrequent type; otherwise the date check's result is returned as a bool
                    // below.
                    if (infrReadingidval == null) return true;
                    else if (wsvvm.SelectedReadingType.MinReadingRecurrence == infrReadingidval) return false;
                }

                var currrecurrence = AsreqdRecurrence;
                // Applies only when the type's recurrence value equals the VALUE of the entry
                // whose code is "asrequired" once lowercased with spaces removed, and a date is
                // bound; First throws if no such entry exists.
                if (currrecurrence == PickListData.ReadingRecurrence.First(
                        x => x.Code.ToLower().Replace(" ", "") == "asrequired").VALUE && values[2] != DependencyProperty.UnsetValue)
                {
                    // Only the date part is compared, so a timestamp with any time of day matches
                    // a grid date on the same day.
                    var currdate = (System.DateTime)values[2];

                    if (!wsvvm.AsReqdGridDates.Contains(currdate.Date))
                    {
                        _retVisibility = Visibility.Hidden;
                    }
                }

                if (parameter != null && parameter.ToString() == "StopTotalBtnCheck")
                    return _retVisibility == Visibility.Visible;

                return _retVisibility;
            }
            catch (Exception ex)
            {
                // Errors are logged at Information level, and the grid stays visible.
                Logger.Log(ex.ToString(), System.Diagnostics.EventLogEntryType.Information);
                return Visibility.Visible;
            }
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException("");
        }
    }
}
