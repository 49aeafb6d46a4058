/*
 * Business-layer service for stop total values. Each public method creates a data-access object
 * and calls it inside a try block. It wraps the outcome, or the caught exception, in an
 * OBTAROApiResult instead of throwing. Create and update run ValidateCreateInput first and reach
 * the DAL only when the batch passes. Single-value reads run ValidateInput first.
 * ComputeStopTotals parses each stop-total formula into reading-type and attribute pairs, loads
 * matching readings with raw SQL and sums them per day and stop. It then evaluates the formulas
 * with the engine built in the constructor, which every call on the instance shares.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using TordeLio.OBTARO.Common.Responses;
using TordeLio.OBTARO.DataEntities;
using TordeLio.OBTARO.DAL.Interfaces;
using TordeLio.OBTARO.DAL.Impls;
using TordeLio.OBTARO.BL.Interfaces;
using TordeLio.OBTARO.Common.Utils;
using TordeLio.OBTARO.Common.Validation;
using TordeLio.OBTARO.Common.Requests;
using Tordelio.OBTARO.FormulaEngine.Interfaces;
using System.Text.RegularExpressions;

namespace TordeLio.OBTARO.BL.Impls
{
    /// <summary>
    /// Holds one formula engine for the life of the instance, while the DAL objects are created
    /// fresh inside each method.
    /// </summary>
    public class StopTotalValueBL : IStopTotalValueBL
    {
        /// <summary>
        /// Factory used only in the constructor to produce itfCompEngine.
        /// </summary>
        IFormulaEngineFactory itfFEFactory;

        /// <summary>
        /// Engine shared by every ComputeStopTotals call on this instance; its options are set once
        /// in the constructor and apply to every evaluation.
        /// </summary>
        IFormulaEngine itfCompEngine;

        public StopTotalValueBL()
        {
            itfFEFactory = new FormulaEngineFactory();

            itfCompEngine = itfFEFactory.GetComputationEngine(1);

            // The DefaultAs0 option chosen here applies to every formula this instance evaluates;
            // ComputeStopTotals separately fills absent readings with 0 before evaluating.
            itfCompEngine.Options = NullHandlingOptions.DefaultAs0;
        }

        /// <summary>
        /// Returns a failed result with the per-item messages and a null payload when validation
        /// fails. Only a batch that passes is handed to the DAL, with isFromRestore passed through
        /// unchanged, and DAL exceptions come back as a failed result rather than being rethrown.
        /// </summary>
        public OBTAROApiResult<IEnumerable<StopTotalValue>> CreateMany(IEnumerable<StopTotalValue> objs, bool isFromRestore = false)
        {
            OBTAROApiResult<IEnumerable<StopTotalValue>> apiRes = null;
            IEnumerable<StopTotalValue> objRes = null;
            IStopTotalValueDAL itfObj = new StopTotalValueObjectDAL();
            try
            {
                ValidationDetailedInfo validationResult = ValidateCreateInput(objs);
                if (validationResult.Result)
                {
                    objRes = itfObj.CreateMany(objs, isFromRestore);
                    apiRes = ApiResultHelper.GetResult(true, string.Empty, string.Empty, objRes, 0, 1);
                }
                else
                {
                    apiRes = ApiResultHelper.GetResult(false, string.Empty, validationResult.LErrorMsg, objRes);
                }
            }
            catch (System.Exception ex)
            {
                apiRes = ApiResultHelper.GetResult(false, string.Empty, ex, objRes);
            }
            return apiRes;
        }

        /// <summary>
        /// Checks every item and collects one message per item whose StopID is negative, suffixed
        /// with the item's zero-based position; a StopID of 0 passes. For StopIDs 5, -1, 7, -3 it
        /// gives two messages ending in 1 and 3, and Result becomes false.
        /// </summary>
        private ValidationDetailedInfo ValidateCreateInput(IEnumerable<StopTotalValue> objs)
        {
            ValidationDetailedInfo validInfo = new ValidationDetailedInfo();
            // A null collection skips all checks and returns the info as constructed, so Result is
            // whatever ValidationDetailedInfo starts with.
            if (objs != null)
            {
                // Starts as valid and is set back to false only if at least one message was
                // collected.
                validInfo.Result = true;
                List<string> lErrorMsg = new List<string>();
                int idx = 0;
                foreach (StopTotalValue obj in objs)
                {
                    if (obj.StopID < 0)
                    {
                        lErrorMsg.Add(Properties.Resources.BL_InvalidStpIdIdxTxt + idx.ToString());
                    }
                    idx++;
                }
                if (lErrorMsg.Count > 0)
                {
                    validInfo.Result = false;
                    validInfo.LErrorMsg = lErrorMsg;
                }
                return validInfo;
            }
            return validInfo;
        }

        /// <summary>
        /// Validates a request context for a single-stop read: a missing or negative StopID gives
        /// one message and Result false. A null context returns the info as constructed, as in
        /// ValidateCreateInput.
        /// </summary>
        private ValidationDetailedInfo ValidateInput(RequestContext reqCxt)
        {
            ValidationDetailedInfo validInfo = new ValidationDetailedInfo();
            if (reqCxt != null)
            {
                validInfo.Result = true;
                List<string> lErrorMsg = new List<string>();

                if (reqCxt.StopID == null || reqCxt.StopID < 0)
                {
                    lErrorMsg.Add(Properties.Resources.BL_InvalidStopIdTxt);
                }
                if (lErrorMsg.Count > 0)
                {
                    validInfo.Result = false;
                    validInfo.LErrorMsg = lErrorMsg;
                }
                return validInfo;
            }
            return validInfo;
        }

        /// <summary>
        /// Validation runs outside the try block and returns early, so the DAL is never called for
        /// a context that fails it; exceptions from the DAL become a failed result carrying the
        /// exception.
        /// </summary>
        public OBTAROApiResult<StopTotalValue> GetStopTotalValue(RequestContext reqCxt)
        {
            OBTAROApiResult<StopTotalValue> rslt = null;
            StopTotalValue objRes = null;
            IStopTotalValueDAL itfObj = new StopTotalValueObjectDAL();
            ValidationDetailedInfo validationResult = ValidateInput(reqCxt);
            List<string> lErrorMsg = null;
            if (!validationResult.Result)
            {
                lErrorMsg = validationResult.LErrorMsg;
                rslt = ApiResultHelper.GetResult(false, string.Empty, lErrorMsg, objRes);
                return rslt;
            }
            try
            {
                objRes = itfObj.GetStopTotalValue(reqCxt);
                rslt = ApiResultHelper.GetResult(true, string.Empty, string.Empty, objRes);
            }
            catch (Exception ex)
            {
                rslt = ApiResultHelper.GetResult(false, string.Empty, ex, objRes);
            }
            return rslt;
        }

        /// <summary>
        /// Unlike GetStopTotalValue, the context goes to the DAL without any validation here.
        /// </summary>
        public OBTAROApiResult<IEnumerable<StopTotalValue>> GetStopTotals(RequestContext reqCxt)
        {
            OBTAROApiResult<IEnumerable<StopTotalValue>> rslt = null;
            IEnumerable<StopTotalValue> objRes = null;
            IStopTotalValueDAL itfObj = new StopTotalValueObjectDAL();
            try
            {
                objRes = itfObj.GetStopTotals(reqCxt);
                rslt = ApiResultHelper.GetResult(true, string.Empty, string.Empty, objRes);
            }
            catch (Exception ex)
            {
                rslt = ApiResultHelper.GetResult(false, string.Empty, ex, objRes);
            }
            return rslt;
        }

        /// <summary>
        /// Reuses the create validation, so updates follow the same negative-StopID rule and get
        /// the same indexed messages.
        /// </summary>
        public OBTAROApiResult<IEnumerable<StopTotalValue>> Update(IEnumerable<StopTotalValue> objs)
        {
            OBTAROApiResult<IEnumerable<StopTotalValue>> rslt = null;
            IEnumerable<StopTotalValue> objRes = null;
            IStopTotalValueDAL itfObj = new StopTotalValueObjectDAL();
            ValidationDetailedInfo validationResult = ValidateCreateInput(objs);
            //  For Validation, append the validation messages to below list
            List<string> lErrorMsg = null;
            if (!validationResult.Result)
            {
                lErrorMsg = validationResult.LErrorMsg;
                rslt = ApiResultHelper.GetResult(false, string.Empty, lErrorMsg, objRes);
                return rslt;
            }
            try
            {
                objRes = itfObj.Update(objs);
                rslt = ApiResultHelper.GetResult(true, string.Empty, string.Empty, objRes);
            }
            catch (Exception ex)
            {
                rslt = ApiResultHelper.GetResult(false, string.Empty, ex, objRes);
            }
            return rslt;
        }

        /// <summary>
        /// The payload stays -1 when the DAL throws, so callers receive a failed result holding -1
        /// instead of a delete count.
        /// </summary>
        public OBTAROApiResult<int> DeleteStopTotalsForStop(long stopID)
        {
            OBTAROApiResult<int> rslt = null;
            IStopTotalValueDAL itfObj = new StopTotalValueObjectDAL();
            int objRes = -1;
            try
            {
                objRes = itfObj.Delete(stopID);
                rslt = ApiResultHelper.GetResult(true, string.Empty, string.Empty, objRes);
            }
            catch (Exception ex)
            {
                rslt = ApiResultHelper.GetResult(false, string.Empty, ex, objRes);
            }
            return rslt;
        }

        /// <summary>
        /// Returns nothing: a DAL exception is caught and only its message is logged at Information
        /// level, so the caller gets no sign of the failure.
        /// </summary>
        public void DeleteStoptotalByRouteIDs(string routeIds)
        {
            IStopTotalValueDAL itfObj = new StopTotalValueObjectDAL();
            try
            {
                itfObj.DeleteStoptotalByRouteIDs(routeIds);
            }
            catch (Exception ex)
            {
                Logger.Log(ex.Message.ToString(), System.Diagnostics.EventLogEntryType.Information);
            }            
        }

        /// <summary>
        /// Passes the route and date straight to the DAL and wraps the tuples it returns, with the
        /// usual success or exception result.
        /// </summary>
        public OBTAROApiResult<IEnumerable<Tuple<long, long, double, double>>> GetCasingTubingPressures(long routeID,
            DateTime forDate)
        {
            OBTAROApiResult<IEnumerable<Tuple<long, long, double, double>>> rslt = null;
            IEnumerable<Tuple<long, long, double, double>> objRes = null;
            IStopTotalValueDAL itfObj = new StopTotalValueObjectDAL();
            try
            {
                objRes = itfObj.GetCasingTubingPressures(routeID, forDate);
                rslt = ApiResultHelper.GetResult(true, string.Empty, string.Empty, objRes);
            }
            catch (Exception ex)
            {
                rslt = ApiResultHelper.GetResult(false, string.Empty, ex, objRes);
            }
            return rslt;
        }

        /// <summary>
        /// Same pattern as GetCasingTubingPressures, wrapping five-item tuples from the DAL.
        /// </summary>
        public OBTAROApiResult<IEnumerable<Tuple<long, long, double, double, double>>> GetWellTestValues(long routeID,
            DateTime forDate)
        {
            OBTAROApiResult<IEnumerable<Tuple<long, long, double, double, double>>> rslt = null;
            IEnumerable<Tuple<long, long, double, double, double>> objRes = null;
            IStopTotalValueDAL itfObj = new StopTotalValueObjectDAL();
            try
            {
                objRes = itfObj.GetWellTestValues(routeID, forDate);
                rslt = ApiResultHelper.GetResult(true, string.Empty, string.Empty, objRes);
            }
            catch (Exception ex)
            {
                rslt = ApiResultHelper.GetResult(false, string.Empty, ex, objRes);
            }
            return rslt;
        }

        /// <summary>
        /// Extracts each bracketed pair from a formula: a bracketed name, any single character,
        /// then another bracketed name, each matched lazily so neighbouring pairs are not merged.
        /// For [WellReading].[Oil]*2+[WellReading].[Gas] it returns [WellReading].[Oil] and
        /// [WellReading].[Gas], brackets included.
        /// </summary>
        IList<string> GetCalculationComponents(string formula)
        {
            IList<string> allComps = new List<string>();

            // Null, empty, or strings of two characters or fewer cannot hold a pair, so an empty
            // list is returned.
            if (string.IsNullOrEmpty(formula) || formula.Length <= 2)
            {
                return allComps;
            }

            string regExp = @"(\[(.*?)\]).(\[(.*?)\])";
            MatchCollection matchCollection = Regex.Matches(formula, regExp);
            foreach (Match match in matchCollection)
            {
                allComps.Add(match.Value);
            }

            return allComps;
        }

        /// <summary>
        /// Produces one StopTotalValue for each stop-total attribute, each date and each stop found
        /// in the loaded readings. For example, 2 attributes, 3 dates and 4 stops give 24 values,
        /// each a formula result or 0. Null lists are loaded from their BLs first. An exception
        /// outside the per-value evaluation fails the whole call.
        /// </summary>
        public OBTAROApiResult<List<StopTotalValue>> ComputeStopTotals(DateTime startDate, DateTime endDate,
            List<ReadingType> allRdngTypes = null,
            List<AttributeInfo> allAttrs = null,
            List<StopTotalAttributeInfo> stpTotAttrs = null,
            bool isForInfreqRdngScreen = false,
            List<DateTime> datesNeeded = null,
            long stopID = -1)
        {
            //  reading type -> attribute -> date -> StopID
            Dictionary<Tuple<string, string>, List<Tuple<DateTime, long, double>>> data = new Dictionary<Tuple<string, string>, List<Tuple<DateTime, long, double>>>();

            // Every stop that returned at least one reading row, in first-seen order. Totals are
            // produced only for these stops, so a stop with no readings gets none.
            List<long> allStopIDs = new List<long>();

            OBTAROApiResult<List<StopTotalValue>> rslt = null;
            List<StopTotalValue> objRes = null;
            IStopTotalValueDAL itfObj = new StopTotalValueObjectDAL();

            try
            {
                // Dates totals are produced for: every day of the range normally, or only the
                // requested dates on the infrequent-reading screen.
                List<DateTime> stopTotalDates = new List<DateTime>();

                // Reading type -> Attribute name
                Dictionary<string, List<string>> stpTotAttrDict = new Dictionary<string, List<string>>();

                // Each metadata list is fetched only when the caller did not pass one, so callers
                // can supply lists they already hold.
                if (allRdngTypes == null)
                {
                    allRdngTypes = new ReadingTypeBL().GetAllReadingTypes().Result.ToList();
                }

                if (allAttrs == null)
                {
                    allAttrs = new AttributeInfoBL().GetAllAttributes().Result.ToList();
                }

                if (stpTotAttrs == null)
                {
                    stpTotAttrs = new MetaDataBL().GetAllAttributeInfo().Result.ToList();
                }

                RawQueryRunnerDAL rqDAL = new RawQueryRunnerDAL();

                // Default date filter, inclusive at both ends, comparing only the date part of
                // ReadingDate so the time of day does not matter.
                string addnlClause = "date(rt.ReadingDate) >= '" + startDate.ToString("yyyy-MM-dd") + "' and " +
                    "date(rt.ReadingDate) <= '" + endDate.ToString("yyyy-MM-dd") + "'";

                string datesString = string.Empty;
                string wellSrvcClause = string.Empty;
                // The infrequent-reading screen limits every query to the one stop given by
                // stopID.
                if (isForInfreqRdngScreen)
                {
                    wellSrvcClause = " and so.StopID = " + stopID.ToString();
                    // When dates are given, each becomes a quoted yyyy-MM-dd entry joined by
                    // commas and wrapped in parentheses, replacing the range filter. With no dates
                    // given, stopTotalDates stays empty, so no values are produced.
                    if (datesNeeded != null)
                    {
                        datesNeeded.ToList().ForEach(x =>
                        {
                            stopTotalDates.Add(x.Date);
                            datesString = datesString + '\'' + x.ToString("yyyy-MM-dd") + '\'' + ",";
                        });

                        datesString = '(' + datesString.TrimEnd(',') + ')';

                        addnlClause = "date(rt.ReadingDate) in " + datesString;
                    }
                }
                else
                {
                    // Inclusive day loop: the same start and end day gives one date, and an end
                    // before the start gives none.
                    for (DateTime dt = startDate; dt <= endDate; dt = dt.AddDays(1))
                    {
                        stopTotalDates.Add(dt);
                    }
                }

                // First pass over all formulas builds a map from lowercased reading type to the
                // distinct lowercased attributes any formula uses, so each reading type is queried
                // once for every formula.
                foreach (StopTotalAttributeInfo stpTotAttr in stpTotAttrs)
                {
                    // All whitespace is stripped before the bracketed pairs are extracted.
                    string minimisedFormula = Regex.Replace(stpTotAttr.CalculationFormula, @"[ \n\r\t]", "").Replace(" ", "");
                    GetCalculationComponents(minimisedFormula).ToList().ForEach(
                    x =>
                    {
                        // After removing brackets, [WellReading].[Oil] becomes WellReading.Oil,
                        // giving key wellreading and attribute oil.
                        x = x.Replace("[", "").Replace("]", "");
                        string[] rdngTypeAndAttr = x.Split('.');
                        string rtKey = rdngTypeAndAttr[0].ToLower();
                        if (stpTotAttrDict.ContainsKey(rtKey))
                        {
                            if (stpTotAttrDict[rtKey] == null)
                            {
                                stpTotAttrDict[rtKey] = new List<string> { rdngTypeAndAttr[1].ToLower() };
                            }
                            else
                            {
                                if (!stpTotAttrDict[rtKey].Contains(rdngTypeAndAttr[1].ToLower()))
                                {
                                    stpTotAttrDict[rtKey].Add(rdngTypeAndAttr[1].ToLower());
                                }
                            }
                        }
                        else
                        {
                            stpTotAttrDict[rtKey] = new List<string> { rdngTypeAndAttr[1].ToLower() };
                        }
                    }
                    );
                }

                // Saved so each reading type starts from the shared date filter, because the tank
                // run ticket branch rewrites addnlClause for its own query.
                string origClause = addnlClause;

                foreach (string rtKey in stpTotAttrDict.Keys)
                {
                    addnlClause = origClause;

                    // Reading types are matched by entity name ignoring case; a key with no match
                    // is skipped, so its components have no data and count as 0 in formulas.
                    ReadingType rt = allRdngTypes.FirstOrDefault(x => x.EntityRealName.ToLower().Equals(rtKey));

                    List<string> attrs = stpTotAttrDict[rtKey];

                    // Comma-joined attribute names used as the select columns for built-in reading
                    // tables.
                    string attrString = attrs.Aggregate((a, b) => a + ',' + b);

                    if (rt != null)
                    {
                        # region DataAccess

                        // Built-in reading types are read from the table named by the key, joined
                        // to StopObject; custom types are read from the generic custom reading
                        // tables in the else branch.
                        if (rt.IsCustom == 0)
                        {
                            // Every attribute must be a plain word before it is placed in the
                            // select list; otherwise this reading type is skipped entirely.
                            if (attrs.Any(a => !Regex.IsMatch(a, @"^\w+$")))
                            {
                                continue;
                            }

                            string clsClause = string.Empty;
                            string srvType = string.Empty;
                            string actualDateClause = "rt.ReadingDate";

                            // Each listed table gets its own join column and StopObject type
                            // filter; an unlisted table keeps an empty join clause and no type
                            // filter.
                            if (rt.EntityRealName.ToLower().Equals("wellreading"))
                            {
                                clsClause = "rt.WellID = so.stopobjectid";
                                srvType = "so.stopobjecttypeid = 1";
                            }
                            else if (rt.EntityRealName.ToLower().Equals("singlephasewatertankreading"))
                            {
                                clsClause = "rt.TankID = so.stopobjectid";
                                srvType = "so.stopobjecttypeid = 3";
                            }
                            else if (rt.EntityRealName.ToLower().Equals("singlephaseoiltankreading"))
                            {
                                clsClause = "rt.TankID = so.stopobjectid";
                                srvType = "so.stopobjecttypeid = 3";
                            }
                            else if (rt.EntityRealName.ToLower().Equals("dualphaseoilwatertankreading"))
                            {
                                clsClause = "rt.TankID = so.stopobjectid";
                                srvType = "so.stopobjecttypeid = 3";
                            }

                            else if (rt.EntityRealName.ToLower().Equals("tankrunticket"))
                            {
                                // Ticket rows are dated by TicketDate, aliased as ReadingDate so
                                // the row loop below reads them like other tables, and the date
                                // filter is rebuilt on that column.
                                actualDateClause = "rt.TicketDate as ReadingDate";
                                clsClause = "rt.TankID = so.stopobjectid";
                                srvType = "so.stopobjecttypeid = 3";
                                // start again on the ticket date
                                addnlClause = "date(rt.TicketDate) >= '" + startDate.ToString("yyyy-MM-dd") + "' and " +
                                    "date(rt.TicketDate) <= '" + endDate.ToString("yyyy-MM-dd") + "'";

                                if (isForInfreqRdngScreen && !string.IsNullOrWhiteSpace(datesString))
                                {
                                    addnlClause = "date(rt.TicketDate) in " + datesString;
                                }
                            }
                            else if (rt.EntityRealName.ToLower().Equals("lactmeterreading"))
                            {
                                clsClause = "rt.meterID = so.stopobjectid";
                                srvType = "so.stopobjecttypeid = 2";
                            }

                            // Selects the attributes, StopID and date from the reading table
                            // joined to StopObject, skipping rows flagged deleted, filtered by
                            // date and optionally by stop.
                            string query = "select " + attrString +
                                ",so.StopID," + actualDateClause + " from " + rtKey + " rt join " +
                                "StopObject so on " + clsClause + " where (rt.isDeleted is null or rt.isdeleted = 0) and " + addnlClause +
                                wellSrvcClause;

                            if (!string.IsNullOrWhiteSpace(srvType))
                            {
                                query = query + " and " + srvType;
                            }

                            // Each row adds one tuple per requested attribute under the key
                            // (reading type, attribute), with its date cut to the day.
                            foreach (System.Data.DataRow dr in rqDAL.GetMany(query).Rows)
                            {
                                long stopID2 = dr.Field<long>("stopid");
                                if (!allStopIDs.Contains(stopID2))
                                {
                                    allStopIDs.Add(stopID2);
                                }
                                foreach (string attrName in attrs)
                                {
                                    Tuple<string, string> key = new Tuple<string, string>(rtKey, attrName);

                                    double val = 0;
                                    try
                                    {
                                        // When Field throws, such as for a null or non-double
                                        // column, the value stays 0.
                                        val = dr.Field<double>(attrName);
                                    }
                                    catch (Exception)
                                    {
                                    }

                                    if (data.ContainsKey(key))
                                    {
                                        data[key].Add(new Tuple<DateTime, long, double>(dr.Field<DateTime>("ReadingDate").Date,
                                            dr.Field<long>("StopID"), val));
                                    }
                                    else
                                    {
                                        data[key] = new List<Tuple<DateTime, long, double>>()
                                    {
                                        new Tuple<DateTime, long, double>(dr.Field<DateTime>("ReadingDate").Date,
                                            dr.Field<long>("StopID"), val)
                                    };
                                    }
                                }
                            }
                            continue;
                        }
                        else
                        {
                            // Picks this custom entity's attribute definitions whose names the
                            // formulas use, keeping one per AttributeID.
                            var attr = CollectionUtils.DistinctBy(allAttrs.Where(x => x.AttributeEntityName.ToLower().Equals(rtKey) &&
                                    attrs.Exists(a => x.AttributeName.ToLower().Equals(a))), y => y.AttributeID.Value);
                            var attrDecimals = attr.Where(x => x.AttributeDataType.ToLower().Equals("decimal"));
                            var attrInts = attr.Where(x => x.AttributeDataType.ToLower().Equals("int"));
                            string attrDecimalAggregatedIds = string.Join(",", attrDecimals.Select(a => a.AttributeID.ToString()).Distinct());
                            // Decimal-typed values come from DecimalReading. The stop filter is
                            // rewritten from so. to rt. because this query has no StopObject join
                            // and CustomReading carries its own stopid column.
                            string query = "select rt.stopid, rt.readingdate, dr.attributeID, dr.value from CustomReading rt \r\n" +
                                    "                                                    join DecimalReading dr on rt.readingid = dr.readingid\r\n" +
                                    "                                                    where rt.readingentityid = " + rt.EntityID.Value +
                                    " and dr.AttributeID in (" + attrDecimalAggregatedIds + ") and (rt.isDeleted is null or rt.isdeleted = 0) and " +
                                    addnlClause + wellSrvcClause.Replace("so.", "rt.");

                            // Integer-typed attributes, if any, are appended with UNION so one
                            // query returns both kinds in the same four columns.
                            if (attrInts.Count() > 0)
                            {
                                string attrIntAggregatedIds = attrInts.Select(a => a.AttributeID.ToString()).Distinct().Aggregate((x, y) => x + ',' + y);
                                query = query +
                                    " UNION select rt.stopid, rt.readingdate, dr.attributeID, dr.value from CustomReading rt \r\n" +
                                    "                                                    join IntegerReading dr on rt.readingid = dr.readingid\r\n" +
                                    "                                                    where rt.readingentityid = " + rt.EntityID.Value +
                                    " and dr.AttributeID in (" + attrIntAggregatedIds + ") and (rt.isDeleted is null or rt.isdeleted = 0) and " +
                                    addnlClause + wellSrvcClause.Replace("so.", "rt.");
                            }

                            foreach (System.Data.DataRow dr in rqDAL.GetMany(query).Rows)
                            {
                                long stopID2 = dr.Field<long>("stopid");
                                if (!allStopIDs.Contains(stopID2))
                                {
                                    allStopIDs.Add(stopID2);
                                }
                                // Each row carries one attribute ID, and only the matching
                                // definition records it, under its lowercased name so keys match
                                // those built in the first pass.
                                foreach (AttributeInfo attr1 in attr)
                                {
                                    if (Convert.ToInt64(dr["attributeID"]) != attr1.AttributeID.Value)
                                    {
                                        continue;
                                    }
                                    double val = 0;
                                    {
                                        // A null value is stored as 0.
                                        double? val2 = dr.Field<double?>("value");
                                        if (val2 != null && val2.HasValue)
                                        {
                                            val = val2.Value;
                                        }
                                    }

                                    Tuple<string, string> key = new Tuple<string, string>(rtKey, attr1.AttributeName.ToLower());

                                    if (data.ContainsKey(key))
                                    {
                                        data[key].Add(new Tuple<DateTime, long, double>(dr.Field<DateTime>("readingdate").Date,
                                            stopID2, val));
                                    }
                                    else
                                    {
                                        data[key] = new List<Tuple<DateTime, long, double>>()
                                    {
                                        new Tuple<DateTime, long, double>(dr.Field<DateTime>("readingdate").Date,
                                            stopID2, val)
                                    };
                                    }
                                }
                            }
                        }
                        # endregion
                    }
                }

                // Second phase: each formula is evaluated for every date and stop from the data
                // loaded above.
                objRes = new List<StopTotalValue>();

                foreach (StopTotalAttributeInfo stpTotAttr in stpTotAttrs)
                {
                    Dictionary<string, IEnumerable<Tuple<DateTime, long, double>>> eligibles =
                        new Dictionary<string, IEnumerable<Tuple<DateTime, long, double>>>();

                    // Spaces and newlines are removed before the components are extracted again
                    // for this attribute.
                    string cleansedFormula = stpTotAttr.CalculationFormula.Replace(" ", "").Replace("\n", "");
                    foreach (string component in GetCalculationComponents(cleansedFormula))
                    {
                        string[] an = component.Split('.');
                        // Components that do not split into exactly two parts on dots are ignored.
                        if (an.Count() != 2)
                        {
                            continue;
                        }
                        string rt = an[0].Replace("[", "").Replace("]", "").ToLower();
                        string attr = an[1].Replace("[", "").Replace("]", "").ToLower();

                        Tuple<string, string> t = new Tuple<string, string>(rt, attr);
                        // Rows for the same stop and day are summed into one value, so readings of
                        // 10 and 5 on one day give 15. A component with no data gets an empty
                        // list, which yields 0 below.
                        if (data.ContainsKey(t))
                        {
                            IEnumerable<Tuple<DateTime, long, double>> yu = data[t].GroupBy(x => new { dt = x.Item1, stp = x.Item2 })
                                .Select(y => new Tuple<DateTime, long, double>(y.Key.dt.Date, y.Key.stp, y.Sum(a => a.Item3)));
                            eligibles.Add(component, yu);
                        }
                        else
                        {
                            eligibles.Add(component, new List<Tuple<DateTime, long, double>>());
                        }
                    }

                    //  For each date
                    foreach (DateTime stpTotDate in stopTotalDates)
                    {
                        foreach (long stpID in allStopIDs)
                        {
                            Dictionary<string, object> minedValues = new Dictionary<string, object>();

                            foreach (KeyValuePair<string, IEnumerable<Tuple<DateTime, long, double>>> kvp in eligibles)
                            {
                                // Looks up this component's summed value for the current date and
                                // stop, and uses 0 when there is none.
                                Tuple<DateTime, long, double> row = kvp.Value.FirstOrDefault(
                                    x => x.Item1.Date.Equals(stpTotDate) && x.Item2.Equals(stpID));

                                // Variable names are the component with "].[" turned into an
                                // underscore and brackets removed, keeping the formula's casing:
                                // [WellReading].[Oil] becomes WellReading_Oil.
                                string k = kvp.Key.Replace("].[", "_").Replace("[", "").Replace("]", "");

                                minedValues[k] = (row == null ? 0 : row.Item3);
                            }

                            decimal evaluated = 0;
                            try
                            {
                                // The formula gets the same "].[" replacement so its references
                                // line up with those variable names; repeating it on later
                                // iterations changes nothing.
                                cleansedFormula = cleansedFormula.Replace("].[", "_");
                                // Any evaluation error is swallowed and the value is stored as 0,
                                // so one failing formula does not stop the rest.
                                evaluated = itfCompEngine.EvaluateToDecimal(cleansedFormula, minedValues, true);
                            }
                            catch (Exception)
                            {
                            }

                            // A value is added for every attribute, date and stop, even when all
                            // of its inputs were 0.
                            objRes.Add(new StopTotalValue()
                            {
                                StopID = stpID,
                                StopTotalDate = stpTotDate,
                                AttributeID = stpTotAttr.StopTotalAttributeID.Value,
                                Value = evaluated
                            });
                        }
                    }
                }
                rslt = ApiResultHelper.GetResult(true, string.Empty, string.Empty, objRes);
            }
            catch (Exception ex)
            {
                // A failure anywhere above the per-value evaluation lands here. It returns the
                // list built so far, or null if the error came before the second phase, together
                // with the exception.
                rslt = ApiResultHelper.GetResult(false, string.Empty, ex, objRes);
            }

            return rslt;
        }
    }
}
