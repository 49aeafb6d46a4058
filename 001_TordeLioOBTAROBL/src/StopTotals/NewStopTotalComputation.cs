/*
 * Computes per-stop, per-day totals from formulas whose tokens take the form [stop
 * objects].[reading table].[attribute], such as [12,15].[WellReading].[OilVolume].
 * ComputeStopTotals loads the formula metadata if it is missing and hands it to the inherited
 * computation. FillAttributeValuesNeededForStopTotals parses every formula, queries the named
 * reading tables once per attribute group, and stores rows in the inherited stpLevelAttrVals,
 * keyed by (reading table, attribute). PerformCalculationsForStopTotals reads that dictionary, so
 * the fill has to run first or each token evaluates to 0. For every stop and date, it then
 * evaluates each formula through itfCompEngine.
 */
using TordeLio.OBTARO.DataEntities;
using TordeLio.OBTARO.BL.Impls;
using TordeLio.OBTARO.DAL.Impls;
using TordeLio.OBTARO.Common.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Data;
using TordeLio.OBTARO.Common.Responses;
using TordeLio.OBTARO.Common.Requests;

namespace TordeLio.OBTARO.BL.StopTotals
{
    public class NewStopTotalComputation : CoreStopTotalComputation
    {
        /// <summary>
        /// The parameters must be a NewStopTotalParams, or the cast throws. The formula list handed
        /// to the base class holds one (StopTotalID, Formula) pair per metadata row. It is built
        /// from NewStpTotInfo, which is fetched only when the caller did not provide it, so callers
        /// can reuse preloaded metadata.
        /// </summary>
        public override OBTAROApiResult<List<StopTotalValue>> ComputeStopTotals(BaseStopTotalParams stpTotalParams)
        {
            NewStopTotalParams nstpTot = (NewStopTotalParams)stpTotalParams;
            MetaDataBL mdBL = new MetaDataBL();
            if (nstpTot.NewStpTotInfo == null)
            {
                nstpTot.NewStpTotInfo = mdBL.GetNewStopTotalInfo().Result.ToList();
            }
            stpTotalParams.StpTotalFormulae = nstpTot.NewStpTotInfo.Select(x => new Tuple<long, string>(x.StopTotalID.Value, x.Formula)).ToList();
            return base.ComputeStopTotals(nstpTot);
        }

        /// <summary>
        /// Stop totals of the stops in stpsByRoutes over FromDate to ToDate, by day.
        /// </summary>
        public Dictionary<DateTime, List<StopTotalValue>> ComputeStopTotalsBulk(RequestContext requestContext)
        {
            // Every stop ID from every route goes into one set, so a stop listed under several
            // routes is kept only once. FromDate and ToDate must be set, or .Value throws. Only
            // totals for these stops survive the filter, and they are then keyed by calendar day
            // with the time dropped.
            var stopIDs = new HashSet<long>(requestContext.stpsByRoutes.Values.SelectMany(x => x));
            return ComputeStopTotals(new NewStopTotalParams { StartDate = requestContext.FromDate.Value, EndDate = requestContext.ToDate.Value }).Result
                .Where(x => stopIDs.Contains(x.StopID))
                .GroupBy(x => x.StopTotalDate.Value.Date).ToDictionary(x => x.Key, x => x.ToList());
        }

