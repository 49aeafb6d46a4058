/*
 * Runs a mass carry-forward on a background worker: for every queued stop object and each of its
 * eligible reading types, values are copied from one reading to the next later reading inside the
 * editable window. Setup reads two app settings and resolves the scada and carry-forward input
 * method IDs and the authority level. It then loads wells, the object-to-reading-type mapping, all
 * readings for the queued objects and all reading types, each in one call. The loop copies each
 * object's rows into a fresh ReadingInfo for its lookups, while machineName gathers the lists that
 * hold the changed rows. A single SaveStopObjectReadings call after the loop stores them, then
 * cached readings are cleared and the grids reload, with progress text and a progress value that
 * ends at 100 updated along the way.
 */
using System;
using System.Linq;
using TordeLio.OBTARO.Common.Utils;
using TordeLio.OBTARO.DataEntities;
using TordeLio.OBTARO.Model;
using static TordeLio.OBTARO.Common.Utils.Enumerations;
using System.ComponentModel;
using System.Threading;
using System.Globalization;
using System.Diagnostics;
using System.Collections.Generic;
using TordeLio.OBTARO.Infrastructure;
using TordeLio.OBTARO.Model.ModelExt;
using TordeLio.OBTARO.BL.Impls;
using TordeLio.OBTARO.BL.Interfaces;
using System.Configuration;
using TordeLio.OBTARO.Common;
using TordeLio.OBTARO.RestAPI.CommonUtils;
using TordeLio.OBTAROModule.Workspace.Properties;

namespace TordeLio.OBTAROModule.Workspace.ViewModels
{
    public partial class WorkspaceViewViewModel : ViewModelBase, IWorkspaceViewViewModel
    {
        #region Methods

        /// <summary>
        /// when user has confirmed the run.
        /// Runs the carry forward for all stopobject
        /// queued for carry forward.
        /// </summary>
        private void MassCarryForwardBGWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            // Runs on a background worker thread, so the user's culture is set first; otherwise
            // the resource strings below would load in the thread's default culture.
            Logger.Log("Mass CF started", EventLogEntryType.Information);
            // CultureInfo throws for a culture name it does not know, and nothing in this method
            // catches that, so the run would stop before any loader state is set.
            Thread.CurrentThread.CurrentUICulture = new CultureInfo(_userCultureInfo);
            // The loader and mass-run flags are raised here, and IsBusy is raised further down;
            // this method never lowers any of them, not even after the final refresh.
            ShowLoaderScreen = true;
            IsMassCFInProgress = true;
            // Headline text for the whole run. ProgressContent carries the changing step text and
            // is blanked here so no text from an earlier run shows.
            LoadingContent = Resources.WSVM_CFInPregressTxt;
            ProgressContent = "";
            // Size of the editable window in days. A missing or non-numeric setting makes
            // int.Parse throw before any object is processed.
            var NoOfReadingDays = int.Parse(ConfigurationManager.AppSettings["NoOfEditableReadingDays"]);
            // When false, a source reading whose input method is scada is never copied forward.
            var EnableCFForScadaReading = Convert.ToBoolean(ConfigurationManager.AppSettings["CFScadaReading"]);
            // Read once, so every window check in the loop uses the same anchor date for every
            // object and reading type.
            var startDate = RdngsStartDate;
            // Used only for the single GetAllWells call whose result feeds the reading-type
            // mapping.
            IWell_WellBL wellBL = new WellObjectBL();
            // One instance serves every CarryForward call in the loop.
            var formulaBL = new FormulaEngineIntegrationObjectBL();
            var attrInfoBL = new AttributeInfoBL();
            // Used once, to load the full reading-type list that is passed to each CarryForward
            // call.
            IReadingTypeManagementBL readingTypeBL = new ReadingTypeBL();

            // prepare the objectids to carryforward
            var scadaMethodID = obtaroData.DataInpMethods.FirstOrDefault(x => x.MetaDataName.Equals("scada", StringComparison.OrdinalIgnoreCase)).MetaDataID;
            // Each of these lookups matches the name ignoring case and takes the first entry with
            // that name.
            var manualMethodID = obtaroData.DataInpMethods.FirstOrDefault(x => x.MetaDataName.Equals("manual", StringComparison.OrdinalIgnoreCase)).MetaDataID;
            // If no input method carries one of these names, FirstOrDefault yields null and
            // reading MetaDataID throws, which ends the run before any object is touched.
            var carryForwardMethodID = obtaroData.DataInpMethods.FirstOrDefault(x => x.MetaDataName.Equals("carryforward", StringComparison.OrdinalIgnoreCase)).MetaDataID;
            // The user's own authority level is used unless a "masscarryforward" level is defined,
            // which then takes its place for every write in this run.
            long authorityID = UserAuthLevelID;
            // ToLower makes this match ignore case, and the first level with that name wins.
            var massCFAuthorityLevel = obtaroData.AuthorityLevels.FirstOrDefault(x => x.MetaDataName.ToLower().Equals("masscarryforward"));
            // MetaDataID.Value throws when that level has no ID, which also ends the run before
            // any object is processed.
            if (massCFAuthorityLevel != null)
                authorityID = massCFAuthorityLevel.MetaDataID.Value;


            // Set only after the settings and lookups above, so a failure there leaves IsBusy
            // unchanged.
            IsBusy = true;
            // The wells list is used only as input to the reading-type mapping on the next steps.
            var wells = wellBL.GetAllWells().Result;

            // Step text changes before each bulk load so the loader names the step in progress.
            ProgressContent = Resources.WSVM_CheckingRdngTypeTxt;
            // Maps each (StopObjectID, StopObjectTypeID) pair to its reading types. The lookup
            // inside the loop indexes it directly, so every queued object must have an entry.
            var dictionary = StopObjectUtils.GetObjectsToReadingTypeMapping(CarryForwardStopObjects.ToList(), obtaroData, wells);

