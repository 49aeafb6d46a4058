/*
 * Computes formula-based daily totals for one stop and stores them in a shared StopTotals list.
 * _UpdateStopTotalsForGivenDate_Optimized takes each stop-total attribute, reads the variable
 * names out of its formula and resolves each one to a value. _GetStopTotalValFromDict gets that
 * value by summing the stop's readings for the day from a preloaded dictionary keyed by reading
 * type. The engine then evaluates the rewritten formula, and _AddOrUpdateStopTotals writes the
 * rounded result under a global lock. _FormatFormula and _FormatCustValidationFormula rewrite raw
 * formula text into the engine's syntax, and a lookup or evaluation failure becomes 0 rather than
 * an exception.
 */
namespace TordeLio.OBTARO.BL.Impls
{
    #region Using ...

    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Interfaces;
    using TordeLio.OBTARO.Common.Utils;
    using TordeLio.OBTARO.DataEntities;
    using Tordelio.OBTARO.FormulaEngine.Interfaces;

    using TordeLio.OBTARO.Common.DataObjects;
    using System.Text.RegularExpressions;
    using TordeLio.OBTARO.DAL.Impls;
    using TordeLio.OBTARO.Model;
    using TordeLio.OBTARO.Model.ModelExt;
    using TordeLio.OBTARO.DAL.Interfaces;
    using TordeLio.OBTARO.DAL;
    using System.Xml.XPath;

    #endregion
    
    public partial class FormulaEngineIntegrationObjectBL : IFormulaEngineIntegrationObjectBL
	{
        #region Stop Total Related Code

        /// <summary>
        /// Updates the stop totals for given date_ optimized.
        /// </summary>
        /// <param name="stopID">The stop ID.</param>
        /// <param name="dateTime">The date time.</param>
        /// <param name="stopTotalsMeta">The stop totals meta.</param>
        /// <param name="rdngTypes">The RDNG types.</param>
        /// <param name="stopValDict">The stop val dict.</param>
        /// <param name="allReadings">All readings.</param>
        private void _UpdateStopTotalsForGivenDate_Optimized(Int64 stopID,
            DateTime dateTime, IEnumerable<StopTotalAttributeInfo> stopTotalsMeta, List<ReadingType> rdngTypes, 
            Dictionary<ReadingType, Object> stopValDict, ReadingInfo allReadings)
        {
            // Each attribute gets its own variable map, evaluation and write, so a failed lookup
            // or evaluation for one attribute does not stop the attributes after it.
            foreach (StopTotalAttributeInfo stAttrInfo in stopTotalsMeta)
            {
                IList<String> attributeNames = GetPropertiesFromFormula(stAttrInfo.CalculationFormula);
                // The names returned for a formula must be distinct, because Dictionary.Add throws
                // on a repeated key.
                Dictionary<String, Object> attrbsAndValues = new Dictionary<string, object>();

                foreach (var attributeName in attributeNames)
                {
                    // The token is split on the characters of StringUtils.UnderScoreStr; the first
                    // part is the entity and the last part, if there is more than one, is the
                    // attribute suffix. For example, parts A, B, C give EntityName A and dt C, and
                    // B is ignored; a one-part token gives an empty dt.
                    String[] allowedMeasurement = attributeName.Split(StringUtils.UnderScoreStr.ToArray());
                    String EntityName = allowedMeasurement.FirstOrDefault().Trim();
                    String dt = allowedMeasurement.Count() > 1 ? allowedMeasurement[(allowedMeasurement.Count() - 1)] : String.Empty;

                    // Entity names match EntityRealName without regard to case, and the first
                    // matching reading type wins.
                    var readingType = rdngTypes.Where(x => x.EntityRealName.Equals(EntityName, StringComparison.InvariantCultureIgnoreCase)).FirstOrDefault();

                    // An unknown entity still gets a 0 entry, so every variable in the formula has
                    // a value when it is evaluated.
                    if (readingType == null)
                    {
                        attrbsAndValues.Add(attributeName, 0);
                        continue;
                    }

                    // The cache key joins the entity name and suffix with no separator, so the
                    // parts A and C from the example above look up "AC".
                    if (!attributeInfoCache.ContainsKey(EntityName + dt))
                    {
                        attrbsAndValues.Add(attributeName, 0);
                        continue;
                    }

                    var attrInfo = attributeInfoCache[EntityName + dt];
                    // Any throw while fetching the value falls through to a 0 entry for this
                    // variable instead of aborting the attribute.
                    try
                    {
                        var attrbVal = _GetStopTotalValFromDict(readingType, attrInfo, stopID, dateTime, stopValDict);
                        attrbsAndValues.Add(attributeName, attrbVal);
                    }
                    catch (Exception)
                    {
                        attrbsAndValues.Add(attributeName, 0);
                    }
                }

                // The stored formula text is rewritten into engine syntax just before evaluation;
                // the variable map is built from the unmodified formula.
                String strFormula = _FormatFormula(stAttrInfo.CalculationFormula);

                // If evaluation throws, result stays 0 and that 0 is still written as the stop
                // total.
                Decimal result = 0;
                try
                {
                    result = itfCompEngine.EvaluateToDecimal(strFormula, attrbsAndValues, true);
                    // Two decimals with AwayFromZero: 12.345 becomes 12.35 and -12.345 becomes
                    // -12.35, where the default banker's rounding would give 12.34.
                    result = Math.Round(result, 2, MidpointRounding.AwayFromZero);
                }
                catch (Exception)
                {
                }

                // This write happens on every pass, including when result fell back to 0.
                _AddOrUpdateStopTotals(result, stopID, dateTime, stAttrInfo, allReadings);
            }
        }


