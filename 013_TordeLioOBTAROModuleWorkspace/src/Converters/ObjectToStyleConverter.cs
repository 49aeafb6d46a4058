/*
 * Picks a Style for a visual component from values[0]'s objType and ProductSubTypeName, choosing
 * among eleven styles supplied in values[1] through values[11]. objType is matched exactly and
 * case-sensitively. Subtypes are tested case-insensitively as substrings, in order, and the first
 * match wins. If values[0] is null, objType is blank or any exception occurs, the result is null.
 */
using System;
using System.Windows;
using System.Windows.Data;
using TordeLio.OBTARO.Common.Utils;
using TordeLio.OBTAROModule.Workspace.UserControls.ObjectsVisualPopUp;

namespace TordeLio.OBTAROModule.Workspace.Converters
{
    /// <summary>
    /// The binding must supply at least twelve values; fewer throws, and the catch returns null.
    /// </summary>
    public class ObjectToStyleConverter : IMultiValueConverter
    {
        #region IValueConverter Members

        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                if (values[0] == null)
                    return null;

                var visualComp = (VisualComponentItem)values[0];

                var objType = visualComp.objType;
                if (string.IsNullOrWhiteSpace(objType))
                    return null;

                if (visualComp.ProductSubTypeName == null)
                {
                    // A null subtype is replaced on the item itself, which keeps the later ToLower
                    // calls from throwing.
                    visualComp.ProductSubTypeName = String.Empty;
                }

                var objSubType = visualComp.ProductSubTypeName;

                // With `as`, a value that is not a Style becomes null, and that null may then be
                // returned.
                var well = values[1] as Style;
                var oilEqp = values[2] as Style;
                var oilMeter = values[3] as Style;
                var gasMeter = values[4] as Style;
                var waterMeter = values[5] as Style;
                var dualMeter = values[6] as Style;
                var dual = values[7] as Style;
                var waterGasMeter = values[8] as Style;
                var waterMeter1 = values[9] as Style;
                var gasMeter1 = values[10] as Style;
                var chemicalMeter1 = values[11] as Style;

                switch (objType)
                {
                    #region Objects
                    case ("Well"):
                        return well;
                    case ("Meter"):
                        // Order matters: a subtype "Oil/Gas" matches oil first and gets gasMeter1,
                        // while "Gas" alone gets waterMeter1.
                        if (objSubType.ToLower().Contains("oil"))
                        {
                            return gasMeter1;
                        }
                        else if (objSubType.ToLower().Contains("gas"))
                        {
                            return waterMeter1;
                        }
                        else if (objSubType.ToLower().Contains("water"))
                        {
                            return dual;
                        }
                        else
                        {
                            return waterGasMeter;
                        }



                    case ("Tank"):
                        // Dual is tested first, so "Dual Oil Water" gets dualMeter rather than
                        // oilMeter. Any tank subtype matching none of the tests gets gasMeter.
                        if (objSubType.ToLower().Contains("dual"))
                        {
                            return dualMeter;
                        }
                        else if (objSubType.ToLower().Contains("oil"))
                        {
                            return oilMeter;
                        }
                        else if (objSubType.ToLower().Contains("water"))
                        {
                            return waterMeter;
                        }

                        else if (objSubType.ToLower().Contains("chemical"))
                        {
                            return chemicalMeter1;
                        }

                        {
                            return gasMeter;
                        }

                    case ("Equipment"):
                        return oilEqp;

                    #endregion

                    // Any objType other than Well, Meter, Tank or Equipment also gets the gasMeter
                    // style.
                    default:
                        return gasMeter;
                }
            }
            catch (Exception ex)
            {
                // The error is not logged, and null leaves the target style unset.
                return null;
            }
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            // One-way only.
            throw new NotSupportedException();
        }
        #endregion
    }
}
