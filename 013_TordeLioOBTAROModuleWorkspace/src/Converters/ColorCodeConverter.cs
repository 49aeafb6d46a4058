/*
 * Picks a color string, either a named color or a hex value, for a reading cell, using the
 * BindingProxy passed as the converter parameter. Custom reading types find the matching typed
 * custom reading and map its numeric color code through GetColorFromCode. Other readings read a
 * ColorCodeDict property by reflection and map the code stored under the attribute name. When that
 * dictionary is empty, the color comes from the reading's data input method, looked up in the
 * pick-list metadata. Any exception is logged and yields "#FF8000", the same string used when
 * there is no code or no custom reading.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Windows.Data;
using System.Linq;
using TordeLio.OBTARO.Common.Utils;
using System.Collections.Generic;
using TordeLio.OBTARO.DataEntities;
using TordeLio.OBTARO.Model.ModelExt;

namespace  TordeLio.OBTAROModule.Workspace.Converters
{
    /// <summary>
    /// Converter to set the color of the cell based on the value.
    /// </summary>
    public class ColorCodeConverter : IValueConverter
    {

        /// <summary>
        ///Get the given color code value for the reading values.
        /// </summary>
        /// <param name="colorCode"></param>
        /// <returns></returns>
        private string GetColorFromCode(long? colorCode)
        {

            // Maps a color code to a color string. Codes 4, 5, 6 and 7 each have their own hex
            // string; code 1 and any other non-null code give "Black"; a null code gives
            // "#FF8000". The value is cast to int before comparing, so code 6 gives "#1A9C0A" and
            // code 2 gives "Black".
            if (colorCode != null && colorCode.HasValue)
            {

                if((int)colorCode.Value ==1)
                {
                    return "Black";
                }
                if ((int)colorCode.Value == 4)
                {
                    return "#FF8000";
                }
                if ((int)colorCode.Value == 5)
                {
                    return "#034FD3";
                }
                if ((int)colorCode.Value == 7)
                {
                    return "#BC8F8F";
                }
                if ((int)colorCode.Value == 6)
                {
                    return "#1A9C0A";
                }
                return "Black";

            }
            else
            {
                return "#FF8000";
            }
        }

        /// <summary>
        /// The bound value is ignored and everything comes from the parameter. The parameter must
        /// be a BindingProxy whose ObjReading is a ReadingInfo; otherwise the cast throws and the
        /// catch returns "#FF8000".
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                BindingProxy bindingProxy = (BindingProxy)parameter;
                AttributeInfo attribute = bindingProxy.Attribute;
                string attributeName = attribute.AttributeName;
                ReadingType readingType = bindingProxy.ReadingType;
                ReadingInfo readingInfo = (ReadingInfo)bindingProxy.ObjReading;
                object reading = bindingProxy.Reading;
                string inputMethod = "manual";

                // A null reading, or WPF's disconnected-source placeholder for a detached item
                // container, skips every lookup and ends at the final "Black".
                if (reading != null && !reading.Equals(BindingOperations.DisconnectedSource))
                {
                    //Converter for Custom Reading Cell
                    if (readingType.IsCustom != null && readingType.IsCustom == 1)
                    {
                        // Custom readings keep their values in per-type lists on the ReadingInfo.
                        // The attribute's data type string chooses the list, and an entry must
                        // match both the reading ID and the attribute ID.
                        CustomReading customReading = (CustomReading)bindingProxy.Reading;
                        long? readingID = customReading.ReadingID;
                        if (attribute.AttributeDataType.Equals("nvarchar") == true)
                        {
                            var readings = readingInfo.CustomReadings.StringReadings;
                            var reading2 = readings.FirstOrDefault(a => a.ReadingID.Equals(readingID) && a.AttributeID.Equals(attribute.AttributeID));
                            // A missing entry gives "#FF8000", the same result as a null color
                            // code.
                            return reading2 != null ? GetColorFromCode(reading2.ColorCode) : "#FF8000";

                        }
                        else if (attribute.AttributeDataType.Equals("decimal") == true)
                        {
                            var readings = readingInfo.CustomReadings.DecimalReadings;
                            var reading2 = readings.FirstOrDefault(a => a.ReadingID.Equals(readingID) && a.AttributeID.Equals(attribute.AttributeID));
                            return reading2 != null ? GetColorFromCode(reading2.ColorCode) : "#FF8000";


                        }
                        else if (attribute.AttributeDataType.Equals("int") == true)
                        {
                            var readings = readingInfo.CustomReadings.IntegerReadings;
                            var reading2 = readings.FirstOrDefault(a => a.ReadingID.Equals(readingID) && a.AttributeID.Equals(attribute.AttributeID));
                            return reading2 != null ? GetColorFromCode(reading2.ColorCode) : "#FF8000";


                        }
                        else if (attribute.AttributeDataType.Equals("bit") == true)
                        {
                            var readings = readingInfo.CustomReadings.BitReadings;
                            var reading2 = readings.FirstOrDefault(a => a.ReadingID.Equals(readingID) && a.AttributeID.Equals(attribute.AttributeID));
                            return reading2 != null ? GetColorFromCode(reading2.ColorCode) : "#FF8000";


                        }
                        else if (attribute.AttributeDataType.Equals("datetime") == true)
                        {
                            var readings = readingInfo.CustomReadings.DateReadings;
                            var reading2 = readings.FirstOrDefault(a => a.ReadingID.Equals(readingID) && a.AttributeID.Equals(attribute.AttributeID));
                            return reading2 != null ? GetColorFromCode(reading2.ColorCode) : "#FF8000";


                        }
                        // A data type string other than the five handled ones gives "Black"
                        // without any lookup.
                        return "Black";

                    }
                    // Reading the property by reflection means the reading's concrete type need
                    // not be known here. A value of another type makes the cast throw, and the
                    // catch turns that into "#FF8000".
                    Dictionary<string, byte> colorCodeDict = (Dictionary<string, byte>)ObjReflectionHelper.GetValueForProperty(reading, "ColorCodeDict");
                    if (colorCodeDict == null)
                    {
                        return "Black";
                    }
                    else
                    {
                        byte colorCode = 100;
                        // A non-empty dictionary decides the color on its own: a missing attribute
                        // name is not sent on to the input-method fallback below.
                        if (colorCodeDict.Keys.Count > 0)
                        {
                            // manual or carry forward or scada
                            if (colorCodeDict.TryGetValue(attributeName, out colorCode))
                            {
                                return GetColorFromCode(colorCode);
                            }
                            else
                            {
                                // no colour code received for attr name
                                return "Black";
                            }
                        }
                        else
                        {
                            //if no colord code ..retrieve the input method using reading object and decide the color on same
                            if (reading != null)
                            {
                                // The input method ID is also read by reflection, and a null ID is
                                // treated as manual.
                                object datainputmethodid = ObjReflectionHelper.GetValueForProperty(reading, "DataInputMethodID");
                                if (datainputmethodid == null)
                                {
                                    return "Black"; //manual
                                }
                                else
                                {
                                    // The ID is matched against each pick-list input method's
                                    // MetaDataID, and the matched MetaDataName decides the color.
                                    // An ID with no matching entry gives "Black".
                                    MetaData inputMethodInfo = PickListData.DataInputMeta.FirstOrDefault(a => a.MetaDataID.Value.Equals(datainputmethodid));

                                    if (inputMethodInfo != null)
                                    {
                                        inputMethod = inputMethodInfo.MetaDataName;

                                        // Names are compared case-insensitively. "carryforward"
                                        // and "scada" return the same strings as color codes 5 and
                                        // 6.
                                        if (inputMethod.Equals("manual", StringComparison.CurrentCultureIgnoreCase))
                                        {
                                            return "Black";
                                        }
                                        else if (inputMethod.Equals("carryforward", StringComparison.CurrentCultureIgnoreCase))
                                        {
                                            return "#034FD3";
                                        }
                                        else if (inputMethod.Equals("scada", StringComparison.CurrentCultureIgnoreCase))
                                        {
                                            return "#1A9C0A";
                                        }
                                        else
                                        {
                                            //in case of no match
                                            return "Pink"; 
                                        }

                                    }
                                    else
                                    {
                                        //when method id is sent but we don;t have any information about meta data
                                        return "Black"; 
                                    }
                                }
                            }
                        }
                    }
                }
                return "Black"; // donno ..if for any reason we call this converter before we pass the reading object (when the value is dependency property/blank .. ideally call shud not happen and above any one of the if shud execute
            }
            catch (Exception ex)
            {
                // Exceptions from the casts, null members or lookups are logged as errors and
                // shown as "#FF8000".
                Logger.Log("Exception at colorCodeConverter", EventLogEntryType.Error, ex);
                return "#FF8000";
            }

        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
