/*
 * Decides whether one more reading may be added for a stop object by counting the readings already
 * kept for the same month, quarter or year and comparing the count with the reading type's
 * recurrence limit. Validate does the counting, and invalidReading shows the refusal on the UI
 * thread before Validate returns false. Properties are read by name through reflection, so T can
 * be any reading class that exposes the expected property names. Custom reading types match on
 * stop object, object type and reading entity. Other types match on an ID property chosen by the
 * object's type name.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using TordeLio.OBTARO.Common.Utils;
using TordeLio.OBTARO.DataEntities;
using TordeLio.OBTAROModule.Workspace.ViewModels;
using TordeLio.OBTARO.Infrastructure;


namespace TordeLio.OBTAROModule.Workspace
{
    public class ReadingRecurrenceValidation
    {
        /// <summary>
        /// Maps an object type name to the name of the reading property that holds that object's
        /// ID. The non-custom branch of Validate uses it.
        /// </summary>
        Dictionary<string, string> ObjectTypeIdAttributeDic;

        #region Functions

        /// <summary>
        /// Invoke runs the delegate on the UI thread and waits for it to finish. The caller is
        /// therefore blocked until the message box call returns, even when it runs on a worker
        /// thread.
        /// </summary>
        public void invalidReading(WorkspaceViewViewModel wsvvm, string errorMessage)
        {
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                // The view model's busy and loader flags are changed only while the message box is
                // up. Afterward they are set to ShowLoader true and IsBusy false, whatever they
                // held before.
                wsvvm.IsBusy = true;
                wsvvm.ShowLoader = false;

                CustomMessageBoxView.Show(
                      errorMessage,
                      "Notification", MessageBoxButton.OK, Properties.Resources.WSDP_Ok_Btn, -1, Properties.Resources.Cancel_Btn);

                wsvvm.ShowLoader = true;
                wsvvm.IsBusy = false;
            }));
        }

        #endregion

        /// <summary>
        /// The keys must match the ObjectTypeName values of reading types. An unknown name makes
        /// the lookup in Validate throw KeyNotFoundException.
        /// </summary>
        public ReadingRecurrenceValidation()
        {
            ObjectTypeIdAttributeDic = new Dictionary<string, string>();
            ObjectTypeIdAttributeDic.Add("Well", "WellID");
            ObjectTypeIdAttributeDic.Add("Tank", "TankID");
            ObjectTypeIdAttributeDic.Add("DigitalMeter", "DigitalMeterID");
            ObjectTypeIdAttributeDic.Add("Equipment", "EquipmentID");
            ObjectTypeIdAttributeDic.Add("Meter", "MeterID");
        }

        /// <summary>
        /// Returns true when the count of matching readings in the period of readingDate is below
        /// RecurrenceLimitValue. For example, with a limit of 2 and two matching readings already
        /// in March, 2 &lt; 2 fails, so the message is shown and false is returned. A
        /// recurrenceLimit other than the exact lowercase strings month, quarter or year skips
        /// every check.
        /// </summary>
        public bool Validate<T>(WorkspaceViewViewModel wsvvm, ObservableCollection<T> allRdngs, DateTime readingDate, string recurrenceLimit, StopObject stpObj, ReadingType selRdngType)
        {
            bool canContinue = true;

            // First throws InvalidOperationException if no recurrence entry has this ID. The same
            // applies on the next line when no code reads AsRequired once spaces are removed.
            var SelectedReccurance = PickListData.ReadingRecurrence.First(x => x.MetaDataID == selRdngType.MinReadingRecurrence);

            // These compare references to entries from the same static list, so they hold only
            // when the selected entry is that exact object.
            bool isAsRequiredRdngType = (SelectedReccurance == PickListData.ReadingRecurrence.First(x => x.Code.Replace(" ", "").Equals("AsRequired")));
            // FirstOrDefault returns null when no code contains "as required - infrequent". The
            // comparison is then false, because SelectedReccurance is never null at this point.
            bool isInfrequentRdngType = (SelectedReccurance == PickListData.ReadingRecurrence.FirstOrDefault(x => x.Code.ToLower().Contains("as required - infrequent")));

            // Custom types are told apart by stop object, object type and reading entity together.
            // Other types are told apart only by the object's own ID property.
            if (selRdngType.IsCustom.Value.Equals(1))
            {
                switch (recurrenceLimit)
                {
                    case "month":
                        // A reading is counted only if one of these holds: the ticket popup is
                        // open, the type is infrequent, or the type is as-required and IsCompleted
                        // is null or nonzero. If none holds, the filter matches nothing, so the
                        // count is 0 and the check passes whenever the limit is above zero.
                        // Deleted readings (IsDeleted true) never count.
                        if (allRdngs.Where(x => ObjReflectionHelper.GetValueForProperty(x, "StopObjectID").Equals(stpObj.StopObjectID.Value)
                                                && ObjReflectionHelper.GetValueForProperty(x, "ObjectTypeID").Equals(stpObj.StopObjectTypeID.Value)
                                                && ObjReflectionHelper.GetValueForProperty(x, "ReadingEntityID").Equals(selRdngType.EntityID.Value)
                                                && (wsvvm.IsTicketPopupOpen
                                                || isInfrequentRdngType
                                                    || (isAsRequiredRdngType && (ObjReflectionHelper.GetValueForProperty(x, "IsCompleted") == null || !ObjReflectionHelper.IsValuesEqual(ObjReflectionHelper.GetValueForProperty(x, "IsCompleted"), 0))))
                                                && (ObjReflectionHelper.GetValueForProperty(x, "IsDeleted") == null || !ObjReflectionHelper.GetValueForProperty(x, "IsDeleted").Equals(true))
                                                && Convert.ToDateTime(ObjReflectionHelper.GetValueForProperty(x, "ReadingDate")).Date.Year.Equals(readingDate.Date.Year)
                                                && Convert.ToDateTime(ObjReflectionHelper.GetValueForProperty(x, "ReadingDate")).Date.Month.Equals(readingDate.Date.Month))
                                                .Count() < selRdngType.RecurrenceLimitValue.Value)
                        {
                            // Under the limit, so the switch ends and the method falls through to
                            // return true.
                            break;
                        }
                        else
                        {
                            // The message joins the resource text, the limit, a connecting
                            // resource text and the reading type's display name.
                            invalidReading(wsvvm, Properties.Resources.WSVM_NumOfRdngForMonthErrTxt + selRdngType.RecurrenceLimitValue.Value.ToString() + Properties.Resources.WSDP_ForTxt + selRdngType.EntityDisplayName.ToString());
                            return false;
                        }
                    case "quarter":
                        // Zero-based quarter index. For August, (8 - 1) / 3 = 2, so the filter
                        // below keeps months 7 to 9 of the same year.
                        var quarterValue = (readingDate.Month - 1) / 3;
                        if (allRdngs.Where(x => ObjReflectionHelper.GetValueForProperty(x, "StopObjectID").Equals(stpObj.StopObjectID)
                                                && ObjReflectionHelper.GetValueForProperty(x, "ObjectTypeID").Equals(stpObj.StopObjectTypeID.Value)
                                                && ObjReflectionHelper.GetValueForProperty(x, "ReadingEntityID").Equals(selRdngType.EntityID.Value)
                                                && (wsvvm.IsTicketPopupOpen
                                                || isInfrequentRdngType
                                                    || (isAsRequiredRdngType && (ObjReflectionHelper.GetValueForProperty(x, "IsCompleted") == null || !ObjReflectionHelper.IsValuesEqual(ObjReflectionHelper.GetValueForProperty(x, "IsCompleted"), 0))))
                                                && (ObjReflectionHelper.GetValueForProperty(x, "IsDeleted") == null || !ObjReflectionHelper.GetValueForProperty(x, "IsDeleted").Equals(true))
                                                && Convert.ToDateTime(ObjReflectionHelper.GetValueForProperty(x, "ReadingDate")).Date.Year.Equals(readingDate.Date.Year)
                                                && Convert.ToDateTime(ObjReflectionHelper.GetValueForProperty(x, "ReadingDate")).Date.Month >= (3 * quarterValue) + 1
                                                && Convert.ToDateTime(ObjReflectionHelper.GetValueForProperty(x, "ReadingDate")).Date.Month <= 3 * (quarterValue + 1))
                            .Count() < selRdngType.RecurrenceLimitValue.Value)
                        {

                            break;
                        }
                        else
                        {
                            invalidReading(wsvvm, Properties.Resources.WSVM_NumOfRdngForQuarterErrTxt + selRdngType.RecurrenceLimitValue.Value.ToString() + Properties.Resources.WSDP_ForTxt + selRdngType.EntityDisplayName.ToString());
                            return false;
                        }
                    case "year":
                        if (allRdngs.Where(x => ObjReflectionHelper.GetValueForProperty(x, "StopObjectID").Equals(stpObj.StopObjectID)
                                                && ObjReflectionHelper.GetValueForProperty(x, "ObjectTypeID").Equals(stpObj.StopObjectTypeID.Value)
                                                && ObjReflectionHelper.GetValueForProperty(x, "ReadingEntityID").Equals(selRdngType.EntityID.Value)
                                                && (wsvvm.IsTicketPopupOpen
                                                || isInfrequentRdngType
                                                    || (isAsRequiredRdngType && (ObjReflectionHelper.GetValueForProperty(x, "IsCompleted") == null || !ObjReflectionHelper.IsValuesEqual(ObjReflectionHelper.GetValueForProperty(x, "IsCompleted"), 0))))
                                                && (ObjReflectionHelper.GetValueForProperty(x, "IsDeleted") == null || !ObjReflectionHelper.GetValueForProperty(x, "IsDeleted").Equals(true))
                                                && Convert.ToDateTime(ObjReflectionHelper.GetValueForProperty(x, "ReadingDate")).Date.Year.Equals(readingDate.Date.Year))
                            .Count() < selRdngType.RecurrenceLimitValue.Value)
                        {
                            break;
                        }
                        else
                        {
                            invalidReading(wsvvm, Properties.Resources.WSVM_NumOfRdngForYearErrTxt + selRdngType.RecurrenceLimitValue.Value.ToString() + Properties.Resources.WSDP_ForTxt + selRdngType.EntityDisplayName.ToString());
                            return false;
                        }
                    // Unrecognized period names apply no limit.
                    default:
                        break;
                }
            }
            else
            {

                // An entity whose real name contains "digitalmeter" in any letter case uses
                // DigitalMeterID, whatever its ObjectTypeName. Otherwise the dictionary lookup
                // throws for a type name it lacks.
                var objectIdAttribute = selRdngType.EntityRealName.ToLower().Contains("digitalmeter") ? ObjectTypeIdAttributeDic["DigitalMeter"] : ObjectTypeIdAttributeDic[selRdngType.ObjectTypeName];
                switch (recurrenceLimit)
                {
                    case "month":
                        // Same filters as the custom branch, but the ID comes from the property
                        // chosen above, and the test is written as count >= limit for refusal.
                        // This is the same boundary as count < limit for acceptance.
                        if (allRdngs.Where(a => ObjReflectionHelper.GetValueForProperty(a, objectIdAttribute).Equals(stpObj.StopObjectID)
                                                && (ObjReflectionHelper.GetValueForProperty(a, "IsDeleted") == null || !ObjReflectionHelper.GetValueForProperty(a, "IsDeleted").Equals(true))
                                                && (wsvvm.IsTicketPopupOpen
                                                || isInfrequentRdngType
                                                    || (isAsRequiredRdngType && (ObjReflectionHelper.GetValueForProperty(a, "IsCompleted") == null || !ObjReflectionHelper.IsValuesEqual(ObjReflectionHelper.GetValueForProperty(a, "IsCompleted"), 0))))
                                                && Convert.ToDateTime(ObjReflectionHelper.GetValueForProperty(a, "ReadingDate")).Date.Year.Equals(readingDate.Date.Year)
                                                && Convert.ToDateTime(ObjReflectionHelper.GetValueForProperty(a, "ReadingDate")).Date.Month.Equals(readingDate.Date.Month))
                                                .Count() >= selRdngType.RecurrenceLimitValue.Value)
                        {
                            invalidReading(wsvvm, Properties.Resources.WSVM_NumOfRdngForMonthErrTxt + selRdngType.RecurrenceLimitValue.Value.ToString() + Properties.Resources.WSDP_ForTxt + selRdngType.EntityDisplayName.ToString());
                            return false;
                        }
                        break;
                    case "quarter":
                        var quarterValue = (readingDate.Month - 1) / 3;
                        if (allRdngs.Where(a => ObjReflectionHelper.GetValueForProperty(a, objectIdAttribute).Equals(stpObj.StopObjectID)
                                                && (ObjReflectionHelper.GetValueForProperty(a, "IsDeleted") == null || !ObjReflectionHelper.GetValueForProperty(a, "IsDeleted").Equals(true))
                                                && (wsvvm.IsTicketPopupOpen
                                                || isInfrequentRdngType
                                                    || (isAsRequiredRdngType && (ObjReflectionHelper.GetValueForProperty(a, "IsCompleted") == null || !ObjReflectionHelper.IsValuesEqual(ObjReflectionHelper.GetValueForProperty(a, "IsCompleted"), 0))))
                                                && Convert.ToDateTime(ObjReflectionHelper.GetValueForProperty(a, "ReadingDate")).Date.Year.Equals(readingDate.Date.Year)
                                                && Convert.ToDateTime(ObjReflectionHelper.GetValueForProperty(a, "ReadingDate")).Date.Month >= (3 * quarterValue) + 1
                                                && Convert.ToDateTime(ObjReflectionHelper.GetValueForProperty(a, "ReadingDate")).Date.Month <= 3 * (quarterValue + 1))
                                                .Count() >= selRdngType.RecurrenceLimitValue.Value)
                        {
                            invalidReading(wsvvm, Properties.Resources.WSVM_NumOfRdngForQuarterErrTxt + selRdngType.RecurrenceLimitValue.Value.ToString() + Properties.Resources.WSDP_ForTxt + selRdngType.EntityDisplayName.ToString());
                            return false;
                        }
                        break;
                    case "year":
                        if (allRdngs.Where(a => ObjReflectionHelper.GetValueForProperty(a, objectIdAttribute).Equals(stpObj.StopObjectID)
                                                && (ObjReflectionHelper.GetValueForProperty(a, "IsDeleted") == null || !ObjReflectionHelper.GetValueForProperty(a, "IsDeleted").Equals(true))
                                                && (wsvvm.IsTicketPopupOpen
                                                || isInfrequentRdngType
                                                    || (isAsRequiredRdngType && (ObjReflectionHelper.GetValueForProperty(a, "IsCompleted") == null || !ObjReflectionHelper.IsValuesEqual(ObjReflectionHelper.GetValueForProperty(a, "IsCompleted"), 0))))
                                                && Convert.ToDateTime(ObjReflectionHelper.GetValueForProperty(a, "ReadingDate")).Date.Year.Equals(readingDate.Date.Year))
                                                .Count() >= selRdngType.RecurrenceLimitValue.Value)
                        {
                            invalidReading(wsvvm, Properties.Resources.WSVM_NumOfRdngForYearErrTxt + selRdngType.RecurrenceLimitValue.Value.ToString() + Properties.Resources.WSDP_ForTxt + selRdngType.EntityDisplayName.ToString());
                            return false;
                        }
                        break;
                    default:
                        break;
                }
            }
            // Reached only when no period check refused, and canContinue is still true here.
            return canContinue;
        }
    }
}
