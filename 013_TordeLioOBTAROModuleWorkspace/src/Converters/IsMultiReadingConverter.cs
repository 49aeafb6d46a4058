/*
 * Multi-binding converter that decides whether an indicator for a reading date is visible.
 * values[0] must be the WorkspaceDataPanel whose DataContext is the WorkspaceViewViewModel, and
 * values[1] is the date. From the view model it takes the selected stop object, the reading type
 * and the loaded readings. Reading types with the infrequent as-required recurrence always show.
 * As-required types show on dates listed in AsReqdGridDates. Any type shows when more than one
 * reading of the selected object falls on that day.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using TordeLio.OBTARO.Common.Utils;
using TordeLio.OBTARO.DataEntities;
using TordeLio.OBTARO.Model.ModelExt;
using StopObject = TordeLio.OBTARO.DataEntities.StopObject;
using TordeLio.OBTAROModule.Workspace.ViewModels;
using TordeLio.OBTAROModule.Workspace.Views;

namespace TordeLio.OBTAROModule.Workspace.Converters
{
    public class IsMultiReadingConverter : IMultiValueConverter
    {
        #region IMultiValueConverter Members

        public Object Convert(Object[] values, Type targetType, Object parameter,
                              CultureInfo culture)
        {
            // This is the default result. It stays Collapsed unless one of the checks below raises
            // it to Visible.
            Visibility showInfo = Visibility.Collapsed;
            try
            {
                // The panel itself is bound, not only its view model, because the count step below
                // also checks whether the panel's data grid has rows. A value of the wrong type
                // throws here, and the outer catch returns Collapsed.
                WorkspaceDataPanel wsREadingsSecLayout = (WorkspaceDataPanel)values[0];
                WorkspaceViewViewModel wsvm = (WorkspaceViewViewModel)wsREadingsSecLayout.DataContext;
                StopObject stpObj= wsvm.SelectedStopObject;
                ReadingType rdngType = wsvm.SelectedReadingType;
                ReadingInfo currReadings = wsvm.ObjReadings;

                String entityType;
                Int32 cnt = 0;
                Object asreqd = null;
                // Finds the recurrence pick-list entry whose code, in lower case, contains the
                // infrequent as-required text. Its MetaDataID is compared with the reading type's
                // minimum recurrence on the next step.
                var asreqdRec = PickListData.ReadingRecurrence.FirstOrDefault(x=>x.Code.ToLower().Contains("as required - infrequent"));
                if (asreqdRec !=null)
                {
                    asreqd = asreqdRec.MetaDataID.Value;
                }
                // A reading type whose minimum recurrence is that infrequent entry is shown at
                // once, without the date or count checks.
                if(wsvm.SelectedReadingType.MinReadingRecurrence.Value==(long)asreqd)
                return Visibility.Visible;

                // Today's date is the fallback if values[1] cannot be used. The time part is
                // dropped in both cases, so every later comparison matches whole calendar days.
                DateTime currDate = DateTime.Now.Date;
                try
                {
                    currDate = (DateTime)values[1];
                    currDate = currDate.Date;
                }
                catch (Exception)
                {
                    // An unusable date makes the indicator visible. The as-required check below
                    // can still collapse it, and the count check can only keep it visible.
                    showInfo = Visibility.Visible;
                }

                     // Resolves the minimum recurrence to its VALUE and compares it with the VALUE
                     // of the entry coded as-required, ignoring case and spaces. For example, "As
                     // Required" matches, but "As required - infrequent" does not. First throws
                     // when no entry matches, which the outer catch turns into Collapsed.
                     long val = PickListData.ReadingRecurrence.First(x=>x.MetaDataID==wsvm.SelectedReadingType.MinReadingRecurrence).VALUE.Value;
                     long? asreqdVal = PickListData.ReadingRecurrence.First(x => x.Code.ToLower().Replace(" ", "").Equals("asrequired")).VALUE;
                    if (val == asreqdVal)
                    {
                        // For as-required types, visibility here follows whether the selected day
                        // appears in the view model's AsReqdGridDates.
                        if (wsvm.AsReqdGridDates.Contains(currDate))
                        {
                            showInfo = Visibility.Visible;
                        }
                        else
                        {
                            showInfo = Visibility.Collapsed;
                        }
                    }


                    // Counting is skipped when the grid has no rows, which leaves cnt at zero.
                    if (wsREadingsSecLayout.WSDataGrid.Items.Count > 0)
                    {
                        entityType = rdngType.EntityRealName;
                        // Custom reading types are counted from CustomReadings by stop object ID,
                        // object type, reading entity and day, not by entity name.
                        if (rdngType.IsCustom.Value == 1)
                        {
                            cnt = currReadings.CustomReadings.CustomReadings.Where(
                                    x => (x.StopObjectID == stpObj.StopObjectID.Value)
                                    && (x.ObjectTypeID == stpObj.StopObjectTypeID)
                                    && (x.ReadingDate.Date.Equals(currDate))
                                    && (x.ReadingEntityID == rdngType.EntityID.Value))
                                    .Count();

                        }
                        else if (!String.IsNullOrWhiteSpace(entityType))
                        {
                            // Built-in types choose a reading list by comparing EntityRealName
                            // with the ReadingObjectType member name, ignoring case. An unmatched
                            // or blank name leaves cnt at zero.
                            if (entityType.Equals(Enumerations.ReadingObjectType.WELL.ToString(),
                                             StringComparison.CurrentCultureIgnoreCase))
                            {
                                // Each branch counts readings of the selected stop object on the
                                // same day, matching the stop object ID against that list's own ID
                                // field.
                                cnt = currReadings.WellLists.Wells.Where(
                                    x => (x.WellID.Value == stpObj.StopObjectID.Value)
                                         && x.ReadingDate.Value.Date.Equals(currDate)).
                                    Count();
                            }
                            else if (entityType.Equals(Enumerations.ReadingObjectType.TANK.ToString(),
                                         StringComparison.CurrentCultureIgnoreCase))
                            {
                                cnt = currReadings.TankLists.SinglePhaseOilTankReadings.Where(
                                    x => (x.TankID == stpObj.StopObjectID.Value)
                                         && x.ReadingDate.Date.Equals(currDate)).
                                    Count();
                            }
                            else if (entityType.Equals(Enumerations.ReadingObjectType.WATERTANK.ToString(),
                                         StringComparison.CurrentCultureIgnoreCase))
                            {
                                cnt = currReadings.TankLists.SinglePhaseWaterTankReadings.Where(
                                    x => (x.TankID == stpObj.StopObjectID.Value)
                                         && x.ReadingDate.Date.Equals(currDate)).
                                    Count();
                            }
                            else if (entityType.Equals(Enumerations.ReadingObjectType.DUALTANK.ToString(),
                                         StringComparison.CurrentCultureIgnoreCase))
                            {
                                cnt = currReadings.TankLists.DualPhaseOilWaterTankReadings.Where(
                                    x => (x.TankID == stpObj.StopObjectID.Value)
                                         && x.ReadingDate.Date.Equals(currDate)).
                                    Count();
                            }
                            else if (entityType.Equals(Enumerations.ReadingObjectType.EQUIPMENT.ToString(),
                                         StringComparison.CurrentCultureIgnoreCase))
                            {
                                cnt = currReadings.EquipmentLists.EquipmentReadings.Where(
                                    x => (x.EquipmentID == stpObj.StopObjectID.Value)
                                         && x.ReadingDate.Date.Equals(currDate)).
                                    Count();
                            }
                            else if (entityType.Equals(Enumerations.ReadingObjectType.GASMETER.ToString(),
                                         StringComparison.CurrentCultureIgnoreCase))
                            {
                                cnt = currReadings.MeterLists.DigitalMeterGasReadings.Where(
                                    x => (x.DigitalMeterID == stpObj.StopObjectID.Value)
                                         && x.ReadingDate.Date.Equals(currDate)).
                                    Count();
                            }
                            else if (entityType.Equals(Enumerations.ReadingObjectType.OILWATERMETER.ToString(),
                                         StringComparison.CurrentCultureIgnoreCase))
                            {
                                cnt = currReadings.MeterLists.DigitalMeterOilWaterReadings.Where(
                                    x => (x.DigitalMeterID == stpObj.StopObjectID.Value)
                                         && x.ReadingDate.Date.Equals(currDate)).
                                    Count();
                            }
                            else if (entityType.Equals(Enumerations.ReadingObjectType.LACTMETER.ToString(),
                                         StringComparison.CurrentCultureIgnoreCase))
                            {
                                cnt = currReadings.MeterLists.LACTMeters.Where(
                                    x => (x.MeterID == stpObj.StopObjectID.Value)
                                         && x.ReadingDate.Date.Equals(currDate)).
                                    Count();
                            }
                            else if (entityType.Equals(Enumerations.ReadingObjectType.MECHMETER.ToString(),
                                         StringComparison.CurrentCultureIgnoreCase))
                            {
                                cnt = currReadings.MeterLists.OdoMeterReadings.Where(
                                    x => (x.MeterID == stpObj.StopObjectID.Value)
                                         && x.ReadingDate.Date.Equals(currDate)).
                                    Count();
                            }

                        }
                    }

                // More than one reading on the day forces Visible, even after the as-required
                // check collapsed it. For example, two well readings dated that day give cnt 2 and
                // show the indicator.
                if (cnt > 1)
                {
                    showInfo = Visibility.Visible;
                }

            }

            catch (Exception)
            {
                // Any failure in the lookups or casts above hides the indicator instead of
                // breaking the binding.
                showInfo = Visibility.Collapsed;
            }

            return showInfo;
        }

        /// <summary>
        /// The converter is one-way only; a two-way binding would throw here.
        /// </summary>
        public Object[] ConvertBack(Object value, Type[] targetTypes, Object parameter,
                                    CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