        public override void FillAttributeValuesNeededForStopTotals(BaseStopTotalParams stpTotalParams)
        {
            NewStopTotalParams nstpTotParam = (NewStopTotalParams)stpTotalParams;
            // A null StopID means every stop's formulas are scanned. Otherwise only the formulas
            // of that one stop are parsed.
            var listTemp = nstpTotParam.NewStpTotInfo.Where(x => nstpTotParam.StopID == null || (x.StopID == nstpTotParam.StopID));
            // The structure is reading table, then attribute, then stop object IDs, all
            // lowercased. For example, [12,15].[WellReading].[OilVolume] gives wellreading, then
            // oilvolume, then {"12","15"}.
            Dictionary<string, Dictionary<string, List<string>>> stpTotAttrDict = new Dictionary<string, Dictionary<string, List<string>>>();
            RawQueryRunnerDAL helperDAL = new RawQueryRunnerDAL();
            foreach (StopTotalInfo stpInfo in listTemp)
            {
                // Whitespace is stripped so that token matching and the split on '.' are not
                // thrown off by spaces or line breaks inside a formula.
                string formulaToProcess = Regex.Replace(stpInfo.Formula, "[ \n\r\t]", "").Replace(" ", "");
                GetCalculationComponents(formulaToProcess).ToList().ForEach(x =>
                {
                    // With the brackets removed, "[12,15].[WellReading].[OilVolume]" becomes
                    // "12,15.WellReading.OilVolume", which splits into exactly three parts. A
                    // token with fewer parts makes the indexing below throw.
                    x = x.Replace("[", "").Replace("]", "");
                    string[] tokenDetails = x.Split('.');
                    List<string> stpObjList = tokenDetails[0].ToLower().Split(',').Select(y => y).ToList();
                    string readingType = tokenDetails[1].ToLower();
                    string attribute = tokenDetails[2].ToLower();
                    if (!stpTotAttrDict.ContainsKey(readingType))
                    {
                        Dictionary<string, List<string>> temp = new Dictionary<string, List<string>>();
                        temp.Add(attribute, stpObjList);
                        stpTotAttrDict.Add(readingType, temp);
                    }
                    else if (stpTotAttrDict[readingType].ContainsKey(attribute))
                    {
                        // When a second formula uses the same table and attribute, the stop object
                        // lists are merged by Union, so duplicates like "12" appear once.
                        stpTotAttrDict[readingType][attribute] = stpTotAttrDict[readingType][attribute].Union(stpObjList).ToList();
                    }
                    else
                    {
                        stpTotAttrDict[readingType].Add(attribute, stpObjList);
                    }
                });
            }
            string comparisonDateCond = stpTotalParams.DateCondition;
            foreach (var rtKey in stpTotAttrDict.Keys)
            {
                string dateCondSubstituter = comparisonDateCond;
                // Reading table names are matched without regard to case. A key with no matching
                // ReadingType is skipped, and no query is run for it.
                ReadingType rdType = stpTotalParams.AllRdngTypes.Where(x => x.EntityRealName.ToLower().Equals(rtKey)).FirstOrDefault();
                Dictionary<string, List<string>> attrs = stpTotAttrDict[rtKey];
                if (rdType != null)
                {
                    HashSet<string> tableColumns = null;
                    if (rdType.IsCustom == 0)
                    {
                        // The query's condition is never true, so it returns no rows but still
                        // gives the table's column set. Listed attributes that are not real
                        // columns are then dropped, and the name match ignores case.
                        DataTable schemaDt = helperDAL.GetMany("select * from " + rtKey + " where 1 = 0");
                        tableColumns = new HashSet<string>(schemaDt.Columns.Cast<DataColumn>().Select(c => c.ColumnName), StringComparer.OrdinalIgnoreCase);
                    }
                    // Attributes are grouped by the stop-object list object they hold. Each group
                    // becomes one query over those attributes and stop objects.
                    var stopIDsGrouped = attrs.GroupBy(x => x.Value).Select(y => new { StpObjsList = y.Key, Attr = y });
                    foreach (var stpAttrsAndStpObjs in stopIDsGrouped)
                    {
                        StringBuilder fieldSb = new StringBuilder();
                        foreach (var pair in stpAttrsAndStpObjs.Attr)
                        {
                            // A custom reading type leaves tableColumns null, so all of its
                            // attributes are kept here. They are checked against AllAttrs later.
                            if (tableColumns == null || tableColumns.Contains(pair.Key))
                            {
                                fieldSb.Append("," + pair.Key);
                            }
                        }
                        // When none of the group's attributes are real columns, there is nothing
                        // to select, so the group is skipped.
                        if (fieldSb.Length == 0)
                        {
                            continue;
                        }
                        // This drops the leading comma. For example, ",oilvolume,watervolume"
                        // becomes "oilvolume,watervolume".
                        string attrListStr = fieldSb.ToString().Substring(1);
                        // Each stop object ID is converted through Int64, so a non-numeric entry
                        // in a formula token throws here.
                        string stopObjCondition = " and so.StopObjectID in (" + string.Join(",", stpAttrsAndStpObjs.StpObjsList.Select(a => Convert.ToInt64(a))) + ")";
                        if (rdType.IsCustom == 0)
                        {
                            string tablePrefix = string.Empty;
                            string extraCond = string.Empty;
                            string readingDateColumn = "rt.ReadingDate";
                            // Each known reading table sets which of its columns joins to
                            // StopObject and which stopobjecttypeid it belongs to: 1 for wells, 2
                            // for meters, 3 for tanks. Any other table name leaves both strings
                            // empty.
                            if (rdType.EntityRealName.ToLower().Equals("wellreading"))
                            {
                                tablePrefix = "rt.WellID = so.stopobjectid";
                                extraCond = "so.stopobjecttypeid = 1";
                            }
                            else if (rdType.EntityRealName.ToLower().Equals("singlephasewatertankreading"))
                            {
                                tablePrefix = "rt.TankID = so.stopobjectid";
                                extraCond = "so.stopobjecttypeid = 3";
                            }
                            else if (rdType.EntityRealName.ToLower().Equals("singlephaseoiltankreading"))
                            {
                                tablePrefix = "rt.TankID = so.stopobjectid";
                                extraCond = "so.stopobjecttypeid = 3";
                            }
                            else if (rdType.EntityRealName.ToLower().Equals("dualphaseoilwatertankreading"))
                            {
                                tablePrefix = "rt.TankID = so.stopobjectid";
                                extraCond = "so.stopobjecttypeid = 3";
                            }
                            else if (rdType.EntityRealName.ToLower().Equals("tankrunticket"))
                            {
                                // Ticket tables have a TicketDate instead of a ReadingDate.
                                // Aliasing it as ReadingDate lets the row loop read every table
                                // the same way, and the date condition is renamed to match.
                                readingDateColumn = "rt.TicketDate as ReadingDate";
                                tablePrefix = "rt.TankID = so.stopobjectid";
                                extraCond = "so.stopobjecttypeid = 3";
                                dateCondSubstituter = stpTotalParams.DateCondition.Replace("ReadingDate", "TicketDate");
                            }
                            else if (rdType.EntityRealName.ToLower().Equals("lactmeterreading"))
                            {
                                tablePrefix = "rt.meterID = so.stopobjectid";
                                extraCond = "so.stopobjecttypeid = 2";
                            }
                            else if (rdType.EntityRealName.ToLower().Equals("meterlactticket"))
                            {
                                readingDateColumn = "rt.TicketDate as ReadingDate";
                                tablePrefix = "rt.meterID = so.stopobjectid";
                                extraCond = "so.stopobjecttypeid = 2";
                                dateCondSubstituter = stpTotalParams.DateCondition.Replace("ReadingDate", "TicketDate");
                            }
                            // The rows are limited to those not marked deleted, to the date
                            // window, to the StopIDCondition and to the group's stop objects.
                            string query = "select " + attrListStr + ",so.StopID,so.StopObjectID," + readingDateColumn + " from " + rtKey + " rt join StopObject so on " + tablePrefix + " where (rt.isDeleted is null or rt.isdeleted = 0) and " + dateCondSubstituter
                                + stpTotalParams.StopIDCondition + stopObjCondition;
                            if (!string.IsNullOrWhiteSpace(extraCond))
                                query += " and " + extraCond;
                            DataTable dt = helperDAL.GetMany(query);
                            foreach (DataRow row in dt.Rows)
                            {
                                long stop_id = row.Field<long>("stopid");
                                long stop_obj_id = row.Field<long>("StopObjectID");
                                // allStopIDs gathers every stop that had at least one reading row,
                                // with each ID added only once.
                                if (!allStopIDs.Contains(stop_id))
                                {
                                    allStopIDs.Add(stop_id);
                                }
                                // Every selected column of each row is stored under its own
                                // (table, attribute) key. Dates are cut to the day, so several
                                // readings on the same day stay as separate entries until they are
                                // summed later.
                                foreach (string attrName in attrListStr.Split(','))
                                {
                                    Tuple<string, string> rtKeyToAttrKeyToAdd = new Tuple<string, string>(rtKey, attrName);
                                    double attrVal = 0.0;
                                    try
                                    {
                                        // If the column is null or does not read as a double,
                                        // attrVal keeps its default of 0.0.
                                        attrVal = row.Field<double>(attrName);
                                    }
                                    catch (Exception ex) { }
                                    if (stpLevelAttrVals.ContainsKey(rtKeyToAttrKeyToAdd))
                                    {
                                        stpLevelAttrVals[rtKeyToAttrKeyToAdd].Add(new Tuple<DateTime, long, long, double>(row.Field<DateTime>("ReadingDate").Date, stop_id, stop_obj_id, attrVal));
                                    }
                                    else
                                    {
                                        stpLevelAttrVals[rtKeyToAttrKeyToAdd] = new List<Tuple<DateTime, long, long, double>> { new Tuple<DateTime, long, long, double>(row.Field<DateTime>("ReadingDate").Date, stop_id, stop_obj_id, attrVal) };
                                    }
                                }
                            }
                        }
                        else
                        {
                            // From the attribute metadata, only entries for this custom entity
                            // whose names appear in the selected list are picked. DistinctBy on
                            // AttributeID keeps each attribute once.
                            List<AttributeInfo> neededAttrsForStpTot = CollectionUtils.DistinctBy(stpTotalParams.AllAttrs
                                .Where(x => x.AttributeEntityName.ToLower().Equals(rtKey) && attrListStr.Split(',').ToList()
                                .Exists(a => x.AttributeName.ToLower().Equals(a))),
                                y => y.AttributeID.Value).ToList();

                            // Decimal and integer attribute values sit in separate tables. Each of
                            // the two types gets its own SELECT, limited to its attribute IDs.
                            var neededDecAttrs = neededAttrsForStpTot.Where(x => x.AttributeDataType.ToLower().Equals("decimal"));
                            var neededIntAttrs = neededAttrsForStpTot.Where(x => x.AttributeDataType.ToLower().Equals("int"));
                            string query = "";
                            if (neededDecAttrs.Count() > 0)
                            {
                                string queryToFetchValIds = neededDecAttrs.Select(a => a.AttributeID.ToString()).Distinct().Aggregate((x, y) => x + "," + y);
                                query = @"select rt.stopid,rt.StopObjectID, rt.readingdate, dr.attributeID, dr.value from CustomReading rt 
                                                    join DecimalReading dr on rt.readingid = dr.readingid
                                                    where rt.readingentityid = " + rdType.EntityID.Value + " and dr.AttributeID in (" + queryToFetchValIds + ") and (rt.isDeleted is null or rt.isdeleted = 0) and " + comparisonDateCond
                                + stpTotalParams.StopIDCondition.Replace("so.", "rt.") + stopObjCondition.Replace("so.", "rt.");
                            }
                            if (neededIntAttrs.Count() > 0)
                            {
                                string queryToFetchValIds = neededIntAttrs.Select(a => a.AttributeID.ToString()).Distinct().Aggregate((x, y) => x + "," + y);
                                // When both decimal and integer attributes are needed, the two
                                // SELECTs are joined with UNION into one query. Both return the
                                // same five columns.
                                string queryToFetchValIds2 = (query.Length > 0 ? " UNION " : "") + @"select rt.stopid,rt.StopObjectID, rt.readingdate, dr.attributeID, dr.value from CustomReading rt 
                                                    join IntegerReading dr on rt.readingid = dr.readingid
                                                    where rt.readingentityid = " + rdType.EntityID.Value + " and dr.AttributeID in (" + queryToFetchValIds + ") and (rt.isDeleted is null or rt.isdeleted = 0) and " + comparisonDateCond
                                + stpTotalParams.StopIDCondition.Replace("so.", "rt.") + stopObjCondition.Replace("so.", "rt.");
                                query += queryToFetchValIds2;
                            }
                            // An empty query means that none of the selected attributes has a
                            // decimal or int data type. In that case the group is skipped.
                            if (query.Length == 0)
                            {
                                continue;
                            }
                            DataTable dt = helperDAL.GetMany(query);
                            foreach (DataRow row in dt.Rows)
                            {
                                long stop_id = row.Field<long>("stopid");
                                long stop_obj_id = row.Field<long>("StopObjectID");
                                if (!allStopIDs.Contains(stop_id))
                                {
                                    allStopIDs.Add(stop_id);
                                }
                                foreach (AttributeInfo attr in neededAttrsForStpTot)
                                {
                                    double attrVal = 0.0;
                                    // A null value is stored as 0.0.
                                    double? retVal = row.Field<double?>("value");
                                    if (retVal != null && retVal.HasValue)
                                    {
                                        attrVal = retVal.Value;
                                    }
                                    Tuple<string, string> rtKeyToAttrKeyToAdd = new Tuple<string, string>(rtKey, attr.AttributeName.ToLower());
                                    if (stpLevelAttrVals.ContainsKey(rtKeyToAttrKeyToAdd))
                                    {
                                        stpLevelAttrVals[rtKeyToAttrKeyToAdd].Add(new Tuple<DateTime, long, long, double>(row.Field<DateTime>("readingdate").Date, stop_id, stop_obj_id, attrVal));
                                    }
                                    else
                                    {
                                        stpLevelAttrVals[rtKeyToAttrKeyToAdd] = new List<Tuple<DateTime, long, long, double>> { new Tuple<DateTime, long, long, double>(row.Field<DateTime>("readingdate").Date, stop_id, stop_obj_id, attrVal) };
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// New computation for Stop Totals
        /// </summary>
        /// <param name="stpTotalParams">Params corresponding to New Stop Totals</param>
        /// <returns>List of Stop Totals</returns>
        public override List<StopTotalValue> PerformCalculationsForStopTotals(BaseStopTotalParams stpTotalParams)
        {
            List<StopTotalValue> allStopTotalVals = new List<StopTotalValue>();
            NewStopTotalParams nstpTot = (NewStopTotalParams)stpTotalParams;
            // Formulas are grouped by StopTotalID, and within each group every stop's formula is
            // evaluated. With StopID set, only that stop's formulas take part.
            foreach (var stopTotTypesGrouped in nstpTot.NewStpTotInfo.Where(x => nstpTot.StopID == null || (x.StopID == nstpTot.StopID)).GroupBy(x => x.StopTotalID, y => y).Select(y => new { StopTotTypeID = y.Key, StpTotInfo = y.Select(x => x) }))
            {
                foreach (var stopInfoForStopTot in stopTotTypesGrouped.StpTotInfo)
                {
                    long stopID = stopInfoForStopTot.StopID.Value;
                    Dictionary<string, IEnumerable<Tuple<DateTime, long, double>>> tokenToDateAndStopAndAttrValsDict = new Dictionary<string, IEnumerable<Tuple<DateTime, long, double>>>();
                    string tokenFormula = stopInfoForStopTot.Formula.Replace(" ", "");
                    foreach (string comp in GetCalculationComponents(tokenFormula))
                    {
                        string[] removeStopIDPart = comp.Split('.');
                        // The token becomes a single name the engine can read. For example,
                        // "[12,15].[WellReading].[OilVolume]" becomes
                        // "[12_15_WellReading_OilVolume]". The original case is kept, while
                        // lookups in stpLevelAttrVals use lowercase.
                        string formatForDecimalConv = comp.Replace("].[", "_").Replace(",", "_");
                        List<long> stopObjListForComponent = new List<long>();
                        // A three-part token gives its stop object IDs and then keeps only the
                        // table and attribute parts. For a two-part token, the list stays empty,
                        // so the filter below lets no rows through.
                        if (removeStopIDPart.Count() == 3)
                        {
                            stopObjListForComponent = removeStopIDPart[0].Replace("[", "").Replace("]", "").Split(',').Select(x => Convert.ToInt64(x)).ToList();
                            removeStopIDPart = removeStopIDPart.Skip(1).Take(2).ToArray();
                        }
                        if (removeStopIDPart.Count() == 2)
                        {
                            string readingType = removeStopIDPart[0].Replace("[", "").Replace("]", "").ToLower();
                            string attribute = removeStopIDPart[1].Replace("[", "").Replace("]", "").ToLower();
                            Tuple<string, string> rtKeyToAttrKey = new Tuple<string, string>(readingType, attribute);
                            if (stpLevelAttrVals.ContainsKey(rtKeyToAttrKey))
                            {
                                // Only rows for this stop and for the token's stop objects are
                                // kept. Their values are summed per day. For example, object 12
                                // with 3.0 and object 15 with 4.5 on one date give 7.5.
                                var v1 = stpLevelAttrVals[rtKeyToAttrKey].Where(x => stopObjListForComponent.Contains(x.Item3) && x.Item2 == stopInfoForStopTot.StopID).GroupBy(x => new { Date = x.Item1, StopID = x.Item2 }, y => y).Select(x => new Tuple<DateTime, long, double>(x.Key.Date.Date, x.Key.StopID, x.Sum(a => a.Item4)));
                                tokenToDateAndStopAndAttrValsDict.Add(formatForDecimalConv, v1);
                            }
                            else
                            {
                                // An attribute that was never fetched still gets an entry, so its
                                // token is set to 0 on every date instead of being left undefined.
                                tokenToDateAndStopAndAttrValsDict.Add(formatForDecimalConv, new List<Tuple<DateTime, long, double>>());
                            }
                        }
                    }
                    foreach (DateTime stpTotDate in (nstpTot.StopTotalDates))
                    {
                        Dictionary<string, object> tokenReplacementDict = new Dictionary<string, object>();
                        foreach (var kvp in tokenToDateAndStopAndAttrValsDict)
                        {
                            // Each (day, stop) pair appears at most once after the grouping above.
                            // FirstOrDefault therefore finds that day's sum, or null when the day
                            // has no readings, which is stored as 0.0.
                            Tuple<DateTime, long, double> substituteVal = kvp.Value.FirstOrDefault(x => x.Item1.Date.Equals(stpTotDate) && x.Item2.Equals(stopID));
                            // The bracket-free key, for example "12_15_WellReading_OilVolume", is
                            // the name of the matching token in the rewritten formula.
                            string keyForTokenReps = kvp.Key.Replace("].[", "_").Replace("[", "").Replace("]", "");
                            tokenReplacementDict[keyForTokenReps] = (substituteVal == null) ? 0.0 : substituteVal.Item3;
                        }
                        decimal valOfStpTot = (decimal)0.0;
                        try
                        {
                            // Rewriting the formula again on later dates changes nothing, because
                            // no "].[" or "," is left after the first pass.
                            tokenFormula = tokenFormula.Replace("].[", "_").Replace(",", "_");
                            // If evaluation throws, valOfStpTot stays 0. Either way, a value is
                            // added for every stop and date.
                            valOfStpTot = itfCompEngine.EvaluateToDecimal(tokenFormula, tokenReplacementDict, true);
                        }
                        catch (Exception ex) { }
                        // AttributeID holds the StopTotalID, which identifies which stop total
                        // this value belongs to.
                        allStopTotalVals.Add(new StopTotalValue
                        {
                            StopID = stopID,
                            StopTotalDate = stpTotDate,
                            AttributeID = stopInfoForStopTot.StopTotalID.Value,
                            Value = valOfStpTot
                        });
                    }
                }
            }

            return allStopTotalVals;
        }

        /// <summary>
        /// Null input, and strings of two characters or fewer, give an empty list.
        /// </summary>
        public override IList<string> GetCalculationComponents(string s)
        {
            IList<string> retList = new List<string>();
            if (string.IsNullOrEmpty(s) || s.Length <= 2)
            {
                return retList;
            }
            // The pattern matches three bracketed groups, each followed by any single character,
            // since the "." is unescaped. The lazy groups stop at the first closing bracket. For
            // "[1].[A].[B]+[2].[A].[C]", it returns "[1].[A].[B]" and "[2].[A].[C]".
            string tokenPattern = @"(\[(.*?)\])" + "." + @"(\[(.*?)\])" + "." + @"(\[(.*?)\])";
            foreach (Match match in Regex.Matches(s, tokenPattern))
            {
                retList.Add(match.Value);
            }
            return retList;
        }

        public string RemoveStopObjectFromFormula(string s)
        {
            // This removes a leading group of comma-separated digits in brackets, together with
            // the one character after it. For example, "[12,15].[WellReading].[OilVolume]" becomes
            // "[WellReading].[OilVolume]". Bracketed groups that are not all digits are left
            // alone.
            return Regex.Replace(s, @"(\[[\d]+(,[\d]+)*\])" + ".", string.Empty);
        }
    }
}
