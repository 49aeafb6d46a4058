/*
 * Ties each list box's tick state to the view model's carry-forward sets. Convert ticks an item
 * when it matches, by ID, an entry in the collection bound as values[1]. ConvertBack adds or
 * removes the ticked item and carries the change through the route, stop and stop-object levels,
 * keeping the three sets consistent. Both methods branch on the name of the BindingProxy's
 * InputEle, so the element names ObjectsListBox, StopsListBox and RoutesListBox must match,
 * ignoring case.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using TordeLio.OBTARO.Common.Utils;
using TordeLio.OBTARO.DataEntities;
using TordeLio.OBTAROModule.Workspace.ViewModels;
using System.Diagnostics;
using System.Collections.ObjectModel;

namespace TordeLio.OBTAROModule.Workspace.Converters {
    /// <summary>
    /// Works out the carry-forward check state for list box items, and on ConvertBack updates the
    /// view model's carry-forward routes, stops and stop objects (and raises their change). The owning list box's name
    /// chooses which branch runs.
    /// </summary>
    public class CarryForwardCheckVisibiltyConverter : IMultiValueConverter {


        /// <summary>
        /// A null parameter, null or unset inputs, an unknown box name, or any exception (logged at
        /// Information level) give false.
        /// </summary>
        public object Convert( object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture ) {
            try {
                if ( parameter != null ) {
                    BindingProxy param = (BindingProxy) parameter;
                    if ( values[0] == null || values[1] == null ) return false;
                    if ( values[0] == DependencyProperty.UnsetValue || values[1] == DependencyProperty.UnsetValue ) return false;
                    if ( param.InputEle.Name.ToString().Equals( "ObjectsListBox", StringComparison.InvariantCultureIgnoreCase ) ) {
                        StopObject currentItem = (StopObject) values[0];
                        var leftOverStopObjects = (HashSet<StopObject>) values[1];
                        // Items are matched by key values rather than by reference, so a copy with
                        // the same IDs still counts as ticked; an IndexOf result of 0 or more
                        // means found. Stop objects need both StopObjectID and StopObjectTypeID to
                        // match.
                        if ( leftOverStopObjects.IndexOf( x => x.StopObjectID.Value.Equals( currentItem.StopObjectID.Value ) && x.StopObjectTypeID.Value.Equals( currentItem.StopObjectTypeID.Value ) ) >= 0 ) {
                            return true;
                        }
                    }

                    if ( param.InputEle.Name.ToString().Equals( "StopsListBox", StringComparison.InvariantCultureIgnoreCase ) ) {
                        Stop currentItem = (Stop) values[0];
                        var leftOverStopObjects = (HashSet<Stop>) values[1];
                        // A stop matches only when both StopID and RouteID agree.
                        if ( leftOverStopObjects.IndexOf( x => x.StopID.Value.Equals( currentItem.StopID.Value ) && x.RouteID.Value.Equals( currentItem.RouteID.Value ) ) >= 0 ) {
                            return true;
                        }
                    }

                    if ( param.InputEle.Name.ToString().Equals( "RoutesListBox", StringComparison.InvariantCultureIgnoreCase ) ) {
                        Route currentItem = (Route) values[0];
                        ObservableCollection<Route> routes = (ObservableCollection<Route>) values[1];
                        // Routes are matched by RouteID alone, against the collection bound as
                        // values[1].
                        if ( routes.IndexOf( x => x.RouteID.Value.Equals( currentItem.RouteID.Value ) ) >= 0 ) {
                            return true;
                        }
                    }
                }

                return false;
            } catch ( Exception e ) {
                Logger.Log( e.ToString(), EventLogEntryType.Information );
                return false;
            }
        }

        /// <summary>
        /// Returns a one-element array holding true only when a tick was applied. Unticks, unknown
        /// box names and caught exceptions all give false.
        /// </summary>
        public object[] ConvertBack( object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture ) {
            try {
                BindingProxy param = (BindingProxy) parameter;
                WorkspaceViewViewModel vm = param.WSVM;
                Route currRoute = param.SelectedRoute;

                var ItemsToBeRestored = vm.obtaroData.LocalRoutes.Where( x => x.IsSelected.HasValue && x.IsSelected.Value.Equals( 1 ) && x.LastRestoreDate.HasValue );

                // Ticking one stop object also queues its stop and, if not already present, its
                // route, so a queued object always has its parents queued.
                if ( param.InputEle.Name.ToString().Equals( "ObjectsListBox", StringComparison.InvariantCultureIgnoreCase ) ) {
                    Stop curStop = param.SelectedStop;
                    StopObject curStopObject = param.SelectedStopObject;
                    // carryForward value is checked
                    if ( (bool) value ) {
                        if ( !vm.CarryForwardRoutes.Contains( currRoute ) ) {
                            vm.CarryForwardRoutes.Add( currRoute );
                        }
                        vm.CarryForwardStops.Add( curStop );
                        vm.CarryForwardStopObjects.Add( curStopObject );
                        return new object[] { true };
                    }
                    else {
                        // Unticking removes parents in turn. For example, route R has stop S with
                        // objects A and B: unticking A leaves B, so S stays queued. Unticking B
                        // then removes S and, if no other queued stop has R's RouteID, removes R
                        // as well.
                        vm.CarryForwardStopObjects.RemoveAll( x => curStopObject.StopObjectID.Value.Equals( x.StopObjectID.Value ) && curStopObject.StopObjectTypeID.Value.Equals( x.StopObjectTypeID.Value ) );
                        if ( !vm.CarryForwardStopObjects.Where( x => x.StopID.Value.Equals( curStop.StopID.Value ) ).Any() && vm.CarryForwardStops.Contains( curStop ) ) {
                            vm.CarryForwardStops.Remove( curStop );
                            if ( !vm.CarryForwardStops.Where( x => x.RouteID.Value.Equals( currRoute.RouteID.Value ) ).Any() && vm.CarryForwardRoutes.Contains( currRoute ) ) {
                                vm.CarryForwardRoutes.Remove( currRoute );
                            }
                        }
                    }
                    return new object[] { false };
                }

                if ( param.InputEle.Name.ToString().Equals( "StopsListBox", StringComparison.InvariantCultureIgnoreCase ) ) {
                    // AllStops and leftOverStopObjects are lazy queries over the local stops on
                    // the selected route and the local stop objects on those stops. They are
                    // re-evaluated each time they are enumerated.
                    var AllStops = vm.obtaroData.LocalStops.Where( x => currRoute.RouteID.Value.Equals( x.RouteID.Value ) );
                    var leftOverStopObjects = vm.obtaroData.LocalStopObjects.Where( x => AllStops.Any( a => a.StopID.Value.Equals( x.StopID.Value ) ) );
                    Stop currStop = param.SelectedStop;
                    // carryForward value is checked
                    if ( (bool) value ) {
                        if ( !vm.CarryForwardRoutes.Contains( currRoute ) ) {
                            vm.CarryForwardRoutes.Add( currRoute );
                        }
                        vm.CarryForwardStops.Add( currStop );
                        // Ticking a stop queues every local stop object on that stop, along with
                        // the stop itself and its route.
                        vm.CarryForwardStopObjects.UnionWith( leftOverStopObjects.Where( x => currStop.StopID.Value.Equals( x.StopID.Value ) ) );
                        return new object[] { true };
                    }
                    else {
                        // Removal matches on StopID and RouteID rather than by reference, so an
                        // equal copy of the stop is also removed.
                        vm.CarryForwardStops.RemoveWhere( x => currStop.StopID.Value.Equals( x.StopID.Value ) && currStop.RouteID.Value.Equals( x.RouteID.Value ) );
                        // The stop's objects are dropped only when no queued stop with that StopID
                        // remains under any route. The set is rebuilt from the remaining objects
                        // instead of being edited in place.
                        if ( !vm.CarryForwardStops.Any( x => x.StopID.Value.Equals( currStop.StopID.Value ) ) ) {
                            vm.CarryForwardStopObjects = new HashSet<StopObject>( vm.CarryForwardStopObjects.Where( x => x.StopID.Value != currStop.StopID.Value ) );
                        }
                        // The route is dropped once none of its stops remain queued.
                        if ( !vm.CarryForwardStops.Where( x => x.RouteID.Value.Equals( currRoute.RouteID.Value ) ).Any() && vm.CarryForwardRoutes.Contains( currRoute ) ) {
                            vm.CarryForwardRoutes.Remove( currRoute );
                        }
                    }
                    return new object[] { false };
                }

                // Object type is ROUTE
                if ( param.InputEle.Name.ToString().Equals( "RoutesListBox", StringComparison.InvariantCultureIgnoreCase ) ) {
                    var AllStops = vm.obtaroData.LocalStops.Where( x => currRoute.RouteID.Value.Equals( x.RouteID.Value ) );
                    var leftOverStopObjects = vm.obtaroData.LocalStopObjects.Where( x => AllStops.Any( a => a.StopID.Value.Equals( x.StopID.Value ) ) );
                    // value is checked     
                    // add all current route's stops and stop annotations to the carry forward collection
                    if ( (bool) value ) {
                        if ( !vm.CarryForwardRoutes.Contains( currRoute ) ) {
                            vm.CarryForwardRoutes.Add( currRoute );
                        }
                        // Ticking a route queues all its local stops and every stop object on
                        // them.
                        vm.CarryForwardStops.UnionWith( AllStops );
                        vm.CarryForwardStopObjects.UnionWith( leftOverStopObjects.Where( x => AllStops.Any( a => a.StopID.Value == x.StopID.Value ) ) );
                        return new object[] { true };
                    }
                    else {
                        // Stops are removed first so the stop-object removal that follows sees the
                        // updated set. An object on the route is kept only if some queued stop
                        // still carries its StopID.
                        vm.CarryForwardStops.RemoveWhere( x => x.RouteID.Value.Equals( currRoute.RouteID.Value ) && AllStops.Any( a => a.StopID.Value.Equals( x.StopID.Value ) ) );
                        vm.CarryForwardStopObjects.RemoveWhere( x => AllStops.Any( a => a.StopID.Value == x.StopID.Value ) && !vm.CarryForwardStops.Any( s => s.StopID.Value.Equals( x.StopID.Value ) ) );
                        if ( vm.CarryForwardRoutes.Contains( currRoute ) ) {
                            vm.CarryForwardRoutes.Remove( currRoute );
                        }
                    }
                    return new object[] { false };
                }

                // A box name that matches none of the three branches changes nothing.
                return new object[] { false };
            } catch ( Exception ) {
                return new object[] { false };
            } finally {
                // The other boxes show what the tick queued or dropped.
                ( (BindingProxy) parameter ).WSVM.OnCarryForwardChanged();
            }
        }
    }
}
