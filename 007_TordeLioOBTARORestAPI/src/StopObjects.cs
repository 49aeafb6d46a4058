/*
 * Takes stop objects sent from the mobile side, maps each one to a data-entity stop object, and
 * for tanks, wells, equipment and meters also builds a typed entity from the JSON in its
 * ObjectToken. While it builds that entity, it finds the matching stop object in the list built so
 * far and copies type-specific fields and an image value onto it. Nothing is written until every
 * item has been converted. Then each non-empty list is saved through its business-logic class with
 * CreateMany, stop objects first. Any exception, during mapping or saving, becomes a failed result
 * that carries the exception message.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using TordeLio.OBTARO.Common.Responses;
using TordeLio.OBTARO.DataEntities;
using TordeLio.OBTARO.BL.Interfaces;
using TordeLio.OBTARO.BL.Impls;
using TordeLio.OBTARO.Common.Utils;
using TordeLio.OBTARO.Model.ModelExt;
using acts = TordeLio.OBTARO.Model.ModelExt;

namespace TordeLio.OBTARO.RestAPI
{
    /// <summary>
    /// Holds no state of its own. SaveStopObjects creates its tank, well, meter and equipment
    /// business-logic objects on each call, while the stop-object one is passed in by the caller.
    /// </summary>
    public class StopObjects : BaseHttpClient
    {
        /// <summary>
        /// Returns a success result whose Result is the full list of mapped stop objects, including
        /// those whose type matched no case, or a failure result built from the exception message.
        /// </summary>
        public OBTAROApiResult<IEnumerable<TordeLio.OBTARO.DataEntities.StopObject>> SaveStopObjects(
            List<acts.StopObject> stopObjects,
            IStopObjectManagementBL stopObjectBL,
            long routeID)
        {
            // Stays null until the success result is built after all saves, so the catch block
            // normally passes a null Result.
            OBTAROApiResult<IEnumerable<TordeLio.OBTARO.DataEntities.StopObject>> apiResult = null;

            try
            {
                // There is one list per target entity. The lists are filled in the loop and saved
                // only after it, so nothing is written if converting any item throws.
                List<DataEntities.Tank> tanksToInsertOrUpdate = new List<DataEntities.Tank>();
                List<DataEntities.Well> wellToInsertOrUpdate = new List<DataEntities.Well>();
                List<DataEntities.Meter> meterToInsertOrUpdate = new List<DataEntities.Meter>();
                List<DataEntities.Equipment> equipmentToInsertOrUpdate = new List<DataEntities.Equipment>();
                List<DataEntities.StopObject> stopObjectToInsertOrUpdate = new List<DataEntities.StopObject>();
                List<DataEntities.StopObject> updatedStopObjects = new List<DataEntities.StopObject>();
                ITankBL tankObjBL = new TankObjectBL();
                IWell_WellBL wellObjBL = new WellObjectBL();
                IMeter_MeterReadingBL meterObjBL = new MeterObjectBL();
                IEquipmentBL equipmentBL = new EquipmentObjectBL();
                long tankStrappingId;

                // Foreach record in the mobile "so" collection, convert it into a dba.StopObject entity.
                foreach (var so in stopObjects)
                {
                    // AutoMapper needs a configured map from acts.StopObject to the data-entity
                    // StopObject. The mapped object is added to the save list before the switch,
                    // so every item is saved as a stop object whatever its type.
                    TordeLio.OBTARO.DataEntities.StopObject stopObject = AutoMapper.Mapper.Map<acts.StopObject, TordeLio.OBTARO.DataEntities.StopObject>(so);
                    // The type is upper-cased with the invariant culture and trimmed, so "tank "
                    // and "Tank" both select the TANK case. A null StopObjectType throws here and
                    // fails the whole call.
                    string stopObjectType = stopObject.StopObjectType.ToUpperInvariant().Trim();
                    JToken objectToken = so.ObjectToken;
                    stopObjectToInsertOrUpdate.Add(stopObject);

                    var extractablePropertiesToUpdate = new Dictionary<int, int>();

                    switch (stopObjectType)
                    {
                        case "TANK":
                            // Each typed case is skipped when ObjectToken is null, leaving only
                            // the plain stop object to be saved.
                            if (objectToken != null)
                            {
                                tankStrappingId = 0;
                                // Values missing from the token fall back to the defaults given, 0
                                // or null. PK comes from the token's "$id" property, TankType
                                // comes from the mobile object's ObjectSubTypeID, and
                                // ProductTypeID is fixed at 0. Unlike the other cases, StopID is
                                // copied as is, without .Value.
                                var convertedTankModel = new DataEntities.Tank()
                                {
                                    PK = JsonStaticHelpers.GetValue<long>(objectToken, "$id", 0),
                                    TankID = JsonStaticHelpers.GetValue<long>(objectToken, "ID", 0),
                                    StopID = stopObject.StopID,
                                    TankName = JsonStaticHelpers.GetValue<string>(objectToken, "Name", null),
                                    Disposition = JsonStaticHelpers.GetValue<string>(objectToken, "Disposition", null),
                                    TankType = so.ObjectSubTypeID,
                                    Latitude = JsonStaticHelpers.GetValue<decimal>(objectToken, "Latitude", 0),
                                    Longitude = JsonStaticHelpers.GetValue<decimal>(objectToken, "Longitude", 0),
                                    ProductTypeID = 0,
                                    IsActive = 1
                                };
                                tanksToInsertOrUpdate.Add(convertedTankModel);
                                tankStrappingId = JsonStaticHelpers.GetValue<long>(objectToken, "TankStrappingID", 0);

                                // The search covers every stop object mapped so far, not just the
                                // current one, and matches on type and on a StopObjectID equal to
                                // the token's "ID". For example, a token ID of 42 matches the
                                // entry whose StopObjectID is 42. FirstOrDefault takes the first
                                // of several matches.
                                TordeLio.OBTARO.DataEntities.StopObject soUpdated = stopObjectToInsertOrUpdate
                                    .Where(x => x.StopObjectType.Equals("TANK", StringComparison.CurrentCultureIgnoreCase)
                                            && x.StopObjectID == convertedTankModel.TankID)
                                    .ToList().FirstOrDefault();
                                if (soUpdated != null)
                                {
                                    // A matched tank's stop object gets the strapping ID and
                                    // disposition from the token, plus image value 2.
                                    soUpdated.TankStrappingID = tankStrappingId;
                                    soUpdated.StopObjectImage  = 2;
                                    soUpdated.Disposition = JsonStaticHelpers.GetValue<string>(objectToken, "Disposition", null);
                                    updatedStopObjects.Add(soUpdated);
                                }
                            }
                            break;
                        case "WELL":
                            if (objectToken != null)
                            {
                                // StopID.Value throws when the mapped stop object has no StopID,
                                // which sends the whole call to the catch block. The equipment and
                                // meter cases do the same.
                                DataEntities.Well wellObjectType = new DataEntities.Well()
                                {
                                    PK = JsonStaticHelpers.GetValue<long>(objectToken, "$id", 0),
                                    ProductTypeID = JsonStaticHelpers.GetValue<long>(objectToken, "ProductTypeID", 0),
                                    StopID = stopObject.StopID.Value,
                                    WellID = JsonStaticHelpers.GetValue<long>(objectToken, "ID", 0),
                                    WellName = JsonStaticHelpers.GetValue<string>(objectToken, "Name", null),
                                    ProducingMethodName = JsonStaticHelpers.GetValue<string>(objectToken, "ProducingMethodName", null),
                                    ProducingMethodStatus = JsonStaticHelpers.GetValue<string>(objectToken, "ProducingStatusName", null),
                                    ProducingStatusID = JsonStaticHelpers.GetValue<long>(objectToken, "ProducingStatusID", 0),
                                    ProducingMethodID = JsonStaticHelpers.GetValue<long>(objectToken, "ProducingMethodID", 0),
                                    WellObjectTypeID = JsonStaticHelpers.GetValue<long>(objectToken, "ObjectSubTypeID", 0),
                                    Latitude = JsonStaticHelpers.GetValue<decimal>(objectToken, "Latitude", 0),
                                    Longitude = JsonStaticHelpers.GetValue<decimal>(objectToken, "Longitude", 0),
                                    WellTypeID = so.ObjectSubTypeID,
                                    IsActive = 1
                                };
                                // SingleOrDefault throws if two mapped wells share the same
                                // StopObjectID, which fails the whole save. The equipment and
                                // meter lookups behave the same way.
                                var soUpdated = stopObjectToInsertOrUpdate
                                                .Where(x => x.StopObjectType.Equals("WELL", StringComparison.CurrentCultureIgnoreCase)
                                                        && x.StopObjectID == wellObjectType.WellID)
                                                .ToList().SingleOrDefault();
                                if (soUpdated != null)
                                {
                                    soUpdated.ProductTypeID = wellObjectType.ProductTypeID;
                                    // ProducingStatusName receives the token's
                                    // "ProducingStatusName" value, which the well entity holds in
                                    // ProducingMethodStatus. A matched well also gets image value
                                    // 1.
                                    soUpdated.ProducingStatusName = wellObjectType.ProducingMethodStatus;
                                    soUpdated.ProducingMethodName = wellObjectType.ProducingMethodName;
                                    soUpdated.StopObjectImage = 1;
                                    updatedStopObjects.Add(soUpdated);
                                }
                                // The well entity is queued whether or not a stop object matched.
                                // The equipment and meter entities are queued the same way.
                                wellToInsertOrUpdate.Add(wellObjectType);
                            }
                            break;
                        case "EQUIPMENT":
                            if (objectToken != null)
                            {
                                DataEntities.Equipment equipmentObjectType = new DataEntities.Equipment
                                {
                                     PK = JsonStaticHelpers.GetValue<long>(objectToken, "$id", 0),
                                     StopID = stopObject.StopID.Value,
                                     EquipmentID = JsonStaticHelpers.GetValue<long>(objectToken, "ID", 0),
                                     EquipmentName = JsonStaticHelpers.GetValue<string>(objectToken, "Name", null),
                                     EquipmentTypeID = JsonStaticHelpers.GetValue<long>(objectToken, "EquipmentTypeID", 0),
                                     Latitude = JsonStaticHelpers.GetValue<decimal>(objectToken, "Latitude", 0),
                                     Longitude = JsonStaticHelpers.GetValue<decimal>(objectToken, "Longitude", 0),
                                     IsActive = 1
                                };

                                var soUpdated = stopObjectToInsertOrUpdate
                                            .Where(x => x.StopObjectType.Equals("EQUIPMENT", StringComparison.CurrentCultureIgnoreCase)
                                                    && x.StopObjectID == equipmentObjectType.EquipmentID)
                                            .ToList().SingleOrDefault();
                                if (soUpdated != null)
                                {
                                    // For equipment, the stop object's ProductTypeID holds the
                                    // EquipmentTypeID read from the token, and its image value is
                                    // 5.
                                    soUpdated.ProductTypeID = equipmentObjectType.EquipmentTypeID;
                                    soUpdated.StopObjectImage = 5;
                                    updatedStopObjects.Add(soUpdated);
                                }

                                equipmentToInsertOrUpdate.Add(equipmentObjectType);
                            }
                            break;
                        case "METER":
                            if (objectToken != null)
                            {
                                DataEntities.Meter meterObjectType = new DataEntities.Meter
                                {
                                     PK = JsonStaticHelpers.GetValue<long>(objectToken, "$id", 0),
                                     ProductTypeID = JsonStaticHelpers.GetValue<long>(objectToken, "ProductTypeID", 0),
                                     StopID = stopObject.StopID.Value,
                                     MeterID = JsonStaticHelpers.GetValue<long>(objectToken, "ID", 0),
                                     MeterName = JsonStaticHelpers.GetValue<string>(objectToken, "Name", null),
                                     MeterTypeID = JsonStaticHelpers.GetValue<long>(objectToken, "MeterTypeID", 0),
                                     Latitude = JsonStaticHelpers.GetValue<decimal>(objectToken, "Latitude", 0),
                                     Longitude = JsonStaticHelpers.GetValue<decimal>(objectToken, "Longitude", 0),
                                     IsActive = 1
                                };

                                var soUpdated = stopObjectToInsertOrUpdate
                                            .Where(x => x.StopObjectType.Equals("METER", StringComparison.CurrentCultureIgnoreCase)
                                                    && x.StopObjectID == meterObjectType.MeterID)
                                            .ToList().SingleOrDefault();
                                if (soUpdated != null)
                                {
                                    // A matched meter gets the token's ProductTypeID, its
                                    // MeterTypeID as ProductSubTypeID, and image value 4.
                                    soUpdated.ProductTypeID = meterObjectType.ProductTypeID;
                                    soUpdated.ProductSubTypeID = meterObjectType.MeterTypeID;
                                    updatedStopObjects.Add(soUpdated);
                                    soUpdated.StopObjectImage = 4;
                                }

                                meterToInsertOrUpdate.Add(meterObjectType);
                            }
                            break;
                        // Any other type is saved only as a stop object.
                        default:
                            break;
                    }
                }
                // Save the stop objects, meters, tanks, equipment and wells.
                if (stopObjectToInsertOrUpdate.Count > 0)
                    stopObjectBL.CreateMany(stopObjectToInsertOrUpdate);
                // Each CreateMany runs only for a non-empty list, in this order. If a later call
                // throws, the earlier calls have already run, and this method does not undo them.
                if (meterToInsertOrUpdate.Count > 0)
                    meterObjBL.CreateMany(meterToInsertOrUpdate);
                if (tanksToInsertOrUpdate.Count > 0)
                    tankObjBL.CreateMany(tanksToInsertOrUpdate);                    
                if (equipmentToInsertOrUpdate.Count > 0)
                    equipmentBL.CreateMany(equipmentToInsertOrUpdate);                    
                if (wellToInsertOrUpdate.Count > 0)
                    wellObjBL.CreateMany(wellToInsertOrUpdate);

                // The Result is the list of mapped stop objects, carrying any type-specific fields
                // set in the loop.
                if (apiResult == null)
                    apiResult = ApiResultHelper.GetResult<IEnumerable<DataEntities.StopObject>>(true, string.Empty, string.Empty,
                                                                                                    stopObjectToInsertOrUpdate);
            }
            catch (Exception ex)
            {
                // Both message arguments receive the exception text.
                apiResult = ApiResultHelper.GetResult<IEnumerable<TordeLio.OBTARO.DataEntities.StopObject>>(
                                                                            false,
                                                                            ex.Message,
                                                                            ex.Message,
                                                                            apiResult != null ? apiResult.Result : null);
            }

            return apiResult;
        }
        
    }
}
