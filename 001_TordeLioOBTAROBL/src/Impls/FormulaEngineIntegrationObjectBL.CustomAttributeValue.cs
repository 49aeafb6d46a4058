/*
 * Looks up one custom attribute value of a reading for the formula engine. It first resolves the
 * target attribute definition: either the AttrInfo passed in, or a case-insensitive name match
 * among the reading type's attributes, taken from allAttrs when given or else from the attribute
 * DAL. Then it picks a reading table by the definition's data type. When PropName is null or empty
 * it reads from the collections preloaded in fullReadings; otherwise it queries the per-type DALs
 * for the reading's date and stop object. Missing definitions or readings give null, and missing
 * strings give string.Empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TordeLio.OBTARO.BL.Interfaces;
using TordeLio.OBTARO.Common;
using TordeLio.OBTARO.DataEntities;
using TordeLio.OBTARO.Model.ModelExt;
using TordeLio.OBTARO.DAL.Interfaces;
using TordeLio.OBTARO.Common.Requests;

namespace TordeLio.OBTARO.BL.Impls
{
    public partial class FormulaEngineIntegrationObjectBL : IFormulaEngineIntegrationObjectBL
    {
        /// <summary>
        /// ReadingObj must be a CustomReading to get a value. fullReadings supplies the preloaded
        /// values, and allAttrs, when not null, replaces the DAL lookup of attribute definitions.
        /// </summary>
        private object _GetCustomAttributeValue(object ReadingObj, AttributeInfo AttrInfo, ReadingType ReadingTypeMeta, string EntityName, string PropName, ReadingInfo fullReadings, List<AttributeInfo> allAttrs = null)
        {
            // Stays null on every path that finds no matching row or has an unhandled data type,
            // so null is the general "no value" result.
            object ReadingValue = null;

            //Find destinated AttributeInfo 
            AttributeInfo DestAttrInfo = null;
            // EntityName is dereferenced here, so it must not be null. When it equals PropName,
            // the caller's AttrInfo is already the target and no lookup is done.
            if (EntityName.Equals(PropName))
            {
                DestAttrInfo = AttrInfo;
            }
            else
            {
                if (allAttrs == null)
                {
                    // Fetches every attribute of this reading type in AttrInfo's view and matches
                    // the name case-insensitively. With duplicate names, the first one returned
                    // wins.
                    DestAttrInfo = _AttrInfoDAL.GetManyByReadingTypeID(new RequestContext
                    {
                        ReadingTypeID = ReadingTypeMeta.EntityID,
                        ReadingViewID = AttrInfo.EntityViewID
                    })
                    .Where(x => x.AttributeName.ToLower().Equals(EntityName.ToLower())).FirstOrDefault();
                }
                else
                {
                    // Applies the same reading type, view and name filter in memory to the
                    // supplied list, so no DAL call is made. Attributes from other types or views
                    // in the list are ignored.
                    DestAttrInfo = allAttrs.Where(x => x.ReadingTypeID == ReadingTypeMeta.EntityID && x.EntityViewID == AttrInfo.EntityViewID && x.AttributeName.ToLower().Equals(EntityName.ToLower()))
                                    .FirstOrDefault();
                }

            }

            // An unknown attribute name ends the lookup before any reading data is checked.
            if (DestAttrInfo == null) return null;

            var crHdr = ReadingObj as CustomReading;

            // Both branches below need this check to pass. So even the DAL branch returns null
            // when the preloaded header list is empty, or when ReadingObj is not a CustomReading.
            if (fullReadings == null ||
                fullReadings.CustomReadings == null ||
                fullReadings.CustomReadings.CustomReadings.Count <= 0 ||
                crHdr == null)
                return ReadingValue;

            // A null or empty PropName selects the preloaded collections; any other value selects
            // the DAL queries keyed by date.
            if (string.IsNullOrEmpty(PropName))
            {

                // Data types are compared with exact, case-sensitive Equals, except the time case,
                // which uses Contains. Any other data type string leaves the value null.
                if (DestAttrInfo.AttributeDataType.Equals("nvarchar"))
                {
                    var ReadingS = fullReadings.CustomReadings.StringReadings
                        .Where(x => x.AttributeID == DestAttrInfo.AttributeID && x.ReadingID == crHdr.ReadingID && x.ReadingID == crHdr.ReadingID).FirstOrDefault();

                    // A missing row or a null VALUE yields string.Empty rather than null, unlike
                    // the other data types.
                    ReadingValue = ReadingS == null || ReadingS.VALUE == null ? string.Empty : ReadingS.VALUE;
                }
                else if (DestAttrInfo.AttributeDataType.Equals("decimal"))
                {
                    var ReadingS = fullReadings.CustomReadings.DecimalReadings
                        .Where(x => x.AttributeID == DestAttrInfo.AttributeID && x.ReadingID == crHdr.ReadingID).FirstOrDefault();
                    if (ReadingS != null)
                        ReadingValue = ReadingS.Value;
                }
                else if (DestAttrInfo.AttributeDataType.Equals("int"))
                {
                    var ReadingS = fullReadings.CustomReadings.IntegerReadings
                        .Where(x => x.AttributeID == DestAttrInfo.AttributeID && x.ReadingID == crHdr.ReadingID).FirstOrDefault();
                    if (ReadingS != null)
                    {
                        // AttributeTypeName must not be null here. For a picklist, a stored 0
                        // means nothing was picked, so null is returned at once.
                        if (DestAttrInfo.AttributeTypeName.ToLower().Equals("picklist"))
                        {
                            if (ReadingS.Value.HasValue)
                            {
                                if (ReadingS.Value.Value.Equals(0)) // Pick list with 0 ==> empty
                                {
                                    ReadingValue = null;
                                    return ReadingValue;
                                }
                            }
                        }
                        // Returns the nullable int as stored, so a row with no value still yields
                        // null.
                        ReadingValue = ReadingS.Value;
                    }
                }
                else if (DestAttrInfo.AttributeDataType.Contains("time"))
                {
                    // Contains("time") routes any data type whose name has "time" in it, for
                    // example "datetime" or "time", to the date readings.
                    var ReadingS = fullReadings.CustomReadings.DateReadings
                       .Where(x => x.AttributeID == DestAttrInfo.AttributeID && x.ReadingID == crHdr.ReadingID).FirstOrDefault();
                    if (ReadingS != null)
                    {
                        if (ReadingS.Value.HasValue)
                        {
                            // DateTime.MinValue is treated as an unset date and leaves the result
                            // null.
                            if (!ReadingS.Value.Value.Equals(DateTime.MinValue))
                            {
                                ReadingValue = Convert.ToDateTime(ReadingS.Value);
                            }
                        }
                    }
                }
                else if(DestAttrInfo.AttributeDataType.Equals("bit"))
                {
                    var ReadingS = fullReadings.CustomReadings.BitReadings
                        .Where(x => x.AttributeID == DestAttrInfo.AttributeID && x.ReadingID == crHdr.ReadingID).FirstOrDefault();
                    if (ReadingS != null)
                    {
                        // A bit row without a value leaves the result null rather than false.
                        if (ReadingS.Value.HasValue)
                        {
                            ReadingValue = ReadingS.Value;
                        }
                    }
                }
            }
            else
            {
                // When a property name is given, values come from the stored readings for the
                // given reading's day and site rather than from the loaded collections, and
                // are matched to the given reading's ReadingID.
                var criDt = crHdr.ReadingDate;
                // A reading with an unset date cannot be matched to stored rows by day, so no
                // lookup is attempted.
                if (criDt.Equals(DateTime.MinValue)) return null;


                long StopObjectId = crHdr.StopObjectID;
                long StopObjectTypeId = crHdr.ObjectTypeID;

                // ReadingID is dereferenced with .Value, so the given reading must carry a
                // ReadingID here or this throws.
                long ReadingID = crHdr.ReadingID.Value;


                if (DestAttrInfo.AttributeDataType.Equals("nvarchar"))
                {
                    // Queries rows for the single day criDt to criDt and the reading's stop
                    // object. Among them, the first row with this ReadingID and AttributeID is
                    // taken.
                    var ReadingS = _CustomStringRDAL.GetMany(new RequestContext
                    {
                        FromDate = criDt,
                        ToDate = criDt,
                        StopObjectID = StopObjectId
                    }).FirstOrDefault(a => a.ReadingID.Equals(ReadingID) && a.AttributeID.Equals(DestAttrInfo.AttributeID));

                    // Uses the same empty-string rule as the preloaded string branch.
                    ReadingValue = ReadingS == null || ReadingS.VALUE == null ? string.Empty : ReadingS.VALUE;
                }
                else if (DestAttrInfo.AttributeDataType.Equals("decimal"))
                {
                    // The decimal, int and date queries also pass StopObjectTypeID, narrowing the
                    // rows to the reading's object type.
                    var ReadingS = _CustomDecimalRDAL.GetMany(new RequestContext
                    {
                        FromDate = criDt,
                        ToDate = criDt,
                        StopObjectID = StopObjectId,
                        StopObjectTypeID = StopObjectTypeId
                    }).FirstOrDefault(a => a.ReadingID.Equals(ReadingID) && a.AttributeID.Equals(DestAttrInfo.AttributeID));

                    if (ReadingS != null)
                        ReadingValue = ReadingS.Value;
                }
                else if (DestAttrInfo.AttributeDataType.Equals("int"))
                {
                    var ReadingS = _CustomIntRDAL.GetMany(new RequestContext
                    {
                        FromDate = criDt,
                        ToDate = criDt,
                        StopObjectID = StopObjectId,
                        StopObjectTypeID = StopObjectTypeId
                    }).FirstOrDefault(a => a.ReadingID.Equals(ReadingID) && a.AttributeID.Equals(DestAttrInfo.AttributeID));

                    if (ReadingS != null)
                    {
                        // Repeats the preloaded branch's picklist rule, where a stored 0 returns
                        // null before the value is assigned.
                        if (DestAttrInfo.AttributeTypeName.ToLower().Equals("picklist"))
                        {
                            if (ReadingS.Value.HasValue)
                            {
                                if (ReadingS.Value.Value.Equals(0)) // Pick list with 0 ==> empty
                                {
                                    ReadingValue = null;
                                    return ReadingValue;
                                }
                            }
                        }
                        ReadingValue = ReadingS.Value;
                    }
                }
                else if (DestAttrInfo.AttributeDataType.Contains("time"))
                {
                    var ReadingS = _CustomDateTimeRDAL.GetMany(new RequestContext
                    {
                        FromDate = criDt,
                        ToDate = criDt,
                        StopObjectID = StopObjectId,
                        StopObjectTypeID = StopObjectTypeId
                    }).FirstOrDefault(a => a.ReadingID.Equals(ReadingID) && a.AttributeID.Equals(DestAttrInfo.AttributeID));

                    // Here the stored value is converted as found, without the DateTime.MinValue
                    // check used in the preloaded branch.
                    if (ReadingS != null)
                        ReadingValue = Convert.ToDateTime(ReadingS.Value);
                }
            }

            // Reached with null when no branch matched the data type or no row was found.
            return ReadingValue;
        }
    }
}
