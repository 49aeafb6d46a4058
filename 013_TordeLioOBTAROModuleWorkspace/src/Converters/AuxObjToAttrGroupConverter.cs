/*
 * Turns the visible attributes of a BindingProxy's ReadingType into AttributeGroup items, each
 * tagged with a section name. When the ReadingType's Sections string is not blank, it is
 * deserialized from JSON into SectionDetails ranges. Each attribute takes the name of the first
 * range covering its Sequence; the rest get an empty name. Failures are logged and yield null.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Windows.Data;
using TordeLio.OBTARO.Common.Utils;
using TordeLio.OBTARO.DataEntities;

namespace TordeLio.OBTAROModule.Workspace.Converters
{
    /// <summary>
    /// One entry of the Sections JSON. sseqno and eseqno bound an inclusive range of attribute
    /// Sequence values, and sname labels that range.
    /// </summary>
    class SectionDetails
    {
        public int id { get; set; }
        public Int64 envid { get; set; }
        public int sseqno { get; set; }
        public int eseqno { get; set; }
        public string sname { get; set; }
    }
    public class AuxObjToAttrGroupConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                BindingProxy bp = (BindingProxy)parameter;

                ReadingType rt = bp.ReadingType;

                List<SectionDetails> SecDetails = new List<SectionDetails>();

                var readingTypeToAttrs = bp.ReadingTypeToAttrs;

                if (rt == null || readingTypeToAttrs == null || readingTypeToAttrs.Count == 0)
                    return null;

                if ((readingTypeToAttrs.Keys != null && readingTypeToAttrs.Keys.Any(x => (x.Item1 == rt.EntityID
                                                                               && x.Item2 == rt.EntityViewID))))
                {
                    var Attributes = readingTypeToAttrs[new Tuple<long, long>(rt.EntityID.Value, rt.EntityViewID.Value)]
                        .Where((AttributeInfo a) => ((a.EntityViewID.Value.Equals(rt.EntityViewID.Value)) && (a.IsHidden.Value.Equals(0))));

                    List<AttributeGroup> groupedAttributes = new List<AttributeGroup>();

                    var sect = rt.Sections;

                    if (!(string.IsNullOrWhiteSpace(sect)))
                    {
                        // Null entries in the JSON array are dropped before any range is tested.
                        SecDetails = (List<SectionDetails>)JSONHelper.GetDeserializedObject<List<SectionDetails>>(rt.Sections).Where(x => x != null).ToList();
                        
                        foreach (var attr in Attributes)
                        {
                            // val lets only the first matching range win. For example, ranges 1–5
                            // and 4–8 both cover Sequence 4, and the attribute takes the first
                            // range's name.
                            bool val = false;
                            foreach (SectionDetails item in SecDetails)
                            {
                                if (((item.sseqno <= attr.Sequence)
                                    && (item.eseqno >= attr.Sequence)) && (!(val)))
                                {
                                    groupedAttributes.Add(new AttributeGroup(attr, item.sname));
                                    val = true;

                                }
                            }
                            // An attribute that no range covers is added with an empty section
                            // name. The check is by AttributeID, so an attribute that already has
                            // a group is not added a second time.
                            if (!(groupedAttributes.Exists(x => x.attrInfo.AttributeID.Value.Equals(attr.AttributeID.Value))))
                            {
                                groupedAttributes.Add(new AttributeGroup(attr, ""));
                            }

                        }
                        
                        return groupedAttributes;
                    }
                        
                    {
                        // When Sections is blank, every visible attribute goes in with an empty
                        // section name.
                        foreach (var attr in Attributes)
                        {
                            groupedAttributes.Add(new AttributeGroup(attr, ""));
                        }
                    }
                    return groupedAttributes;
                }
            }
            catch (Exception e)
            {
                Logger.Log(e.ToString(), EventLogEntryType.Information);
            }

            // Reached when the id pair is absent from the map or an exception was logged.
            return null;
        }
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
