/*
 * Creates a new reading record for one stop object and picks its record type from the reading
 * type. When the type is flagged custom it builds a CustomReading; otherwise it parses the type's
 * entity name into ReadingObjectType and builds the matching typed reading. Each created reading
 * gets a new Guid string as UUID and the logged-in user from obtaroData as creator and modifier.
 * Its metadata IDs are looked up by name in obtaroData's lists. The current wall-clock time is
 * read once and used both as the ReadingTime string and as the time of day on the given reading
 * date. FillObjReadings returns a new, empty REST ReadingType.
 */
using AutoMapper;
using Newtonsoft.Json;
using TordeLio.OBTARO.Common.Utils;
using static TordeLio.OBTARO.Common.Utils.Enumerations;
using TordeLio.OBTARO.DataEntities;
using TordeLio.OBTARO.Model.ModelExt;
using System;
using System.Linq;

namespace TordeLio.OBTARO.RestAPI.CommonUtils
{
    public partial class RouteUtils
    {
        /// <summary>
        /// Each call returns a new, default-constructed RestModels.ReadingType. stpObj is not read,
        /// so the result is the same for any argument, including null.
        /// </summary>
        public static RestModels.ReadingType FillObjReadings(DataEntities.StopObject stpObj)
        {
            return new RestModels.ReadingType();
        }
        /// <summary>
        /// The return type is Object, so callers must test for or cast to the concrete reading
        /// type. Null comes back only from the default case, when the entity name parses to a
        /// ReadingObjectType value with no case label. The stop object's ID lands in each type's
        /// own key field: WellID, TankID, MeterID, DigitalMeterID or EquipmentID. For custom
        /// readings it goes into StopObjectID, alongside StopID and the object type. Any exception
        /// from the name parse or the metadata lookups propagates to the caller, and no record is
        /// returned.
        /// </summary>
        private static Object GetNewReadingObject(DateTime readingDate, DataEntities.ReadingType rdngType, Model.ModelExt.StopObject stopObject, long rteID,BL.AppLevelData.IFDGData obtaroData)
        {
            // The time is read once, so ReadingTime and the time part of ReadingDate match to the
            // second in every branch. ReadingDate keeps only the calendar day of readingDate and
            // replaces its time with this string. For example, a readingDate at 23:50 with a
            // current time of 08:15:02 gives ReadingDate on that same day at 08:15:02. CreatedOn
            // and ModifiedOn call DateTime.Now separately, so they can be slightly later and keep
            // fractions of a second that ReadingDate drops.
            var readingTime = DateTime.Now.ToString("HH:mm:ss");
            // Only the value 1 selects the custom path; 0 or any other value goes to the
            // entity-name switch. The custom record is keyed by the reading type's EntityID, so
            // EntityRealName is not consulted and need not name an enum member. It is the only
            // record that also sets StopID, ObjectTypeID, ReadingEntityID and ReadingID. ReadingID
            // comes from Random.Next, which yields a non-negative int below Int32.MaxValue. The
            // Random is seeded from the hash of a new Guid, so each call uses its own seed.
            if (rdngType.IsCustom==1)
                return new CustomReading()
                {
                    UUID = Guid.NewGuid().ToString(),
                    ReadingDate = readingDate.Date.Add(TimeSpan.Parse(readingTime)),
                    ObjectTypeID = (long)stopObject.StopObjectTypeID,
                    StopID = stopObject.StopID,
                    StopObjectID = (long)stopObject.StopObjectID,
                    ReadingEntityID = (long)rdngType.EntityID,
                    CreatedOn = DateTime.Now,
                    ModifiedOn = DateTime.Now,
                    ReadingNumber = 1,
                    DataInputMethodID = obtaroData.DataInpMethods.First(a => a.MetaDataName.Equals("manual", StringComparison.CurrentCultureIgnoreCase)).MetaDataID,
                    CalculationTypeID = obtaroData.CalculationTypes.First(a => a.MetaDataName.Equals("system", StringComparison.CurrentCultureIgnoreCase)).MetaDataID,
                    ReadingTime = readingTime,
                    ReadingID = new Random(Guid.NewGuid().GetHashCode()).Next(),
                    CreatedBy = obtaroData.LoggedInUser,
                    ModifiedBy = obtaroData.LoggedInUser,
                    ShouldSync = -1,
                    IsCompleted = 0,
                    AuthorityLevelID = obtaroData.AuthorityLevels.First(a => a.MetaDataName.Equals("pumper", StringComparison.CurrentCultureIgnoreCase)).MetaDataID
                };

            // Enum.Parse here is case-sensitive. It throws ArgumentException when EntityRealName
            // is empty, whitespace or not a member name, and ArgumentNullException when it is
            // null. A numeric string such as "42" still parses even if no member has that value,
            // then reaches the default case and returns null. Because matching is exact, names
            // that differ only in case, such as LactMeter and LACTMeter, are separate members and
            // each needs its own case label.
            switch ((ReadingObjectType)Enum.Parse(typeof(ReadingObjectType), rdngType.EntityRealName))
            {
                // In every branch, the three metadata lookups use First with a culture-aware,
                // case-insensitive name match. If obtaroData has no "system" calculation type, no
                // "manual" input method or no "pumper" authority level, they throw
                // InvalidOperationException. When several entries share a name, the first one in
                // list order wins. ReadingNumber starts at 1, IsCompleted at 0 and ShouldSync at
                // -1 for every type, so all new readings carry the same sync and completion state.
                case ReadingObjectType.WellReading:

                    // WellID receives StopObjectID as it is, without the (long) cast the other
                    // branches apply to their key fields.
                    return new WellReading() {
                        UUID = Guid.NewGuid().ToString(),WellID = stopObject.StopObjectID,
                        ReadingTime = readingTime,
                        CreatedOn = DateTime.Now,
                        ReadingDate = readingDate.Date.Add(TimeSpan.Parse(readingTime)),
                        CalculationTypeID = obtaroData.CalculationTypes.First(a => a.MetaDataName.Equals("system", StringComparison.CurrentCultureIgnoreCase)).MetaDataID,
                        DataInputMethodID = obtaroData.DataInpMethods.First(a => a.MetaDataName.Equals("manual", StringComparison.CurrentCultureIgnoreCase)).MetaDataID,
                        ReadingNumber = 1,
                        ModifiedOn = DateTime.Now,
                        ModifiedBy = obtaroData.LoggedInUser,
                        CreatedBy = obtaroData.LoggedInUser,
                        ShouldSync = -1,
                        IsCompleted = 0,
                        AuthorityLevelID=obtaroData.AuthorityLevels.First(a => a.MetaDataName.Equals("pumper", StringComparison.CurrentCultureIgnoreCase)).MetaDataID
                    };
                // The single-phase oil tank, single-phase water tank and dual-phase tank branches
                // all put the stop object's ID in TankID. They set the same fields with the same
                // values and differ only in the concrete record type created.
                case ReadingObjectType.SinglePhaseOilTank:
                    var ctxSOT = new SinglePhaseOilTankReading
                                 {UUID = Guid.NewGuid().ToString(),TankID = (long)stopObject.StopObjectID,
                                  ReadingTime = readingTime,
                                  CreatedOn = DateTime.Now,
                                          ReadingDate = readingDate.Date.Add(TimeSpan.Parse(readingTime)),
                                              CalculationTypeID = obtaroData.CalculationTypes.First(a => a.MetaDataName.Equals("system", StringComparison.CurrentCultureIgnoreCase)).MetaDataID,
                                              DataInputMethodID = obtaroData.DataInpMethods.First(a => a.MetaDataName.Equals("manual", StringComparison.CurrentCultureIgnoreCase)).MetaDataID,
                                              CreatedBy = obtaroData.LoggedInUser,
                                              ModifiedOn = DateTime.Now,
                                              ModifiedBy = obtaroData.LoggedInUser,
                                              ReadingNumber = 1,
                                              ShouldSync = -1,
                                              IsCompleted = 0,
                                              AuthorityLevelID = obtaroData.AuthorityLevels.First(a => a.MetaDataName.Equals("pumper", StringComparison.CurrentCultureIgnoreCase)).MetaDataID
                                          };
                    // The reading is returned straight away, so nothing after the switch changes
                    // it.
                    return ctxSOT;
                // This branch fills the same fields as the oil-tank branch. A water-tank reading
                // is told apart only by its SinglePhaseWaterTankReading type.
                case ReadingObjectType.SinglePhaseWaterTank:
                    var ctxSPW = new SinglePhaseWaterTankReading
                                 {
                                     UUID = Guid.NewGuid().ToString(),
                                     TankID = (long)stopObject.StopObjectID,
                                     ReadingTime = readingTime,
                                     CreatedOn = DateTime.Now,
                                     ReadingDate = readingDate.Date.Add(TimeSpan.Parse(readingTime)),
                                     CalculationTypeID = obtaroData.CalculationTypes.First(a => a.MetaDataName.Equals("system", StringComparison.CurrentCultureIgnoreCase)).MetaDataID,
                                     DataInputMethodID = obtaroData.DataInpMethods.First(a => a.MetaDataName.Equals("manual", StringComparison.CurrentCultureIgnoreCase)).MetaDataID,
                                     CreatedBy = obtaroData.LoggedInUser,
                                     ModifiedOn = DateTime.Now,
                                     ModifiedBy = obtaroData.LoggedInUser,
                                     ReadingNumber = 1,
                                     ShouldSync = -1,
                                     IsCompleted = 0,
                                     AuthorityLevelID = obtaroData.AuthorityLevels.First(a => a.MetaDataName.Equals("pumper", StringComparison.CurrentCultureIgnoreCase)).MetaDataID
                                 };
                    return ctxSPW;
                // The dual-phase tank reading also uses TankID, so a TankID value alone does not
                // show whether it came from a single-phase or a dual-phase branch.
                case ReadingObjectType.DualPhaseOilWaterTank:
                    var ctxDPOW = new DualPhaseOilWaterTankReading
                                  {
                                      UUID = Guid.NewGuid().ToString(),
                                      TankID = (long)stopObject.StopObjectID,
                                      ReadingTime = readingTime,
                                      CreatedOn = DateTime.Now,
                                      ReadingDate = readingDate.Date.Add(TimeSpan.Parse(readingTime)),
                                      CalculationTypeID = obtaroData.CalculationTypes.First(a => a.MetaDataName.Equals("system", StringComparison.CurrentCultureIgnoreCase)).MetaDataID,
                                      DataInputMethodID = obtaroData.DataInpMethods.First(a => a.MetaDataName.Equals("manual", StringComparison.CurrentCultureIgnoreCase)).MetaDataID,
                                      ReadingNumber = 1,
                                      CreatedBy = obtaroData.LoggedInUser,
                                      ModifiedOn = DateTime.Now,
                                      ModifiedBy = obtaroData.LoggedInUser,
                                      ShouldSync = -1,
                                      IsCompleted = 0,
                                      AuthorityLevelID = obtaroData.AuthorityLevels.First(a => a.MetaDataName.Equals("pumper", StringComparison.CurrentCultureIgnoreCase)).MetaDataID
                                  };
                    return ctxDPOW;
                // Both enum spellings fall through to one body, so either name in EntityRealName
                // produces an identical LactMeterReading keyed by MeterID.
                case ReadingObjectType.LactMeter:
                case ReadingObjectType.LACTMeter:
                    var ctxLM = new LactMeterReading
                                {
                                    UUID = Guid.NewGuid().ToString(),
                                    MeterID = (long)stopObject.StopObjectID,
                                    ReadingTime = readingTime,
                                    CreatedOn = DateTime.Now,
                                    ReadingDate = readingDate.Date.Add(TimeSpan.Parse(readingTime)),
                                    CalculationTypeID = obtaroData.CalculationTypes.First(a => a.MetaDataName.Equals("system", StringComparison.CurrentCultureIgnoreCase)).MetaDataID,
                                    DataInputMethodID = obtaroData.DataInpMethods.First(a => a.MetaDataName.Equals("manual", StringComparison.CurrentCultureIgnoreCase)).MetaDataID,
                                    ReadingNumber = 1,
                                    CreatedBy = obtaroData.LoggedInUser,
                                    ModifiedOn = DateTime.Now,
                                    ModifiedBy = obtaroData.LoggedInUser,

                                    ShouldSync = -1,
                                    IsCompleted = 0,
                                    AuthorityLevelID = obtaroData.AuthorityLevels.First(a => a.MetaDataName.Equals("pumper", StringComparison.CurrentCultureIgnoreCase)).MetaDataID
                                };
                    return ctxLM;
                // Odometer readings also key on MeterID, like LACT meter readings, but they are
                // built as a separate OdoMeterReading type.
                case ReadingObjectType.OdometerMeter:
                    var ctxOM = new OdoMeterReading
                                {
                                    UUID = Guid.NewGuid().ToString(),
                                    MeterID = (long)stopObject.StopObjectID,
                                    ReadingTime = readingTime,
                                    CreatedOn = DateTime.Now,
                                    ReadingDate = readingDate.Date.Add(TimeSpan.Parse(readingTime)),
                                    CalculationTypeID = obtaroData.CalculationTypes.First(a => a.MetaDataName.Equals("system", StringComparison.CurrentCultureIgnoreCase)).MetaDataID,
                                    DataInputMethodID = obtaroData.DataInpMethods.First(a => a.MetaDataName.Equals("manual", StringComparison.CurrentCultureIgnoreCase)).MetaDataID,
                                    ReadingNumber = 1,
                                    CreatedBy = obtaroData.LoggedInUser,
                                    ModifiedOn = DateTime.Now,
                                    ModifiedBy = obtaroData.LoggedInUser,
                                    ShouldSync = -1,
                                    IsCompleted = 0,
                                    AuthorityLevelID = obtaroData.AuthorityLevels.First(a => a.MetaDataName.Equals("pumper", StringComparison.CurrentCultureIgnoreCase)).MetaDataID
                                };
                    return ctxOM;
                // DigitalMeterGas and GasDigitalMeter share this body and both yield a
                // DigitalMeterGasReading with the stop object's ID in DigitalMeterID.
                case ReadingObjectType.DigitalMeterGas:
                case ReadingObjectType.GasDigitalMeter:
                    var ctxDMG = new DigitalMeterGasReading
                                 {
                                     UUID = Guid.NewGuid().ToString(),
                                     DigitalMeterID = (long)stopObject.StopObjectID,
                                     ReadingTime = readingTime,
                                     CreatedOn = DateTime.Now,
                                     ReadingDate = readingDate.Date.Add(TimeSpan.Parse(readingTime)),
                                     CalculationTypeID = obtaroData.CalculationTypes.First(a => a.MetaDataName.Equals("system", StringComparison.CurrentCultureIgnoreCase)).MetaDataID,
                                     DataInputMethodID = obtaroData.DataInpMethods.First(a => a.MetaDataName.Equals("manual", StringComparison.CurrentCultureIgnoreCase)).MetaDataID,
                                     ReadingNumber = 1,
                                     CreatedBy = obtaroData.LoggedInUser,
                                     ModifiedOn = DateTime.Now,
                                     ModifiedBy = obtaroData.LoggedInUser,
                                     ShouldSync = -1,
                                     IsCompleted = 0,
                                     AuthorityLevelID = obtaroData.AuthorityLevels.First(a => a.MetaDataName.Equals("pumper", StringComparison.CurrentCultureIgnoreCase)).MetaDataID
                                 };
                    return ctxDMG;

                // DigitalMeterOilWater and OilWaterDigitalMeter share this body. Like the gas
                // digital meter they key on DigitalMeterID, but they produce the oil-water reading
                // type.
                case ReadingObjectType.DigitalMeterOilWater:
                case ReadingObjectType.OilWaterDigitalMeter:
                    var ctxDMOW = new DigitalMeterOilWaterReading
                                  {
                                      UUID = Guid.NewGuid().ToString(),
                                      DigitalMeterID = (long)stopObject.StopObjectID,
                                      ReadingTime = readingTime,
                                      CreatedOn = DateTime.Now,
                                      ReadingDate = readingDate.Date.Add(TimeSpan.Parse(readingTime)),
                                      CalculationTypeID = obtaroData.CalculationTypes.First(a => a.MetaDataName.Equals("system", StringComparison.CurrentCultureIgnoreCase)).MetaDataID,
                                      DataInputMethodID = obtaroData.DataInpMethods.First(a => a.MetaDataName.Equals("manual", StringComparison.CurrentCultureIgnoreCase)).MetaDataID,
                                      ReadingNumber = 1,
                                      CreatedBy = obtaroData.LoggedInUser,
                                      ModifiedOn = DateTime.Now,
                                      ModifiedBy = obtaroData.LoggedInUser,
                                      ShouldSync = -1,
                                      IsCompleted = 0,
                                      AuthorityLevelID = obtaroData.AuthorityLevels.First(a => a.MetaDataName.Equals("pumper", StringComparison.CurrentCultureIgnoreCase)).MetaDataID
                                  };
                    return ctxDMOW;

                // RunTicketMeter and EquipmentReading both build an EquipmentReading, with the
                // stop object's ID stored as EquipmentID.
                case ReadingObjectType.RunTicketMeter:
                case ReadingObjectType.EquipmentReading:
                    var ctxEM = new EquipmentReading
                                {
                                    UUID = Guid.NewGuid().ToString(),
                                    EquipmentID = (long)stopObject.StopObjectID,
                                    ReadingTime = readingTime,
                                    CreatedOn = DateTime.Now,
                                    ReadingDate = readingDate.Date.Add(TimeSpan.Parse(readingTime)),
                                    CalculationTypeID = obtaroData.CalculationTypes.First(a => a.MetaDataName.Equals("system", StringComparison.CurrentCultureIgnoreCase)).MetaDataID,
                                    DataInputMethodID = obtaroData.DataInpMethods.First(a => a.MetaDataName.Equals("manual", StringComparison.CurrentCultureIgnoreCase)).MetaDataID,
                                    ReadingNumber = 1,
                                    CreatedBy = obtaroData.LoggedInUser,
                                    ModifiedOn = DateTime.Now,
                                    ModifiedBy = obtaroData.LoggedInUser,
                                    ShouldSync = -1,
                                    IsCompleted = 0,
                                    AuthorityLevelID = obtaroData.AuthorityLevels.First(a => a.MetaDataName.Equals("pumper", StringComparison.CurrentCultureIgnoreCase)).MetaDataID
                                };
                    return ctxEM;
                // This case is reached by enum members with no label here and by numeric names
                // that Enum.Parse accepted. Callers get null and must handle it before casting.
                default: return null;
            }
        }
    }
}