            ProgressContent = Resources.WSVM_CheckingAllAttrTxt;
            // Fixed checkpoints: 10 after the mapping, 20 after the readings load, then the loop
            // fills 20 to 80 and the save step starts at 80.
            ProgressValue = 10;

            // Shortcut to the full attribute list; it is filtered per reading type just before
            // each copy.
            var allAts = obtaroData.AllAttrs;

            ProgressContent = Resources.WSVM_CheckingAllRdngTxt;
            // Loads readings once for all queued objects and all their reading types; the
            // per-object work below only filters this in-memory set.
            var r = StopObjectUtils.GetAllReadingsForObjects(CarryForwardStopObjects.ToList(), dictionary.SelectMany(x => x.Value).ToList());

            ProgressContent = Resources.WSVM_CheckingAllRdngTypeTxt;
            ProgressValue = 20;

            // Loaded once; the same list is handed to every CarryForward call for every object.
            var readingTypes = readingTypeBL.GetAllReadingTypes().Result.ToList();

            // iterate each stopobject for the route and adjust the dates for the route

            var machineName = new ReadingInfo();

            // Count enumerates CarryForwardStopObjects; the total serves only to size the progress
            // steps.
            var totalObjects = CarryForwardStopObjects.Count();

            // Number of objects started so far; it is raised at the top of each iteration, so it
            // includes the current object.
            int currValue = 0;
            // The loop spreads progress from 20 to about 80 in steps taken every 10th object.
            // Example: 200 objects gives interval 20 and gapValue 3; steps at objects 10, 20, ...,
            // 200 make 20 steps of 3, so 20 + 60 = 80.
            int interval = totalObjects / 10;
            // With fewer than 10 objects, interval is 0. The division is skipped and progress is
            // set straight to 60.
            decimal gapValue = interval == 0 ? decimal.Zero : (60m / interval);
            // Kept as a decimal so fractional steps add up, while ProgressValue gets the truncated
            // whole number. Example: 250 objects give interval 25 and gapValue 2.4, so the first
            // three steps show 22, 24 and 27, and the 25th step reaches 80.
            decimal decValue = ProgressValue;

