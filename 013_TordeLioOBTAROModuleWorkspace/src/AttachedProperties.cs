/*
 * Declares the inheritable attached properties that a reading row sets once, for its popups and
 * converters to read back. Each property is a static key field with a Get/Set pair beside it, and
 * all of them are created by Reg with the same metadata. Because the values inherit, a descendant
 * that reads one gets the nearest ancestor's value unless it sets its own. A getter on an element
 * with no ancestor setting the value returns the type's default instead of failing. Values are
 * stored as references, so inherited dictionaries and lists are the same instances the row set.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using TordeLio.OBTARO.DataEntities;
using TordeLio.OBTARO.Model.ModelExt;
using TordeLio.OBTAROModule.Workspace.ViewModels;
using ReadingType = TordeLio.OBTARO.DataEntities.ReadingType;
using Route = TordeLio.OBTARO.DataEntities.Route;
using StopObject = TordeLio.OBTARO.DataEntities.StopObject;

namespace TordeLio.OBTAROModule.Workspace
{
    /// <summary>
    /// Context the workspace view hands to its reading popups (AuxReadings, TankRunTicket and the
    /// value popups). The values are inherited, so setting them on a reading row reaches every
    /// control inside it, popups included.
    /// </summary>
    public class AttachedProperties : DependencyObject
    {
        /// <summary>
        /// Registers an attached property owned by AttachedProperties, with default(T) as its
        /// default and the Inherits flag. The default matters for value types: the getters cast the
        /// result straight back to T, so an unset DateTime reads as DateTime.MinValue and an unset
        /// decimal as 0, instead of a null cast failing. Each name passed in must be unique for
        /// this owner, because a second registration of the same name throws when the type
        /// initializes.
        /// </summary>
        static DependencyProperty Reg<T>(string name) =>
            DependencyProperty.RegisterAttached(name, typeof(T), typeof(AttachedProperties),
                new FrameworkPropertyMetadata(default(T), FrameworkPropertyMetadataOptions.Inherits));

        /// <summary>
        /// XAML resolves AttachedProperties.WSVM through GetWSVM and SetWSVM, so each accessor pair
        /// must match the name given to Reg and must use the same key field.
        /// </summary>
        public static readonly DependencyProperty WSVMProperty = Reg<WorkspaceViewViewModel>("WSVM");
        public static WorkspaceViewViewModel GetWSVM(DependencyObject obj) => (WorkspaceViewViewModel)obj.GetValue(WSVMProperty);
        public static void SetWSVM(DependencyObject obj, WorkspaceViewViewModel value) => obj.SetValue(WSVMProperty, value);

        public static readonly DependencyProperty StopObjectProperty = Reg<StopObject>("StopObject");
        public static StopObject GetStopObject(DependencyObject obj) => (StopObject)obj.GetValue(StopObjectProperty);
        public static void SetStopObject(DependencyObject obj, StopObject value) => obj.SetValue(StopObjectProperty, value);

        public static readonly DependencyProperty ReadingObjProperty = Reg<ReadingInfo>("ReadingObj");
        public static ReadingInfo GetReadingObj(DependencyObject obj) => (ReadingInfo)obj.GetValue(ReadingObjProperty);
        public static void SetReadingObj(DependencyObject obj, ReadingInfo value) => obj.SetValue(ReadingObjProperty, value);

        /// <summary>
        /// An unset value reads as DateTime.MinValue, not null, so a reader cannot tell an unset
        /// date from that value.
        /// </summary>
        public static readonly DependencyProperty ReadingDateProperty = Reg<DateTime>("ReadingDate");
        public static DateTime GetReadingDate(DependencyObject obj) => (DateTime)obj.GetValue(ReadingDateProperty);
        public static void SetReadingDate(DependencyObject obj, DateTime value) => obj.SetValue(ReadingDateProperty, value);

        public static readonly DependencyProperty ReadingStartDateProperty = Reg<DateTime>("ReadingStartDate");
        public static DateTime GetReadingStartDate(DependencyObject obj) => (DateTime)obj.GetValue(ReadingStartDateProperty);
        public static void SetReadingStartDate(DependencyObject obj, DateTime value) => obj.SetValue(ReadingStartDateProperty, value);

        /// <summary>
        /// The dictionary is keyed by a pair of longs. Every descendant that inherits it shares the
        /// same instance, so adding to it from a popup changes what the whole row sees.
        /// </summary>
        public static readonly DependencyProperty AttrsForRedingTypesProperty = Reg<Dictionary<Tuple<long, long>, List<AttributeInfo>>>("AttrsForRedingTypes");
        public static Dictionary<Tuple<long, long>, List<AttributeInfo>> GetAttrsForRedingTypes(DependencyObject obj) => (Dictionary<Tuple<long, long>, List<AttributeInfo>>)obj.GetValue(AttrsForRedingTypesProperty);
        public static void SetAttrsForRedingTypes(DependencyObject obj, Dictionary<Tuple<long, long>, List<AttributeInfo>> value) => obj.SetValue(AttrsForRedingTypesProperty, value);

        public static readonly DependencyProperty AttributeInfoProperty = Reg<AttributeInfo>("AttributeInfo");
        public static AttributeInfo GetAttributeInfo(DependencyObject obj) => (AttributeInfo)obj.GetValue(AttributeInfoProperty);
        public static void SetAttributeInfo(DependencyObject obj, AttributeInfo value) => obj.SetValue(AttributeInfoProperty, value);

        /// <summary>
        /// Nullable, so unlike the DateTime and decimal properties, an unset value reads as null.
        /// </summary>
        public static readonly DependencyProperty CreatedByProperty = Reg<long?>("CreatedBy");
        public static long? GetCreatedBy(DependencyObject obj) => (long?)obj.GetValue(CreatedByProperty);
        public static void SetCreatedBy(DependencyObject obj, long? value) => obj.SetValue(CreatedByProperty, value);

        public static readonly DependencyProperty ReadingTypeProperty = Reg<ReadingType>("ReadingType");
        public static ReadingType GetReadingType(DependencyObject obj) => (ReadingType)obj.GetValue(ReadingTypeProperty);
        public static void SetReadingType(DependencyObject obj, ReadingType value) => obj.SetValue(ReadingTypeProperty, value);

        /// <summary>
        /// This is a separate property from ReadingType, so a row can carry both the main and the
        /// auxiliary reading type at once without one inherited value hiding the other.
        /// </summary>
        public static readonly DependencyProperty AuxReadingTypeProperty = Reg<ReadingType>("AuxReadingType");
        public static ReadingType GetAuxReadingType(DependencyObject obj) => (ReadingType)obj.GetValue(AuxReadingTypeProperty);
        public static void SetAuxReadingType(DependencyObject obj, ReadingType value) => obj.SetValue(AuxReadingTypeProperty, value);

        public static readonly DependencyProperty ChildReadingTypesProperty = Reg<List<ReadingType>>("ChildReadingTypes");
        public static List<ReadingType> GetChildReadingTypes(DependencyObject obj) => (List<ReadingType>)obj.GetValue(ChildReadingTypesProperty);
        public static void SetChildReadingTypes(DependencyObject obj, List<ReadingType> value) => obj.SetValue(ChildReadingTypesProperty, value);

        /// <summary>The route of the reading row; callers read its RouteID.</summary>
        public static readonly DependencyProperty RouteIDProperty = Reg<Route>("RouteID");
        public static Route GetRouteID(DependencyObject obj) => (Route)obj.GetValue(RouteIDProperty);
        public static void SetRouteID(DependencyObject obj, Route value) => obj.SetValue(RouteIDProperty, value);

        public static readonly DependencyProperty ParentCriteriaProperty = Reg<Criteria>("ParentCriteria");
        public static Criteria GetParentCriteria(DependencyObject obj) => (Criteria)obj.GetValue(ParentCriteriaProperty);
        public static void SetParentCriteria(DependencyObject obj, Criteria value) => obj.SetValue(ParentCriteriaProperty, value);

        /// <summary>The gauge value in inches that GaugeValuePopup hands back to its host.</summary>
        public static readonly DependencyProperty InchValueProperty = Reg<decimal>("InchValue");
        /// <summary>
        /// A popup that sets this on itself or on a descendant overrides the inherited value only
        /// there. The host must read it from the element the popup set it on, because values do not
        /// flow back up the tree.
        /// </summary>
        public static decimal GetInchValue(DependencyObject obj) => (decimal)obj.GetValue(InchValueProperty);
        public static void SetInchValue(DependencyObject obj, decimal value) => obj.SetValue(InchValueProperty, value);
    }
}
