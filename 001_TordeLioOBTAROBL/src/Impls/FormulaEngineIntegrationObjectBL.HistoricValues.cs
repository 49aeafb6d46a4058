/*
 * Collects past reading values for formula evaluation and prepares formula text that uses the
 * "historic__" marker. _GetHistoricAttributeValues uses the attribute's entity name to choose a
 * reading list. It keeps readings of the same object whose date plus time is no later than the
 * current reading, newest first, and reads the requested attribute from each by reflection. Custom
 * attributes go instead through stop-object readings and the separate decimal and integer value
 * tables. _ReFormatFormula, AllIndexesOf and _ExtractAttrNameFromFormula rewrite historic calls
 * into a single token and pull the attribute name back out. The static caches are shared by every
 * instance for the life of the process.
 */
using TordeLio.OBTARO.BL.Interfaces;
using TordeLio.OBTARO.Common.Utils;
using TordeLio.OBTARO.DataEntities;
using TordeLio.OBTARO.Model.ModelExt;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
namespace TordeLio.OBTARO.BL.Impls
{
    /// <summary>
    /// Formula Engine Integration
    /// </summary>
    public partial class FormulaEngineIntegrationObjectBL : IFormulaEngineIntegrationObjectBL
    {
        /// <summary>
        /// History tags for number of rows to be retrieved
        /// </summary>
        private IList<object> _GetHistoricAttributeValues(string num_rdngs, string attr_name, object ReadingObj,
            ReadingInfo fullReadings, List<AttributeInfo> allAttrs)
        {
            var ret = new List<object>();
            // The name match ignores case, so "OilRate" finds "oilrate". attr_name must match an
            // entry in allAttrs, because currAttr is dereferenced below.
            AttributeInfo currAttr = allAttrs.FirstOrDefault(x => x.AttributeName.ToLower().Equals(attr_name.ToLower()));
            // The current reading's date combined with its time string is the upper bound for
            // every history query below.
            DateTime startDate = DateUtils.GetRdngDateWithTimePortion(
                (DateTime)ObjReflectionHelper.GetValueForProperty(ReadingObj, "ReadingDate"),
                (string)ObjReflectionHelper.GetValueForProperty(ReadingObj, "ReadingTime"));
            // The count arrives as text. Convert.ToInt32 returns 0 for null, which makes Take
            // yield nothing, and throws for non-numeric text.
            int num_rows = Convert.ToInt32(num_rdngs);
            // IsCustom 0 selects the built-in entity lists. Any other value uses the custom
            // reading tables.
            if (currAttr.IsCustom.Value == 0)
            {
                // Each branch is chosen by the lowercased entity name. An entity name that matches
                // no branch leaves ret empty.
                if (currAttr.AttributeEntityName.ToLower().Equals("wellreading"))
                {
                    // The unboxing cast requires the WellID property to hold a long. Wells are the
                    // only list here filtered on ReadingDate.HasValue, because their date is
                    // nullable.
                    long objID = (long)ObjReflectionHelper.GetValueForProperty(ReadingObj, "WellID");
                    // The filter and the ordering both use date plus
                    // time. Results come newest first and can include the current reading itself.
                    var reading = fullReadings.WellLists.Wells
                        .Where(x => x.WellID.Value.Equals(objID) && x.ReadingDate.HasValue &&
                            DateUtils.GetRdngDateWithTimePortion(x.ReadingDate.Value, x.ReadingTime) <= startDate)
                        .OrderByDescending(x => DateUtils.GetRdngDateWithTimePortion(x.ReadingDate.Value, x.ReadingTime))
                        .Take(num_rows)
                        .ToList();
                    // The reflection read keeps the newest-first order, so ret[0] is the value
                    // nearest startDate, possibly the current reading's own.
                    ret = (from a in reading
                           select ObjReflectionHelper.GetValueForProperty(a, attr_name)).ToList();
                }
                else if (currAttr.AttributeEntityName.ToLower().Equals("digitalmetergasreading"))
                {
                    long objID = (long)ObjReflectionHelper.GetValueForProperty(ReadingObj, "DigitalMeterID");
                    // For example, with num_rows 3 and same-meter readings at 12:00 and 08:00
                    // today and 09:00 yesterday, a current reading at 12:00 returns values from
                    // 12:00, 08:00 and yesterday 09:00 in that order.
                    var reading = fullReadings.MeterLists.DigitalMeterGasReadings
                        .Where(x => x.DigitalMeterID.Equals(objID) &&
                            DateUtils.GetRdngDateWithTimePortion(x.ReadingDate, x.ReadingTime) <= startDate)
                        .OrderByDescending(x => DateUtils.GetRdngDateWithTimePortion(x.ReadingDate, x.ReadingTime))
                        .Take(num_rows)
                        .ToList();
                    ret = (from a in reading
                           select ObjReflectionHelper.GetValueForProperty(a, attr_name)).ToList();
                }
                else if (currAttr.AttributeEntityName.ToLower().Equals("digitalmeteroilwaterreading"))
                {
                    // Oil/water meters use the same DigitalMeterID key as gas meters but read from
                    // their own list.
                    long objID = (long)ObjReflectionHelper.GetValueForProperty(ReadingObj, "DigitalMeterID");
                    var reading = fullReadings.MeterLists.DigitalMeterOilWaterReadings
                        .Where(x => x.DigitalMeterID.Equals(objID) &&
                            DateUtils.GetRdngDateWithTimePortion(x.ReadingDate, x.ReadingTime) <= startDate)
                        .OrderByDescending(x => DateUtils.GetRdngDateWithTimePortion(x.ReadingDate, x.ReadingTime))
                        .Take(num_rows)
                        .ToList();
                    ret = (from a in reading
                           select ObjReflectionHelper.GetValueForProperty(a, attr_name)).ToList();
                }
                else if (currAttr.AttributeEntityName.ToLower().Equals("dualphaseoilwatertankreading"))
                {
                    // All three tank branches key on TankID and differ only in which tank list
                    // they search.
                    long objID = (long)ObjReflectionHelper.GetValueForProperty(ReadingObj, "TankID");
                    var reading = fullReadings.TankLists.DualPhaseOilWaterTankReadings
                        .Where(x => x.TankID.Equals(objID) &&
                            DateUtils.GetRdngDateWithTimePortion(x.ReadingDate, x.ReadingTime) <= startDate)
                        .OrderByDescending(x => DateUtils.GetRdngDateWithTimePortion(x.ReadingDate, x.ReadingTime))
                        .Take(num_rows)
                        .ToList();
                    ret = (from a in reading
                           select ObjReflectionHelper.GetValueForProperty(a, attr_name)).ToList();
                }
                else if (currAttr.AttributeEntityName.ToLower().Equals("equipmentreading"))
                {
                    long objID = (long)ObjReflectionHelper.GetValueForProperty(ReadingObj, "EquipmentID");
                    var reading = fullReadings.EquipmentLists.EquipmentReadings
                        .Where(x => x.EquipmentID.Equals(objID) &&
                            DateUtils.GetRdngDateWithTimePortion(x.ReadingDate, x.ReadingTime) <= startDate)
                        .OrderByDescending(x => DateUtils.GetRdngDateWithTimePortion(x.ReadingDate, x.ReadingTime))
                        .Take(num_rows)
                        .ToList();
                    ret = (from a in reading
                           select ObjReflectionHelper.GetValueForProperty(a, attr_name)).ToList();
                }
                else if (currAttr.AttributeEntityName.ToLower().Equals("lactmeterreading"))
                {
                    // LACT meter readings are matched on MeterID rather than DigitalMeterID.
                    long objID = (long)ObjReflectionHelper.GetValueForProperty(ReadingObj, "MeterID");
                    var reading = fullReadings.MeterLists.LACTMeters
                        .Where(x => x.MeterID.Equals(objID) &&
                            DateUtils.GetRdngDateWithTimePortion(x.ReadingDate, x.ReadingTime) <= startDate)
                        .OrderByDescending(x => DateUtils.GetRdngDateWithTimePortion(x.ReadingDate, x.ReadingTime))
                        .Take(num_rows)
                        .ToList();
                    ret = (from a in reading
                           select ObjReflectionHelper.GetValueForProperty(a, attr_name)).ToList();
                }
                else if (currAttr.AttributeEntityName.ToLower().Equals("singlephaseoiltankreading"))
                {
                    long objID = (long)ObjReflectionHelper.GetValueForProperty(ReadingObj, "TankID");
                    var reading = fullReadings.TankLists.SinglePhaseOilTankReadings
                        .Where(x => x.TankID.Equals(objID) &&
                            DateUtils.GetRdngDateWithTimePortion(x.ReadingDate, x.ReadingTime) <= startDate)
                        .OrderByDescending(x => DateUtils.GetRdngDateWithTimePortion(x.ReadingDate, x.ReadingTime))
                        .Take(num_rows)
                        .ToList();
                    ret = (from a in reading
                           select ObjReflectionHelper.GetValueForProperty(a, attr_name)).ToList();

                }
                else if (currAttr.AttributeEntityName.ToLower().Equals("singlephasewatertankreading"))
                {
                    long objID = (long)ObjReflectionHelper.GetValueForProperty(ReadingObj, "TankID");
                    var reading = fullReadings.TankLists.SinglePhaseWaterTankReadings
                        .Where(x => x.TankID.Equals(objID) &&
                            DateUtils.GetRdngDateWithTimePortion(x.ReadingDate, x.ReadingTime) <= startDate)
                        .OrderByDescending(x => DateUtils.GetRdngDateWithTimePortion(x.ReadingDate, x.ReadingTime))
                        .Take(num_rows)
                        .ToList();
                    ret = (from a in reading
                           select ObjReflectionHelper.GetValueForProperty(a, attr_name)).ToList();

                }
            }
            else
            {
                // Custom readings are linked to the object through StopObjectID instead of an
                // entity-specific ID.
                long stopObjID = (long)ObjReflectionHelper.GetValueForProperty(ReadingObj, "StopObjectID");

                // This stays a deferred query of ReadingIDs, so the Contains calls below re-run
                // the filter, sort and Take against the custom reading list.
                var customReadings = fullReadings.CustomReadings.CustomReadings
                    .Where(x => x.StopObjectID.Equals(stopObjID) && DateUtils.GetRdngDateWithTimePortion(x.ReadingDate, x.ReadingTime) <= startDate)
                    .OrderByDescending(x => DateUtils.GetRdngDateWithTimePortion(x.ReadingDate, x.ReadingTime))
                    .Take(num_rows)
                    .Select(a => a.ReadingID.Value);
                // A value counts only if its reading is among the selected ReadingIDs and it
                // belongs to this attribute. Both sides of the ID comparison are boxed.
                var dec = fullReadings.CustomReadings.DecimalReadings
                    .Where(x => customReadings.Contains(x.ReadingID.Value) && x.AttributeID.Value.Equals((object)currAttr.AttributeID)).Select(b => b.Value);
                var integer = fullReadings.CustomReadings.IntegerReadings
                    .Where(x => customReadings.Contains(x.ReadingID.Value) && x.AttributeID.Value.Equals((object)currAttr.AttributeID)).Select(b => b.Value);

                // All decimal values are appended before any integer values, so the combined list
                // is ordered by table rather than strictly by date.
                if (dec != null) ret.AddRange(from a in dec
                                              select (object)a);
                if (integer != null) ret.AddRange(from a in integer
                                                  select (object)a);
            }
            // An empty list is returned when no reading matches.
            return ret;
        }

