using System.Collections.Generic;
using System.Text;
using System.Windows;
using TordeLio.OBTARO.Common.Utils;
using TordeLio.OBTARO.Infrastructure;
using TordeLio.OBTAROModule.MyRoutes.Properties;

namespace TordeLio.OBTAROModule.MyRoutes.Views
{
    /// <summary>
    /// The sync prompt: shows what a sync would send (records, images, dynamic route events,
    /// routes whose stop sequence changed) and the records not ready to sync, then asks whether
    /// to proceed. With nothing to sync it only shows the counts; OK goes on, so the sync completes
    /// (and a sync started for the app update goes on to the update).
    /// </summary>
    public static class SyncDetails
    {
        /// <param name="syncVM">The counts gathered by the sync: RecordsToBeSynced, ImagesToBeSynced,
        /// DREventsCount, RoutesWithSeqChange, InvalidRecordsCount and InvalidRecords.</param>
        public static bool PromptSync(dynamic syncVM, bool nothingToSync)
        {
            StringBuilder details = new StringBuilder();
            details.AppendLine(Resources.SynDet_RecToSyncLbl + ": " + syncVM.RecordsToBeSynced);
            details.AppendLine(Resources.SynDet_ImgToSyncLbl + ": " + syncVM.ImagesToBeSynced);
            details.AppendLine(Resources.SynDet_DREventsCountLbl + ": " + syncVM.DREventsCount);
            details.AppendLine(Resources.SynDet_RtWithSeqChangedLbl + ": " + syncVM.RoutesWithSeqChange);
            details.AppendLine(Resources.SynDet_RecNotReadyForSyncLbl + ": " + syncVM.InvalidRecordsCount);
            foreach (UnsyncedRecordDetails rec in (List<UnsyncedRecordDetails>)syncVM.InvalidRecords)
            {
                details.AppendLine(string.Format("  {0}: {1}, {2}: {3}, {4}, {5}: {6}, {7}: {8} {9}",
                    Resources.SynDet_RouteNameHdr, rec.RouteName, Resources.SynDet_StopNameHdr, rec.StopName, rec.StopObjectName,
                    Resources.SynDet_RdngDateLbl, rec.ReadingDate, Resources.SynDet_RdngtypeLbl, rec.ObjectType, rec.Details));
            }

            if (nothingToSync)
            {
                return CustomMessageBoxView.Show(details.ToString(), Resources.SynDet_SyncDetailsHdr, MessageBoxButton.OK, Resources.OKBtn, -1, Resources.Cancel_Btn);
            }

            details.AppendLine();
            details.Append(Resources.SynDet_PreceedWithSyncLbl);
            return CustomMessageBoxView.Show(details.ToString(), Resources.SynDet_SyncDetailsHdr, MessageBoxButton.YesNo, Resources.Yes_Btn, -1, Resources.No_Btn);
        }
    }
}
