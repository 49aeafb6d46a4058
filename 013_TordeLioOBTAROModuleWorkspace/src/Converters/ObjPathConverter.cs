/*
 * Picks one of several Style objects supplied through a multi-binding to colour a path. With the
 * parameter "TankRunTkt", the first value is a ticket and the next three values are the oil, water
 * and dual styles. Otherwise the first value is a Criteria whose ObjType and product subtype name
 * choose among eleven styles at fixed positions. Any exception, such as a wrong cast or too few
 * values, makes the result null.
 */
namespace TordeLio.OBTAROModule.Workspace.Converters
{
    using TordeLio.OBTARO.DataEntities;
    using TordeLio.OBTAROModule.Workspace.ViewModels;
    using System;
    using System.Globalization;
    using System.Windows.Data;
    using System.Windows;

    public class ObjPathConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                // Handling TankRunTicket pathColor code Binding Convert
                if (parameter != null && parameter.ToString().Equals("TankRunTkt"))
                {
                    // The cast throws if values[0] is not a ticket, and the catch then returns
                    // null.
                    TankRunTicket tkt = (TankRunTicket)values[0];
                    Style oilpathStyle = values[1] as Style;
                    Style waterpathStyle = values[2] as Style;
                    Style dualColor = values[3] as Style;

                    // An oil flag of 1 wins over the water flag; a ticket with neither flag set to
                    // 1 gets the dual style.
                    if (tkt.IsOilTicket == 1)
                    {
                        return oilpathStyle;
                    }
                    else if (tkt.IsWaterTicket == 1)
                    {
                        return waterpathStyle;
                    }
                    else
                    {
                        return dualColor;
                    }
                }

                // Location Hierarchy Color Code
                if (values[0] == null)
                    return null;

                var objCriteria = (Criteria)values[0];
                string objType = objCriteria.ObjType;
                if (string.IsNullOrWhiteSpace(objType))
                    return null;

                // A null subtype name is replaced on the bound Criteria object itself, so the
                // source object is changed, and the lowercase Contains tests below cannot throw.
                if (objCriteria.ProductSubTypeName == null)
                    objCriteria.ProductSubTypeName = string.Empty;
                string productSubTypeName = objCriteria.ProductSubTypeName;

                // Binding order matters here: index 1 is the well style, 2 gas, 3 oil, 4 default,
                // 5 water, 6 dual tank, 7 and 8 the two dual meter styles, 9 gas meter, 10 oil
                // meter and 11 chemical; fewer than twelve values throws, and the result is null.
                Style gasPathStyle = values[2] as Style;
                Style wellPathStyle = values[1] as Style;
                Style oilPathStyle = values[3] as Style;
                Style defaultPathStyle = values[4] as Style;
                Style waterPathStyle = values[5] as Style;
                Style dualTankPathStyle = values[6] as Style;
                Style dualWGMeterPathStyle = values[7] as Style;
                Style dualOWMeterPathStyle = values[8] as Style;
                Style gasMeterPathStyle = values[9] as Style;
                Style oilMeterPathStyle = values[10] as Style;
                Style chemMeterPathStyle = values[11] as Style;

                switch (objCriteria.ObjType)
                {
                    case "Well":
                        return wellPathStyle;

                    case "Meter":
                        // Tests run in order on the lowercased subtype, so "Oil and Gas" gets the
                        // oil meter style. A name containing "water" but not "oil" or "gas" gets
                        // the dual water-gas meter style, and any other name gets the dual
                        // oil-water meter style.
                        if (productSubTypeName.ToLower().Contains("oil"))
                            return oilMeterPathStyle;
                        else if (productSubTypeName.ToLower().Contains("gas"))
                            return gasMeterPathStyle;
                        else if (productSubTypeName.ToLower().Contains("water"))
                            return dualWGMeterPathStyle;
                        else
                            return dualOWMeterPathStyle;

                    case "Tank":

                        // "dual" is checked first, so "Dual Oil" maps to the dual tank style, not
                        // the oil style; a chemical tank reuses the chemical meter style.
                        if (productSubTypeName.ToLower().Contains("dual"))
                        {
                            return dualTankPathStyle;
                        }
                        else
                        {
                            if (productSubTypeName.ToLower().Contains("oil"))
                                return oilPathStyle;
                            else if (productSubTypeName.ToLower().Contains("water"))
                                return waterPathStyle;
                            else if (productSubTypeName.ToLower().Contains("chemical"))
                                return chemMeterPathStyle;
                            else
                                return defaultPathStyle;
                        }

                    // Equipment is drawn with the gas style, and object types not listed fall to
                    // the default style.
                    case "Equipment":
                        return gasPathStyle;

                    default:
                        return defaultPathStyle;
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