        private static readonly string _TankStrappingIdentifier = "TankStrapping";
        private static readonly string _TankIDStr = "TankID";
        private static readonly string _NoneStr = "none";
        private static readonly string[] _FormulaIgnoreStrings = new string[] { ".Value", ".value" };


        /// <summary>
        /// Extracts the format function
        /// 
        /// FormulaEngine parses the ( into brackets which reads into 2 arguments,
        /// but it needs to appear as one. Thus, we format the (),
        /// and then extract the correct arguments from our parsed string
        /// </summary>
        private static string _ReFormatFormula(string p)
        {
            // Null text, or text without the marker, comes back unchanged.
            if (p == null || !p.Contains("historic__"))
                return p;

            // The positions are computed once on the input text. Every character substitution
            // below is one-for-one, so the rewrites keep the string's length and these positions
            // stay valid.
            IEnumerable<int> indices = AllIndexesOf(p, "historic__");

            foreach (var i in indices)
            {
                // A call is rewritten only if a ')' follows the marker and the span from the
                // marker to that first ')' contains a '('. A call that has already been rewritten
                // has no '(' left and is skipped.
                if (p.IndexOf('(') < p.IndexOf(')')
                    && p.Substring(i).IndexOf(')') > 0
                    && p.Substring(i, (p.IndexOf(")", i) - i + 1)).Contains('('))
                {
                    // The span runs from the marker through the first ')' after it, inclusive.
                    string sub = p.Substring(i, (p.IndexOf(")", i) - i + 1));
                    // For example, "historic__(3,Oil)" becomes "historic___3_Oil ". The formula
                    // engine then sees a single token instead of a call with two arguments.
                    string replacement = sub
                        .Replace(',', '_')
                        .Replace('(', '_')
                        .Replace(")", " ")
                        .Replace('[', '_')
                        .Replace(']', '_');
                    // string.Replace rewrites every identical occurrence of the span at once, so
                    // repeated identical calls are all handled on the first match.
                    p = p.Replace(sub, replacement);
                }
            }

            return p;
        }