        /// <summary>
        /// Gets the stop total val from dict.
        /// </summary>
        /// <param name="readingType">Type of the reading.</param>
        /// <param name="attrInfo">The attr info.</param>
        /// <param name="stopID">The stop ID.</param>
        /// <param name="dateTime">The date time.</param>
        /// <param name="stopReadingsDict">The stop readings dict.</param>
        /// <returns></returns>
        private Decimal _GetStopTotalValFromDict(ReadingType readingType, AttributeInfo attrInfo, Int64 stopID, DateTime dateTime,
            Dictionary<ReadingType, Object> stopReadingsDict)
        {
            // The sum stays 0 when no reading matches, or when the entity name matches none of the
            // branches below.
            Decimal result = 0;
            // Only the calendar day matters, so the time part is dropped here. Every filter below
            // compares the date part of the reading's date (RecordDate for well tests, TicketDate
            // for tickets) against this value; a well reading or ticket with a null date is
            // skipped, and any other reading with a null date throws.
            dateTime = dateTime.Date;

            // Only an IsCustom value of exactly 0 counts as built-in; a null or any other value
            // takes the custom branch and its dictionary cast.
            if (readingType.IsCustom.HasValue && readingType.IsCustom.Value == 0)
            {//ie Builtin..

                // Object type and entity names are compared ignoring case. An entity name that no
                // branch recognises under a known object type leaves result at 0.
                if (readingType.ObjectTypeName.Equals("Well", StringComparison.CurrentCultureIgnoreCase))
                {
                    if (readingType.EntityRealName.Equals("WellReading", StringComparison.CurrentCultureIgnoreCase))
                    {
                        // Built-in readings are matched to the stop by their own key column
                        // (WellID, TankID, MeterID, EquipmentID) among the stop's objects, except
                        // run tickets and LACT tickets, which match on StopID. The value is read by property name
                        // through reflection and unboxed as Decimal. A property of any other
                        // runtime type throws, and the caller turns that throw into 0.
                        var readings = (stopReadingsDict[readingType] as List<WellReading>).Where(x => StopNStopObjects[stopID].Contains(x.WellID) && 
                                       x.ReadingDate.HasValue && x.ReadingDate.Value.Date == dateTime);
                        foreach (var reading in readings)
                        {
                            var attrbVal = ObjReflectionHelper.GetValueForProperty(reading, attrInfo.AttributeName);
                            if (attrbVal != null)
                            {
                                // Reading values that are null are skipped rather than counted as
                                // 0; for example, readings of 10.5, null and 4.25 sum to 14.75.
                                result += (Decimal)attrbVal;
                            }
                        }
                    }
                    else if (readingType.EntityRealName.Equals("WellTestReading", StringComparison.CurrentCultureIgnoreCase))
                    {
                        var readings = (stopReadingsDict[readingType] as List<WellTest>).Where(x => StopNStopObjects[stopID].Contains(x.WellID) &&
                                        x.RecordDate.Value.Date == dateTime);
                        foreach (var reading in readings)
                        {
                            var attrbVal = ObjReflectionHelper.GetValueForProperty(reading, attrInfo.AttributeName);
                            if (attrbVal != null)
                            {
                                result += (Decimal)attrbVal;
                            }
                        }
                    }
                }
                else if (readingType.ObjectTypeName.Equals("Tank", StringComparison.CurrentCultureIgnoreCase))
                {
                    // Tank readings match on TankID and use the date part of a non-nullable
                    // ReadingDate.
                    if (readingType.EntityRealName.Equals("SinglePhaseOilTankReading", StringComparison.CurrentCultureIgnoreCase))
                    {
                        var readings = (stopReadingsDict[readingType] as List<SinglePhaseOilTankReading>).Where(x => StopNStopObjects[stopID].Contains(x.TankID) &&
                                        x.ReadingDate.Date == dateTime);
                        foreach (var reading in readings)
                        {
                            var attrbVal = ObjReflectionHelper.GetValueForProperty(reading, attrInfo.AttributeName);
                            if (attrbVal != null)
                            {
                                result += (Decimal)attrbVal;
                            }
                        }
                    }
                    else if (readingType.EntityRealName.Equals("SinglePhaseWaterTankReading", StringComparison.CurrentCultureIgnoreCase))
                    {
                        var readings = (stopReadingsDict[readingType] as List<SinglePhaseWaterTankReading>).Where(x => StopNStopObjects[stopID].Contains(x.TankID) &&
                                        x.ReadingDate.Date == dateTime);

                        foreach (var reading in readings)
                        {
                            var attrbVal = ObjReflectionHelper.GetValueForProperty(reading, attrInfo.AttributeName);
                            if (attrbVal != null)
                            {
                                result += (Decimal)attrbVal;
                            }
                        }
                    }
                    else if (readingType.EntityRealName.Equals("DualPhaseOilWaterTankReading", StringComparison.CurrentCultureIgnoreCase))
                    {
                        var readings = (stopReadingsDict[readingType] as List<DualPhaseOilWaterTankReading>).Where(x =>
                                        StopNStopObjects[stopID].Contains(x.TankID) && x.ReadingDate.Date == dateTime);

                        foreach (var reading in readings)
                        {
                            var attrbVal = ObjReflectionHelper.GetValueForProperty(reading, attrInfo.AttributeName);
                            if (attrbVal != null)
                            {
                                result += (Decimal)attrbVal;
                            }
                        }
                    }
                    else if (readingType.EntityRealName.Equals("TankRunTicket", StringComparison.CurrentCultureIgnoreCase))
                    {
                        var readings = (stopReadingsDict[readingType] as List<TankRunTicket>).Where(x => x.StopID.Equals(stopID) &&
                                       x.TicketDate.HasValue && x.TicketDate.Value.Date == dateTime);

                        foreach (var reading in readings)
                        {
                            var attrbVal = ObjReflectionHelper.GetValueForProperty(reading, attrInfo.AttributeName);
                            if (attrbVal != null)
                            {
                                result += (Decimal)attrbVal;
                            }
                        }
                    }
                }
                else if (readingType.ObjectTypeName.Equals("Meter", StringComparison.CurrentCultureIgnoreCase))
                {
                    // Digital meter readings match the stop's objects on DigitalMeterID, while
                    // LACT meter readings further down use MeterID.
                    if (readingType.EntityRealName.Equals("DigitalMeterGASReading", StringComparison.CurrentCultureIgnoreCase))
                    {
                        var readings = (stopReadingsDict[readingType] as List<DigitalMeterGasReading>).Where(x => StopNStopObjects[stopID].Contains(x.DigitalMeterID) &&
                                        x.ReadingDate.Date == dateTime);

                        foreach (var reading in readings)
                        {
                            var attrbVal = ObjReflectionHelper.GetValueForProperty(reading, attrInfo.AttributeName);
                            if (attrbVal != null)
                            {
                                result += (Decimal)attrbVal;
                            }
                        }
                    }
                    else if (readingType.EntityRealName.Equals("DigitalMeterOilWaterReading", StringComparison.CurrentCultureIgnoreCase))
                    {
                        var readings = (stopReadingsDict[readingType] as List<DigitalMeterOilWaterReading>).Where(x => StopNStopObjects[stopID].Contains(x.DigitalMeterID) &&
                                        x.ReadingDate.Date == dateTime);

                        foreach (var reading in readings)
                        {
                            var attrbVal = ObjReflectionHelper.GetValueForProperty(reading, attrInfo.AttributeName);
                            if (attrbVal != null)
                            {
                                result += (Decimal)attrbVal;
                            }
                        }
                    }
                    else if (readingType.EntityRealName.Equals("LACTMeterReading", StringComparison.CurrentCultureIgnoreCase))
                    {
                        var readings = (stopReadingsDict[readingType] as List<LactMeterReading>).Where(x => StopNStopObjects[stopID].Contains(x.MeterID) &&
                                        x.ReadingDate.Date == dateTime);

                        foreach (var reading in readings)
                        {
                            var attrbVal = ObjReflectionHelper.GetValueForProperty(reading, attrInfo.AttributeName);
                            if (attrbVal != null)
                            {
                                result += (Decimal)attrbVal;
                            }
                        }
                    }
                    else if (readingType.EntityRealName.Equals("MeterLACTTicket", StringComparison.CurrentCultureIgnoreCase))
                    {
                        var readings = (stopReadingsDict[readingType] as List<MeterLactTicket>).Where(x => x.StopID.Equals(stopID) &&
                                        x.TicketDate.HasValue && x.TicketDate.Value.Date == dateTime);

                        foreach (var reading in readings)
                        {
                            var attrbVal = ObjReflectionHelper.GetValueForProperty(reading, attrInfo.AttributeName);
                            if (attrbVal != null)
                            {
                                result += (Decimal)attrbVal;
                            }
                        }
                    }
                }
                else if (readingType.EntityRealName.Equals("EquipmentReading", StringComparison.CurrentCultureIgnoreCase))
                {
                    var readings = (stopReadingsDict[readingType] as List<EquipmentReading>).Where(x => StopNStopObjects[stopID].Contains(x.EquipmentID) &&
                                    x.ReadingDate.Date == dateTime);

                    foreach (var reading in readings)
                    {
                        var attrbVal = ObjReflectionHelper.GetValueForProperty(reading, attrInfo.AttributeName);
                        if (attrbVal != null)
                        {
                            result += (Decimal)attrbVal;
                        }
                    }
                }
            }
            else
            {//Custom Attribute
                // Custom values are grouped by day. Item1 holds decimal readings and Item2 integer
                // readings, and the key must equal the midnight date computed above.
                var customRdngs = (Dictionary<DateTime, Tuple<List<DecimalReading>, List<IntegerReading>>>)stopReadingsDict[readingType];

                // A day with no entry returns 0 through result.
                if (customRdngs.ContainsKey(dateTime))
                {
                    if (attrInfo.AttributeDataType.Equals("int", StringComparison.CurrentCultureIgnoreCase))
                    {
                        // Integer readings are summed as Int64 and widened to Decimal on return.
                        // An AttributeDataType other than "int" or "decimal" gives 0.
                        // The child rows carry no StopID: FillStopTotalReadingValues keeps only the children of
                        // parent CustomReadings with this StopID, so every row here belongs to the stop.
                        return customRdngs[dateTime].Item2.Sum(x => (Int64)x.Value);
                    }
                    // Decimal readings are summed as Decimal, so there is no widening or rounding
                    // here.
                    if (attrInfo.AttributeDataType.Equals("decimal", StringComparison.CurrentCultureIgnoreCase))
                    {
                        return customRdngs[dateTime].Item1.Sum(x => (Decimal)x.Value);
                    }
                }
            }

            // Built-in branches return the summed result. Custom branches that match a data type
            // return early, so this line returns 0 for them.
            return result;
        }

