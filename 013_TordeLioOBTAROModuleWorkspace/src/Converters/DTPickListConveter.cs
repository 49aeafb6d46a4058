/*
 * Supplies the downtime-reason picklists for the view model's selected reading type. Convert
 * builds a key from the selected type's EntityID and EntityViewID and looks it up in
 * ReadingTypeToPicklists. For the parameter Reason it returns the entries whose MetaDataName
 * contains downtimereason, ignoring case. Every other outcome, exceptions included, yields null,
 * and ConvertBack is not implemented.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows.Data;

namespace TordeLio.OBTAROModule.Workspace.Converters
{
    public class DTPickListConveter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                if (value != null)
                {
                    // The bound value must be the WorkspaceViewViewModel itself; any other type
                    // throws here and is caught.
                    var workspaceViewViewModel = (ViewModels.WorkspaceViewViewModel)value;
                    var key = new Tuple<long, long>((long)workspaceViewViewModel.SelectedReadingType.EntityID, (long)workspaceViewViewModel.SelectedReadingType.EntityViewID);
                    if (workspaceViewViewModel.ReadingTypeToPicklists.ContainsKey(key))
                    {
                        var pickLists = workspaceViewViewModel.ReadingTypeToPicklists[key];

                        /* UI could query for multiple picklists of same name (Eg. DowntimeReason), convert accordingly */
                        if (pickLists != null && parameter.ToString().Equals("Reason"))
                        {
                            return pickLists.Where(m => m.MetaDataName.ToLower().Contains("downtimereason"));
                        }
                    }
                }

                return null;
            }
            catch (Exception)
            {
                // Ignore any exceptions
                return null;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
