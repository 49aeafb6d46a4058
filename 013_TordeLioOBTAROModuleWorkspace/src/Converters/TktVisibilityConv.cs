/*
 * Decides whether a ticket-related section is visible for the bound ReadingType, by the section
 * named in the converter parameter: "Downtime", "Tank", "Well", "LactMeter", or "Meta", which
 * covers the last three. Each branch checks the reading type's ObjectTypeName and EntityRealName;
 * the tank and well branches also read the view model in wsvvm, and the well branch reads the
 * WellTestEnabled app setting and the stop in StpObj. A null value gives Hidden, and any case no
 * branch accepts gives Collapsed.
 */
using TordeLio.OBTARO.DataEntities;
using TordeLio.OBTARO.Model.ModelExt;
using StopObject = TordeLio.OBTARO.DataEntities.StopObject;
using TordeLio.OBTAROModule.Workspace.ViewModels;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Data;

namespace TordeLio.OBTAROModule.Workspace.Converters
{
    public class TktVisibilityConv : IValueConverter
    {
        /// <summary>
        /// Stop whose ObjectSubTypeID picks the well type code in the well branch; when null that
        /// code check is skipped.
        /// </summary>
        public StopObject StpObj { get; set; }
        /// <summary>
        /// View model holding the attribute and reading-type data and the feature flags; the tank
        /// branch reads it without a null check.
        /// </summary>
        public WorkspaceViewViewModel wsvvm { get; set; }
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null)
            {
                return Visibility.Hidden;
            }

            bool wlTstEnbl = false;
            bool isAtLeastOneWtRT = false;
            // A missing or non-boolean WellTestEnabled setting leaves well tests off, which
            // collapses the well branch.
            bool.TryParse(System.Configuration.ConfigurationManager.AppSettings["WellTestEnabled"],
                out wlTstEnbl);

            var rt = (ReadingType)value;