        /// <summary>
        /// Adds the or update stop totals.
        /// </summary>
        /// <param name="result">The result.</param>
        /// <param name="stopID">The stop ID.</param>
        /// <param name="dateTime">The date time.</param>
        /// <param name="stAttrInfo">The st attr info.</param>
        /// <param name="allReadings">All readings.</param>
        private void _AddOrUpdateStopTotals(Decimal result, Int64 stopID, DateTime dateTime,
            StopTotalAttributeInfo stAttrInfo, ReadingInfo allReadings)
        {
            // The lock covers both the search and the Add, so for callers taking the same lock, a
            // stop, day and attribute cannot be added twice by concurrent passes.
            lock (Globals.stopTotalLockObj)
            {
                // An entry matches on StopID, the date part of StopTotalDate and AttributeID;
                // StopTotalDate.Value throws if a scanned entry has a null date.
                if (allReadings.StopTotals.Where(x => x.StopID.Equals(stopID) && x.StopTotalDate.Value.Date == dateTime.Date &&
                    x.AttributeID == stAttrInfo.StopTotalAttributeID).Count() > 0)
                {
                    // Only the first matching entry is overwritten; any later duplicates keep
                    // their old values.
                    var overRdng = allReadings.StopTotals.Where(x => x.StopID.Equals(stopID) && x.StopTotalDate.Value.Date == dateTime.Date &&
                                     x.AttributeID == stAttrInfo.StopTotalAttributeID).First();

                    // The modification time is local time, not UTC.
                    overRdng.LastModifiedDate = DateTime.Now;
                    overRdng.Value = result;

                    return;
                }

                // The new entry stores only the date part. StopTotalAttributeID.Value throws
                // InvalidOperationException when the attribute ID is null.
                allReadings.StopTotals.Add(new StopTotalValue
                {
                    StopID = stopID,
                    AttributeID = stAttrInfo.StopTotalAttributeID.Value,
                    Value = result,
                    LastModifiedDate = DateTime.Now,
                    StopTotalDate = dateTime.Date
                });
            }
        }


