/*
 * Supplies the lookup list for an attribute's control and caches it per reading in
 * ReadingInfo.LookupDict. The bound value is ignored; everything comes from the BindingProxy
 * passed as the parameter: the reading, the workspace view model and the attribute. Cache keys are
 * (LookupSetID, filtered flag, route or stop ID, or 0 when unfiltered). On a cache miss the whole
 * set is loaded through LookupBL and narrowed to the selected route or stop when its first entry
 * is a current filter. Any failure is logged and an empty list is returned.
 */
using TordeLio.OBTARO.BL.Impls;
using TordeLio.OBTARO.DataEntities;
using TordeLio.OBTARO.Model.ModelExt;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows.Data;
using TordeLio.OBTARO.Common.Utils;
using ILookupBL = TordeLio.OBTARO.BL.Interfaces.ILookupBL;

namespace TordeLio.OBTAROModule.Workspace.Converters
{
    /// <summary>
    /// #OBTARO : To add lookup value to dictionary at program level
    /// </summary>
    public class LookupValuesConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter,
                              System.Globalization.CultureInfo culture)
        {
            try
            {
                // The parameter must be a BindingProxy, or the cast throws and the catch returns
                // an empty list.
                var currentbinding = (BindingProxy)parameter;
                var currentObjReading = (ReadingInfo)currentbinding.ObjReading;
                var wsvm = currentbinding.WSVM;
                var curAttr = currentbinding.Attribute;
                List<Lookup> listLooup = new List<Lookup>();
                ILookupBL filterData = new LookupBL();
                // An attribute with no LookupSetID gets the empty list created above.
                if (curAttr.LookupSetID.HasValue)
                {
                    if (curAttr.LookupSetID.HasValue)
                    {
                        //checking if its already available in dictionary, then it will pick values from dictionary
                        var availabelInDict =
                            currentObjReading.LookupDict.Keys.FirstOrDefault
                                (
                                    x => x.Item1 == curAttr.LookupSetID.Value
                                         && (!x.Item2
                                             || currentObjReading.LookupDict[x].Any(l =>
                                                 l.CurrentFilterType.Equals("Route", StringComparison.CurrentCultureIgnoreCase)
                                                     ? x.Item3 == wsvm.SelectedRoute.RouteID.Value
                                                     : x.Item3 == wsvm.SelectedStop.StopID.Value))
                                );

                        // A key is reused if it is unfiltered, or if one of its stored lookups
                        // says Route or Stop and the key's third item equals the current route or
                        // stop ID. For example, set 5 cached for route 10 is reused on route 10
                        // but not on route 11. A cached empty list never matches, so it is fetched
                        // again.
                        if (availabelInDict == null)
                        {
                            // On a cache miss the full set is loaded, and any filtering happens
                            // here on the client side.
                            var lookupListRslt = filterData.GetLookupBySetID(curAttr.LookupSetID.Value);

                            // An unsuccessful result returns the empty list and caches nothing.
                            if (lookupListRslt.Success)
                            {
                                //If Filter by Value(s)
                                Lookup firstOrDefault = lookupListRslt.Result.First();
                                // First() throws on an empty result, which ends in the empty list
                                // from the catch. The first entry alone decides whether the whole
                                // set is filtered, and by which type.
                                if (firstOrDefault.IsCurrentFilter.Value == 1)
                                {
                                    // A filter type other than Route or Stop leaves the list empty
                                    // and caches nothing.
                                    if (firstOrDefault.CurrentFilterType.Equals("Route", StringComparison.CurrentCultureIgnoreCase))
                                    {
                                        // Keeps only the entries whose CurrentFilterID equals the
                                        // selected route's ID.
                                        listLooup = lookupListRslt.Result.Where(x => x.CurrentFilterID.Value.Equals(wsvm.SelectedRoute.RouteID.Value)).ToList();

                                        currentObjReading.LookupDict[new Tuple<long, bool, long>(curAttr.LookupSetID.Value, true, wsvm.SelectedRoute.RouteID.Value)] = listLooup;
                                    }
                                    else if (firstOrDefault.CurrentFilterType.Equals("Stop", StringComparison.CurrentCultureIgnoreCase))
                                    {
                                        listLooup = lookupListRslt.Result.Where(x => x.CurrentFilterID.Value.Equals(wsvm.SelectedStop.StopID.Value)).ToList();
                                        // Cached under (set ID, true, stop ID) so that other stops
                                        // get their own entry.
                                        currentObjReading.LookupDict[new Tuple<long, bool, long>(curAttr.LookupSetID.Value, true, wsvm.SelectedStop.StopID.Value)] = listLooup;
                                    }


                                }
                                else
                                {
                                    // Unfiltered sets share one key with 0 as the third item,
                                    // whatever route or stop is selected.
                                    currentObjReading.LookupDict[new Tuple<long, bool, long>(curAttr.LookupSetID.Value, false, 0)] = lookupListRslt.Result.ToList();

                                    listLooup = lookupListRslt.Result.ToList();
                                }

                            }

                        }
                        else
                        {
                            // Returns the list instance stored in the dictionary.
                            listLooup = currentObjReading.LookupDict[availabelInDict];
                        }
                    }
                }
                return listLooup;
            }
            catch (Exception ex)
            {
                Logger.Log("Exception at Lookupvalueconverter", EventLogEntryType.Error, ex);
                return new List<Lookup>();
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter,
                                  System.Globalization.CultureInfo culture)
        {
            // One-way only; any write-back from the target throws.
            throw new NotImplementedException();
        }
    }
}