            // Parameter and object type comparisons are case-sensitive; a blank parameter falls
            // straight to Collapsed.
            if (!string.IsNullOrWhiteSpace(parameter.ToString()))
            {
                // Downtime applies only to Well reading types and shows only for the WellReading
                // entity, compared ignoring case.
                if (parameter.ToString().Equals("Downtime")
                    && (rt.ObjectTypeName.Equals("Well")))
                {
                    if (rt.EntityRealName.Equals("WellReading", StringComparison.CurrentCultureIgnoreCase))
                    {
                        return Visibility.Visible;
                    }
                    return Visibility.Collapsed;
                }

                // Tank sections are hidden for seal-reading and chemical entities and whenever run
                // tickets are shown as button attributes.
                if ((parameter.ToString().Equals("Meta") || parameter.ToString().Equals("Tank"))
                    && (rt.ObjectTypeName.Equals("Tank")))
                {
                    if (rt.EntityRealName.ToLower().Contains("sealreading") ||
                        rt.EntityRealName.ToLower().Contains("chemical") ||
                        wsvvm.EnableRunTicketsAsButtonAttr)
                    {
                        return Visibility.Collapsed;
                    }
                    // The count below looks at the view model's selected reading type, not rt, and
                    // counts attributes whose type is "button" and whose display name contains
                    // "ticket". With the custom flag the section shows when at least one exists;
                    // without it, only when none exist. Example: one "Run Ticket" button gives a
                    // count of 1, so Visible only with the flag on.
                    if (wsvvm.IsWhitingCustomChangesEnabled)
                    {
                        var ticketAttributesCount = wsvvm.obtaroData.AllAttrs
                                        .Where(x => (x.EntityViewID.Value == wsvvm.SelectedReadingType.EntityViewID.Value))
                                        .ToList()
                                        .Where(x => x.AttributeTypeName.ToLower().Equals("button")
                                        && x.AttributeDisplayName.ToLower().Contains("ticket")).Count();
                        if (ticketAttributesCount > 0)
                        {
                            return Visibility.Visible;
                        }
                    }
                    else
                    {
                        var ticketAttributesCount = wsvvm.obtaroData.AllAttrs
                                        .Where(x => (x.EntityViewID.Value == wsvvm.SelectedReadingType.EntityViewID.Value))
                                        .ToList()
                                        .Where(x => x.AttributeTypeName.ToLower().Equals("button")
                                        && x.AttributeDisplayName.ToLower().Contains("ticket")).Count();
                        if (ticketAttributesCount == 0)
                        {
                            return Visibility.Visible;
                        }
                    }
                }

                // For well readings the section shows only when well tests are enabled and an
                // active WellTestReading type applies to this reading's subtype and method.
                if ((parameter.ToString().Equals("Meta") || parameter.ToString().Equals("Well"))
                    && (rt.ObjectTypeName.Equals("Well")))
                {
                    if (rt.EntityRealName.Equals("WellReading", StringComparison.CurrentCultureIgnoreCase) && wlTstEnbl)
                    {
                        var rdngMethodID = rt.MethodID.Value;
                        var rdngSubTypeID = rt.ObjectSubTypeID.Value;

                        if (wsvvm != null && wsvvm.obtaroData != null && wsvvm.obtaroData.ReadingTypes != null)
                        {
                            // Matches are tried in order of specificity: subtype listed and same
                            // method, subtype listed and method 0, no subtype list and same
                            // method, then no subtype list and method 0. Example: subtype 12,
                            // method 3, and a well test type listing "5,12" with method 0 matches
                            // at the second step.
                            isAtLeastOneWtRT = wsvvm.obtaroData.ReadingTypes
                                .FirstOrDefault(a => a.IsActive.Value.Equals(1) &&
                                                                    a.EntityRealName.Equals("WellTestReading", StringComparison.CurrentCultureIgnoreCase) &&
                                                                    !string.IsNullOrEmpty(a.ViewObjectSubTypeIDs) &&
                                                                    a.ViewObjectSubTypeIDs.Split(',').Contains(rdngSubTypeID.ToString()) &&
                                                                    a.MethodID.Value.Equals(rdngMethodID)) != null;

                            if (!isAtLeastOneWtRT)
                            {
                                isAtLeastOneWtRT = wsvvm.obtaroData.ReadingTypes
                                    .FirstOrDefault(a => a.IsActive.Value.Equals(1) &&
                                                                        a.EntityRealName.Equals("WellTestReading", StringComparison.CurrentCultureIgnoreCase) &&
                                                                        !string.IsNullOrEmpty(a.ViewObjectSubTypeIDs) &&
                                                                        a.ViewObjectSubTypeIDs.Split(',').Contains(rdngSubTypeID.ToString()) &&
                                                                        a.MethodID.Value.Equals(0)) != null;

                                if (!isAtLeastOneWtRT)
                                {
                                    // With no subtype list, a well test type applies to every
                                    // subtype, narrowed only by method.
                                    isAtLeastOneWtRT = wsvvm.obtaroData.ReadingTypes
                                      .FirstOrDefault(a => a.IsActive.Value.Equals(1) &&
                                                                        a.EntityRealName.Equals("WellTestReading", StringComparison.CurrentCultureIgnoreCase) &&
                                                                        string.IsNullOrEmpty(a.ViewObjectSubTypeIDs) &&
                                                                        a.MethodID.Value.Equals(rdngMethodID)) != null;
                                    if (!isAtLeastOneWtRT)
                                    {
                                        isAtLeastOneWtRT = wsvvm.obtaroData.ReadingTypes
                                          .FirstOrDefault(a => a.IsActive.Value.Equals(1) &&
                                                                            a.EntityRealName.Equals("WellTestReading", StringComparison.CurrentCultureIgnoreCase) &&
                                                                            string.IsNullOrEmpty(a.ViewObjectSubTypeIDs) &&
                                                                            a.MethodID.Value.Equals(0)) != null;
                                    }
                                }
                            }
                        }

                        // With a match, the stop's subtype is looked up in the well type codes;
                        // the "SWD" code, ignoring case, hides the section, while any other code
                        // or no code found shows it.
                        if (isAtLeastOneWtRT && StpObj != null && PickListData.WellTypeCode != null)
                        {
                            var wellCode = PickListData.WellTypeCode
                            .Where(x => x.MetaDataID.Equals(StpObj.ObjectSubTypeID))
                            .FirstOrDefault();

                            if (wellCode != null && wellCode.Code.Equals("SWD", StringComparison.CurrentCultureIgnoreCase))
                            {
                                return Visibility.Collapsed;
                            }
                            else
                            {
                                return Visibility.Visible;
                            }
                        }

                        // With a matching well test type but no stop or code list, the section
                        // still shows; with no matching well test type it is collapsed.
                        return isAtLeastOneWtRT ? Visibility.Visible : Visibility.Collapsed;
                    }

                    return Visibility.Collapsed;
                }

                // LACT meter sections show only for Meter reading types whose entity is
                // LACTMeterReading, ignoring case.
                if ((parameter.ToString().Equals("Meta") || parameter.ToString().Equals("LactMeter"))
                    && (rt.ObjectTypeName.Equals("Meter")))
                {
                    if (rt.EntityRealName.Equals("LACTMeterReading", StringComparison.CurrentCultureIgnoreCase))
                    {
                        return Visibility.Visible;
                    }
                    return Visibility.Collapsed;
                }
            }
            // Reached for unknown parameters, object types no branch handles, and tank cases whose
            // button count test fails.
            return Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
