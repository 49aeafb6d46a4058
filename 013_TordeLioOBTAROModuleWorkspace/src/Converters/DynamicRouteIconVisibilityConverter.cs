/*
 * Three multi-value converters drive a route icon from the same two bindings: the
 * WorkspaceViewViewModel and a Criteria item. Each one filters the view model's
 * LocalStopObjectEvents by the key component that SelectLevel chooses: the first component at
 * level 0, the second at level 1, and the third plus the stop object type at level 2. The
 * visibility converter shows the icon when any event matches. The color converter marks level-2
 * items that have open events. The text converter shows a count of active events at levels 0 and
 * 1. Each converter logs exceptions and falls back to a fixed result.
 */
using System;
using System.Linq;
using System.Windows;
using System.Globalization;
using System.Windows.Data;
using TordeLio.OBTARO.Common.Utils;
using TordeLio.OBTAROModule.Workspace.ViewModels;
using System.Windows.Media;

namespace TordeLio.OBTAROModule.Workspace.Converters
{
    public class DynamicRouteIconVisibilityConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                WorkspaceViewViewModel vm = (WorkspaceViewViewModel)values[0]; //source  
                Criteria crit = (Criteria)values[1]; //target                                                                   
                // Maps the Criteria's ObjType name to the StopObjectTypeID compared at level 2. A
                // name outside these four makes the indexer throw KeyNotFoundException, and the
                // catch turns that into Hidden.
                System.Collections.Generic.Dictionary<string, long> objTypes = new System.Collections.Generic.Dictionary<string, long>();
                objTypes["Well"] = 1;
                objTypes["Meter"] = 2;
                objTypes["Tank"] = 3;
                objTypes["Equipment"] = 4;
                // Missing data or an empty event collection hides the icon before any filtering.
                if (vm.obtaroData == null || vm.obtaroData.LocalStopObjectEvents == null || vm.obtaroData.LocalStopObjectEvents.Count == 0)
                {
                    return Visibility.Hidden;
                }
                Visibility result = Visibility.Hidden;
                // For example, at level 1 the icon shows when any event key's second component
                // equals crit.ID. A SelectLevel other than 0, 1 or 2 keeps the Hidden result.
                if (vm.SelectLevel == 0)
                {
                    result = vm.obtaroData.LocalStopObjectEvents.Where(a => a.Key.Item1.Equals(crit.ID)).Count() > 0 ? Visibility.Visible : Visibility.Hidden;

                }
                else if (vm.SelectLevel == 1)
                {
                    result = vm.obtaroData.LocalStopObjectEvents.Where(a => a.Key.Item2.Equals(crit.ID)).Count() > 0 ? Visibility.Visible : Visibility.Hidden;

                }
                else if (vm.SelectLevel == 2)
                {
                    // At level 2 a matching event also needs a StopObjectTypeID equal to the
                    // mapped type. A null StopObjectTypeID makes .Value throw, which ends in
                    // Hidden.
                    result = vm.obtaroData.LocalStopObjectEvents.Where(a => a.Key.Item3.Equals(crit.ID) && a.Value.StopObjectTypeID.Value.Equals(objTypes[crit.ObjType])).Count() > 0 ? Visibility.Visible : Visibility.Hidden;

                }

                return result;

            }
            catch (Exception e)
            {
                Logger.Log("Exception in DynamicRouteIconVisibilityConverter --> "+e.ToString(), System.Diagnostics.EventLogEntryType.Information);
                return Visibility.Hidden;

            }


        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

    }

    public class DynamicRouteIconColorConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            
            SolidColorBrush brush = null;
            try
            {
                WorkspaceViewViewModel vm = (WorkspaceViewViewModel)values[0]; //source  
                Criteria crit = (Criteria)values[1]; //target                                                                   
                
                if (vm.obtaroData == null || vm.obtaroData.LocalStopObjectEvents == null || vm.obtaroData.LocalStopObjectEvents.Count == 0)
                {
                    // "#00cfbb" is the default brush. It is used when there are no events, at
                    // levels 0 and 1, and after an exception.
                    brush = (SolidColorBrush)new BrushConverter().ConvertFrom("#00cfbb");
                    return brush;
                }              
                if (vm.SelectLevel == 0 || vm.SelectLevel == 1)
                {
                    brush = (SolidColorBrush)new BrushConverter().ConvertFrom("#00cfbb"); 
                    return brush;
                    
                }
                else if (vm.SelectLevel == 2)
                {
                    // Here the type ID comes from parsing ObjType as an OBTAROStopObjectType name,
                    // so an unknown name throws and gives the default brush. "#ff9933" is chosen
                    // when any matching event has IsCompleted below 1 or null, because the lifted
                    // comparison with null is false and is then negated.
                    brush = vm.obtaroData.LocalStopObjectEvents.Where(a => a.Key.Item3.Equals(crit.ID) && a.Value.StopObjectTypeID.Value.Equals((long)(OBTAROStopObjectType)Enum.Parse(typeof(OBTAROStopObjectType), crit.ObjType))).Any(x => !(x.Value.IsCompleted >= 1)) ? (SolidColorBrush)new BrushConverter().ConvertFrom("#ff9933") : (SolidColorBrush)new BrushConverter().ConvertFrom("#00cfbb");
                    return brush;
                }
                // A SelectLevel outside 0 to 2 returns a null brush.
                return brush;

            }
            catch (Exception e)
            {
                Logger.Log("Exception in DynamicRouteIconColorConverter --> " + e.ToString(), System.Diagnostics.EventLogEntryType.Information);
                brush = (SolidColorBrush)new BrushConverter().ConvertFrom("#00cfbb");
                return brush;
            }
            

        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

    }

    
    public class DynamicRouteIconTextConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // "D" is the result at level 2, at any level not handled below, and after an
            // exception.
            string result = "D";
            try
            {
                WorkspaceViewViewModel vm = (WorkspaceViewViewModel)values[0]; //source  
                Criteria crit = (Criteria)values[1]; //target                                                                   


                // Unlike the other two converters, this one has no check for null obtaroData or null
                // events. A null here throws, and the catch shows "D".
                if (vm.SelectLevel == 0)
                {
                     // Counts the events whose key's first component equals crit.ID and whose
                     // IsActive is set and equal to 1, and returns the count as a string. Level 1
                     // does the same using the second component.
                     result = vm.obtaroData.LocalStopObjectEvents.Where(a =>a.Key.Item1.Equals(crit.ID)==true && a.Value.IsActive.HasValue == true && a.Value.IsActive.Value.Equals(1)).Count().ToString();
                }
                else if (vm.SelectLevel == 1)
                {
                    result = vm.obtaroData.LocalStopObjectEvents.Where(a => a.Key.Item2.Equals(crit.ID) == true && a.Value.IsActive.HasValue == true && a.Value.IsActive.Value.Equals(1)).Count().ToString();

                }
                else if (vm.SelectLevel == 2)
                {
                    
                    result = "D";
                }
                

                return result;

            }
            catch (Exception e)
            {
                Logger.Log("Exception in DynamicRouteIconTextConverter --> " + e.ToString(), System.Diagnostics.EventLogEntryType.Information);
                return "D";
            }


        }
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
