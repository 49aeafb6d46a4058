/*
 * Computes one total per formula, date and stop, where each formula refers to source values as
 * bracketed [Source].[Attribute] pairs. ComputeStopTotals writes the date condition, stop
 * condition, metadata lists and date list onto the shared params object.
 * FillAttributeValuesNeededForStopTotals then queries each referenced source and stores raw values
 * in stpLevelAttrVals and the stops it sees in allStopIDs. PerformCalculationsForStopTotals reads
 * both collections and evaluates every formula through the formula engine. Nothing in this class
 * clears the two collections, so data gathered by an earlier call on the same instance is still
 * present in later calls.
 */
using TordeLio.OBTARO.Common.Responses;
using TordeLio.OBTARO.Common.Utils;
using TordeLio.OBTARO.DAL.Impls;
using TordeLio.OBTARO.DataEntities;
using Tordelio.OBTARO.FormulaEngine.Interfaces;
using TordeLio.OBTARO.BL.Impls;
using TordeLio.OBTARO.DAL;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Data;


namespace TordeLio.OBTARO.BL.StopTotals
{
    /// <summary>
    /// All steps are virtual, so a subclass can replace the querying or the evaluation step while
    /// keeping the rest of the sequence.
    /// </summary>
    public abstract class CoreStopTotalComputation : IStopTotalComputation
    {
        private IFormulaEngineFactory itfFEFactory;
        /// <summary>
        /// Configured in the constructor and used by PerformCalculationsForStopTotals for every
        /// formula evaluation.
        /// </summary>
        public IFormulaEngine itfCompEngine;

        // Key -- <readingtype, attributename>, Value -- List of <readingDate, stopid, dispositionid, value>
        public Dictionary<Tuple<string, string>, List<Tuple<DateTime, long, long, double>>> stpLevelAttrVals = new Dictionary<Tuple<string, string>, List<Tuple<DateTime, long, long, double>>>();

        /// <summary>
        /// Filled in first-seen order by the reading queries. The calculation step emits one row
        /// per formula, per date and per entry here, so a stop with no readings for any referenced
        /// source gets no rows at all.
        /// </summary>
        public List<long> allStopIDs = new List<long>();

        public CoreStopTotalComputation()
        {
            itfFEFactory = new FormulaEngineFactory();
            itfCompEngine = itfFEFactory.GetComputationEngine(1);
            // With this option, a formula operand that has no value is treated as zero.
            itfCompEngine.Options = NullHandlingOptions.ReturnZero;
        }

