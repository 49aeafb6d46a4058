/*
 * Picks an alert icon Style for a user notification inside a multi-binding. The values array
 * carries the notification, the shell view model and thirteen Style resources in a fixed order.
 * Informational or untyped alerts get the informational style. Other alerts are matched to one of
 * the shell's local stop objects, and a subtype name is taken from pick-list metadata; the stop
 * object type and keywords in that subtype then choose the style. Any exception inside, or an
 * empty stop object list, yields null.
 */
using TordeLio.OBTARO.DataEntities;
using TordeLio.OBTARO.Windows.ViewModels;
using TordeLio.OBTAROModule.Workspace;
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;

namespace TordeLio.OBTARO.Windows
{
    public class AlertIconConverter : IMultiValueConverter
    {
        public object Convert(object[] values, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                // No style is returned while either the notification or the view model is still
                // missing.
                if (values[0] == null || values[1] == null)
                    return null;

                // These are hard casts, so a value of another type throws and the catch returns
                // null.
                UserNotification un = (UserNotification)values[0];
                ShellViewModel svm = (ShellViewModel)values[1];

                //resources
                Style inform = values[2] as Style;
                // Indexes 2 through 14 must follow the binding order. An entry that is missing or
                // not a Style becomes null, and that null is returned if its case is chosen.
                Style well = values[3] as Style;
                Style equip = values[4] as Style;
                Style oil = values[5] as Style;
                Style def = values[6] as Style;
                Style water = values[7] as Style;
                Style dual = values[8] as Style;
                Style waterMeter = values[9] as Style;
                Style oilGas = values[10] as Style;
                Style gasMeter = values[11] as Style;
                Style oilMeter = values[12] as Style;
                Style chemDef = values[13] as Style;
                Style allAlert = values[14] as Style;

                //test informational icon
                if (un.AlertTypeName == null || string.IsNullOrWhiteSpace(un.AlertTypeName)
                    || un.AlertTypeName.Equals("Informational", StringComparison.CurrentCultureIgnoreCase))
                {
                    return inform;
                }
                else //other alert categories
                {
                    // Without loaded stop objects no icon can be resolved, so a non-informational
                    // alert gets null. A missing or zero stop object ID or type ID marks an alert
                    // that is not tied to one object, and it gets the all-alert style.
                    if (svm.obtaroDataGlobal != null && svm.obtaroDataGlobal.LocalStopObjects != null && svm.obtaroDataGlobal.LocalStopObjects.Count > 0)
                    {
                        //test for all alert icons
                        if (un.StopObjectID == null || un.StopObjectTypeID == null || (un.StopObjectID == 0 || un.StopObjectTypeID == 0))
                            return allAlert;

                        //select the stop object to use for icon
                        StopObject stpObj = svm.obtaroDataGlobal.LocalStopObjects.FirstOrDefault(x => x.StopObjectID.Value.Equals(un.StopObjectID.Value) && x.StopObjectTypeID.Value.Equals(un.StopObjectTypeID.Value));

                        //test for well alert icon
                        //test for oil tank alert icon
                        //test for oil and gas meter icon
                        //test for oil and water tank alert icon
                        //test for individual or combined meter types
                        string stopObj = stpObj.StopObjectType;
                        // subType stays empty when no metadata matches, so every keyword test
                        // fails and the fallback style for the stop type is used.
                        string subType = string.Empty;
                        // Type ID 3 takes its subtype from the tank-type pick list through
                        // ObjectSubTypeID. Every other type uses the product-type list through
                        // ProductTypeID.
                        if (un.StopObjectTypeID.Value == 3)
                        {
                            MetaData tanktype = PickListData.TankTypes.FirstOrDefault(x => x.MetaDataID.Value.Equals(stpObj.ObjectSubTypeID.Value));
                            if (tanktype != null)
                            {
                                subType = tanktype.MetaDataName;
                            }
                        }
                        else
                        {
                            MetaData prodType = PickListData.ProdTypeMeta.FirstOrDefault(x => x.MetaDataID.Value.Equals(stpObj.ProductTypeID.Value));
                            if (prodType != null)
                            {
                                subType = prodType.MetaDataName;
                            }
                        }

                        if (string.IsNullOrWhiteSpace(stopObj))
                            return null;

                        // The match is exact and case-sensitive, so "well" falls to the default
                        // style.
                        switch (stopObj)
                        {
                            case "Well":
                                return well;

                            case "Meter":
                                // Order matters here. A subtype of "Oil and Gas" contains "oil"
                                // and gets the oil meter style. A meter reaches oilGas only when
                                // none of the three words appears.
                                if (subType.ToLower().Contains("oil"))
                                    return oilMeter;
                                if (subType.ToLower().Contains("gas"))
                                    return gasMeter;
                                if (subType.ToLower().Contains("water"))
                                    return waterMeter;
                                return oilGas;

                            case "Tank":
                                // Oil is tested before water, so "Oil/Water" gets the oil tank
                                // style. Dual and chemical are reached only when neither word is
                                // present.
                                if (subType.ToLower().Contains("oil"))
                                    return oil;
                                if (subType.ToLower().Contains("water"))
                                    return water;
                                if (subType.ToLower().Contains("dual"))
                                    return dual;
                                if (subType.ToLower().Contains("chemical"))
                                    return chemDef;
                                return def;

                            case "Equipment":
                                return equip;

                            default:
                                return def;
                        }
                    }
                    else
                        return null;
                }
            }
            catch (Exception ex)
            {
                // Any exception raised during the lookup lands here and gives no icon.
                return null;
            }
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            // The converter is one-way only.
            throw new NotSupportedException();
        }
    }
}
