/*
 * A multi-binding visibility converter that shows a reading grid row's border only for the row
 * just added as an infrequent reading. values[0] is the workspace view model and values[1] is the
 * row item. The border is Visible when the view model flags an added infrequent reading and the
 * selected reading type's minimum recurrence is the "As Required - Infrequent" pick-list entry.
 * The row's CreatedOn must also be within one second of the newest reading of that entity type for
 * the selected stop object. Every other case, including any exception, gives Collapsed.
 */
using System;
using System.Windows;
using System.Windows.Data;
using TordeLio.OBTARO.Common.Utils;
using Enumerations = TordeLio.OBTARO.Common.Utils.Enumerations;
using TordeLio.OBTARO.DataEntities;
using TordeLio.OBTARO.Model.ModelExt;
using StopObject = TordeLio.OBTARO.DataEntities.StopObject;
using TordeLio.OBTAROModule.Workspace.ViewModels;
using System.Linq;

namespace TordeLio.OBTAROModule.Workspace.Converters
{
    class RdngGridBrdVisConverter : IMultiValueConverter
    {
        public object Convert(object[] value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // DisconnectedSource is what WPF supplies when the row's item container has been
            // detached from its data, so no reading comparison is attempted.
            if (value != null && value != DependencyProperty.UnsetValue && value[1] != BindingOperations.DisconnectedSource)
            {
                try
                {
                    // If values[0] is not the view model, `as` yields null and the next line
                    // throws, which gives Collapsed.
                    WorkspaceViewViewModel workspaceViewViewModel = value[0] as WorkspaceViewViewModel;
                    if (workspaceViewViewModel.IsInfrequentRdngAdded)
                    {
                        // First() throws, and so collapses, when no pick-list entry has the "As
                        // Required - Infrequent" code.
                        if (workspaceViewViewModel.SelectedReadingType.MinReadingRecurrence.Value == PickListData.ReadingRecurrence
                            .First(x => x.Code.ToString()
                                .Equals("As Required - Infrequent", StringComparison.CurrentCultureIgnoreCase)).MetaDataID.Value)
                        {
                            // CreatedOn is read by reflection, so any row type with that property
                            // works.
                            object createdOn = ObjReflectionHelper.GetValueForProperty(value[1], "CreatedOn");
                            object existingCreatedOn = null;
                            ReadingInfo objReading = workspaceViewViewModel.ObjReadings;
                            ReadingType readingType = workspaceViewViewModel.SelectedReadingType;
                            if (readingType == null)
                            {
                                return Visibility.Collapsed;
                            }
                            StopObject selectedObj = workspaceViewViewModel.SelectedStopObject;
                            string entityType = readingType.EntityRealName;
                            // Custom readings are matched by stop object ID, object type ID and
                            // reading entity ID. The other kinds are chosen by comparing
                            // EntityRealName to the enum names, ignoring case.
                            if (readingType.IsCustom.Value == 1)
                            {
                                // If no reading matches, FirstOrDefault returns null, the
                                // CreatedOn access throws, and the row collapses.
                                existingCreatedOn = objReading.CustomReadings.CustomReadings.Where(a => a.StopObjectID.Equals(selectedObj.StopObjectID.Value) &&
                                                                (
                                                                    a.ObjectTypeID == selectedObj.StopObjectTypeID) &&
                                                                    a.ReadingEntityID.Equals(readingType.EntityID.Value)
                                                            ).OrderByDescending(a => a.CreatedOn).FirstOrDefault().CreatedOn;
                            }
                            else if (entityType.Equals(Enumerations.ReadingObjectType.WellReading.ToString(),
                                    StringComparison.CurrentCultureIgnoreCase))
                            {
                                // Wells are matched against the nullable StopObjectID itself,
                                // while the tank, meter and equipment branches use its Value.
                                existingCreatedOn = objReading.WellLists.Wells.Where(a => a.WellID.Equals(selectedObj.StopObjectID)).OrderByDescending(a => a.CreatedOn).FirstOrDefault().CreatedOn;
                            }
                            else if (entityType.Equals(Enumerations.ReadingObjectType.WellTest.ToString(), StringComparison.CurrentCultureIgnoreCase))
                            {
                                // `a.IsDeleted == 1 == false` keeps only well tests whose
                                // IsDeleted is not 1.
                                existingCreatedOn = objReading.WellLists.WellTests.Where(a => a.WellID.Equals(selectedObj.StopObjectID) && a.IsDeleted == 1 == false).OrderByDescending(a => a.CreatedOn).FirstOrDefault().CreatedOn;
                            }
                            else if (entityType.Equals(Enumerations.ReadingObjectType.SinglePhaseOilTankReading.ToString(), StringComparison.CurrentCultureIgnoreCase))
                            {
                                existingCreatedOn = objReading.TankLists.SinglePhaseOilTankReadings.Where(a => a.TankID.Equals(selectedObj.StopObjectID.Value)).OrderByDescending(a => a.CreatedOn).FirstOrDefault().CreatedOn;
                            }
                            else if (entityType.Equals(Enumerations.ReadingObjectType.DualPhaseOilWaterTankReading.ToString(), StringComparison.CurrentCultureIgnoreCase))
                            {
                                existingCreatedOn = objReading.TankLists.DualPhaseOilWaterTankReadings.Where(a => a.TankID.Equals(selectedObj.StopObjectID.Value)).OrderByDescending(a => a.CreatedOn).FirstOrDefault().CreatedOn;
                            }
                            else if (entityType.Equals(Enumerations.ReadingObjectType.SinglePhaseWaterTankReading.ToString(), StringComparison.CurrentCultureIgnoreCase))
                            {
                                existingCreatedOn = objReading.TankLists.SinglePhaseWaterTankReadings.Where(a => a.TankID.Equals(selectedObj.StopObjectID.Value)).OrderByDescending(a => a.CreatedOn).FirstOrDefault().CreatedOn;
                            }
                            else if (entityType.Equals(Enumerations.ReadingObjectType.DigitalMeterGasReading.ToString(), StringComparison.CurrentCultureIgnoreCase))
                            {
                                existingCreatedOn = objReading.MeterLists.DigitalMeterGasReadings.Where(a => a.DigitalMeterID.Equals(selectedObj.StopObjectID.Value)).OrderByDescending(a => a.CreatedOn).FirstOrDefault().CreatedOn;
                            }
                            else if (entityType.Equals(Enumerations.ReadingObjectType.DigitalMeterOilWaterReading.ToString(), StringComparison.CurrentCultureIgnoreCase))
                            {
                                existingCreatedOn = objReading.MeterLists.DigitalMeterOilWaterReadings.Where(a => a.DigitalMeterID.Equals(selectedObj.StopObjectID.Value)).OrderByDescending(a => a.CreatedOn).FirstOrDefault().CreatedOn;
                            }
                            else if (entityType.Equals(Enumerations.ReadingObjectType.EquipmentReading.ToString(), StringComparison.CurrentCultureIgnoreCase))
                            {
                                existingCreatedOn = objReading.EquipmentLists.EquipmentReadings.Where(a => a.EquipmentID.Equals(selectedObj.StopObjectID.Value)).OrderByDescending(a => a.CreatedOn).FirstOrDefault().CreatedOn;
                            }

                            // The whole difference must be under one second, so 12:00:05
                            // against 12:01:05 or 12:00:06 does not show the border. An entity
                            // type that matches no branch leaves existingCreatedOn null, the cast
                            // throws, and the border stays hidden.
                            if (Math.Abs((((DateTime)createdOn) - ((DateTime)existingCreatedOn)).TotalSeconds) < 1)
                            {
                                // For example, a row at 12:00:05.400 against the newest reading at
                                // 12:00:05.900 differs by 0.5 seconds and is shown.
                                return Visibility.Visible;
                            }
                        }
                    }
                    // Reached when the infrequent flag is off, the recurrence differs, or the
                    // timestamps are one second or more apart.
                    return Visibility.Collapsed;
                }
                catch (Exception)
                {
                    return Visibility.Collapsed;
                }
            }
            else
            {
                return Visibility.Collapsed;
            }
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            // One-way only.
            throw new NotSupportedException("Cannot convert back");
        }
    }
}