        /// <summary>
        /// Formats the formula.
        /// </summary>
        /// <param name="p">The p.</param>
        /// <param name="formatExpr">if set to <c>true</c> [format expr].</param>
        /// <returns></returns>
        private static String _FormatFormula(String p, bool formatExpr = false)
        {
            // The ignore strings are removed first and in collection order, so none of the
            // replacements below can see them.
            foreach (var str in _FormulaIgnoreStrings)
            {
                p = p.Replace(str, String.Empty);
            }

            // Replacing the end-dot-begin triple first turns it into a single underscore before
            // the later end-dot replacement can apply. The word operators convert only with a
            // space on each side and in all-lower or all-upper case, so "x and y" becomes "x && y"
            // but "x And y" is unchanged. A space after a comma that follows a quote, ] or ) is
            // removed.
            p = p.Trim().Replace(StringUtils.PropertyEndIndicator + StringUtils.DotStr + StringUtils.PropertyBeginIndicator, StringUtils.UnderScoreStr).
                   Replace("\n", String.Empty).Replace("\r", String.Empty).
                    Replace(" and ", " && ").Replace(" or ", " || ").Replace(" AND ", " && ").Replace(" OR ", " || ").
                    Replace("\", \"", "\",\"").Replace("], ", "],").Replace("), ", "),");

            // With formatExpr false, the default used in this file, a remaining end indicator
            // followed by a dot also becomes an underscore.
            if (!formatExpr)
            {
                p = p.Replace(StringUtils.PropertyEndIndicator + StringUtils.DotStr , StringUtils.UnderScoreStr);
            }

            // Formulas containing "historic__" go to _ReFormatFormula with their spaces intact.
            // All others lose every space, including spaces inside quoted text, so "a && b"
            // becomes "a&&b".
            if (p.Contains("historic__"))
                p = _ReFormatFormula(p);
            else
                p = p.Replace(" ", "");
            return p;
        }


