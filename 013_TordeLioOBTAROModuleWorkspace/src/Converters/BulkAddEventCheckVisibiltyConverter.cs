/*
 * Drives the check boxes of a bulk-add selection spread over three list boxes, chosen by the name
 * of the element held in a BindingProxy parameter. Convert reports whether a route, stop or stop
 * object is already in its selection collection. ConvertBack applies a check or uncheck to the
 * view model's BulkAddEventRoutes, BulkAddEventStops and BulkAddEventStopObjects. A check cascades
 * down from a parent to its children, and unchecking the last child removes its parent. Both
 * methods log any exception and answer false.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using TordeLio.OBTARO.Common.Utils;
using TordeLio.OBTARO.DataEntities;
using TordeLio.OBTAROModule.Workspace.ViewModels;

using System.Windows;
using System.Windows.Data;

namespace TordeLio.OBTAROModule.Workspace.Converters
{
    public class BulkAddEventCheckVisibiltyConverter : IMultiValueConverter
    {
        #region IMultiValueConverter Members

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                if (parameter != null)
                {
                    BindingProxy bp = (BindingProxy)parameter;
                    // values[0] is the row's item and values[1] is the selected collection. If
                    // either is missing, the row shows as unchecked.
                    if (values[0] == null || values[1] == null || values[0] == DependencyProperty.UnsetValue || values[1] == DependencyProperty.UnsetValue)
                    {
                        return false;
                    }
                    // Names are compared ignoring case. A name that matches none of the three
                    // branches falls through to false.
                    if (bp.InputEle.Name.ToString().Equals("ObjectsListBox", StringComparison.InvariantCultureIgnoreCase))
                    {
                        StopObject so = (StopObject)(values[0]);
                        // Stop objects match on StopObjectID together with StopObjectTypeID, and
                        // count as found when HelperFunctions.IndexOf returns a non-negative
                        // index. If values[1] is not a HashSet of StopObject, the cast throws into
                        // the catch.
                        if ((HelperFunctions.IndexOf<StopObject>(((HashSet<StopObject>)(values[1])), (x => x.StopObjectID.Value.Equals(so.StopObjectID.Value) && x.StopObjectTypeID.Value.Equals(so.StopObjectTypeID.Value)))) >= 0)
                        {
                            return true;
                        }
                    }
                    else if (bp.InputEle.Name.ToString().Equals("StopsListBox", StringComparison.InvariantCultureIgnoreCase))
                    {
                        Stop stp = (Stop)(values[0]);
                        // Stops match on StopID together with RouteID, so the same StopID on
                        // another route is a separate row.
                        if ((HelperFunctions.IndexOf<Stop>(((HashSet<Stop>)(values[1])), (x => x.StopID.Value.Equals(stp.StopID.Value) && x.RouteID.Value.Equals(stp.RouteID.Value)))) >= 0)
                        {
                            return true;
                        }
                    }
                    else if (bp.InputEle.Name.ToString().Equals("RoutesListBox", StringComparison.InvariantCultureIgnoreCase))
                    {
                        Route route = (Route)(values[0]);
                        // Routes match on RouteID alone, and their selection arrives as an
                        // ObservableCollection rather than a HashSet.
                        if ((HelperFunctions.IndexOf((System.Collections.ObjectModel.ObservableCollection<Route>)values[1], (x => x.RouteID.Value.Equals(route.RouteID.Value)))) >= 0)
                        {
                            return true;
                        }
                    }
                }
                return false;
            }
            catch(Exception e)
            {
                // Logs the message, the full exception and any inner exception, then reports the
                // row as unchecked.
                Logger.Log("BulkAddEventCheckVisibiltyConverter Convert exception:", EventLogEntryType.Information);
                Logger.Log("Exception Message: "+e.Message, EventLogEntryType.Information);
                Logger.Log("Exception: ", EventLogEntryType.Error, e);
                Logger.Log("Inner Exception: " + (e.InnerException?.ToString() != null ? e.InnerException.ToString() : null), EventLogEntryType.Information);
                return false;
            }
            
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            try
            {
                BindingProxy bp = (BindingProxy)parameter;
                // The proxy supplies the view model and the current route, stop and stop object. A
                // failed cast or a null here lands in the catch before any set is touched.
                WorkspaceViewViewModel WSVM = (WorkspaceViewViewModel)bp.WSVM;
                Route CurrRoute = (Route)bp.SelectedRoute;
                IEnumerable<Route> AllRoutes = WSVM.BulkAddEventFilteredRecords.RouteList.Where(x => (((x.IsSelected.HasValue) && x.IsSelected.Value.Equals(1)) && (x.LastRestoreDate != null)));
                if (bp.InputEle.Name.ToString().Equals("ObjectsListBox", StringComparison.InvariantCultureIgnoreCase))
                {
                    Stop CurrStop = (Stop)bp.SelectedStop;
                    StopObject CurrStopObject = (StopObject)bp.SelectedStopObject;
                    // value is the row's new check state. Casting it to bool throws for any other
                    // type.
                    if ((bool)(value) == true)
                    {
                        // Checking a stop object also selects its stop and route, so its parents
                        // are selected along with it.
                        if (!(WSVM.BulkAddEventRoutes.Contains(CurrRoute)))
                        {
                            WSVM.BulkAddEventRoutes.Add(CurrRoute);
                        }
                        WSVM.BulkAddEventStops.Add(CurrStop);
                        WSVM.BulkAddEventStopObjects.Add(CurrStopObject);
                        // The returned array carries the new check state as its only element.
                        return new object[] { true };
                    }
                    else
                    {
                        // Unchecking removes every selected object that has the same ID pair, then
                        // works upward to the stop and route.
                        WSVM.BulkAddEventStopObjects.RemoveAll(x => (CurrStopObject.StopObjectID.Value.Equals(x.StopObjectID.Value) && CurrStopObject.StopObjectTypeID.Value.Equals(x.StopObjectTypeID.Value)));
                        // Stop objects link to their stop only by StopID, so the stop is dropped
                        // only when none of its objects stay selected. For example, with two
                        // objects checked on one stop, unchecking one keeps the stop. Unchecking
                        // the second removes the stop, and also the route if the route has no
                        // other selected stop.
                        if (!(WSVM.BulkAddEventStopObjects.Any(x => x.StopID.Value.Equals(CurrStop.StopID.Value))))
                        {
                            if (WSVM.BulkAddEventStops.Contains(CurrStop))
                            {
                                WSVM.BulkAddEventStops.Remove(CurrStop);
                                if (!(WSVM.BulkAddEventStops.Any(x => x.RouteID.Value.Equals(CurrRoute.RouteID.Value))))
                                {
                                    if (WSVM.BulkAddEventRoutes.Contains(CurrRoute))
                                    {
                                        WSVM.BulkAddEventRoutes.Remove(CurrRoute);
                                    }
                                }
                            }
                        }
                    }
                    return new object[] { false };
                }
                else if (bp.InputEle.Name.ToString().Equals("StopsListBox", StringComparison.InvariantCultureIgnoreCase))
                {
                    // AllStops and AllStopObjects are lazy queries over the filtered records for
                    // the current route, and they are re-evaluated at each use.
                    IEnumerable<Stop> AllStops = WSVM.BulkAddEventFilteredRecords.StopList.Where(x => (CurrRoute.RouteID.Value.Equals(x.RouteID.Value)));
                    IEnumerable<StopObject> AllStopObjects = WSVM.BulkAddEventFilteredRecords.StopObjectList.Where(x => (AllStops.Any(a => a.StopID.Value.Equals(x.StopID.Value))));
                    Stop CurrStop = (Stop)bp.SelectedStop;
                    if ((bool)(value) == true)
                    {
                        if (!(WSVM.BulkAddEventRoutes.Contains(CurrRoute)))
                        {
                            WSVM.BulkAddEventRoutes.Add(CurrRoute);
                        }
                        WSVM.BulkAddEventStops.Add(CurrStop);
                        // Checking a stop also brings in every filtered stop object that has its
                        // StopID.
                        WSVM.BulkAddEventStopObjects.UnionWith(AllStopObjects.Where(x => (CurrStop.StopID.Value.Equals(x.StopID.Value))));
                        return new object[] { true };
                    }
                    else
                    {
                        // The stop is removed by its StopID and RouteID pair.
                        WSVM.BulkAddEventStops.RemoveWhere(x => (CurrStop.StopID.Value.Equals(x.StopID.Value) && CurrStop.RouteID.Value.Equals(x.RouteID.Value)));
                        AllStopObjects.Where(x => (CurrStop.StopID.Value.Equals(x.StopID.Value)));
                        // Stop objects carry only a StopID, so they are dropped only when no
                        // selected stop on another route shares that StopID.
                        if (!(WSVM.BulkAddEventStops.Any(x => x.StopID.Value.Equals(CurrStop.StopID.Value))))
                        {
                            // The set is rebuilt as a new HashSet rather than filtered in place,
                            // so the property ends up holding a different set instance.
                            WSVM.BulkAddEventStopObjects = new HashSet<StopObject>(WSVM.BulkAddEventStopObjects.Where(x => x.StopID.Value != CurrStop.StopID.Value));
                        }
                        // The route is deselected once none of its stops remain selected.
                        if (!(WSVM.BulkAddEventStops.Any(x => (x.RouteID.Value.Equals(CurrRoute.RouteID.Value)))))
                        {
                            if (WSVM.BulkAddEventRoutes.Contains(CurrRoute))
                            {
                                WSVM.BulkAddEventRoutes.Remove(CurrRoute);
                            }
                        }
                    }
                    return new object[] { false };
                }
                else if (bp.InputEle.Name.ToString().Equals("RoutesListBox", StringComparison.InvariantCultureIgnoreCase))
                {
                    IEnumerable<Stop> AllStops = WSVM.BulkAddEventFilteredRecords.StopList.Where(x => (CurrRoute.RouteID.Value.Equals(x.RouteID.Value)));
                    IEnumerable<StopObject> AllStopObjects = WSVM.BulkAddEventFilteredRecords.StopObjectList.Where(x => (AllStops.Any(a => (a.StopID.Value.Equals(x.StopID.Value)))));
                    if ((bool)(value) == true)
                    {
                        if (!(WSVM.BulkAddEventRoutes.Contains(CurrRoute)))
                        {
                            WSVM.BulkAddEventRoutes.Add(CurrRoute);
                        }
                        // Checking a route selects all of its filtered stops and, through them,
                        // all of their filtered stop objects.
                        WSVM.BulkAddEventStops.UnionWith(AllStops);
                        WSVM.BulkAddEventStopObjects.UnionWith(AllStopObjects.Where(x => (AllStops.Any(a => a.StopID.Value == x.StopID.Value))));
                        return new object[] { true };
                    }
                    else
                    {
                        // Only this route's stops that appear in the current filtered list are
                        // removed. Selected stops of the route that fall outside the filter stay
                        // selected.
                        WSVM.BulkAddEventStops.RemoveWhere(x => (x.RouteID.Value.Equals(CurrRoute.RouteID.Value) && AllStops.Any(a => (a.StopID.Value.Equals(x.StopID.Value)))));
                        AllStopObjects.Where(x => (AllStops.Any(a => a.StopID.Value == x.StopID.Value)));
                        // A stop object goes only when its stop is among this route's filtered
                        // stops and no selected stop with that StopID is left. Objects belonging
                        // to a stop that is still selected on another route are kept.
                        WSVM.BulkAddEventStopObjects.RemoveWhere(x => (AllStops.Any(a => a.StopID.Value == x.StopID.Value) && !WSVM.BulkAddEventStops.Any(s => s.StopID.Value.Equals(x.StopID.Value))));
                        // In this branch the route is removed without checking for stops that may
                        // remain.
                        if (WSVM.BulkAddEventRoutes.Contains(CurrRoute))
                        {
                            WSVM.BulkAddEventRoutes.Remove(CurrRoute);
                        }
                    }
                    return new object[] { false };
                }
                // An unrecognised list box name changes nothing and returns false.
                return new object[] { false };
            }
            catch(Exception e)
            {
                Logger.Log("BulkAddEventCheckVisibiltyConverter ConvertBack exception:", EventLogEntryType.Information);
                Logger.Log("Exception Message: " + e.Message, EventLogEntryType.Information);
                Logger.Log("Exception: ", EventLogEntryType.Error, e);
                Logger.Log("Inner Exception: " + (e.InnerException?.ToString() != null ? e.InnerException.ToString() : null), EventLogEntryType.Information);
                // Any failure reports the row as unchecked, and set changes made before the
                // failure are kept.
                return new object[] { false };
            }
        }
        #endregion
    }
}
