/*
 * Fills default values into a new reading. FillDefaultValues picks the attributes selected for the
 * reading type's entity view that have a non-blank default. It converts each default by its data
 * type, then either appends a typed custom reading to missingReadings or writes the value onto
 * newRdng by reflection and sets that attribute's ColorCodeDict entry to 5. GetColorCodeBlobString
 * is a separate helper that turns any object into JSON text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TordeLio.OBTARO.Common.Utils;
using TordeLio.OBTARO.DataEntities;
using TordeLio.OBTARO.Model.ModelExt;
using TordeLio.OBTARO.BL.AppLevelData;
using Newtonsoft.Json;

namespace TordeLio.OBTARO.RestAPI.CommonUtils
{
    public partial class RouteUtils
    {
        /// <summary>
        /// Serializes obj with Json.NET; if serialization throws, the caller gets an empty string
        /// instead of the exception.
        /// </summary>
        public static string GetColorCodeBlobString(object obj)
        {
            try
            {
                return JsonConvert.SerializeObject(obj);
            }
            catch(Exception)
            {
                return string.Empty;
            }
        }
        
        /// <summary>
        /// newRdng is read and written by property name through ObjReflectionHelper. It needs a
        /// long ReadingID for custom types, and otherwise a Dictionary&lt;string, byte&gt;
        /// ColorCodeDict plus one property per attribute name. For custom types,
        /// missingReadings.CustomReadings and its typed lists must already exist.
        /// </summary>
        public static void FillDefaultValues(ReadingInfo missingReadings, ReadingType rdngType, IFDGData obtaroData,
            object newRdng)
        {
             // Any exception, such as a default that fails to convert, silently ends the whole
             // loop; readings added before it stay in place and later attributes get no default.
             try
            {
                // Only attributes of this reading type's entity view with IsSelected equal to 1
                // and a default that is not null, empty or whitespace qualify; the query is lazy
                // and runs when the loop starts.
                var rcvLogInfoAttrs = obtaroData.AllAttrs.Where(x => x.EntityViewID == rdngType.EntityViewID && x.IsSelected == 1
                                                                  && !string.IsNullOrWhiteSpace(x.DefaultValue));
                foreach (AttributeInfo attribute in rcvLogInfoAttrs)
                {
                    // Data type names are lowercased before comparison, so "Decimal" and "DECIMAL"
                    // both match; a type matching none of the five branches is skipped without
                    // error.
                    if (attribute.AttributeDataType.ToLower().Equals("decimal"))
                    {
                        // For custom reading types the default becomes a separate typed reading
                        // tied to the new reading's ID; otherwise it is written straight onto the
                        // reading object.
                        if (rdngType.IsCustom == 1)
                        {
                            DecimalReading decimalReading = new DecimalReading()
                            {
                                Value = Convert.ToDouble(attribute.DefaultValue),
                                AttributeID = attribute.AttributeID,
                                ReadingID = (long)ObjReflectionHelper.GetValueForProperty(newRdng, "ReadingID"),
                                CustomReading = 0,
                                ColorCode = 5
                            };
                            missingReadings.CustomReadings.DecimalReadings.Add(decimalReading);
                        }
                        else
                        {
                            ((Dictionary<string, byte>)ObjReflectionHelper.GetValueForProperty(newRdng, "ColorCodeDict"))[attribute.AttributeName] = 5;
                            // The attribute name serves as both the property name on newRdng and
                            // the ColorCodeDict key; the indexer adds or overwrites the key, so a
                            // repeated name keeps the last value.
                            ObjReflectionHelper.SetValueFromObject(newRdng, attribute.AttributeName,
                                Convert.ToDouble(attribute.DefaultValue));
                        }
                    }
                    else if (attribute.AttributeDataType.ToLower().Equals("int"))
                    {
                        if (rdngType.IsCustom == 1)
                        {
                            // Int defaults go through Convert.ToInt64, so "12" becomes 12, while
                            // "12.5" throws and ends the loop.
                            IntegerReading integerReading = new IntegerReading()
                            {
                                Value = Convert.ToInt64(attribute.DefaultValue),
                                AttributeID = attribute.AttributeID,
                                ReadingID = (long)ObjReflectionHelper.GetValueForProperty(newRdng, "ReadingID"),
                                CustomReading = 0,
                                ColorCode = 5
                            };
                            missingReadings.CustomReadings.IntegerReadings.Add(integerReading);
                        }
                        else
                        {
                            ObjReflectionHelper.SetValueFromObject(newRdng, attribute.AttributeName,
                                Convert.ToInt64(attribute.DefaultValue));
                            ((Dictionary<string, byte>)ObjReflectionHelper.GetValueForProperty(newRdng, "ColorCodeDict"))[attribute.AttributeName] = 5;
                        }
                    }
                    else if (attribute.AttributeDataType.ToLower().Equals("nvarchar"))
                    {
                        if (rdngType.IsCustom == 1)
                        {
                            // String defaults are stored exactly as given, with no conversion or
                            // trimming.
                            StringReading vReading = new StringReading()
                            {
                                VALUE = attribute.DefaultValue,
                                AttributeID = attribute.AttributeID,
                                ReadingID = (long)ObjReflectionHelper.GetValueForProperty(newRdng, "ReadingID"),
                                CustomReading = 0,
                                ColorCode = 5
                            };
                            missingReadings.CustomReadings.StringReadings.Add(vReading);
                        }
                        else
                        {
                            ObjReflectionHelper.SetValueFromObject(newRdng, attribute.AttributeName, attribute.DefaultValue);
                            ((Dictionary<string, byte>)ObjReflectionHelper.GetValueForProperty(newRdng, "ColorCodeDict"))[attribute.AttributeName] = 5;
                        }
                    }
                    else if (attribute.AttributeDataType.ToLower().Equals("datetime"))
                    {
                        if (rdngType.IsCustom == 1)
                        {
                            // Convert.ToDateTime parses with the current culture; an unparsable
                            // default throws and stops the remaining attributes.
                            DateReading dateReading = new DateReading()
                            {
                                Value = Convert.ToDateTime(attribute.DefaultValue),
                                AttributeID = attribute.AttributeID,
                                ReadingID = (long)ObjReflectionHelper.GetValueForProperty(newRdng, "ReadingID"),
                                CustomReading = 0,
                                ColorCode = 5
                            };
                            missingReadings.CustomReadings.DateReadings.Add(dateReading);
                        }
                        else
                        {
                            ObjReflectionHelper.SetValueFromObject(newRdng, attribute.AttributeName, Convert.ToDateTime(attribute.DefaultValue));
                            ((Dictionary<string, byte>) ObjReflectionHelper.GetValueForProperty(newRdng, "ColorCodeDict"))[attribute.AttributeName] = 5;
                        }
                    }
                    else if (attribute.AttributeDataType.ToLower().Equals("bit"))
                    {
                        if (rdngType.IsCustom == 1)
                        {
                            // Bit defaults are stored as a long, so "1" becomes 1; text such as
                            // "true" makes Convert.ToInt64 throw, which stops the loop.
                            BitReading bitReading = new BitReading()
                            {
                                Value = Convert.ToInt64(attribute.DefaultValue),
                                AttributeID = attribute.AttributeID,
                                ReadingID = (long)ObjReflectionHelper.GetValueForProperty(newRdng, "ReadingID"),
                                CustomReading = 0,
                                ColorCode = 5
                            };
                            missingReadings.CustomReadings.BitReadings.Add(bitReading);
                        }
                        else
                        {
                            // As in the other non-custom branches, the value is set before the
                            // ColorCodeDict entry, so a failing conversion leaves that attribute
                            // unmarked.
                            ObjReflectionHelper.SetValueFromObject(newRdng, attribute.AttributeName, Convert.ToInt64(attribute.DefaultValue));
                            ((Dictionary<string, byte>)ObjReflectionHelper.GetValueForProperty(newRdng, "ColorCodeDict"))[attribute.AttributeName] = 5;
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