        /// <summary>
        /// Formats the cust validation formula.
        /// </summary>
        /// <param name="p">The p.</param>
        /// <returns></returns>
        private static String _FormatCustValidationFormula(String p)
        {
            // The same ignore strings as in _FormatFormula are removed before the text is
            // lowercased.
            foreach (var str in _FormulaIgnoreStrings)
            {
                p = p.Replace(str, String.Empty);
            }

            //We don't replace "[" and "]" with underscore here, as they are required to identify all
            //the entities inside the formula.
            p = p.ToLower().Trim().Replace(StringUtils.PropertyEndIndicator + StringUtils.DotStr + StringUtils.PropertyBeginIndicator, StringUtils.UnderScoreStr).
                   Replace("\n", String.Empty).Replace("\r", String.Empty).
                    Replace(" and ", " && ").Replace(" or ", " || ").Replace(" AND ", " && ").Replace(" OR ", " || ").
                    Replace("\", \"", "\",\"");
            // After lowercasing and joining, every space is removed, so entity names and operators
            // end up adjacent.
            p = p.Replace(" ", "");

            // The lazy pattern matches the shortest bracketed span, so "[a].x+[b].name" yields the
            // two matches "[a]" and "[b]" rather than one span from the first "[" to the last "]".
            String regexStr = @"\[(.*?)\]";
            var allEntities = Regex.Matches(p, regexStr);
            // Matches are taken from the text as it was before this loop, so a rewrite does not
            // change what is matched. An entity that appears twice is matched twice, but the
            // second replacement finds nothing left to change.
            foreach (Match m in allEntities)
            {
                String nameWithoutBraces = m.Value.Replace("[", "").Replace("]", "");
                // For example, "[tank].name" becomes "[tank_name]", while "[tank]" followed by
                // anything other than ".name" is left unchanged.
                p = p.Replace(m.Value + ".name", "[" + nameWithoutBraces + "_name]");
            }

            return p;
        }
        #endregion
    }
}
