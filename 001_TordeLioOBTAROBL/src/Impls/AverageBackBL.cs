/*
 * Spreads one reading's attribute value evenly over that reading and the readings after it,
 * stopping at the next manual or SCADA reading that still syncs. Each reading in the range gets
 * the same share, a new sync flag, audit fields, an input method and a colour code. Custom reading
 * types keep their values in the decimal or integer lists of ReadingInfo.CustomReadings; other
 * types are read and written by property name through ObjReflectionHelper. The return value tells
 * whether any reading was changed.
 */
using TordeLio.OBTARO.DataEntities;
using System;
using System.Collections.Generic;
using System.Linq;
using TordeLio.OBTARO.Common.Utils;
using TordeLio.OBTARO.Model.ModelExt;
using TordeLio.OBTARO.BL.Interfaces;

namespace TordeLio.OBTARO.BL.Impls
{
    public class AverageBackBL : IAverageBack
    {
        /// <summary>
        /// Expects allReadings to be ordered and to contain currentReading. The result is false
        /// when no later manual or SCADA bound exists, when the value is null, or when the data
        /// type is neither decimal nor int.
        /// </summary>
        public bool AverageBack(AttributeInfo currAttr, object currentReading, List<object> allReadings, ReadingType rdngType, ReadingInfo objReadings, Dictionary<string, long> datainputMethods, long userID)
        {
            bool ret = false;

            try
            {
                #region [ declarations ]
                // Each lookup throws KeyNotFoundException if its key is missing. The catch below
                // logs it, and the method returns false.
                long manualID = datainputMethods["manual"], scadaID = datainputMethods["scada"], carryforwardID = datainputMethods["carryforward"], interpolateID = datainputMethods["interpolate"];
                // 1 = A, 2 = I, 3 = M, 4 = C, 5 = CF, 6 = S ,7 = Average Back;
                long colorCodeNonProblem = 7, /*red:*/colorCodeManual = 4;
                #endregion

                // If the attribute's precision is null or negative, a default is used. For
                // example, a null precision on a custom type (IsCustom 1) gives 8 decimal places,
                // and on any other type it gives 4.
                long precision = ((currAttr.Precision != null && currAttr.Precision >= 0) ? currAttr.Precision : (rdngType.IsCustom == 1 ? 8 : 4)).Value;
                int currIdx = allReadings.IndexOf(currentReading);

                #region [ collect all readings that are to be averaged back ]
                List<object> readsToAvg = new List<object>() { currentReading };
                // otherReads holds the readings from the index after the current reading up to the
                // last index. These are the candidates to absorb a share of the value.
                List<object> otherReads = allReadings.IndexRange(currIdx + 1, allReadings.Count - 1).ToList();

                bool manualScadaInBtw = false;
                for (int i = 0; i < otherReads.Count; i++)
                {
                    var shSync = ObjReflectionHelper.GetValueForProperty(otherReads[i], "ShouldSync");
                    var diMeth = (long?)ObjReflectionHelper.GetValueForProperty(otherReads[i], "DataInputMethodID");
                    // A manual or SCADA reading ends the range unless its ShouldSync is -1 or 2.
                    // Readings with those flags are taken into the average like any other reading.
                    if ((diMeth == manualID || diMeth == scadaID) && (shSync == null || ((long)shSync != -1 && (long)shSync != 2)))
                    {
                        manualScadaInBtw = true;
                        break;
                    }

                    readsToAvg.Add(otherReads[i]);
                }
                #endregion

                // Nothing changes unless the loop stopped at a bounding reading and at least one
                // reading lies in the range. For example, if the current reading is followed by
                // two readings and then a manual one, readsToAvg holds 3 entries.
                if (readsToAvg.Count > 1 && manualScadaInBtw)
                {
                    Logger.Log("Average back initiated between " + ObjReflectionHelper.GetValueForProperty(currentReading, "ReadingDate")?.ToString() + " and " + ObjReflectionHelper.GetValueForProperty(readsToAvg.Last(), "ReadingDate")?.ToString(), System.Diagnostics.EventLogEntryType.Information);

                    #region [ change all reads in between ]
                    if (rdngType.IsCustom == 1)
                    {
                        var cstRead = (CustomReading)currentReading;
                        if (currAttr.AttributeDataType.ToLower().Equals("decimal"))
                        {
                            var rdMs = objReadings.CustomReadings.DecimalReadings.FirstOrDefault(x => x.ReadingID == cstRead.ReadingID && x.AttributeID == currAttr.AttributeID);
                            if (rdMs == null || rdMs.Value == null)
                                return ret;

                            // Rounds away from zero at the chosen precision. For example, 10 over
                            // 3 readings at precision 2 gives 3.33 for each, including the current
                            // reading itself.
                            double diffVal = Math.Round((rdMs.Value.Value) / readsToAvg.Count, (int)precision, MidpointRounding.AwayFromZero);

                            for (int i = 0; i < readsToAvg.Count; i++)
                            {
                                ret = true;

                                CustomReading crTc = (CustomReading)readsToAvg[i];
                                DecimalReading crVal = objReadings.CustomReadings.DecimalReadings.FirstOrDefault(x => x.ReadingID == crTc.ReadingID && x.AttributeID == currAttr.AttributeID);

                                // A reading with no value row yet for this attribute gets a new
                                // one, created with CustomReading set to 0.
                                if (crVal == null)
                                    objReadings.CustomReadings.DecimalReadings.Add(new DecimalReading() { AttributeID = currAttr.AttributeID, ReadingID = crTc.ReadingID, CustomReading = 0, Value = diffVal, ColorCode = (i == 0 ? colorCodeManual : colorCodeNonProblem) });
                                else
                                {
                                    crVal.Value = diffVal;
                                    crVal.ColorCode = (i == 0 ? colorCodeManual : colorCodeNonProblem);
                                }

                                // ShouldSync becomes 1 only when the share lies within MinValue
                                // and MaxValue, with both limits included; otherwise it becomes 0.
                                crTc.ShouldSync = (diffVal >= currAttr.MinValue && diffVal <= currAttr.MaxValue) ? 1 : 0;

                                crTc.ModifiedOn = DateTime.Now;
                                crTc.ModifiedBy = userID;
                                crTc.IsCompleted = 1;

                                // The first entry, the original reading, is marked manual with
                                // colour code 4. Every later entry is marked interpolate with
                                // colour code 7.
                                crTc.DataInputMethodID = (i == 0 ? manualID : interpolateID);
                            }
                        }
                        else if (currAttr.AttributeDataType.ToLower().Equals("int"))
                        {
                            var rdMs = objReadings.CustomReadings.IntegerReadings.FirstOrDefault(x => x.ReadingID == cstRead.ReadingID && x.AttributeID == currAttr.AttributeID);
                            if (rdMs == null || rdMs.Value == null)
                                return ret;

                            // Integer division truncates, so the remainder is dropped. For
                            // example, 10 over 3 readings gives 3 each, and the remaining 1 is
                            // lost.
                            long diffVal = rdMs.Value.Value / readsToAvg.Count;

                            for (int i = 0; i < readsToAvg.Count; i++)
                            {
                                ret = true;

                                CustomReading crTc = (CustomReading)readsToAvg[i];
                                IntegerReading crVal = objReadings.CustomReadings.IntegerReadings.FirstOrDefault(x => x.ReadingID == crTc.ReadingID && x.AttributeID == currAttr.AttributeID);

                                if (crVal == null)
                                    objReadings.CustomReadings.IntegerReadings.Add(new IntegerReading() { AttributeID = currAttr.AttributeID, ReadingID = crTc.ReadingID, CustomReading = 0, Value = diffVal, ColorCode = (i == 0 ? colorCodeManual : colorCodeNonProblem) });
                                else
                                {
                                    crVal.Value = diffVal;
                                    crVal.ColorCode = (i == 0 ? colorCodeManual : colorCodeNonProblem);
                                }

                                crTc.ShouldSync = (diffVal >= currAttr.MinValue && diffVal <= currAttr.MaxValue) ? 1 : 0;

                                crTc.ModifiedOn = DateTime.Now;
                                crTc.ModifiedBy = userID;
                                crTc.IsCompleted = 1;

                                crTc.DataInputMethodID = (i == 0 ? manualID : interpolateID);
                            }
                        }
                    }
                    else
                    {
                        // For non-custom types the attribute's value is a property on the reading
                        // object, named by AttributeName.
                        var tmpVal = ObjReflectionHelper.GetValueForProperty(currentReading, currAttr.AttributeName);
                        object diffVal = null;

                        if (tmpVal == null)
                            return ret;

                        if (currAttr.AttributeDataType.ToLower().Equals("decimal"))
                        {
                            // The unboxing casts need the property to hold exactly a decimal here,
                            // or a long in the int branch. Any other type throws, and the catch
                            // below handles it.
                            diffVal = (decimal)tmpVal / (decimal)readsToAvg.Count;
                            diffVal = Math.Round((decimal)diffVal, (int)precision, MidpointRounding.AwayFromZero);
                        }
                        else if (currAttr.AttributeDataType.ToLower().Equals("int"))
                        {
                            diffVal = (long)tmpVal / readsToAvg.Count;
                        }

                        for (int i = 0; i < readsToAvg.Count; i++)
                        {
                            ret = true;

                            // Every reading in the range, including the current one, is
                            // overwritten with the same share through reflection.
                            ObjReflectionHelper.SetValueFromObject(readsToAvg[i], currAttr.AttributeName, diffVal);
                            ObjReflectionHelper.SetValueFromObject(readsToAvg[i], "ShouldSync", (Convert.ToDouble(diffVal) >= currAttr.MinValue && Convert.ToDouble(diffVal) <= currAttr.MaxValue) ? 1 : 0);

                            ObjReflectionHelper.SetValueFromObject(readsToAvg[i], "ModifiedOn", DateTime.Now);
                            ObjReflectionHelper.SetValueFromObject(readsToAvg[i], "ModifiedBy", userID);

                            ObjReflectionHelper.SetValueFromObject(readsToAvg[i], "IsCompleted", 1);

                            // The colour code for this attribute is written into the reading's
                            // ColorCodeDict on the following line: manual colour for the first
                            // entry, colour 7 for the rest.
                            ObjReflectionHelper.SetValueFromObject(readsToAvg[i], "DataInputMethodID", (i == 0 ? manualID : interpolateID));

                            ((Dictionary<string, byte>)ObjReflectionHelper.GetValueForProperty(readsToAvg[i], "ColorCodeDict"))[currAttr.AttributeName] = (i == 0 ? (byte)colorCodeManual : (byte)colorCodeNonProblem);
                        }
                    }
                    #endregion
                }
            }
            catch (Exception ex)
            {
                // ret keeps the value it had when the exception was thrown. A failure partway
                // through the loop can therefore return true with only some readings updated.
                Logger.Log("Error while averaging back", System.Diagnostics.EventLogEntryType.Error, ex);
            }

            return ret;
        }
    }

    /// <summary>
    /// Pairs a reading type name with an attribute name, both as plain strings.
    /// </summary>
    public class AvgBackFields
    {
        public string ReadingType { get; set; }
        public string Attribute { get; set; }
    }
}