        /// <summary>
        /// Returns all indexes of a given duplicate string within a string
        /// https://stackoverflow.com/questions/2641326/finding-all-positions-of-substring-in-a-larger-string-in-c-sharp
        /// </summary>
        private static IEnumerable<int> AllIndexesOf(string str, string value)
        {
            // An empty search value would never advance the index and would loop forever. Because
            // this is an iterator, the exception surfaces on first enumeration, not at the call.
            if (String.IsNullOrEmpty(value))
                throw new ArgumentException("the string to find may not be empty", "value");
            // Stepping by the match length keeps matches from overlapping: "aaaa" searched for
            // "aa" yields 0 and 2.
            for (int index = 0; ; index += value.Length)
            {
                index = str.IndexOf(value, index);
                if (index == -1)
                    break;
                yield return index;
            }
        }
        /// <summary>
        /// Finds the attribute name from a formatted string function
        /// </summary>
        private string _ExtractAttrNameFromFormula(string formattedFunction)
        {
            // The first pass drops text through the first "__". The second pass drops text through
            // the next "__" and then cuts at the last "__". For "historic__3__Oil Rate__" this
            // gives "3__Oil Rate__", then "Oil Rate__", and finally "Oil Rate".
            for (int i = 0; i < 2; i++)
            {
                formattedFunction = formattedFunction.Substring(formattedFunction.IndexOf("__") + 2).Trim();
                if (i == 1)
                {
                    return formattedFunction.Substring(0, formattedFunction.LastIndexOf("__")).Trim();
                }
            }
            // The loop always returns on its second pass, so this line is only reached if that
            // return is removed.
            return null;
        }





        /// <summary>
        /// Operators we wish to parse out
        /// </summary>
        private static string[] Operators = { "!", "%", "^", "*", "-", "+", "==",
                                   "{", "}", "|", "/", ";", ":", "\"", "'", "?", "<", ">", ",",
                                   "(", ")", "<=", ">=" };

        /// <summary>
        /// Cached attribute names into memory, for efficiency grabs.
        /// Caching last indefinitely until website restarts
        /// </summary>
        public static Dictionary<string, AttributeInfo> attributeInfoCache = new Dictionary<string, AttributeInfo>();
        /// <summary>
        /// Cached formulae and attribute associations
        /// </summary>
        private static Dictionary<string, IList<string>> formulaeCache = new Dictionary<string, IList<string>>();

        /// <summary>
        /// Stops/Stop configuration stored for each attribute
        /// </summary>
        private static ConcurrentDictionary<long, HashSet<long?>> StopNStopObjects = new ConcurrentDictionary<long, HashSet<long?>>();
    }
}
