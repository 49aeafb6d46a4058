/*
 * Converts between a reading's calculation type and a boolean toggle. Convert gives true when the
 * bound object's CalculationTypeID matches the pick-list entry named "system". ConvertBack writes
 * either the system or the manual ID into the reading held by a BindingProxy parameter. When
 * switching to system, it also recalculates dependent formula attributes and refreshes the view
 * model's grids. Both directions find these entries by name in PickListData.CalcTypeMeta, ignoring
 * case.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using TordeLio.OBTARO.BL.Impls;
using TordeLio.OBTARO.Common.Utils;
using TordeLio.OBTARO.DataEntities;
using TordeLio.OBTARO.Model.ModelExt;
using TordeLio.OBTAROModule.Workspace.ViewModels;
using static TordeLio.OBTARO.Common.Utils.Enumerations;

namespace TordeLio.OBTAROModule.Workspace.Converters {
    public class CalculationTypeIDValueConverter : IValueConverter {
        /// <summary>
        /// Gives true (system-based) for null, unset or disconnected input, when no system entry
        /// exists, and on any logged error, so the toggle reads as system-based whenever the state
        /// can't be worked out.
        /// </summary>
        public object Convert( object value, Type targetType, object parameter, System.Globalization.CultureInfo culture ) {
            try {
                if ( value != null && !( value == DependencyProperty.UnsetValue ) && !value.Equals( BindingOperations.DisconnectedSource ) ) {
                    MetaData calcType = PickListData.CalcTypeMeta.FirstOrDefault( a => a.MetaDataName.Equals( "system", StringComparison.CurrentCultureIgnoreCase ) );
                    // The property is read by reflection and compared as strings. With a system
                    // MetaDataID of 3, a CalculationTypeID of 3 compares "3" to "3" and gives
                    // true, while 5 gives false. If the read yields null, ToString throws and the
                    // catch returns true.
                    string objValue = ( ObjReflectionHelper.GetValueForProperty( value, "CalculationTypeID" ) ).ToString();
                    if ( calcType != null && objValue != null ) return objValue.Equals( calcType.MetaDataID.ToString() );
                }

                return true;
            } catch ( Exception e ) {
                Logger.Log( "Error calculating state for calculation type toggle", EventLogEntryType.Error, e );
                return true;
            }
        }

        /// <summary>
        /// The parameter must be a BindingProxy; with none, null is returned. Otherwise the proxy's
        /// Reading is always handed back, even when the update below throws and is only logged.
        /// </summary>
        public object ConvertBack( object value, Type targetType, object parameter, System.Globalization.CultureInfo culture ) {
            if ( parameter != null ) {
                BindingProxy param = (BindingProxy) parameter;
                try {
                    bool isSystemBased = (bool) value;
                    WorkspaceViewViewModel vm = param.WSVM;
                    MetaData calcType = PickListData.CalcTypeMeta.FirstOrDefault( a => a.MetaDataName.Equals( "system", StringComparison.CurrentCultureIgnoreCase ) );
                    MetaData manualCalcType =
                        PickListData.CalcTypeMeta.FirstOrDefault( a => a.MetaDataName.Equals( "manual", StringComparison.CurrentCultureIgnoreCase ) );
                    object statusObj = param.Reading;
                    ReadingType rType = param.ReadingType;
                    ReadingInfo objStatus = (ReadingInfo) param.ObjReading;
                    var attrsCollection = param.ReadingTypeToAttrs;

                    // Attribute lists are keyed by the reading type's (EntityID, EntityViewID)
                    // pair. A missing key leaves attrsList null, so the ID is still written but no
                    // recalculation runs.
                    var attrListIndex = new Tuple<long, long>( rType.EntityID.Value, rType.EntityViewID.Value );
                    List<AttributeInfo> attrsList = ( attrsCollection.ContainsKey( attrListIndex ) ) ? attrsCollection[attrListIndex] : null;
                    if ( statusObj != null && !statusObj.Equals( BindingOperations.DisconnectedSource ) ) {
                        if ( isSystemBased && calcType != null ) {
                            ObjReflectionHelper.SetValueFromObject( statusObj, "CalculationTypeID", calcType.MetaDataID );
                            // update calc fields
                            if ( attrsList != null ) {
                                // The busy flag and progress text are set before the formula loop
                                // so the view can show progress while attributes are recalculated.
                                vm.IsBusy = true;
                                vm.ProgressContent = "Calculating and updating attributes ...";
                                FormulaEngineIntegrationObjectBL formulaEngBL = new FormulaEngineIntegrationObjectBL();
                                // for each attribute in the readingType, calculate the formula and populate the textbox
                                foreach ( AttributeInfo curAttribute in attrsList ) {
                                    // Only attributes that the formula engine reports as dependent
                                    // at the source location are recalculated, each against the
                                    // full attribute list and the view model's selected stop
                                    // object.
                                    if ( formulaEngBL.CheckIfDependentAttribute( curAttribute, FormulaLocations.Source, attrsList ) ) {
                                        FormulaCalculationHelper.UpdateCalculatedFormulas( statusObj, curAttribute, param.ReadingEle, vm.obtaroData, objStatus,
                                                                                           rType.IsCustom.Value == 1,
                                                                                           attrsList, vm.SelectedStopObject );
                                    }
                                }
                                // The grids are refreshed after the whole loop, so recalculated
                                // values appear together.
                                vm.RefreshGrids();
                            }
                        } else if ( !isSystemBased && manualCalcType != null ) {
                            ObjReflectionHelper.SetValueFromObject( param.Reading, "CalculationTypeID", manualCalcType.MetaDataID );
                        }
                    }
                } catch ( Exception ex ) {
                    Logger.Log( "Error in convertback (CalculationTypeIDValueConverter)", System.Diagnostics.EventLogEntryType.Error, ex );
                }

                return param.Reading;
            }

            return null;
        }
    }
}