        /// <summary>
        /// Needs DateCondition, StopIDCondition, AllRdngTypes and AllAttrs to be set on the params
        /// first; ComputeStopTotals does this. It builds a map from each lowercased source name to
        /// its distinct lowercased attribute names across all formulas, then runs one query per
        /// source.
        /// </summary>
        public virtual void FillAttributeValuesNeededForStopTotals(BaseStopTotalParams stpTotalParams)
        {
            Dictionary<string, List<string>> stpTotAttrDict = new Dictionary<string, List<string>>();
            RawQueryRunnerDAL rdngReader = new RawQueryRunnerDAL();

            foreach (var formulaDetail in stpTotalParams.StpTotalFormulae)
            {
                string stpTotFormula = formulaDetail.Item2;
                // The spaces, tabs and newlines are stripped before the components are extracted,
                // so "[WellReading] . [Oil]" becomes "[WellReading].[Oil]".
                string nonSpaceFormula = Regex.Replace(stpTotFormula, @"[ \n\r\t]", "");
                nonSpaceFormula = nonSpaceFormula.Replace(" ", "");
                GetCalculationComponents(nonSpaceFormula).ToList().ForEach(x =>
                {
                    // For example, "[WellReading].[Oil]" becomes "WellReading.Oil", which gives
                    // the source "wellreading" and the attribute "oil".
                    x = x.Replace("[", "").Replace("]", "");
                    var xSplit = x.Split('.');
                    var srcName = xSplit[0].ToLower();

                    if (stpTotAttrDict.ContainsKey(srcName))
                    {
                        if (stpTotAttrDict[srcName] == null)
                        {
                            stpTotAttrDict[srcName] = new List<string>() { xSplit[1].ToLower() };
                        }
                        else if(!(stpTotAttrDict[srcName].Contains(xSplit[1].ToLower())))
                        {
                            stpTotAttrDict[srcName].Add(xSplit[1].ToLower());
                        }
                    }
                    else
                    {
                        stpTotAttrDict[srcName] = new List<string>() { xSplit[1].ToLower() };
                    }
                });
            }

            //dateCondition, stopIDcondition
            string dateCondition = stpTotalParams.DateCondition;

            foreach (string rtKey in stpTotAttrDict.Keys)
            {
                // This is reset for each source so the TicketDate rewrite for run tickets does not
                // leak into later sources.
                string dateConditionLocal = dateCondition;

                // The match on entity name ignores case. A source that is not found here gets no
                // query and contributes nothing.
                var rdngType = stpTotalParams.AllRdngTypes.FirstOrDefault(x => x.EntityRealName.ToLower().Equals(rtKey));

                var attrs = stpTotAttrDict[rtKey];

                if (rdngType != null && rdngType.IsCustom == 0)
                {
                    // For non-custom types the attribute names are spliced into the SQL as column
                    // names, so only names made entirely of word characters are kept. If none
                    // remain, the source is skipped.
                    attrs = attrs.Where(a => Regex.IsMatch(a, @"\A\w+\z")).ToList();
                    if (attrs.Count == 0)
                    {
                        continue;
                    }
                }

                // This joins the attribute names with commas, for example "oil,gas". The list
                // always has at least one name here, because it was either seeded from a formula
                // or survived the filter above.
                var attrsConcat = attrs.Aggregate((a, b)=> { return a + "," + b; });
                if (rdngType != null)
                {
                    if (rdngType.IsCustom == 0)
                    {
                        string joinCondition = string.Empty;
                        string whereCondition = string.Empty;
                        string readingTime = "rt.ReadingDate";
                        // Each known entity name picks the column that joins to StopObject and a
                        // fixed stopobjecttypeid filter.
                        if (rdngType.EntityRealName.ToLower().Equals("wellreading"))
                        {
                            joinCondition = "rt.WellID = so.stopobjectid";
                            whereCondition = "so.stopobjecttypeid = 1";
                        }
                        else if (rdngType.EntityRealName.ToLower().Equals("singlephasewatertankreading"))
                        {
                            joinCondition = "rt.TankID = so.stopobjectid";
                            whereCondition = "so.stopobjecttypeid = 3";
                        }
                        else if (rdngType.EntityRealName.ToLower().Equals("singlephaseoiltankreading"))
                        {
                            joinCondition = "rt.TankID = so.stopobjectid";
                            whereCondition = "so.stopobjecttypeid = 3";
                        }
                        else if (rdngType.EntityRealName.ToLower().Equals("dualphaseoilwatertankreading"))
                        {
                            joinCondition = "rt.TankID = so.stopobjectid";
                            whereCondition = "so.stopobjecttypeid = 3";
                        }
                        else if (rdngType.EntityRealName.ToLower().Equals("tankrunticket"))
                        {
                            // The ticket date is aliased to ReadingDate so the row loop below can
                            // read the same column for every source type.
                            readingTime = "rt.TicketDate as ReadingDate";
                            joinCondition = "rt.TankID = so.stopobjectid";
                            whereCondition = "so.stopobjecttypeid = 3";
                            dateConditionLocal = stpTotalParams.DateCondition.Replace("ReadingDate", "TicketDate"); 
                        }
                        else if (rdngType.EntityRealName.ToLower().Equals("lactmeterreading"))
                        {
                            joinCondition = "rt.meterID = so.stopobjectid";
                            whereCondition = "so.stopobjecttypeid = 2";
                        }
                        // The query takes the form "select oil,gas,so.StopID,rt.ReadingDate from
                        // wellreading rt join StopObject so on rt.WellID = so.stopobjectid where
                        // (not deleted) and <date condition><stop condition>". The stop condition
                        // is either empty or starts with " and ".
                        string baseQueryStr = "select " + attrsConcat + ",so.StopID," + readingTime + " from " + rtKey + " rt join StopObject so on " + joinCondition + " where (rt.isDeleted is null or rt.isdeleted = 0) and " + dateConditionLocal + stpTotalParams.StopIDCondition;
                        if (!string.IsNullOrWhiteSpace(whereCondition))
                        {
                            baseQueryStr = baseQueryStr + " and " + whereCondition;
                        }
                        var vals = rdngReader.GetMany(baseQueryStr);
                        foreach (DataRow vRow in vals.Rows)
                        {
                            long stpID = vRow.Field<long>("stopid");
                            // Contains is a linear scan; the check keeps each stop id only once.
                            if (!allStopIDs.Contains(stpID))
                            {
                                allStopIDs.Add(stpID);
                            }
                            foreach (var attr in attrs)
                            {
                                var rdngAttr = new Tuple<string, string>(rtKey, attr);
                                var attrVal = 0.0;
                                // If the column cannot be read as a double, for example because it
                                // is DBNull, the value stays 0.0.
                                try
                                {
                                    attrVal = vRow.Field<double>(attr);
                                }
                                catch (Exception exc) { }
                                if (stpLevelAttrVals.ContainsKey(rdngAttr))
                                {
                                    // The date is cut to the day, and the disposition slot is
                                    // always -1 in this method.
                                    stpLevelAttrVals[rdngAttr].Add(new Tuple<DateTime, long, long, double>(vRow.Field<DateTime>("ReadingDate").Date, vRow.Field<long>("StopID"), -1, attrVal));
                                }
                                else
                                {
                                    stpLevelAttrVals[rdngAttr] = new List<Tuple<DateTime, long, long, double>>() { new Tuple<DateTime, long, long, double>(vRow.Field<DateTime>("ReadingDate").Date, vRow.Field<long>("StopID"), -1, attrVal) };
                                }
                            }
                        }
                    }
                    else
                    {
                        // Custom types store their values in separate tables keyed by AttributeID.
                        // Here the code picks the attributes of this entity whose names appear in
                        // the formulas, distinct by ID.
                        var attrsOfRType = CollectionUtils.DistinctBy(stpTotalParams.AllAttrs.Where(x => x.AttributeEntityName.ToLower().Equals(rtKey) && attrs.Exists(a=>x.AttributeName.ToLower().Equals(a))), y=>y.AttributeID.Value);
                        var attrsOfRTypeDecimal = attrsOfRType.Where(x => x.AttributeDataType.ToLower().Equals("decimal"));
                        var attrIDsConcatDecimal = string.Join(",", attrsOfRTypeDecimal.Select(a => a.AttributeID.ToString()).Distinct());
                        // The StopIDCondition is rewritten from "so." to "rt." because this query
                        // has no StopObject join; CustomReading carries the stopid itself.
                        string queryDecimals = "select rt.stopid, rt.readingdate, dr.attributeID, dr.value from CustomReading rt \r\n                                                    join DecimalReading dr on rt.readingid = dr.readingid\r\n                                                    where rt.readingentityid = " + rdngType.EntityID.Value.ToString() + " and dr.AttributeID in (" + attrIDsConcatDecimal +
                            ") and (rt.isDeleted is null or rt.isdeleted = 0) and " + dateConditionLocal + stpTotalParams.StopIDCondition.Replace("so.", "rt.");

                        var attrsOfRTypeInt = attrsOfRType.Where(x => x.AttributeDataType.ToLower().Equals("int"));
                        // Integer attributes are added through a UNION over IntegerReading. A SQL
                        // UNION also removes duplicate rows across both parts.
                        if(attrsOfRTypeInt.Count()>0)
                        {                           
                            var attrIDsConcatInt = attrsOfRTypeInt.Select(a => a.AttributeID.ToString()).Distinct().Aggregate((x, y) => x + "," + y);
                            string queryInt = " UNION select rt.stopid, rt.readingdate, dr.attributeID, dr.value from CustomReading rt \r\n                                                    join IntegerReading dr on rt.readingid = dr.readingid\r\n                                                    where rt.readingentityid = " + rdngType.EntityID.Value.ToString() + " and dr.AttributeID in (" + attrIDsConcatInt +
                            ") and (rt.isDeleted is null or rt.isdeleted = 0) and " + dateConditionLocal + stpTotalParams.StopIDCondition.Replace("so.", "rt.");

                            queryDecimals += queryInt;
                        }
                        
                        var vals = rdngReader.GetMany(queryDecimals);
                        foreach (DataRow vRow in vals.Rows)
                        {
                            long stpID = vRow.Field<long>("stopid");

                            if (!allStopIDs.Contains(stpID))
                            {
                                allStopIDs.Add(stpID);
                            }
                            foreach (var attr in attrsOfRType)
                            {
                                // Each row carries a single attributeID, so only the attribute
                                // with that ID receives the value.
                                if (Convert.ToInt64(vRow["attributeID"]) != attr.AttributeID.GetValueOrDefault())
                                {
                                    continue;
                                }
                                double attrVal = 0.0;
                                // A null value is stored as 0.0.
                                double? temp = vRow.Field<double?>("value");
                                if (temp != null && temp.HasValue)
                                {
                                    attrVal = temp.Value;
                                }
                                var rdngAttr = new Tuple<string, string>(rtKey, attr.AttributeName.ToLower());
                                if (stpLevelAttrVals.ContainsKey(rdngAttr))
                                {
                                    stpLevelAttrVals[rdngAttr].Add(new Tuple<DateTime, long, long, double>(vRow.Field<DateTime>("readingdate").Date, stpID, -1, attrVal));
                                }
                                else
                                {
                                    stpLevelAttrVals[rdngAttr] = new List<Tuple<DateTime, long, long, double>>() { new Tuple<DateTime, long, long, double>(vRow.Field<DateTime>("readingdate").Date, stpID, -1, attrVal) };
                                }
                            }
                        }
                    }

                }
            }
        }

