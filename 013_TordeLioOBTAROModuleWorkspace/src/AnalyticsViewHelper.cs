/*
 * Loads a stop object's readings through a business-layer call, then turns a collection of reading
 * objects into rows for a grid or into series, axes and an items source for a Telerik RadChart.
 * Each row is an ExpandoObject keyed by localized captions for date and timestamp plus each
 * attribute's display name. For standard stop types, values come by reflection from the reading's
 * own properties. When IsCustom is set, values come from the typed custom-reading lists in a
 * ReadingInfo, matched by reading ID and attribute ID. The chart method stores its stop object in
 * a static field that the tooltip handler reads later, so tooltips use the stop object from the
 * most recent chart call.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Collections.ObjectModel;
using TordeLio.OBTARO.DataEntities;
using TordeLio.OBTARO.BL.Impls;
using TordeLio.OBTARO.Common.Utils;
using Telerik.Windows.Controls.Charting;
using Telerik.Windows.Controls;
using TordeLio.OBTARO.Common.Requests;
using TordeLio.OBTARO.Model.ModelExt;
using StopObject = TordeLio.OBTARO.DataEntities.StopObject;
using TordeLio.OBTARO.BL.Interfaces;
using TordeLio.OBTAROModule.Workspace.Properties;
using System.Windows;

namespace TordeLio.OBTAROModule.Workspace
{
    /// <summary>
    /// Holds only static members; its one piece of state is the static stop object shared with the
    /// tooltip handler.
    /// </summary>
    class AnalyticsViewHelper
    {
        /// <summary>
        /// Written by GetAnalyticsDataForChart and read by ChartArea_ItemToolTipOpening for inch
        /// formatting. Because it is static, every chart's tooltips see whichever stop object the
        /// last chart call passed.
        /// </summary>
        static StopObject _stpObj = null;
        /// <summary>
        /// This method is responsible for fetching readings from Database
        /// </summary>
        /// <param name="sobj"></param>
        /// <param name="rdngTypes"></param>        
        /// <param name="mode"></param>
        /// <param name="date"></param>        
        /// <returns></returns>
        public static ReadingInfo FetchReadingsFromDB(StopObject sobj, List<ReadingType> rdngTypes, String mode = "", String date = "")
        {
            // A new business-layer instance is created for each fetch; nothing is cached between
            // calls.
            ReadingAttributeBL obj = new ReadingAttributeBL();

            // Type-specific fields all come from the first reading type, so rdngTypes must have at
            // least one element. The stop object's nullable IDs are read through .Value, which
            // throws if any of them has no value.
            var context = new RequestContext()
                              {
                                  StopObjectTypeID = sobj.StopObjectTypeID.Value,
                                  ReadingTypeEntityName = rdngTypes[0] != null && rdngTypes[0].EntityRealName != null ? rdngTypes[0].EntityRealName : string.Empty,
                                  StopObjectSubTypeID = sobj.ObjectSubTypeID.Value,
                                  StopObjectID = sobj.StopObjectID.Value,
                                  ReadingTypeID = rdngTypes[0].EntityID,
                                  ReadingViewID = rdngTypes[0].EntityViewID,
                                  IsCustom = Convert.ToBoolean(rdngTypes[0].IsCustom),
                                  EntityID = rdngTypes[0].EntityID,
                                  ObjectType = rdngTypes[0].ObjectTypeName,
                                  StopID = sobj.StopID.Value,
                              };
            // Mode, ForDate and the full list of reading type IDs go into the request only when
            // mode is non-blank. Otherwise the request carries just the first type's ID.
            if (!string.IsNullOrWhiteSpace(mode))
            {
                //for lastbyday fix
                context.Mode = mode;
                context.ForDate = date;

                // Projects every reading type, not only the first, so one request can cover
                // several types in this mode.
                context.ReadingTypeIDs = rdngTypes.Select(x => x.EntityID).ToList();
                //end for lastbyday
            }
            // Reading Result makes the caller wait synchronously until the business-layer call has
            // finished.
            return obj.GetSelectedObjectReadings(context).Result;
        }

        #region Methods for Dashboard Redesign

        /// <summary>
        /// This method is responsible for collecting analytics data which is to be shown on the grid
        /// </summary>
        /// <param name="allRdngs"></param>
        /// <param name="attrsToShowInGrid"></param>
        /// <param name="dateAttrName"></param>
        /// <param name="timeAttrName"></param>
        /// <param name="IsCustom"></param>
        /// <param name="allEvents"></param>
        /// <returns></returns>
        public static ObservableCollection<IDictionary<String, object>>
            GetAnalyticsDataForGrid<T>(ObservableCollection<T> allRdngs, List<AttributeInfo> attrsToShowInGrid, string dateAttrName, string timeAttrName = "ReadingTime", Boolean IsCustom = false, ReadingInfo allEvents = null, StopObject _sObject = null,bool isFromEvents = false)
        {
            // One dictionary is added per reading, in input order, so the grid rows follow the
            // order of allRdngs; an empty input gives an empty collection.
            ObservableCollection<IDictionary<String, object>> src = new ObservableCollection<IDictionary<String, object>>();
            // The standard path reads each attribute as a property of the reading by name. The
            // custom path instead searches allEvents' typed reading lists, so allEvents must be
            // non-null there.
            if (!IsCustom)
            {
                foreach (T item in allRdngs)
                {
                    IDictionary<String, object> newAnalyticData = new ExpandoObject();
                    // The cast requires the date property to hold a DateTime; a missing or
                    // differently typed value throws rather than being skipped.
                    var readingDate = (DateTime)ObjReflectionHelper.GetValueForProperty(item, dateAttrName);
                    // ToShortDateString follows the current culture, so the date text differs
                    // between locales.
                    newAnalyticData[Resources.WSSP_DRDateTxt] = readingDate.ToShortDateString();
                    // Passing an empty time attribute name leaves out the timestamp column on this
                    // path. The custom path below always adds it.
                    if (!timeAttrName.ToString().Equals(""))
                    {
                        var readingTime = Convert.ToString(ObjReflectionHelper.GetValueForProperty(item, timeAttrName));
                        // Falls back to the date's own time of day. For example, a DateTime at
                        // 14:30 with an empty time value gives "14:30:00".
                        newAnalyticData[Resources.WSVM_TimestampTxt] = !string.IsNullOrEmpty(readingTime) ? readingTime : readingDate.TimeOfDay.ToString();
                    }
                    // Attributes are visited in ascending Sequence. Each becomes a key by display
                    // name, so two attributes sharing a display name leave only the later value.
                    // Data types other than the five handled add no key at all.
                    foreach (AttributeInfo attr in attrsToShowInGrid.OrderBy(x => x.Sequence))
                    {
                        // The data type is lower-cased before comparing, so "Decimal" and
                        // "DECIMAL" both take this branch.
                        if (attr.AttributeDataType.ToLower().Equals("decimal"))
                        {
                            String tmpVal = string.Empty;
                            Object val = ObjReflectionHelper.GetValueForProperty(item, attr.AttributeName);
                            if (val != null)
                            {
                                // Any unit containing "inch", including "inches", is formatted by
                                // the display helper together with the stop object.
                                if(attr.UnitOfMeasure != null && (attr.UnitOfMeasure.ToLower().Contains("inch") || attr.UnitOfMeasure.ToLower().Contains("inches")))
                                {
                                    tmpVal = DisplayValueHelper.GetDisplayValue(Convert.ToDecimal(val), "inch", _sObject);
                                }
                                else if ((attr.UnitOfMeasure != null && (attr.UnitOfMeasure.ToUpper().Equals("SECS") || attr.UnitOfMeasure.ToUpper().Equals("SEC") || attr.UnitOfMeasure.ToUpper().Equals("SECONDS"))) || attr.AttributeTypeName.Equals("Time", StringComparison.CurrentCultureIgnoreCase))
                                {
                                    // Reached when the unit is SEC, SECS or SECONDS in any case,
                                    // or when the attribute type name is Time.
                                    tmpVal = DisplayValueHelper.GetDisplayValue(val, "seconds");
                                }
                                // Covers both the case where no formatter branch matched and the
                                // case where a formatter returned blank text; the raw value's
                                // ToString is shown instead.
                                if (string.IsNullOrWhiteSpace(tmpVal))
                                {
                                    tmpVal = val.ToString();
                                }
                                newAnalyticData[attr.AttributeDisplayName] = tmpVal;
                            }
                            else
                            {
                                // A null value still gets an empty-string entry, so every row has
                                // the same set of keys for the grid columns.
                                newAnalyticData[attr.AttributeDisplayName] = string.Empty;
                            }
                        }
                        else if (attr.AttributeDataType.ToLower().Equals("int"))
                        {
                            Object val = ObjReflectionHelper.GetValueForProperty(item, attr.AttributeName);
                            if (val != null)
                            {
                                // Picklist attributes, and Integer attributes named TransporterID
                                // or PurchaserID, are turned into names. Each such cell makes its
                                // own lookup in GetPicklistName. The value must parse as an Int32.
                                if (attr.AttributeTypeName.Equals("Picklist") || (attr.AttributeTypeName.Equals("Integer") && (attr.AttributeName.Equals("TransporterID") || attr.AttributeName.Equals("PurchaserID"))))
                                {
                                    newAnalyticData[attr.AttributeDisplayName] = GetPicklistName(attr, int.Parse(val.ToString()));
                                }
                                else
                                {
                                    String tmpVal = string.Empty;
                                    // Same seconds test as in the decimal branch; an integer with
                                    // a seconds unit is shown in the helper's seconds format.
                                    if (attr.UnitOfMeasure != null && (attr.UnitOfMeasure.ToUpper().Equals("SECS") || attr.UnitOfMeasure.ToUpper().Equals("SEC") || attr.UnitOfMeasure.ToUpper().Equals("SECONDS")) || attr.AttributeTypeName.Equals("Time", StringComparison.CurrentCultureIgnoreCase))
                                    {
                                        tmpVal = DisplayValueHelper.GetDisplayValue(val, "seconds");
                                    }
                                    if (string.IsNullOrWhiteSpace(tmpVal))
                                    {
                                        tmpVal = val.ToString();
                                    }
                                    newAnalyticData[attr.AttributeDisplayName] = tmpVal;
                                }
                            }
                            else
                            {
                                newAnalyticData[attr.AttributeDisplayName] = string.Empty;
                            }
                        }
                        else if (attr.AttributeDataType.ToLower().Equals("nvarchar"))
                        {
                            Object val = ObjReflectionHelper.GetValueForProperty(item, attr.AttributeName);
                            if (val != null)
                            {
                                // The string value is stored as it is, without conversion to text.
                                newAnalyticData[attr.AttributeDisplayName] = val;
                            }
                            else
                            {
                                newAnalyticData[attr.AttributeDisplayName] = string.Empty;
                            }
                        }
                        else if (attr.AttributeDataType.ToLower().Equals("datetime"))
                        {
                            Object val = ObjReflectionHelper.GetValueForProperty(item, attr.AttributeName);
                            if (val != null)
                            {
                                // Uses the DateTime's default ToString, so date and time both
                                // appear in current-culture format.
                                newAnalyticData[attr.AttributeDisplayName] = val.ToString();
                            }
                            else
                            {
                                newAnalyticData[attr.AttributeDisplayName] = string.Empty;
                            }
                        }
                        else if (attr.AttributeDataType.ToLower().Equals("bit"))
                        {
                            Object val = ObjReflectionHelper.GetValueForProperty(item, attr.AttributeName);
                            if (val != null)
                            {
                                // A boolean value appears as "True" or "False".
                                newAnalyticData[attr.AttributeDisplayName] = val.ToString();
                            }
                            else
                            {
                                newAnalyticData[attr.AttributeDisplayName] = string.Empty;
                            }
                        }
                    }
                    src.Add(newAnalyticData);
                }
            }
            else
            {
                // Custom readings are stored as separate records per attribute, linked to the
                // reading by its ID.
                foreach (T item in allRdngs)
                {
                    IDictionary<String, object> newAnalyticData = new ExpandoObject();
                    var readingDate = (DateTime)ObjReflectionHelper.GetValueForProperty(item, dateAttrName);
                    var readingTime = ObjReflectionHelper.GetValueForProperty(item, timeAttrName);
                    // Unboxing to long needs the property to hold exactly a boxed long; an int
                    // value would throw InvalidCastException.
                    long readingId = (long)ObjReflectionHelper.GetValueForProperty(item, "ReadingId");

                    // The reading ID becomes an extra column only for event grids, so callers can
                    // link a row back to its reading.
                    if (isFromEvents)
                    {
                        newAnalyticData["ReadingId"] = readingId;
                    }

                    // Date and timestamp columns are added for every row on this path, whatever
                    // timeAttrName is.
                    newAnalyticData[Resources.WSSP_DRDateTxt] = readingDate.ToShortDateString();
                    // The timestamp falls back to the date's time of day when the time value is
                    // null or its text is empty.
                    newAnalyticData[Resources.WSVM_TimestampTxt] = !string.IsNullOrEmpty(Convert.ToString(readingTime)) ? readingTime : readingDate.TimeOfDay.ToString();
                    // Ordered by Sequence, as on the standard path.
                    foreach (AttributeInfo attr in attrsToShowInGrid.OrderBy(x => x.Sequence))
                    {
                        if (attr.AttributeDataType.ToLower().Equals("decimal"))
                        {
                            String tmpVal = string.Empty;
                            // FirstOrDefault scans the whole list for every cell, so the cost
                            // grows with rows × attributes × list length. If a reading has
                            // duplicate records for one attribute, the first one wins.
                            DecimalReading eavRdng = allEvents.CustomReadings.DecimalReadings.FirstOrDefault(x => x.ReadingID == readingId && x.AttributeID == attr.AttributeID);
                            if (eavRdng != null)
                            {
                                // A record may exist with a null value; this gives an empty cell,
                                // the same as a missing record.
                                if (eavRdng.Value != null)
                                {
                                    if (attr.UnitOfMeasure != null && (attr.UnitOfMeasure.ToLower().Contains("inch") || attr.UnitOfMeasure.ToLower().Contains("inches")))
                                    {
                                        // Same inch formatting as the standard path, applied to
                                        // the record's unwrapped value.
                                        tmpVal = DisplayValueHelper.GetDisplayValue(Convert.ToDecimal(eavRdng.Value.Value),"inch", _sObject);
                                    }
                                    else if ((attr.UnitOfMeasure != null && (attr.UnitOfMeasure.ToUpper().Equals("SECS") || attr.UnitOfMeasure.ToUpper().Equals("SEC") || attr.UnitOfMeasure.ToUpper().Equals("SECONDS"))) || attr.AttributeTypeName.Equals("Time", StringComparison.CurrentCultureIgnoreCase))
                                    {
                                        // Seconds formatting applies when the unit names seconds
                                        // or the attribute type is Time.
                                        tmpVal = DisplayValueHelper.GetDisplayValue(eavRdng.Value.Value, "seconds");
                                    }
                                    if (string.IsNullOrWhiteSpace(tmpVal))
                                    {
                                        // Raw decimal text is used when neither unit rule matched
                                        // or formatting gave blank text.
                                        tmpVal = eavRdng.Value.Value.ToString();
                                    }
                                    
                                    newAnalyticData[attr.AttributeDisplayName] = tmpVal;
                                }
                                else
                                {
                                    newAnalyticData[attr.AttributeDisplayName] = string.Empty;
                                }
                            }
                            else
                            {
                                newAnalyticData[attr.AttributeDisplayName] = string.Empty;
                            }
                        }
                        else if (attr.AttributeDataType.ToLower().Equals("int"))
                        {
                            // Get the picklist or int value from the integer readings
                            IntegerReading eavRdng = allEvents.CustomReadings.IntegerReadings.FirstOrDefault(x => x.ReadingID == readingId && x.AttributeID == attr.AttributeID);
                            if (eavRdng != null)
                            {
                                if (eavRdng.Value != null)
                                {
                                    String tmpVal = string.Empty;
                                    // Unlike the standard path, picklist values here are resolved
                                    // from lists already loaded in allEvents, not by a metadata
                                    // lookup. The type name comparison here ignores case.
                                    if (attr.AttributeTypeName.ToLower().Equals("picklist"))
                                    {
                                        // The list set is chosen by the stop object's type, so
                                        // _sObject must be non-null for picklist attributes. Types
                                        // other than well, tank, meter and equipment leave the
                                        // text empty.
                                        if (_sObject.StopObjectType.ToLower().Equals("well"))
                                        {
                                            // The comparison is against the record's nullable
                                            // value, which was already checked for null above.
                                            var pickList = allEvents.WellLists.PickListSets.FirstOrDefault(x => x.PickLists.MetaDataID == eavRdng.Value);
                                            if (pickList != null)
                                                tmpVal = pickList.PickLists.MetaDataName;
                                        }
                                        else if (_sObject.StopObjectType.ToLower().Equals("tank"))
                                        {
                                            // Tank readings use the tank list set.
                                            var pickList = allEvents.TankLists.PickListSets.FirstOrDefault(x => x.PickLists.MetaDataID == eavRdng.Value);
                                            if (pickList != null)
                                                tmpVal = pickList.PickLists.MetaDataName;
                                        }
                                        else if (_sObject.StopObjectType.ToLower().Equals("meter"))
                                        {
                                            // Meter readings use the meter list set.
                                            var pickList = allEvents.MeterLists.PickListSets.FirstOrDefault(x => x.PickLists.MetaDataID == eavRdng.Value);
                                            if (pickList != null)
                                                tmpVal = pickList.PickLists.MetaDataName;
                                        }
                                        else if (_sObject.StopObjectType.ToLower().Equals("equipment"))
                                        {
                                            // Equipment readings use the equipment list set.
                                            var pickList = allEvents.EquipmentLists.PickListSets.FirstOrDefault(x => x.PickLists.MetaDataID == eavRdng.Value);
                                            if (pickList != null)
                                                tmpVal = pickList.PickLists.MetaDataName;
                                        }
                                    }
                                    else if ((attr.UnitOfMeasure != null && (attr.UnitOfMeasure.ToUpper().Equals("SECS") || attr.UnitOfMeasure.ToUpper().Equals("SEC") || attr.UnitOfMeasure.ToUpper().Equals("SECONDS"))) || attr.AttributeTypeName.Equals("Time", StringComparison.CurrentCultureIgnoreCase))
                                    {
                                        // Integer values with a seconds unit or Time type use the
                                        // helper's seconds format.
                                        tmpVal = DisplayValueHelper.GetDisplayValue(eavRdng.Value.Value, "seconds");
                                    }

                                    // When no picklist entry matched, the raw number is shown. For
                                    // example, a picklist value 7 with no matching metadata ID
                                    // appears as "7".
                                    if (string.IsNullOrWhiteSpace(tmpVal))
                                    {
                                        tmpVal = eavRdng.Value.Value.ToString();
                                    }

                                    newAnalyticData[attr.AttributeDisplayName] = tmpVal;
                                }
                                else
                                {
                                    newAnalyticData[attr.AttributeDisplayName] = string.Empty;
                                }
                            }
                            else
                            {
                                newAnalyticData[attr.AttributeDisplayName] = string.Empty; 
                            }
                        }
                        else if (attr.AttributeDataType.ToLower().Equals("nvarchar"))
                        {
                            // String records expose their value through VALUE, unlike the other
                            // typed records.
                            StringReading eavRdng = allEvents.CustomReadings.StringReadings.FirstOrDefault(x => x.ReadingID == readingId && x.AttributeID == attr.AttributeID);
                            if (eavRdng != null)
                            {
                                if (eavRdng.VALUE != null)
                                {
                                    newAnalyticData[attr.AttributeDisplayName] = eavRdng.VALUE;
                                }
                                else
                                {
                                    newAnalyticData[attr.AttributeDisplayName] = string.Empty;
                                }
                            }
                            else
                            {
                                newAnalyticData[attr.AttributeDisplayName] = string.Empty;
                            }
                        }
                        else if (attr.AttributeDataType.ToLower().Equals("datetime"))
                        {
                            // Date records are matched in the same way, by reading ID and
                            // attribute ID.
                            DateReading eavRdng = allEvents.CustomReadings.DateReadings.FirstOrDefault(x => x.ReadingID == readingId && x.AttributeID == attr.AttributeID);
                            if (eavRdng != null)
                            {
                                if (eavRdng.Value != null)
                                {
                                    // The unwrapped DateTime is shown using its default
                                    // current-culture ToString.
                                    newAnalyticData[attr.AttributeDisplayName] = eavRdng.Value.Value.ToString();
                                }
                                else
                                {
                                    newAnalyticData[attr.AttributeDisplayName] = string.Empty;
                                }
                            }
                            else
                            {
                                newAnalyticData[attr.AttributeDisplayName] = string.Empty;
                            }
                        }
                        else if (attr.AttributeDataType.ToLower().Equals("bit"))
                        {
                            // Bit records produce "True" or "False" text when present.
                            BitReading eavRdng = allEvents.CustomReadings.BitReadings.FirstOrDefault(x => x.ReadingID == readingId && x.AttributeID == attr.AttributeID);
                            if (eavRdng != null)
                            {
                                if (eavRdng.Value != null)
                                {
                                    newAnalyticData[attr.AttributeDisplayName] = eavRdng.Value.Value.ToString();
                                }
                                else
                                {
                                    newAnalyticData[attr.AttributeDisplayName] = string.Empty;
                                }
                            }
                            else
                            {
                                newAnalyticData[attr.AttributeDisplayName] = string.Empty;
                            }
                        }
                    }
                    // Every reading gets a row, even when none of its attributes has a matching
                    // record.
                    src.Add(newAnalyticData);
                }
            }
            // The caller gets a new collection built on each call; nothing is kept between calls.
            return src;
        }

        /// <summary>
        /// This method is responsible for collecting analytics data which is to be shown on the chart
        /// </summary>
        /// <param name="allRdngs"></param>
        /// <param name="attrsToShowInChart"></param>
        /// <param name="dateAttrName"></param>
        /// <param name="allowMultipleReading"></param>
        /// <param name="timeAttrName"></param>
        /// <param name="IsCustom"></param>
        /// <param name="allEvents"></param>
        /// <returns></returns>
        public static RadChart
            GetAnalyticsDataForChart<T>(RadChart AnalyticsChartView, ObservableCollection<T> allRdngs, List<AttributeInfo> attrsToShowInChart, string dateAttrName, long allowMultipleReading, 
            string timeAttrName = "ReadingTime", Boolean IsCustom = false, ReadingInfo allEvents = null, StopObject _sObject = null,object seriesItemLabelStyle = null,object seriesYLabelStyle = null)
        {
            // Saved before the empty check, so even a call with no readings replaces the stop
            // object the tooltips use.
            _stpObj = _sObject;
            // With no readings, the chart is returned unchanged: no series, no axis settings, no
            // tooltip handler and no items source.
            if (allRdngs.Count > 0)
            {
                #region common code
                Boolean isFlowback = false;
                if (attrsToShowInChart != null && attrsToShowInChart.Count > 0)
                {
                    // Flowback is decided only from the first attribute in list order, by whether
                    // its entity display name contains "flowback". It switches the X mapping to
                    // the timestamp category and changes the X axis title.
                    isFlowback = attrsToShowInChart.First().AttributeEntityDisplayName.Trim().ToLower().Contains("flowback");
                }
                // This collection becomes the chart's ItemsSource; the series mappings find values
                // in each row by these dictionary keys.
                ObservableCollection<IDictionary<String, object>> src = new ObservableCollection<IDictionary<String, object>>();
                #endregion
                if (!IsCustom)
                {

                    foreach (T item in allRdngs)
                    {
                        #region for each reading collect the values for each attributes
                        IDictionary<String, object> newAnalyticData = new ExpandoObject();
                        var readingDate = (DateTime)ObjReflectionHelper.GetValueForProperty(item, dateAttrName);
                        var readingTime = ObjReflectionHelper.GetValueForProperty(item, timeAttrName);
                        // The X value combines the reading date with the time string through
                        // DateUtils. A null time uses midnight, stored as "00:00:00".
                        if (readingTime != null)
                        {
                            newAnalyticData[Resources.WSDP_ReadingDateTxt] = DateUtils.GetRdngDateWithTimePortion(readingDate, readingTime.ToString());
                            newAnalyticData[Resources.WSVM_TimestampTxt] = readingTime;
                        }
                        else
                        {
                            newAnalyticData[Resources.WSDP_ReadingDateTxt] = DateUtils.GetRdngDateWithTimePortion(readingDate, "00:00:00");
                            newAnalyticData[Resources.WSVM_TimestampTxt] = "00:00:00";
                        }

                        // Reset for every reading. Series are only built while the chart has no
                        // mappings, so in practice they are built during the first reading's pass.
                        bool firstY = true;
                        foreach (AttributeInfo attr in attrsToShowInChart.OrderBy(x => x.Sequence))
                        {
                            // Only numeric attributes are stored for charting; other data types
                            // get no key and no series.
                            if (attr.AttributeDataType.ToLower().Equals("decimal") || attr.AttributeDataType.ToLower().Equals("int"))
                            {
                                double val2plot = 0;
                                Object val = ObjReflectionHelper.GetValueForProperty(item, attr.AttributeName);
                                // Parses the value's text as a double, so a decimal 12.5 becomes
                                // 12.5 and a null plots as 0 rather than as a gap.
                                val2plot = val != null ? double.Parse(val.ToString()) : 0;
                                newAnalyticData[attr.AttributeDisplayName] = val2plot;
                            }
                        }
                        src.Add(newAnalyticData);
                        #endregion

                        #region Generate points to plot default stop info specific chart
                        // A chart that already has mappings, for example from an earlier call,
                        // keeps its series and axes. Only the items source is replaced at the end.
                        if (AnalyticsChartView.SeriesMappings.Count() <= 0)
                        {
                            // Iterates in list order, not by Sequence, so the first numeric
                            // attribute in the list gets the primary Y axis.
                            foreach (AttributeInfo attr in attrsToShowInChart)
                            {
                                #region datapoint
                                // This check matches "decimal" and "int", the same types the
                                // values above are stored for, so each of them gets a series here.
                                if (attr.AttributeDataType.ToLower().Equals("decimal") || attr.AttributeDataType.ToLower().Equals("int"))
                                {
                                    SeriesMapping newPoint = GeneratePoint(attr, isFlowback, seriesItemLabelStyle);
                                    if (firstY)
                                    {
                                        // The title shows the unit in parentheses when there is
                                        // one. For example, display name "Pressure" with unit
                                        // "psi" gives "Pressure (psi)".
                                        AnalyticsChartView.DefaultView.ChartArea.AxisY.Title = string.IsNullOrEmpty(attr.UnitOfMeasure) ? attr.AttributeDisplayName : attr.AttributeDisplayName + " (" + attr.UnitOfMeasure + ")";
                                        AnalyticsChartView.DefaultView.ChartArea.AxisY.AxisName = attr.AttributeDisplayName;
                                        AnalyticsChartView.DefaultView.ChartArea.AxisY.AutoRange = true;
                                        // The 'as' cast gives null for anything that is not a
                                        // Style, so an object of another type clears the label
                                        // style.
                                        AnalyticsChartView.DefaultView.ChartArea.AxisY.AxisStyles.ItemLabelStyle = seriesYLabelStyle == null ? null : seriesYLabelStyle as Style;
                                        // A series is tied to its Y axis through a matching
                                        // AxisName, here the attribute's display name.
                                        newPoint.SeriesDefinition.AxisName = attr.AttributeDisplayName;
                                        AnalyticsChartView.SeriesMappings.Add(newPoint);
                                        firstY = false;
                                    }
                                    else
                                    {
                                        // Each numeric attribute after the first gets its own
                                        // auto-ranged extra Y axis, so series with different
                                        // scales are each readable.
                                        AxisY newAxis = new AxisY();
                                        newAxis.AxisName = attr.AttributeDisplayName;
                                        newAxis.AutoRange = true;
                                        newAxis.Title = string.IsNullOrEmpty(attr.UnitOfMeasure) ? attr.AttributeDisplayName : attr.AttributeDisplayName + " (" + attr.UnitOfMeasure + ")";
                                        newAxis.AxisStyles.ItemLabelStyle = seriesYLabelStyle == null ? null : seriesYLabelStyle as Style;
                                        AnalyticsChartView.DefaultView.ChartArea.AdditionalYAxes.Add(newAxis);
                                        newPoint.SeriesDefinition.AxisName = attr.AttributeDisplayName;

                                        AnalyticsChartView.SeriesMappings.Add(newPoint);
                                    }
                                }
                                #endregion
                            }
                        }
                        #endregion
                    }
                }
                #region Generate points to plot for custom stop types
                else
                {
                    // On the custom path, values come from allEvents' typed records, so allEvents
                    // must be non-null.
                    foreach (T item in allRdngs)
                    {
                        //Collect the required values to plot the points
                        IDictionary<String, object> newAnalyticData = new ExpandoObject();
                        var readingDate = (DateTime)ObjReflectionHelper.GetValueForProperty(item, dateAttrName);
                        var readingTime = ObjReflectionHelper.GetValueForProperty(item, timeAttrName);
                        if (readingTime != null)
                        {
                            newAnalyticData[Resources.WSDP_ReadingDateTxt] = DateUtils.GetRdngDateWithTimePortion(readingDate, readingTime.ToString());
                            newAnalyticData[Resources.WSVM_TimestampTxt] = readingTime;
                        }
                        else
                        {
                            newAnalyticData[Resources.WSDP_ReadingDateTxt] = DateUtils.GetRdngDateWithTimePortion(readingDate, "00:00:00");
                            newAnalyticData[Resources.WSVM_TimestampTxt] = "00:00:00";
                        }

                        // Read as "ReadingID" and unboxed to long, so the property must hold a
                        // boxed long.
                        long readingId = (long)ObjReflectionHelper.GetValueForProperty(item, "ReadingID");
                        // Not ordered by Sequence; the keys are the same either way, only the
                        // order of insertion changes.
                        foreach (AttributeInfo attr in attrsToShowInChart)
                        {
                            if (attr.AttributeDataType.ToLower().Equals("decimal"))
                            {
                                Double val = 0;
                                DecimalReading eavRdng = allEvents.CustomReadings.DecimalReadings.FirstOrDefault(x => x.ReadingID == readingId && x.AttributeID == attr.AttributeID);
                                if (eavRdng != null)
                                {
                                    if (eavRdng.Value != null)
                                    {
                                        // A missing record or null value leaves val at 0, so
                                        // missing custom values plot as zero.
                                        val = eavRdng != null ? (Double)eavRdng.Value.Value : 0;
                                    }
                                }
                                newAnalyticData[attr.AttributeDisplayName] = val;
                            }
                            else if (attr.AttributeDataType.ToLower().Equals("int"))
                            {
                                // Integer readings stay as long here, while the standard path
                                // stores every numeric value as a double.
                                long val = 0;
                                IntegerReading eavRdng = allEvents.CustomReadings.IntegerReadings.FirstOrDefault(x => x.ReadingID == readingId && x.AttributeID == attr.AttributeID);
                                if (eavRdng != null)
                                {
                                    if (eavRdng.Value != null)
                                    {
                                        val = eavRdng.Value.Value;
                                    }
                                }
                                newAnalyticData[attr.AttributeDisplayName] = val;
                            }
                        }
                        src.Add(newAnalyticData);
                    }
                    #region code to plot points
                    // Series for custom types are built once, after all rows are collected, and
                    // only when the chart has no mappings yet.
                    bool first2 = true;
                    if (AnalyticsChartView.SeriesMappings.Count() <= 0)
                    {
                        foreach (AttributeInfo attr in attrsToShowInChart)
                        {
                            if (attr.AttributeDataType.ToLower().Equals("decimal") || attr.AttributeDataType.ToLower().Equals("int"))
                            {
                                // Same series construction as the standard path: the first numeric
                                // attribute uses the primary axis and the rest get extra axes.
                                SeriesMapping newPoint = GeneratePoint(attr, isFlowback, seriesItemLabelStyle);

                                if (first2)
                                {
                                    AnalyticsChartView.DefaultView.ChartArea.AxisY.Title = string.IsNullOrEmpty(attr.UnitOfMeasure) ? attr.AttributeDisplayName : attr.AttributeDisplayName + " (" + attr.UnitOfMeasure + ")";
                                    AnalyticsChartView.DefaultView.ChartArea.AxisY.AxisName = attr.AttributeDisplayName;
                                    AnalyticsChartView.DefaultView.ChartArea.AxisY.AutoRange = true;
                                    AnalyticsChartView.DefaultView.ChartArea.AxisY.AxisStyles.ItemLabelStyle = seriesYLabelStyle == null ? null : seriesYLabelStyle as Style;
                                    newPoint.SeriesDefinition.AxisName = attr.AttributeDisplayName;
                                    AnalyticsChartView.SeriesMappings.Add(newPoint); //adding series
                                    first2 = false;
                                }
                                else
                                {
                                    // An extra Y axis named after the attribute, so its series can
                                    // bind to it by name.
                                    AxisY newAxis = new AxisY();
                                    newAxis.AxisName = attr.AttributeDisplayName;
                                    newAxis.AutoRange = true;
                                    newAxis.Title = string.IsNullOrEmpty(attr.UnitOfMeasure) ? attr.AttributeDisplayName : attr.AttributeDisplayName + " (" + attr.UnitOfMeasure + ")";
                                    newAxis.AxisStyles.ItemLabelStyle = seriesYLabelStyle == null ? null : seriesYLabelStyle as Style;
                                    AnalyticsChartView.DefaultView.ChartArea.AdditionalYAxes.Add(newAxis);
                                    newPoint.SeriesDefinition.AxisName = attr.AttributeDisplayName;

                                    AnalyticsChartView.SeriesMappings.Add(newPoint);
                                }
                            }
                        }
                    }
                    #endregion
                }
                #endregion
                // The handler reformats tooltips for series whose unit mentions inches or seconds,
                // using the stop object saved above.
                AnalyticsChartView.DefaultView.ChartArea.ItemToolTipOpening += ChartArea_ItemToolTipOpening;
                // Flowback charts label the X axis as timestamp, matching the timestamp category
                // mapping from GeneratePoint.
                AnalyticsChartView.DefaultView.ChartArea.AxisX.Title = isFlowback ? Resources.WSVM_TimestampTxt : Resources.WSDP_ReadingDateTxt;
                AnalyticsChartView.DefaultView.ChartArea.AxisX.IsDateTime = true;
                AnalyticsChartView.DefaultView.ChartArea.AxisX.AutoRange = false;
                // The range assumes readings arrive newest first: the last item gives the minimum
                // and the first item plus one day gives the maximum. Only the date property is
                // used here, not the date combined with the time.
                AnalyticsChartView.DefaultView.ChartArea.AxisX.MinValue = ((DateTime)ObjReflectionHelper.GetValueForProperty(allRdngs.Last(), dateAttrName)).ToOADate();
                AnalyticsChartView.DefaultView.ChartArea.AxisX.MaxValue = ((DateTime)ObjReflectionHelper.GetValueForProperty(allRdngs.First(), dateAttrName)).AddDays(1).ToOADate();
                double first1 = ((DateTime)ObjReflectionHelper.GetValueForProperty(allRdngs.First(), dateAttrName)).ToOADate();
                double last = ((DateTime)ObjReflectionHelper.GetValueForProperty(allRdngs.Last(), dateAttrName)).ToOADate();
                // Example: first at OADate 45020 and last at 45000 gives diff 20, so Step is 2; a
                // span of 6 days gives Step 1.
                var diff = (double)first1 - last;
                AnalyticsChartView.DefaultView.ChartArea.AxisX.Step = diff > 10 ? diff / 10 : 1;
                // A value of 1 shows date and time labels; any other value shows dates only.
                AnalyticsChartView.DefaultView.ChartArea.AxisX.DefaultLabelFormat = allowMultipleReading == 1 ? Resources.WSVM_DateTimeFormatTxt : Resources.WSVM_DateFormatTxt;
                // Labels are turned almost vertical so long date labels do not overlap.
                AnalyticsChartView.DefaultView.ChartArea.AxisX.LabelRotationAngle = -80;
                AnalyticsChartView.DefaultView.ChartLegendPosition = System.Windows.Controls.Dock.Bottom;
                // Set last, after the mappings exist, so binding reads the keys those mappings
                // name.
                AnalyticsChartView.ItemsSource = src;

            }//end if for check existance of readings for given cdcr and cdir id
            // Returns the same chart instance that was passed in, changed in place.
            return AnalyticsChartView;
        }

        /// <summary>
        /// Rewrites the first tooltip line for inch or seconds series and keeps the date line from
        /// the default content.
        /// </summary>
        private static void ChartArea_ItemToolTipOpening(ItemToolTip2D tooltip, ItemToolTipEventArgs e)
        {
            DataSeries ds = e.DataSeries;
            // GeneratePoint puts the unit of measure into SeriesName, so here it is read back as
            // the unit.
            String unitOfMeasure = ds.Definition.SeriesName;
            // Series with no unit keep the default tooltip.
            if (unitOfMeasure != null && unitOfMeasure.Length > 0)
            {
                if (unitOfMeasure.ToLower().Contains("inch"))
                {
                    // Splits the default content on newlines and keeps element 1, the date line
                    // from ItemToolTipFormat. The content therefore needs at least two non-empty
                    // lines.
                    tooltip.Content = (ds.LegendLabel + ": " + DisplayValueHelper.GetDisplayValue(e.DataPoint.YValue, "inch", _stpObj) + "\n" + tooltip.Content.ToString().Split(new string[] { "\n" }, StringSplitOptions.RemoveEmptyEntries)[1]);
                }
                else if (unitOfMeasure.ToLower().Contains("sec"))
                {
                    // Any unit containing "sec", such as sec, secs or seconds, gets the helper's
                    // seconds format.
                    tooltip.Content = (ds.LegendLabel + ": " + DisplayValueHelper.GetDisplayValue(e.DataPoint.YValue, "seconds") + "\n" + tooltip.Content.ToString().Split(new string[] { "\n" }, StringSplitOptions.RemoveEmptyEntries)[1]);
                }
            }
        }

        /// <summary>
        /// Builds one line series per attribute. Y is bound to the display-name key, and X is bound
        /// to the reading-date key or, for flowback, to the timestamp text as a category.
        /// </summary>
        public static SeriesMapping GeneratePoint(AttributeInfo attr, Boolean isFlowback = false, object style = null)
        {
            SeriesMapping newPoint = new SeriesMapping();
            newPoint.LegendLabel = attr.AttributeDisplayName;
            newPoint.SeriesDefinition = new LineSeriesDefinition();
            // The unit is stored as the series name so the tooltip handler can choose a format
            // without needing the attribute.
            newPoint.SeriesDefinition.SeriesName = attr.UnitOfMeasure == null ? string.Empty : attr.UnitOfMeasure.ToString();
            newPoint.SeriesDefinition.ShowItemToolTips = true;
            newPoint.SeriesDefinition.InteractivitySettings.HoverScope = Telerik.Windows.Controls.Charting.InteractivityScope.Series;
            newPoint.SeriesDefinition.InteractivitySettings.SelectionScope = Telerik.Windows.Controls.Charting.InteractivityScope.Series;
            newPoint.SeriesDefinition.InteractivitySettings.SelectionMode = ChartSelectionMode.Single;
            // Two lines separated by "\n": the value with #Y, then the reading date formatted with
            // the date-time format. The tooltip handler relies on this two-line layout.
            newPoint.SeriesDefinition.ItemToolTipFormat = attr.AttributeDisplayName + ": #Y \n" + Resources.WSDP_ReadingDateTxt + ": #X{" + Resources.WSVM_DateTimeFormatTxt + "}";
            if (isFlowback)
            {
                // Flowback points are placed by timestamp text as categories rather than by date
                // value.
                newPoint.ItemMappings.Add(new ItemMapping(Resources.WSVM_TimestampTxt, DataPointMember.XCategory));
            }
            else
            {
                // Other charts place points by the combined date-time value, matching the
                // date-time X axis set up by the chart method.
                newPoint.ItemMappings.Add(new ItemMapping(Resources.WSDP_ReadingDateTxt, DataPointMember.XValue));
            }
            // The Y key must match the key under which the chart method stored the numeric value.
            newPoint.ItemMappings.Add(new ItemMapping(attr.AttributeDisplayName, DataPointMember.YValue));
            if (style != null)
            {
                // A non-Style object becomes null through the 'as' cast.
                newPoint.SeriesDefinition.SeriesItemLabelStyle = style as Style;
            }
            return newPoint;
        }

        /// <summary>
        /// Returns the picklist name for picklist type and integer attributes are referenced with picking list
        /// </summary>
        /// <param name="attrInfo"></param>
        /// <param name="attrVal"></param>
        /// <returns></returns>
        public static string GetPicklistName(AttributeInfo attrInfo, Int32 attrVal)
        {
            // A new metadata business object is created and queried once per call, so a grid makes
            // one lookup for each picklist cell.
            IMetaDataBL metaDataBL = new MetaDataBL();
            string imagePath = "";
            // The exact, case-sensitive "Picklist" type takes priority; the attribute-name checks
            // apply only to other types.
            if (attrInfo.AttributeTypeName.Equals("Picklist"))
            {
                // Result makes the caller wait for the lookup to finish before the name is read.
                imagePath = metaDataBL.GetMetadaByID(attrVal).Result.MetaDataName;
            }
            else if (attrInfo.AttributeName.Equals("PurchaserID"))
            {
                // Purchaser IDs resolve to the purchaser name.
                imagePath = metaDataBL.GetPurchaserByID(attrVal).Result.PurchaserName;
            }
            else if (attrInfo.AttributeName.Equals("TransporterID"))
            {
                // Transporter IDs resolve to the transporter name.
                imagePath = metaDataBL.GetTransporterByID(attrVal).Result.TransporterName;
            }
            // Attributes matching none of the three cases give an empty string.
            return imagePath;
        }

        #endregion

       
    }
}