            // Objects are processed one after another on this worker thread; r and machineName are
            // shared across all of them.
            foreach (var stopObj in CarryForwardStopObjects)
            {
                var route = GetRouteForObject(stopObj);

                // This lookup sits outside the per-type try, so a missing key or a null ID ends
                // the whole run instead of skipping one object.
                var rdngTypes = dictionary[new Tuple<long, long>(stopObj.StopObjectID.Value, stopObj.StopObjectTypeID.Value)];
                // Ticket, well-test and downtime entity types are excluded, so only the remaining
                // reading types are carried forward.
                rdngTypes = rdngTypes.Where(a => !a.EntityRealName.Equals("WellTestReading", StringComparison.CurrentCultureIgnoreCase) && !a.EntityRealName.Equals("TankrunTicket", StringComparison.CurrentCultureIgnoreCase) && !a.EntityRealName.Equals("DowntimeEvent", StringComparison.CurrentCultureIgnoreCase) && !a.EntityRealName.Equals("WaterTicket", StringComparison.CurrentCultureIgnoreCase) && !a.EntityRealName.Equals("MeterLactTicket", StringComparison.CurrentCultureIgnoreCase)).ToList();
                // Also outside the try: a null StopObjectName makes ToString throw and stops the
                // run.
                this.ProgressContent = Resources.WSVM_CarryFrwdInProgressTxt + stopObj.StopObjectName.ToString();

                // Counted before the check, so the first step happens on the 10th object, not the
                // first.
                currValue++;
                // With fewer than 10 objects this branch runs for each one, so progress stays at
                // 60 until the save step sets 80.
                if (gapValue == decimal.Zero)
                {
                    ProgressValue = 60;
                }
                else if ((currValue % 10) == 0)
                {
                    // Example: 15 objects give interval 1 and gapValue 60, so the 10th object
                    // moves progress from 20 straight to 80 and the last five add nothing.
                    decValue = gapValue + decValue;
                    // The int cast drops the fraction only from the shown value; decValue keeps it
                    // for the next step.
                    ProgressValue = (int)decValue;
                }

                // Set for each object before its reading types run, alongside CurrentCFReadingType
                // for the type being walked.
                this.CurrentCFStopObject = stopObj;

                // Each remaining reading type is walked separately, inside its own try.
                foreach (var rdngType in rdngTypes)
                {
                    try
                    {
                        // Holds only this object's readings for this reading type. The lookups
                        // below search it instead of the whole set in r.
                        var rData = new ReadingInfo();
                        // Set before the enum parse, so it already names the type whose parse or
                        // walk fails.
                        CurrentCFReadingType = rdngType;
                        // True only on the first pass of the do-loop. That pass copies the
                        // object's readings into rData and sets the starting date; later passes
                        // only walk forward.
                        var proceed = true;
                        // Stays at MinValue only when the object has no reading of this type
                        // outside ShouldSync -1.
                        var forDate = DateTime.MinValue;
                        // nextReading is the reading at forDate, which is the copy source.
                        // prevReading is the next later reading in the window, which is the copy
                        // target.
                        object nextReading = null, prevReading = null;

                        // Decides between the typed switch and the generic custom-reading path,
                        // and holds for every pass of the walk.
                        var isCustomReading = false;
                        // Throws for an entity name with no matching enum member. Custom types are
                        // parsed here too; the throw is caught below and only that reading type is
                        // skipped.
                        var rdngObjectType = EnumUtils.ParseEnum<ReadingObjectType>(rdngType.EntityRealName, true);
                        // A null IsCustom, or any value other than 1, leaves the type on the
                        // standard path.
                        if (rdngType.IsCustom.HasValue)
                            if (rdngType.IsCustom.Value == 1)
                                isCustomReading = true;

                        // The walk ends when either the source or the target cannot be found. Each
                        // pass moves forDate to the target's date, so values pass along the chain
                        // of later readings one step at a time.
                        var resumeNextReading = false;
                        // Example of one pass: the latest reading not marked -1 is at 06:00 on the
                        // 5th and a -1 reading lies on the 6th inside the window; if the source is
                        // not scada or scada copying is on, the 5th is copied into the 6th and
                        // forDate moves to the 6th.
                        do
                        {
                            // rdngObjectType is parsed once before the loop, so the same case runs
                            // on every pass.
                            if (!isCustomReading)
                            {
                                switch (rdngObjectType)
                                {
                                    // Well readings have a nullable ReadingDate, hence the .Value
                                    // calls the tank and meter cases lack; a null date throws and
                                    // is caught for this reading type only.
                                    case ReadingObjectType.WellTestReading: case ReadingObjectType.Well:
                                        // Collection and the start-date search run only while
                                        // proceed is true, which the write step clears once a pair
                                        // is found.
                                        if (proceed)
                                        {
                                            // Assigns the whole shared list from r, not only this
                                            // well's readings. Changes made to readings during
                                            // carry-forward are therefore saved through this list.
                                            machineName.WellLists.Wells = r.WellLists.Wells;

                                            // Deferred query over the shared list: the foreach and
                                            // the start-date search each run it again.
                                            var wellSwReadings = r.WellLists.Wells.Where(x => x.WellID == stopObj.StopObjectID);
                                            // rData is new for this reading type, so it holds just
                                            // these rows when the lookups run.
                                            foreach (WellReading wellRdg in wellSwReadings) rData.WellLists.Wells.Add(wellRdg);

                                            // The starting point is the latest reading not marked
                                            // ShouldSync -1. If none exists, forDate stays
                                            // DateTime.MinValue, and the exact-date lookup for the
                                            // source finds nothing, which ends the walk.
                                            var wellSwMaxDate = wellSwReadings.Where(x => x.ShouldSync != -1).OrderByDescending(x => DateUtils.GetRdngDateWithTimePortion(x.ReadingDate.Value, x.ReadingTime)).FirstOrDefault();
                                            // Readings marked ShouldSync -1 are excluded only as
                                            // the starting source; they can still be picked as
                                            // targets on later passes.
                                            if (wellSwMaxDate != null)
                                            {
                                                forDate = DateUtils.GetRdngDateWithTimePortion(wellSwMaxDate.ReadingDate.Value, wellSwMaxDate.ReadingTime);
                                            }
                                        }

                                        // The source must match forDate exactly, including the
                                        // time part.
                                        nextReading = rData.WellLists.Wells.Where(w => w.WellID.Value.Equals(stopObj.StopObjectID.Value) && DateUtils.GetRdngDateWithTimePortion(w.ReadingDate.Value, w.ReadingTime).Equals(forDate)).FirstOrDefault();
                                        // Sorting descending and then taking the last item gives
                                        // the earliest reading after forDate. The window starts
                                        // NoOfReadingDays - 1 days before startDate. Example:
                                        // startDate on the 10th with 7 days gives the 4th onward.
                                        prevReading = rData.WellLists.Wells.Where(w => (w.WellID.Value.Equals(stopObj.StopObjectID)) 
                                        && (DateUtils.GetRdngDateWithTimePortion(w.ReadingDate.Value, w.ReadingTime).CompareTo(forDate) > 0)
                                        && (w.ReadingDate.Value.Date >= startDate.AddDays(-NoOfReadingDays + 1).Date))
                                        .OrderByDescending(x => DateUtils.GetRdngDateWithTimePortion(x.ReadingDate.Value, x.ReadingTime)).LastOrDefault();

                                        if (nextReading == null || prevReading == null)
                                        {
                                            // This break leaves only the switch; the do-loop then
                                            // ends because resumeNextReading is true.
                                            resumeNextReading = true; break;
                                        }
                                        else
                                        {
                                            // The target becomes the source for the next pass.
                                            forDate = DateUtils.GetRdngDateWithTimePortion(((WellReading)prevReading).ReadingDate.Value, ((WellReading)prevReading).ReadingTime);
                                        }
                                        // Leaves the switch with forDate already moved; the write
                                        // step after the switch uses the pair found on this pass.
                                        break;
                                    // Rows come from DualPhaseOilWaterTankReadings, keyed by
                                    // TankID, and ReadingDate is not nullable here.
                                    case ReadingObjectType.DualPhaseTank:
                                        if (proceed)
                                        {
                                            // The tank, meter and equipment cases below repeat the
                                            // well case; only the list and the ID property differ.
                                            machineName.TankLists.DualPhaseOilWaterTankReadings = r.TankLists.DualPhaseOilWaterTankReadings;

                                            var tankSwReadings = r.TankLists.DualPhaseOilWaterTankReadings.Where(x => x.TankID == stopObj.StopObjectID);
                                            foreach (DualPhaseOilWaterTankReading tankRdg in tankSwReadings) rData.TankLists.DualPhaseOilWaterTankReadings.Add(tankRdg);

                                            var tankSwMaxDate = tankSwReadings.Where(x => x.ShouldSync != -1).OrderByDescending(x => DateUtils.GetRdngDateWithTimePortion(x.ReadingDate, x.ReadingTime)).FirstOrDefault();
                                            if (tankSwMaxDate != null)
                                            {
                                                forDate = DateUtils.GetRdngDateWithTimePortion(tankSwMaxDate.ReadingDate, tankSwMaxDate.ReadingTime);
                                            }
                                        }

                                        nextReading = rData.TankLists.DualPhaseOilWaterTankReadings.Where(w => w.TankID.Equals(stopObj.StopObjectID.Value) && DateUtils.GetRdngDateWithTimePortion(w.ReadingDate, w.ReadingTime).Equals(forDate)).FirstOrDefault();
                                        // Targets are not filtered on ShouldSync here; whether a
                                        // found target is written is decided after the switch.
                                        prevReading = rData.TankLists.DualPhaseOilWaterTankReadings.Where(w => (w.TankID.Equals(stopObj.StopObjectID)) 
                                        && (DateUtils.GetRdngDateWithTimePortion(w.ReadingDate, w.ReadingTime).CompareTo(forDate) > 0)
                                        && (w.ReadingDate.Date >= startDate.AddDays(-NoOfReadingDays + 1).Date))
                                        .OrderByDescending(x => DateUtils.GetRdngDateWithTimePortion(x.ReadingDate, x.ReadingTime)).LastOrDefault();

                                        if (nextReading == null || prevReading == null)
                                        {
                                            resumeNextReading = true; break;
                                        }
                                        else
                                        {
                                            forDate = DateUtils.GetRdngDateWithTimePortion(((DualPhaseOilWaterTankReading)prevReading).ReadingDate, ((DualPhaseOilWaterTankReading)prevReading).ReadingTime);
                                        }
                                        break;
                                    // Same steps over SinglePhaseOilTankReadings, keyed by TankID.
                                    case ReadingObjectType.SinglePhaseOilTank:
                                        if (proceed)
                                        {
                                            // Assigned on the first pass for every object, but
                                            // always the same shared list from r, so the repeat
                                            // changes nothing.
                                            machineName.TankLists.SinglePhaseOilTankReadings = r.TankLists.SinglePhaseOilTankReadings;

                                            var tankSwReadings = r.TankLists.SinglePhaseOilTankReadings.Where(x => x.TankID == stopObj.StopObjectID);
                                            foreach (SinglePhaseOilTankReading tankRdg in tankSwReadings) rData.TankLists.SinglePhaseOilTankReadings.Add(tankRdg);

                                            var tankSwMaxDate = tankSwReadings.Where(x => x.ShouldSync != -1).OrderByDescending(x => DateUtils.GetRdngDateWithTimePortion(x.ReadingDate, x.ReadingTime)).FirstOrDefault();
                                            if (tankSwMaxDate != null)
                                            {
                                                forDate = DateUtils.GetRdngDateWithTimePortion(tankSwMaxDate.ReadingDate, tankSwMaxDate.ReadingTime);
                                            }
                                        }

                                        nextReading = rData.TankLists.SinglePhaseOilTankReadings.Where(w => w.TankID.Equals(stopObj.StopObjectID) && DateUtils.GetRdngDateWithTimePortion(w.ReadingDate, w.ReadingTime).Equals(forDate)).FirstOrDefault();
                                        prevReading = rData.TankLists.SinglePhaseOilTankReadings.Where(w => (w.TankID.Equals(stopObj.StopObjectID))
                                        && (DateUtils.GetRdngDateWithTimePortion(w.ReadingDate, w.ReadingTime).CompareTo(forDate) > 0)
                                        && (w.ReadingDate.Date >= startDate.AddDays(-NoOfReadingDays + 1).Date))
                                        .OrderByDescending(x => DateUtils.GetRdngDateWithTimePortion(x.ReadingDate, x.ReadingTime)).LastOrDefault();

                                        if (nextReading == null || prevReading == null)
                                        {
                                            resumeNextReading = true; break;
                                        }
                                        else
                                        {
                                            forDate = DateUtils.GetRdngDateWithTimePortion(((SinglePhaseOilTankReading)prevReading).ReadingDate, ((SinglePhaseOilTankReading)prevReading).ReadingTime);
                                        }
                                        break;
                                    // Same steps over SinglePhaseWaterTankReadings, keyed by
                                    // TankID.
                                    case ReadingObjectType.SinglePhaseWaterTank:
                                        if (proceed)
                                        {
                                            machineName.TankLists.SinglePhaseWaterTankReadings = r.TankLists.SinglePhaseWaterTankReadings;

                                            var tankSwReadings = r.TankLists.SinglePhaseWaterTankReadings.Where(x => x.TankID == stopObj.StopObjectID);
                                            foreach (SinglePhaseWaterTankReading tankRdg in tankSwReadings) rData.TankLists.SinglePhaseWaterTankReadings.Add(tankRdg);

                                            var tankSwMaxDate = tankSwReadings.Where(x => x.ShouldSync != -1).OrderByDescending(x => DateUtils.GetRdngDateWithTimePortion(x.ReadingDate, x.ReadingTime)).FirstOrDefault();
                                            if (tankSwMaxDate != null)
                                            {
                                                forDate = DateUtils.GetRdngDateWithTimePortion(tankSwMaxDate.ReadingDate, tankSwMaxDate.ReadingTime);
                                            }
                                        }

                                        nextReading = rData.TankLists.SinglePhaseWaterTankReadings.Where(w => w.TankID.Equals(stopObj.StopObjectID) && DateUtils.GetRdngDateWithTimePortion(w.ReadingDate, w.ReadingTime).Equals(forDate)).FirstOrDefault();
                                        prevReading = rData.TankLists.SinglePhaseWaterTankReadings.Where(w => (w.TankID.Equals(stopObj.StopObjectID)) 
                                        && (DateUtils.GetRdngDateWithTimePortion(w.ReadingDate, w.ReadingTime).CompareTo(forDate) > 0)
                                        && (w.ReadingDate.Date >= startDate.AddDays(-NoOfReadingDays + 1).Date))
                                        .OrderByDescending(x => DateUtils.GetRdngDateWithTimePortion(x.ReadingDate, x.ReadingTime)).LastOrDefault();

                                        if (nextReading == null || prevReading == null)
                                        {
                                            resumeNextReading = true; break;
                                        }
                                        else
                                        {
                                            forDate = DateUtils.GetRdngDateWithTimePortion(((SinglePhaseWaterTankReading)prevReading).ReadingDate, ((SinglePhaseWaterTankReading)prevReading).ReadingTime);
                                        }
                                        break;
                                    // Both enum spellings land here; rows come from LACTMeters,
                                    // keyed by MeterID.
                                    case ReadingObjectType.LactMeter: case ReadingObjectType.LACTMeter:
                                        if (proceed)
                                        {
                                            machineName.MeterLists.LACTMeters = r.MeterLists.LACTMeters;

                                            var lactMeterReadings = r.MeterLists.LACTMeters.Where(x => x.MeterID == stopObj.StopObjectID);
                                            foreach (LactMeterReading lactMeterRdg in lactMeterReadings) rData.MeterLists.LACTMeters.Add(lactMeterRdg);

                                            var lactMaxDate = lactMeterReadings.Where(x => x.ShouldSync != -1).OrderByDescending(x => DateUtils.GetRdngDateWithTimePortion(x.ReadingDate, x.ReadingTime)).FirstOrDefault();
                                            if (lactMaxDate != null)
                                            {
                                                forDate = DateUtils.GetRdngDateWithTimePortion(lactMaxDate.ReadingDate, lactMaxDate.ReadingTime);
                                            }
                                        }

                                        nextReading = rData.MeterLists.LACTMeters.Where(w => w.MeterID.Equals(stopObj.StopObjectID) && DateUtils.GetRdngDateWithTimePortion(w.ReadingDate, w.ReadingTime).Equals(forDate)).FirstOrDefault();
                                        prevReading = rData.MeterLists.LACTMeters.Where(w => (w.MeterID.Equals(stopObj.StopObjectID)) 
                                        && (DateUtils.GetRdngDateWithTimePortion(w.ReadingDate, w.ReadingTime).CompareTo(forDate) > 0)
                                        && (w.ReadingDate.Date >= startDate.AddDays(-NoOfReadingDays + 1).Date))
                                        .OrderByDescending(x => DateUtils.GetRdngDateWithTimePortion(x.ReadingDate, x.ReadingTime)).LastOrDefault();

                                        if (nextReading == null || prevReading == null)
                                        {
                                            resumeNextReading = true; break;
                                        }
                                        else
                                        {
                                            forDate = DateUtils.GetRdngDateWithTimePortion(((LactMeterReading)prevReading).ReadingDate, ((LactMeterReading)prevReading).ReadingTime);
                                        }
                                        break;
                                    // Odometer rows come from OdoMeterReadings, keyed by MeterID.
                                    case ReadingObjectType.OdometerMeter:
                                        if (proceed)
                                        {
                                            machineName.MeterLists.OdoMeterReadings = r.MeterLists.OdoMeterReadings;

                                            var odoReadings = r.MeterLists.OdoMeterReadings.Where(x => x.MeterID == stopObj.StopObjectID);
                                            foreach (OdoMeterReading odoRdg in odoReadings) rData.MeterLists.OdoMeterReadings.Add(odoRdg);


                                            var odoReadingMaxDate = odoReadings.Where(x => x.ShouldSync != -1).OrderByDescending(x => DateUtils.GetRdngDateWithTimePortion(x.ReadingDate, x.ReadingTime)).FirstOrDefault();
                                            if (odoReadingMaxDate != null)
                                            {
                                                forDate = DateUtils.GetRdngDateWithTimePortion(odoReadingMaxDate.ReadingDate, odoReadingMaxDate.ReadingTime);
                                            }
                                        }

                                        nextReading = rData.MeterLists.OdoMeterReadings.Where(w => w.MeterID.Equals(stopObj.StopObjectID) && DateUtils.GetRdngDateWithTimePortion(w.ReadingDate, w.ReadingTime).Equals(forDate)).FirstOrDefault();
                                        prevReading = rData.MeterLists.OdoMeterReadings.Where(w => (w.MeterID.Equals(stopObj.StopObjectID))
                                        && (DateUtils.GetRdngDateWithTimePortion(w.ReadingDate, w.ReadingTime).CompareTo(forDate) > 0)
                                        && (w.ReadingDate.Date >= startDate.AddDays(-NoOfReadingDays + 1).Date))
                                        .OrderByDescending(x => DateUtils.GetRdngDateWithTimePortion(x.ReadingDate, x.ReadingTime)).LastOrDefault();

                                        if (nextReading == null || prevReading == null)
                                        {
                                            resumeNextReading = true; break;
                                        }
                                        else
                                        {
                                            forDate = DateUtils.GetRdngDateWithTimePortion(((OdoMeterReading)prevReading).ReadingDate, ((OdoMeterReading)prevReading).ReadingTime);
                                        }
                                        break;
                                    // Both enum spellings share this case; rows come from
                                    // DigitalMeterOilWaterReadings, keyed by DigitalMeterID.
                                    case ReadingObjectType.DigitalMeterOilWater: case ReadingObjectType.OilWaterDigitalMeter:
                                        if (proceed)
                                        {
                                            machineName.MeterLists.DigitalMeterOilWaterReadings = r.MeterLists.DigitalMeterOilWaterReadings;

                                            var digiOilWaterReadings = r.MeterLists.DigitalMeterOilWaterReadings.Where(x => x.DigitalMeterID == stopObj.StopObjectID);
                                            foreach (DigitalMeterOilWaterReading digiOilwaterRdg in digiOilWaterReadings) rData.MeterLists.DigitalMeterOilWaterReadings.Add(digiOilwaterRdg);

                                            var digiOilWaterMaxDate = digiOilWaterReadings.Where(x => x.ShouldSync != -1).OrderByDescending(x => DateUtils.GetRdngDateWithTimePortion(x.ReadingDate, x.ReadingTime)).FirstOrDefault();
                                            if (digiOilWaterMaxDate != null)
                                            {
                                                forDate = DateUtils.GetRdngDateWithTimePortion(digiOilWaterMaxDate.ReadingDate, digiOilWaterMaxDate.ReadingTime);
                                            }
                                        }

                                        nextReading = rData.MeterLists.DigitalMeterOilWaterReadings.Where(w => w.DigitalMeterID.Equals(stopObj.StopObjectID) && DateUtils.GetRdngDateWithTimePortion(w.ReadingDate, w.ReadingTime).Equals(forDate)).FirstOrDefault();
                                        prevReading = rData.MeterLists.DigitalMeterOilWaterReadings.Where(w => (w.DigitalMeterID.Equals(stopObj.StopObjectID)) 
                                        && (DateUtils.GetRdngDateWithTimePortion(w.ReadingDate, w.ReadingTime).CompareTo(forDate) > 0)
                                        && (w.ReadingDate.Date >= startDate.AddDays(-NoOfReadingDays + 1).Date))
                                        .OrderByDescending(x => DateUtils.GetRdngDateWithTimePortion(x.ReadingDate, x.ReadingTime)).LastOrDefault();

                                        if (nextReading == null || prevReading == null)
                                        {
                                            resumeNextReading = true; break;
                                        }
                                        else
                                        {
                                            forDate = DateUtils.GetRdngDateWithTimePortion(((DigitalMeterOilWaterReading)prevReading).ReadingDate, ((DigitalMeterOilWaterReading)prevReading).ReadingTime);
                                        }
                                        break;
                                    // Both spellings share this case; rows come from
                                    // DigitalMeterGasReadings, keyed by DigitalMeterID.
                                    case ReadingObjectType.DigitalMeterGas: case ReadingObjectType.GasDigitalMeter:
                                        if (proceed)
                                        {
                                            machineName.MeterLists.DigitalMeterGasReadings = r.MeterLists.DigitalMeterGasReadings;

                                            var digitalGasReadings = r.MeterLists.DigitalMeterGasReadings.Where(x => x.DigitalMeterID == stopObj.StopObjectID);
                                            foreach (DigitalMeterGasReading digitalGasRdg in digitalGasReadings) rData.MeterLists.DigitalMeterGasReadings.Add(digitalGasRdg);

                                            var digitalGasMaxDate = digitalGasReadings.Where(x => x.ShouldSync != -1).OrderByDescending(x => DateUtils.GetRdngDateWithTimePortion(x.ReadingDate, x.ReadingTime)).FirstOrDefault();
                                            if (digitalGasMaxDate != null)
                                            {
                                                forDate = DateUtils.GetRdngDateWithTimePortion(digitalGasMaxDate.ReadingDate, digitalGasMaxDate.ReadingTime);
                                            }
                                        }

                                        nextReading = rData.MeterLists.DigitalMeterGasReadings.Where(w => w.DigitalMeterID.Equals(stopObj.StopObjectID) && DateUtils.GetRdngDateWithTimePortion(w.ReadingDate, w.ReadingTime).Equals(forDate)).FirstOrDefault();
                                        prevReading = rData.MeterLists.DigitalMeterGasReadings.Where(w => (w.DigitalMeterID.Equals(stopObj.StopObjectID))
                                         && (DateUtils.GetRdngDateWithTimePortion(w.ReadingDate, w.ReadingTime).CompareTo(forDate) > 0)
                                         && (w.ReadingDate.Date >= startDate.AddDays(-NoOfReadingDays + 1).Date))
                                        .OrderByDescending(x => DateUtils.GetRdngDateWithTimePortion(x.ReadingDate, x.ReadingTime)).LastOrDefault();

                                        if (nextReading == null || prevReading == null)
                                        {
                                            resumeNextReading = true; break;
                                        }
                                        else
                                        {
                                            forDate = DateUtils.GetRdngDateWithTimePortion(((DigitalMeterGasReading)prevReading).ReadingDate, ((DigitalMeterGasReading)prevReading).ReadingTime);
                                        }
                                        break;
                                    // Equipment rows come from EquipmentReadings, keyed by
                                    // EquipmentID.
                                    case ReadingObjectType.Equipment:
                                        if (proceed)
                                        {
                                            machineName.EquipmentLists.EquipmentReadings = r.EquipmentLists.EquipmentReadings;

                                            var equipmentReadings = r.EquipmentLists.EquipmentReadings.Where(x => x.EquipmentID == stopObj.StopObjectID);
                                            foreach (EquipmentReading equipmentSwRdg in equipmentReadings) rData.EquipmentLists.EquipmentReadings.Add(equipmentSwRdg);

                                            var equipmentMaxDate = equipmentReadings.Where(x => x.ShouldSync != -1).OrderByDescending(x => DateUtils.GetRdngDateWithTimePortion(x.ReadingDate, x.ReadingTime)).FirstOrDefault();
                                            if (equipmentMaxDate != null)
                                            {
                                                forDate = DateUtils.GetRdngDateWithTimePortion(equipmentMaxDate.ReadingDate, equipmentMaxDate.ReadingTime);
                                            }
                                        }

                                        nextReading = rData.EquipmentLists.EquipmentReadings.Where(w => w.EquipmentID.Equals(stopObj.StopObjectID) && DateUtils.GetRdngDateWithTimePortion(w.ReadingDate, w.ReadingTime).Equals(forDate)).FirstOrDefault();
                                        prevReading = rData.EquipmentLists.EquipmentReadings.Where(w => (w.EquipmentID.Equals(stopObj.StopObjectID)) 
                                        && (DateUtils.GetRdngDateWithTimePortion(w.ReadingDate, w.ReadingTime).CompareTo(forDate) > 0)
                                        && (w.ReadingDate.Date >= startDate.AddDays(-NoOfReadingDays + 1).Date))
                                        .OrderByDescending(x => DateUtils.GetRdngDateWithTimePortion(x.ReadingDate, x.ReadingTime)).LastOrDefault();

                                        if (nextReading == null || prevReading == null)
                                        {
                                            resumeNextReading = true; break;
                                        }
                                        else
                                        {
                                            forDate = DateUtils.GetRdngDateWithTimePortion(((EquipmentReading)prevReading).ReadingDate, ((EquipmentReading)prevReading).ReadingTime);
                                        }
                                        break;
                                    default:
                                        break;

                                }

                            }
                            else
                            {
                                // Custom readings are matched on object, object type and reading
                                // entity. Their typed value rows are linked through ReadingID.
                                if (proceed)
                                {
                                    CustomObjectBL CustomObjectBLL = new CustomObjectBL();
                                    CustomBitObjectBL CustomBitObjectBLL = new CustomBitObjectBL();
                                    CustomDateObjectBL CustomDateObjectBLL = new CustomDateObjectBL();
                                    CustomDecimalObjectBL CustomDecimalObjectBLL = new CustomDecimalObjectBL();
                                    CustomIntegerObjectBL CustomIntegerObjectBLL = new CustomIntegerObjectBL();
                                    CustomStringObjectBL CustomStringObjectBLL = new CustomStringObjectBL();

                                    // Unlike the typed cases, custom rows are also matched on
                                    // object type and reading entity, since this one list holds
                                    // rows of many objects and custom types.
                                    var tmpcustomReadings = r.CustomReadings.CustomReadings.Where(x => x.StopObjectID == stopObj.StopObjectID && x.ObjectTypeID == stopObj.StopObjectTypeID && x.ReadingEntityID == rdngType.EntityID);
                                    // AddRange runs the deferred filter, and the start-date search
                                    // below runs it again.
                                    rData.CustomReadings.CustomReadings.AddRange(tmpcustomReadings);

                                    var cstMaxDate = tmpcustomReadings.Where(x => x.ShouldSync != -1).OrderByDescending(x => DateUtils.GetRdngDateWithTimePortion(x.ReadingDate, x.ReadingTime)).FirstOrDefault();
                                    if (cstMaxDate != null)
                                    {
                                        // As in the typed cases, only this first pass sets the
                                        // start date; later passes move forDate from the found
                                        // target.
                                        forDate = DateUtils.GetRdngDateWithTimePortion(cstMaxDate.ReadingDate, cstMaxDate.ReadingTime);
                                    }
                                    // Value rows are collected only for the header readings
                                    // selected here. This keeps rData's typed lists in step with
                                    // its CustomReadings list.
                                    var readingsIDs = new HashSet<long?>(tmpcustomReadings.Select(x => x.ReadingID));

                                    // Each typed value list keeps only rows whose ReadingID is in
                                    // readingsIDs; a header with a null ReadingID puts null in the
                                    // set, which then matches value rows whose ReadingID is also
                                    // null.
                                    var bitReadings = r.CustomReadings.BitReadings.Where(x => readingsIDs.Contains(x.ReadingID));
                                    if (bitReadings.Count() > 0) { rData.CustomReadings.BitReadings.AddRange(bitReadings); }
                                    var dateReadings = r.CustomReadings.DateReadings.Where(x => readingsIDs.Contains(x.ReadingID));
                                    if (dateReadings.Count() > 0) { rData.CustomReadings.DateReadings.AddRange(dateReadings); }
                                    var decimalReadings = r.CustomReadings.DecimalReadings.Where(x => readingsIDs.Contains(x.ReadingID));
                                    if (decimalReadings.Count() > 0) { rData.CustomReadings.DecimalReadings.AddRange(decimalReadings); }
                                    var integerReadings = r.CustomReadings.IntegerReadings.Where(x => readingsIDs.Contains(x.ReadingID));
                                    if (integerReadings.Count() > 0) { rData.CustomReadings.IntegerReadings.AddRange(integerReadings); }
                                    var stringReadings = r.CustomReadings.StringReadings.Where(x => readingsIDs.Contains(x.ReadingID));
                                    if (stringReadings.Count() > 0) { rData.CustomReadings.StringReadings.AddRange(stringReadings); }
                                }

                                nextReading = rData.CustomReadings.CustomReadings.Where(w => w.ReadingEntityID.Equals(rdngType.EntityID) && DateUtils.GetRdngDateWithTimePortion(w.ReadingDate, w.ReadingTime).Equals(forDate) && w.StopObjectID.Equals(stopObj.StopObjectID.Value) && w.ObjectTypeID.Equals(stopObj.StopObjectTypeID.Value)).FirstOrDefault();

                                // Target search for custom rows uses the same editable window and
                                // earliest-later ordering as the typed cases.
                                prevReading = rData.CustomReadings.CustomReadings.Where(w => (w.StopObjectID.Equals(stopObj.StopObjectID))
                                 && (w.ReadingEntityID.Equals(rdngType.EntityID))
                                 && (DateUtils.GetRdngDateWithTimePortion(w.ReadingDate, w.ReadingTime).CompareTo(forDate) > 0)
                                 && (w.ReadingDate.Date >= startDate.AddDays(-NoOfReadingDays + 1).Date)
                                 && (w.StopObjectID.Equals(stopObj.StopObjectID.Value) && w.ObjectTypeID.Equals(stopObj.StopObjectTypeID.Value)))
                                .OrderByDescending(x => DateUtils.GetRdngDateWithTimePortion(x.ReadingDate, x.ReadingTime)).LastOrDefault();

                                // No break here: this path is outside the switch, so setting
                                // resumeNextReading is enough to end the loop after the write
                                // check.
                                if (nextReading == null || prevReading == null)
                                {
                                    resumeNextReading = true;
                                }
                                else
                                {
                                    // The found target's date and time become the source date for
                                    // the next pass.
                                    forDate = DateUtils.GetRdngDateWithTimePortion(((CustomReading)prevReading).ReadingDate, ((CustomReading)prevReading).ReadingTime);
                                }
                            }

                            // Reached on every pass. With either reading missing, nothing is
                            // written and the loop ends.
                            if (nextReading != null && prevReading != null)
                            {
                                // Read through reflection because the reading's type is known only
                                // through the reading-type switch above.
                                var ndate = (DateTime)ObjReflectionHelper.GetValueForProperty(prevReading, "ReadingDate");

                                // Read from prevReading, so this is the target's ShouldSync. A
                                // null value is not -1, so such a target is written only when its
                                // input method is carry-forward.
                                var nextReadingSync = (long?)ObjReflectionHelper.GetValueForProperty(prevReading, "ShouldSync");
                                // The source's ShouldSync; a null here is not -1, so the source
                                // counts as copyable.
                                var nextReadingShouldSync = (long?)ObjReflectionHelper.GetValueForProperty(nextReading, "ShouldSync");
                                // The source's input method, tested against scadaMethodID before
                                // the copy.
                                var nextReadingDataInputMethodID = (long?)ObjReflectionHelper.GetValueForProperty(nextReading, "DataInputMethodID");
                                // This value is taken from prevReading, so it is the target's
                                // input method.
                                var prevReadingDataInputMethodID = (long?)ObjReflectionHelper.GetValueForProperty(prevReading, "DataInputMethodID");

                                var effectiveLatestReadingDisplayDate = route.LatestReadingDisplayDate.Value;
                                effectiveLatestReadingDisplayDate = effectiveLatestReadingDisplayDate.Date;

                                // After the first pass, later passes skip the collection step and
                                // only walk forward.
                                proceed = false;
                                // Inside a do-while, continue jumps to the loop condition. forDate
                                // has already moved, so this skips the current target and keeps
                                // walking. A target not marked -1 is left alone unless the checked
                                // input method is carry-forward.
                                if ((nextReadingSync != -1) && (prevReadingDataInputMethodID != carryForwardMethodID)) { continue; }
                                // A source marked ShouldSync -1 is not copied, but the walk still
                                // advances past it.
                                if (nextReadingShouldSync != -1)
                                {
                                    // Convert.ToBoolean yields false for a missing CFScadaReading
                                    // setting, so scada sources are then skipped; the walk still
                                    // advances because forDate has already moved.
                                    if (!EnableCFForScadaReading && (nextReadingDataInputMethodID == scadaMethodID)) { continue; }
                                    // Only the attributes selected for this reading type and view
                                    // are passed to the copy.
                                    var attrs = allAts.Where(x => x.ReadingTypeID == rdngType.EntityID && x.EntityViewID == rdngType.EntityViewID && x.IsSelected == 1).ToList();
                                    // Writes the carried-forward values into the target reading
                                    // under authorityID.
                                    formulaBL.CarryForward(nextReading, prevReading, rdngType, obtaroData, rData, false, true, true, true, authorityID, false, null, false, attrs, readingTypes, null, false, stopObj, false);
                                    // update color code dictionary after  carryforward. find the reading object that was subject to carryforward and set the colorcodeblobstring
                                    if (!isCustomReading) { ObjReflectionHelper.SetValueFromObject(prevReading, "ColorCodeBlob", RouteUtils.GetColorCodeBlobString(ObjReflectionHelper.GetValueForProperty(prevReading, "ColorCodeDict"))); }
                                }

                            }
                        }
                        while (resumeNextReading == false);


                        // Custom readings live in rData's own lists, so they are appended here.
                        // Standard types already share r's lists through machineName.
                        if (isCustomReading)
                        {
                            // Reached only when the walk ends without an exception; a failing
                            // custom type skips this step, so its rows never reach machineName.
                            machineName.CustomReadings.CustomReadings.AddRange(rData.CustomReadings.CustomReadings);
                            machineName.CustomReadings.BitReadings.AddRange(rData.CustomReadings.BitReadings);
                            machineName.CustomReadings.DateReadings.AddRange(rData.CustomReadings.DateReadings);
                            machineName.CustomReadings.DecimalReadings.AddRange(rData.CustomReadings.DecimalReadings);
                            machineName.CustomReadings.IntegerReadings.AddRange(rData.CustomReadings.IntegerReadings);
                            machineName.CustomReadings.StringReadings.AddRange(rData.CustomReadings.StringReadings);
                        }
                        // Only a log line, written once for each reading type that finished
                        // without an exception.
                        Logger.Log("Saving stop object readings for stopobjectid " + stopObj.StopObjectID.Value);
                    }
                    catch (Exception ex)
                    {
                        // A failure affects only this reading type of this object; the run
                        // continues with the next one.
                        Logger.Log(string.Format("Exception during carryforward. Object ID - {0}, ObjectSubTypeID - {1}, EntityViewID - {2}", stopObj.StopObjectID, stopObj.StopObjectTypeID, rdngType.EntityViewID), EventLogEntryType.Error, ex);
                    }

                }

            }

            LoadingContent = Resources.WSVM_CFInPregressTxt;
            ProgressContent = Resources.WSVM_SavingCFDataTxt;
            // The save step always starts at 80, whatever value the loop reached; with fewer than
            // 10 objects it jumps there from 60.
            ProgressValue = 80;
            // All objects are saved in one call after the loop; nothing is saved per object.
            SaveStopObjectReadings(machineName, true);
            ProgressContent = Resources.WSVM_CFCompletedTxt;
            // Set once the save call has returned.
            ProgressValue = 100;
            Logger.Log("Mass CF completed", EventLogEntryType.Information);
            // Cached readings are cleared before the reload, so the grids show the saved values.
            ClearObjReadings();
            // Runs on this worker thread after the cache is emptied, like all the property updates
            // above.
            OnSelectedCriteriaChanged();
            // Set before RefreshGrids, so that call already sees the flag as true.
            _ShouldRunFromValidationRule = true;
            RefreshGrids(false);
        }
        #endregion
    }
}