        /// <summary>
        /// This is the entry point. It prepares the SQL fragments and the date list, fills the
        /// attribute values, then evaluates the formulas. Any exception is turned into a failed
        /// result that carries the exception, with no totals.
        /// </summary>
        public virtual OBTAROApiResult<List<StopTotalValue>> ComputeStopTotals(BaseStopTotalParams stpTotalParams)
        {
            OBTAROApiResult<List<StopTotalValue>> result = null;
            // The date list is rebuilt on every call.
            stpTotalParams.StopTotalDates = new List<DateTime>();
            List<StopTotalValue> stpTotals = null;
            var stopTotDAL = new StopTotalValueObjectDAL();

            try
            {
                if (stpTotalParams.StopID != null && stpTotalParams.StopID.HasValue)
                {
                    stpTotalParams.StopIDCondition = " and so.StopID = " + stpTotalParams.StopID.ToString();
                }
                else
                {
                    stpTotalParams.StopIDCondition = "";
                }

                //cache the meta data queries
                if (stpTotalParams.AllRdngTypes == null)
                {
                    // The metadata is loaded only when the caller has not supplied it, so callers
                    // can cache it across calls. The .Result call blocks until the fetch finishes.
                    stpTotalParams.AllRdngTypes = new ReadingTypeBL().GetAllReadingTypes().Result.ToList();
                }

                if (stpTotalParams.AllAttrs == null)
                {
                    stpTotalParams.AllAttrs = new AttributeInfoBL().GetAllAttributes().Result.ToList();
                }

                string startDate = stpTotalParams.StartDate.ToString("yyyy-MM-dd");
                string endDate = stpTotalParams.EndDate.ToString("yyyy-MM-dd");
                // Both ends are inclusive, and the comparison works on calendar days through
                // date().
                stpTotalParams.DateCondition = "date(rt.ReadingDate) >= '" + startDate + "' and date(rt.ReadingDate) <= '" + endDate + "'";

                string datesString = string.Empty;
                //different flow for infrequent reading screen since data is not sequential
                if (stpTotalParams.IsForInfreqRdngScreen)
                {
                    if (stpTotalParams.DatesNeeded != null)
                    {
                        stpTotalParams.DatesNeeded.ToList().ForEach(x =>
                        {
                            stpTotalParams.StopTotalDates.Add(x.Date);
                            datesString = datesString + "'" + x.ToString("yyyy-MM-dd") + "',";
                        });
                        // This produces an in-list such as "('d1','d2')" from the chosen dates; an
                        // empty date list would give "()".
                        datesString = "(" + datesString.TrimEnd(',') + ")";
                        stpTotalParams.DateCondition = "date(rt.ReadingDate) in " + datesString;
                    }
                }
                else
                {
                    // Every day from StartDate through EndDate is added, inclusive.
                    for (var dt = stpTotalParams.StartDate; dt <= stpTotalParams.EndDate; dt = dt.AddDays(1))
                    {
                        stpTotalParams.StopTotalDates.Add(dt);
                    }
                }
                // This must run before the calculation, because the calculation reads
                // stpLevelAttrVals and allStopIDs.
                FillAttributeValuesNeededForStopTotals(stpTotalParams);

                stpTotals = PerformCalculationsForStopTotals(stpTotalParams);

                result = ApiResultHelper.GetResult(true, string.Empty, string.Empty, stpTotals);

            }
            catch (Exception exc)
            {
                result = ApiResultHelper.GetResult(false, string.Empty, exc, stpTotals);
            }
            return result;
        }

