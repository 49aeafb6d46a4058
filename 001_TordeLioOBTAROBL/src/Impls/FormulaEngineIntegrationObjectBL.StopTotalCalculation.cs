/*
 * Computes a stop's daily totals from the formulas on its stop total attributes, and also provides
 * the formula and caching helpers used around that work. CalculateStopTotals_Optimized collects
 * the reading types the formulas name and has FillStopTotalReadingValues load their readings once
 * for the whole date window. It then recomputes each day under Globals.stopTotalDateLockObj using
 * that shared dictionary. The carry-forward and calculation helpers evaluate attribute formulas
 * through itfCompEngine. _UpdateStopTotalImmediatedly applies a single changed reading value to
 * the stored totals. StopNStopObjects, formulaeCache and attributeInfoCache are class-level caches
 * shared across calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using TordeLio.OBTARO.DAL;
using TordeLio.OBTARO.DAL.Interfaces;
using TordeLio.OBTARO.DataEntities;
using TordeLio.OBTARO.BL.Interfaces;
using TordeLio.OBTARO.BL.AppLevelData;
using TordeLio.OBTARO.Common.Utils;
using TordeLio.OBTARO.Common.DataObjects;
using System.Collections;
using TordeLio.OBTARO.Model;
using TordeLio.OBTARO.Model.ModelExt;
using TordeLio.OBTARO.Common.Requests;
using StopObject = TordeLio.OBTARO.DataEntities.StopObject;

namespace TordeLio.OBTARO.BL.Impls
{
    public partial class FormulaEngineIntegrationObjectBL : IFormulaEngineIntegrationObjectBL
    {
        /// <summary>
        /// Recomputes the stop totals of stopID for TotalDays days ending at date, using the totals
        /// metadata and reading types passed in. The readings are fetched once up front, and the
        /// per-day update then reads them from memory.
        /// </summary>
        public void CalculateStopTotals_Optimized(long stopID, DateTime date, int TotalDays,
            ReadingInfo allReadings, List<ReadingType> allRdngTypes, long routeID = -1, bool readFromDatabase = true,
            long stopObjectID = -1, long stopObjectTypeID = -1)
        {
            // Keyed by the reading types the formulas reference; each value starts as null and is
            // replaced by FillStopTotalReadingValues with a list or a per-date map.
            var stopReadingsDict = new Dictionary<ReadingType, Object>();
            var stopTotalsMeta = allReadings.StopTotalAttrs;
            // The stop's distinct StopObjectIDs are looked up once per stop and kept for later
            // calls; TryAdd leaves an entry that is already present unchanged.
            if (!StopNStopObjects.ContainsKey(stopID))
            {
                StopNStopObjects.TryAdd(stopID,
                    new HashSet<long?>(
                        this._stopObjDAL.GetStopObjects(new RequestContext { StopID = stopID })
                            .Select(x => x.StopObjectID)
                            .Distinct().ToList()));
            }
            // Only reading types named by at least one stop total formula end up as keys, so
            // readings no formula needs are never loaded.
            foreach (var stTotalAttr in stopTotalsMeta)
            {
                // Fills formulaeCache and attributeInfoCache for this formula before its
                // properties are resolved again here.
                _CacheAttributeInfoFromFormula(stTotalAttr.CalculationFormula, allRdngTypes);

                var formulaProps = GetPropertiesFromFormula(stTotalAttr.CalculationFormula);
                Dictionary<String, Object> latestAttrDict = new Dictionary<string, object>();

                foreach (var formulaProp in formulaProps)
                {
                    // The text before the first separator is the entity and the text after the
                    // last is the attribute. For example, Entity_Mid_Attr gives entity Entity and
                    // name Attr. A property with no separator gives an empty attribute name.
                    var arr = formulaProp.Split(StringUtils.UnderScoreStr.ToArray());

                    var EntityName = arr.FirstOrDefault().Trim();
                    var PropName = arr.Count() > 1 ? arr[arr.Count() - 1] : string.Empty;

                    // The entity name is matched against EntityRealName ignoring case, and the
                    // first matching reading type wins.
                    var rType
                        = allRdngTypes.Where(x => x.EntityRealName.Equals(EntityName, StringComparison.InvariantCultureIgnoreCase))
                            .FirstOrDefault();

                    // Two formulas that name the same reading type add it only once, so its
                    // readings are fetched only once.
                    if (rType != null && !stopReadingsDict.ContainsKey(rType))
                    {
                        stopReadingsDict[rType] = null;
                    }
                }
            }

            // Mutates stopReadingsDict in place; the parallel loop below depends on it being
            // complete first.
            FillStopTotalReadingValues(stopID, date, TotalDays,
                                                        stopReadingsDict);

            // Every iteration takes the same global lock, so days are processed one at a time but
            // in no fixed order. The per-day update must not rely on neighbouring days having run
            // first.
            Parallel.For(0, TotalDays, x =>
            {
                lock (Globals.stopTotalDateLockObj)
                {
                    // x runs from 0 to TotalDays - 1. With TotalDays = 3 and date = the 10th, the
                    // days updated are the 10th, 9th and 8th.
                    var currentDate = date.AddDays(-x);
                    this._UpdateStopTotalsForGivenDate_Optimized(stopID, currentDate, stopTotalsMeta, allRdngTypes,
                                                                 stopReadingsDict, allReadings);
                }
            });
        }

        /// <summary>
        /// Replaces each value in stopReadingsDict with the readings for the window from date -
        /// TotalDays to date. Standard reading types get a typed list from their own DAL. Custom
        /// reading types get a dictionary from day to the decimal and integer values recorded that
        /// day.
        /// </summary>
        private void FillStopTotalReadingValues(long stopID, DateTime date,
            int TotalDays, Dictionary<ReadingType, Object> stopReadingsDict)
        {
            var KeysList = stopReadingsDict.Keys.ToList<ReadingType>();

            // Collects reading types that are not flagged as standard, so they can be loaded
            // together in one query after the loop.
            var customRTypeKeysList = new List<ReadingType>();

            foreach (ReadingType readingType in KeysList)
            {
                // The window starts TotalDays before date. For date = the 10th and TotalDays = 3
                // it runs from the 7th to the 10th, one day wider than the days the caller
                // updates.
                var rc = new RequestContext
                    {
                        Mode = StringConsts.StopTotalContextMode,
                        StopID = stopID,
                        FromDate = date.AddDays(-1 * TotalDays),
                        ToDate = date,
                        ReadingTypeID = readingType.EntityID,
                        ObjectType = readingType.ObjectTypeName
                    };

                #region Datatypes

                // Only IsCustom equal to 0 is treated as a standard type; a null or any other
                // value sends the type to the custom path.
                if (readingType.IsCustom.HasValue && readingType.IsCustom.Value == 0)
                {
                    // Dispatch is on ObjectTypeName and then EntityRealName, ignoring case. A
                    // standard type matching no branch keeps its null value.
                    if (readingType.ObjectTypeName.Equals("Well", StringComparison.CurrentCultureIgnoreCase))
                    {
                        if (readingType.EntityRealName.Equals("WellReading", StringComparison.CurrentCultureIgnoreCase))
                        {
                            stopReadingsDict[readingType] = this._wellReadingDAL.GetMany(rc).ToList<WellReading>();
                        }
                        else if (readingType.EntityRealName.Equals("WellTestReading",
                                                                   StringComparison.CurrentCultureIgnoreCase))
                        {
                            // Test readings, run tickets and LACT tickets drop rows flagged
                            // IsDeleted = 1; plain readings are taken as the DAL returns them.
                            stopReadingsDict[readingType] =
                                this._wellTestsDAL.GetMany(rc).Where(x => x.IsDeleted != 1 || x.IsDeleted == null)
                                    .ToList<WellTest>();
                        }
                    }
                    else if (readingType.ObjectTypeName.Equals("Tank", StringComparison.CurrentCultureIgnoreCase))
                    {
                        if (readingType.EntityRealName.Equals("SinglePhaseOilTankReading",
                                                              StringComparison.CurrentCultureIgnoreCase))
                        {
                            stopReadingsDict[readingType] =
                                this._spOilTankDAL.GetMany(rc).ToList<SinglePhaseOilTankReading>();
                        }
                        else if (readingType.EntityRealName.Equals("SinglePhaseWaterTankReading",
                                                                   StringComparison.CurrentCultureIgnoreCase))
                        {
                            stopReadingsDict[readingType] =
                                this._spWaterTankDAL.GetMany(rc).ToList<SinglePhaseWaterTankReading>();
                        }
                        else if (readingType.EntityRealName.Equals("DualPhaseOilWaterTankReading",
                                                                   StringComparison.CurrentCultureIgnoreCase))
                        {
                            stopReadingsDict[readingType] =
                                this._dpOilWaterTankDAL.GetMany(rc).ToList<DualPhaseOilWaterTankReading>();
                        }
                        else if (readingType.EntityRealName.Equals("TankRunTicket",
                                                                   StringComparison.CurrentCultureIgnoreCase))
                        {
                            stopReadingsDict[readingType] =
                                this._tankRunTicketDAL.GetMany(rc).Where(x => x.IsDeleted != 1 || x.IsDeleted == null)
                                    .ToList<TankRunTicket>();
                        }
                    }
                    else if (readingType.ObjectTypeName.Equals("Meter", StringComparison.CurrentCultureIgnoreCase))
                    {
                        if (readingType.EntityRealName.Equals("DigitalMeterGASReading",
                                                              StringComparison.CurrentCultureIgnoreCase))
                        {
                            stopReadingsDict[readingType] =
                                this._digGasMeterDAL.GetMany(rc).ToList<DigitalMeterGasReading>();
                        }
                        else if (readingType.EntityRealName.Equals("DigitalMeterOilWaterReading",
                                                                   StringComparison.CurrentCultureIgnoreCase))
                        {
                            stopReadingsDict[readingType] =
                                this._digOilWaterMeterDAL.GetMany(rc).ToList<DigitalMeterOilWaterReading>();
                        }
                        else if (readingType.EntityRealName.Equals("LACTMeterReading",
                                                                   StringComparison.CurrentCultureIgnoreCase))
                        {
                            stopReadingsDict[readingType] = this._lactMeterReadingDAL.GetMany(rc).ToList<LactMeterReading>();
                        }
                        else if (readingType.EntityRealName.Equals("MeterLACTTicket",
                                                                   StringComparison.CurrentCultureIgnoreCase))
                        {
                            stopReadingsDict[readingType] =
                                this._lactMeterTicketDAL.GetMany(rc).Where(x => x.IsDeleted != 1 || x.IsDeleted == null)
                                    .ToList<MeterLactTicket>();
                        }
                    }
                    else if (readingType.EntityRealName.Equals("EquipmentReading",
                                                               StringComparison.CurrentCultureIgnoreCase))
                    {
                        // EquipmentReading is matched by entity name alone, whatever the object
                        // type, once Well, Tank and Meter have not matched.
                        stopReadingsDict[readingType] =
                                this._equipmentReadingDAL.GetMany(rc).ToList<EquipmentReading>();
                    }

                    #endregion Datatypes
                }
                else
                    customRTypeKeysList.Add(readingType);
            }

            // A single query covers every custom reading type by passing their IDs together. It
            // runs even when no custom types were collected.
            var p = _CustomReadingDAL.GetMany(new RequestContext
            {
                Mode = StringConsts.StopTotalContextMode,
                ReadingTypeIDs = customRTypeKeysList.Select(x => x.EntityID).ToList<long?>(),
                StopID = stopID,
                FromDate = date.AddDays(-1 * TotalDays),
                ToDate = date,
                ObjectType = string.Empty
            }).ToList<CustomReading>();

            // ReadingID.Value is read for each row, so a custom reading for this stop with a null
            // ReadingID would throw here.
            HashSet<long> readingIDSet = new HashSet<long>(p.Where(x => x.StopID == stopID)
                .ToList<CustomReading>().Select(x => x.ReadingID.Value).Distinct());

            var decimalRdngs = new List<DecimalReading>();
            var intRdngs = new List<IntegerReading>();

            // The value rows are fetched only when there are reading headers; otherwise every
            // custom type gets an empty per-date map.
            if (readingIDSet.Count > 0)
            {
                RequestContext customRC = new RequestContext
                {
                    Mode = StringConsts.StopTotalContextMode,
                    StopID = stopID,
                    StopReadingIDs = readingIDSet
                };

                // Decimal and integer values are loaded for all reading IDs at once and split per
                // reading type in memory below.
                decimalRdngs = _CustomDecimalRDAL.GetMany(customRC).ToList();
                intRdngs = _CustomIntRDAL.GetMany(customRC).ToList();
            }

            foreach (ReadingType readingType in customRTypeKeysList)
            {
                // Maps the calendar day (time dropped) to the decimal and integer value rows of
                // all this type's readings on that day.
                var stopReadingsDictData = new Dictionary<DateTime, Tuple<List<DecimalReading>, List<IntegerReading>>>();
                // Headers are matched to the type by ReadingEntityID, without the StopID filter
                // that built readingIDSet.
                var custReadings = p.Where(x => x.ReadingEntityID == readingType.EntityID);

                if (readingIDSet.Count > 0)
                {
                    // Grouping by day and reading ID gives one group per reading header. Several
                    // headers on the same day are then merged into one entry.
                    foreach (var custDate in custReadings.GroupBy(x => new
                    {
                        Date = x.ReadingDate.Date,
                        ReadingID = x.ReadingID.Value
                    }))
                    {
                        var decimalRdng = decimalRdngs.Where(x => x.ReadingID.Value.Equals(custDate.Key.ReadingID)).ToList();
                        var intRdng = intRdngs.Where(x => x.ReadingID.Value.Equals(custDate.Key.ReadingID)).ToList();

                        // A second reading on a day already present appends its values to that
                        // day's lists. For example, readings 5 and 8 on the 9th end up in one pair
                        // of lists.
                        if (stopReadingsDictData.ContainsKey(custDate.Key.Date))
                        {
                            var existingData = stopReadingsDictData[custDate.Key.Date];
                            if (existingData != null && existingData.Item1 != null && existingData.Item2 != null)
                            {
                                existingData.Item1.AddRange(decimalRdng);
                                existingData.Item2.AddRange(intRdng);
                            }

                        }
                        else
                            stopReadingsDictData[custDate.Key.Date] = new Tuple<List<DecimalReading>, List<IntegerReading>>(decimalRdng, intRdng);
                    }
                }

                // Custom types get this map as their value instead of a list, so consumers must
                // check the value's type per reading type.
                stopReadingsDict[readingType] = stopReadingsDictData;
            }
        }
       
        /// <summary>
        /// For Carryforward Attributes, uses customFormula if entered, if not uses attribute value with same name as Source Attribute
        /// </summary>
        private Object _GetValueForCarryForward(Object SourceReading, ReadingType readingType,
                                                AttributeInfo attrInfo, ReadingInfo fullReadings, IFDGData obtaroData,
                                                List<AttributeInfo> allAttrs = null, StopObject sobj = null)
        {
            // Returns null when there is nothing to carry forward or the formula cannot be
            // evaluated. Otherwise it returns a decimal or the engine's object result.
            Object result = null;
            var formulaPropValPairs = new Dictionary<string, Object>();
            // This writes back to attrInfo, so the defaulted formula stays on the shared
            // AttributeInfo for later calls. A carry-forward type other than none with a blank
            // formula defaults to the attribute's own name wrapped in the property indicators.
            attrInfo.CarryForwardFormula = !attrInfo.CarryForwardTypeName.ToLower().Equals("none") &&
                                           string.IsNullOrWhiteSpace(attrInfo.CarryForwardFormula)
                                               ? StringUtils.PropertyBeginIndicator + attrInfo.AttributeName +
                                                 StringUtils.PropertyEndIndicator
                                               : attrInfo.CarryForwardFormula;
            // Upper-case and mixed-case IF( are turned into if(, which is the form the downtime
            // check below looks for.
            attrInfo.CarryForwardFormula = attrInfo.CarryForwardFormula.Replace("IF(", "if(").Replace("If(", "if(");
            // A count of -1 from GetDaysFromLastReading ends the evaluation with null. Any other
            // count is supplied to the formula under the key days_from_lastreading().
            if (attrInfo.CarryForwardFormula.ToLower().Contains("days_from_lastreading()"))
            {
                var count = GetDaysFromLastReading(SourceReading, fullReadings, readingType);
                if (count == -1)
                    return result;
                formulaPropValPairs["days_from_lastreading()"] = count;
            }

            // Aggregate functions are replaced by their computed values first. If that leaves a
            // plain number, such as 12.5, it is returned without calling the engine.
            string formula = _ReplaceAggregateFunctionsWithValues(
                SourceReading, attrInfo.CarryForwardFormula, obtaroData,
                fullReadings, attrInfo, allAttrs);


            if (!string.IsNullOrWhiteSpace(formula))
            {
                decimal d;
                if (decimal.TryParse(formula, out d))
                    return d;
            }

            // The properties are read from the formula after aggregate replacement, so they match
            // the text the engine will evaluate.
            var formulaProps = GetPropertiesFromFormula(formula);

            foreach (var propName in formulaProps)
            {
                // A property that appears twice keeps the value from its last lookup.
                object val = _GetAttributeValue(SourceReading, propName, attrInfo, fullReadings, obtaroData, formula,
                                          null, false, null, allAttrs, null, sobj);
                var key = propName;
                if (!formulaPropValPairs.ContainsKey(key))
                    formulaPropValPairs.Add(key, val);
                else
                    formulaPropValPairs[key] = val;
            }

            // When every value is null or blank the result is null rather than an engine
            // evaluation. A days_from_lastreading() count is never null, so its presence prevents
            // this return.
            if (formulaPropValPairs.Values.All(x => x == null || string.IsNullOrWhiteSpace(x.ToString())))
                return null;

            // Text, date and bit attributes are evaluated to an object; every other data type goes
            // to the numeric path.
            if (attrInfo.AttributeDataType.Equals("nvarchar") || attrInfo.AttributeDataType.Equals("string")
                || attrInfo.AttributeDataType.Equals("datetime") || attrInfo.AttributeDataType.Equals("bit"))
            {
                if (formulaPropValPairs.Keys != null && formulaPropValPairs.Keys.Count == 1
                    && !attrInfo.AttributeDataType.ToLower().Equals("datetime")
                    && !formulaPropValPairs.Keys.First().Contains("_"))
                {
                    var rs = formulaPropValPairs.First();
                    result = rs.Value;
                }
                // Semicolons become commas before conversion, so either can separate function
                // arguments in stored formulas.
                result = itfCompEngine
                    .EvaluateToObject(ConvertFormulaToExpression(formula.Replace(";", ",")),
                        formulaPropValPairs,
                        true);
            }
            else
            {
                // Downtime is special-cased when the attribute is named downtime, a formula key is
                // exactly downtime in any case, and the formula has an if( call.
                bool isDowntimeFormula = false;
                if (attrInfo.AttributeName.ToLower().Equals("downtime"))
                {
                    if (formulaPropValPairs.Keys.Select(x => x.ToLower()).Contains("downtime"))
                    {
                        if (!string.IsNullOrWhiteSpace(formula) && formula.ToLower().Contains("if("))
                        {
                            isDowntimeFormula = true;
                        }
                    }
                }
                // Any engine exception is swallowed. A non-downtime formula then returns null, and
                // a downtime formula starts from 0.
                try
                {
                    if (isDowntimeFormula)
                    {
                        var obj = itfCompEngine
                          .EvaluateToObject(ConvertFormulaToExpression(formula.Replace(";", ",")), formulaPropValPairs,
                              true);
                        if (obj == null)
                            return null;

                        decimal d;
                        if (decimal.TryParse(obj.ToString(), out d))
                            result = d;
                    }
                    else
                    {
                        result = itfCompEngine
                            .EvaluateToDecimal(ConvertFormulaToExpression(formula.Replace(";", ",")),
                                formulaPropValPairs,
                                true);
                    }
                }
                catch (Exception)
                {
                    // A failed downtime evaluation becomes 0 here, and the check below may still
                    // turn that 0 into null.
                    if (isDowntimeFormula)
                    {
                        if (result == null)
                            result = 0;
                    }
                }
                // A zero downtime result is kept only when the source downtime value is itself 0.
                // For example, with a null source downtime, a result of 0 becomes null.
                if (isDowntimeFormula)
                {
                    var dTimeObj = formulaPropValPairs[formulaPropValPairs.Keys.First(x => x.ToLower().Equals("downtime"))];
                    if (result != null && result.ToString() == "0")
                    {
                        if (dTimeObj == null || dTimeObj.ToString() != "0")
                            result = null;
                    }
                }


            }
            return result;
        }

        /// <summary>
        /// Delegates to GetValueForDependentAttribute and returns its value only when the tuple's
        /// success flag is true, and null otherwise.
        /// </summary>
        private Object _GetValueForCalculation(Object SourceReading, ReadingType readingType,
                                                   AttributeInfo attrInfo, ReadingInfo fullReadings, IFDGData obtaroData,
                                                   List<AttributeInfo> allAttrs = null, StopObject sobj = null)
        {
            var getValueRslt = GetValueForDependentAttribute(SourceReading, attrInfo, fullReadings,
                                            readingType, obtaroData, null, allAttrs, sobj);
                                          
            return getValueRslt.Item1 ? getValueRslt.Item2 : null;
        }

        /// <summary>
        /// Parses a formula once and keeps its property list in formulaeCache. It also caches the
        /// AttributeInfo of each property that names a known reading type under the key entity name
        /// + attribute name.
        /// </summary>
        private void _CacheAttributeInfoFromFormula(string formula, List<ReadingType> allRdngTypes)
        {
            // A formula already cached is skipped entirely, so attribute info for it is never
            // looked up again.
            if (formulaeCache.ContainsKey(formula))
                return;

            var formulaProps = GetPropertiesFromFormula(formula);

            formulaeCache.Add(formula, formulaProps);
            foreach (var formulaProp in formulaProps)
            {
                var arr = formulaProp.Split(StringUtils.UnderScoreStr.ToArray());

                var EntityName = arr.FirstOrDefault().Trim();
                var PropName = arr.Count() > 1 ? arr[arr.Count() - 1] : string.Empty;

                var rType
                    = allRdngTypes.Where(x => x.EntityRealName.Equals(EntityName, StringComparison.InvariantCultureIgnoreCase))
                        .FirstOrDefault();

                if (rType != null)
                {
                    // Attributes are loaded per reading type and view and matched by name ignoring
                    // case. An unmatched name caches nothing.
                    AttributeInfo aInfo
                        = this._AttrInfoDAL.GetManyByReadingTypeID
                        (
                                new RequestContext { ReadingTypeID = rType.EntityID, ReadingViewID = rType.EntityViewID }
                        ).Where(x => x.AttributeName.Equals(PropName, StringComparison.InvariantCultureIgnoreCase)).FirstOrDefault();

                    // The key joins the formula's entity text to the stored attribute name with no
                    // separator. For example, WellReading and OilVolume give WellReadingOilVolume.
                    if (aInfo != null && !attributeInfoCache.ContainsKey(EntityName + aInfo.AttributeName))
                    {
                        attributeInfoCache.Add(EntityName + aInfo.AttributeName, aInfo);
                    }
                }
            }

        }

        /// <summary>
        /// Applies one changed attribute value to every stop total whose formula uses that
        /// attribute. It adjusts the stored total by the change instead of re-evaluating the
        /// formula.
        /// </summary>
        private void _UpdateStopTotalImmediatedly(long stopID, DateTime readingDate,
            Object prevValue, Object latestValue, AttributeInfo attr,
            IEnumerable<StopTotalAttributeInfo> stopTotalsMeta, ReadingInfo allReadings)
        {
            foreach (var stAttrInfo in stopTotalsMeta)
            {
                bool anyPropEquals = false;
                var formulaProps = GetPropertiesFromFormula(stAttrInfo.CalculationFormula);
                Dictionary<String, Object> latestAttrDict = new Dictionary<string, object>();

                foreach (var formulaProp in formulaProps)
                {
                    var arr = formulaProp.Split(StringUtils.UnderScoreStr.ToArray());

                    var EntityName = arr.FirstOrDefault().Trim();
                    var PropName = arr.Count() > 1 ? arr[arr.Count() - 1] : string.Empty;

                    // The attribute name matches ignoring case, but the entity name must match
                    // exactly.
                    if (PropName.Equals(attr.AttributeName, StringComparison.CurrentCultureIgnoreCase) 
                        && EntityName.Equals(attr.AttributeEntityName))
                    {
                        anyPropEquals = true;
                        break;
                    }

                }

                if (anyPropEquals)
                {
                    decimal calcValue = 0;
                    // The existing total is found by attribute, stop and calendar day, so
                    // readingDate must carry no time part to match.
                    var stopTotalValue = allReadings.StopTotals
                            .FirstOrDefault(a => a.AttributeID.Equals(stAttrInfo.StopTotalAttributeID.Value)
                                && a.StopID.Equals(stopID) && a.StopTotalDate.Value.Date.Equals(readingDate));
                    if (stopTotalValue != null)
                    {
                        // prevValue and latestValue are unboxed as decimal, so both must be
                        // non-null boxed decimals. For example, a stored 100 with prev 20 and
                        // latest 35 becomes 115, and a null stored value counts as 0.
                        calcValue = (stopTotalValue.Value.HasValue ? stopTotalValue.Value.Value : 0) - (decimal)prevValue + (decimal)latestValue;
                        stopTotalValue.Value = calcValue;
                    }
                    else
                        calcValue = (decimal)latestValue;
                    // Called whether or not a total existed; with none found, the latest value
                    // alone is passed as the new total.
                    _AddOrUpdateStopTotals(calcValue, stopID, readingDate, stAttrInfo, allReadings);
                }
            }
        }
    }

}