        /// <summary>
        /// Each formula's Item1 becomes the AttributeID of its results and Item2 is its text. The
        /// output holds formulas × dates × allStopIDs entries; for example, 2 formulas, 3 dates and
        /// 4 stops give 24 values.
        /// </summary>
        public virtual List<StopTotalValue> PerformCalculationsForStopTotals(BaseStopTotalParams stpTotalParams)
        {
            List<StopTotalValue> stpTotVals = new List<StopTotalValue>();
            foreach (var eachFormula in stpTotalParams.StpTotalFormulae)
            {
                // format for the parameter dictionary - key [Src.Attribute]... value - the value of the attribute identified by key

                //retrieve the unique list of [SourceName.Attribute]
                //then for each of them get the value for each date 
                Dictionary<string, IEnumerable<Tuple<DateTime, long, double>>> attrValsOnDate = new Dictionary<string, IEnumerable<Tuple<DateTime, long, double>>>();

                string formulaNoSpaces = eachFormula.Item2.Replace(" ", "");

                GetCalculationComponents(formulaNoSpaces).ToList().ForEach(x =>
                {
                    var xSplit = x.Split('.');
                    var xOriginal = x;
                    // A component is used only if it splits into exactly two parts on '.'.
                    if (xSplit.Count() == 2)
                    {
                        var rdngEntityName = xSplit[0].Replace("[", "").Replace("]", "").ToLower();
                        var attrName = xSplit[1].Replace("[", "").Replace("]", "").ToLower();

                        Tuple<string, string> rdngTypeAndAttr = new Tuple<string, string>(rdngEntityName, attrName);

                        if (stpLevelAttrVals.ContainsKey(rdngTypeAndAttr))
                        {
                            // Values are summed per day and stop; for example, readings of 10 and
                            // 5 for one stop on one day give 15. The query is deferred, so the
                            // grouping runs again each time it is enumerated.
                            var dayValues = stpLevelAttrVals[rdngTypeAndAttr].GroupBy(p=>new {dt=p.Item1, stp = p.Item2}).Select(y => new Tuple<DateTime, long, double>(y.Key.dt.Date, y.Key.stp, y.Sum(a => a.Item4)));
                            attrValsOnDate[xOriginal] = dayValues;
                        }
                        else
                        {
                            // A component with no gathered values gets an empty list, so its
                            // parameter evaluates to 0 on every date.
                            attrValsOnDate[xOriginal] = new List<Tuple<DateTime, long, double>>();
                        }
                    }
                });

                //for each attribute values for every formula the stopid and date will be the same
                foreach (var eachDate in stpTotalParams.StopTotalDates)
                {
                    foreach (var eachStop in allStopIDs)
                    {
                        Dictionary<string, object> paramDict = new Dictionary<string, object>(); //re-init for each day and each stopid
                        foreach (var eachAttribVal in attrValsOnDate)
                        {
                            // If there is no value for this date and stop, the parameter is set to
                            // 0.
                            var attrValForCurrDateAndStop = eachAttribVal.Value.FirstOrDefault(x => x.Item1.Date.Equals(eachDate) && x.Item2.Equals(eachStop));
                            // For example, "[WellReading].[Oil]" becomes the parameter name
                            // "WellReading_Oil", keeping the formula's original casing.
                            var paramDictKey = eachAttribVal.Key.Replace("].[", "_").Replace("[","").Replace("]","");

                            paramDict[paramDictKey] = (attrValForCurrDateAndStop == null) ? 0 : attrValForCurrDateAndStop.Item3;
                        }

                        decimal stopTotOnDate = 0;
                        try
                        {
                            // This rewrites "[WellReading].[Oil]*2" to "[WellReading_Oil]*2" so
                            // the formula references line up with the parameter names built above.
                            formulaNoSpaces = formulaNoSpaces.Replace("].[", "_");
                            // If evaluation throws, the total stays 0 and the row is still added.
                            stopTotOnDate = itfCompEngine.EvaluateToDecimal(formulaNoSpaces, paramDict, true);
                        }
                        catch (Exception exc) {}

                        StopTotalValue eachStopTot = new StopTotalValue()
                        {
                            StopID = eachStop,
                            StopTotalDate = eachDate,
                            AttributeID = eachFormula.Item1,
                            Value = stopTotOnDate
                        };
                        stpTotVals.Add(eachStopTot);
                    }
                }
            }
            return stpTotVals;
        }

        /// <summary>
        /// Returns every "[x].[y]" reference in order of appearance, duplicates included. For
        /// example, "[A].[B]+[A].[B]" yields two entries. Null input, or input of two characters or
        /// fewer, yields an empty list.
        /// </summary>
        public virtual IList<string> GetCalculationComponents(string s)
        {
            IList<string> calculationComponents = new List<string>();

            if (string.IsNullOrEmpty(s) || s.Length <= 2)
                return calculationComponents;

            // The lazy (.*?) makes each match stop at the first closing bracket, so adjacent
            // references are returned separately.
            string matchExpression = @"(\[(.*?)\]).(\[(.*?)\])";
            MatchCollection matches = Regex.Matches(s, matchExpression);

            foreach (var item in matches)
            {
                calculationComponents.Add(((Match)item).Value);
            }

            return calculationComponents;
        }
    }
}
