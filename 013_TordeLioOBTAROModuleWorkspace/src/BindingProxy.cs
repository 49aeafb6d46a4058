/*
 * Holds, in a Freezable resource, the workspace view model, the reading being edited and its
 * route, stop and object context. XAML bindings set these values, and converters, validation rules
 * or selectors that receive the resource as a parameter read them. Being a Freezable lets the
 * resource take part in bindings from a resources section, where a plain object would have no data
 * context to bind against. Every property is a plain dependency property with no metadata.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using TordeLio.OBTARO.DataEntities;
using TordeLio.OBTARO.Model.ModelExt;
using TordeLio.OBTAROModule.Workspace.ViewModels;
using ReadingType = TordeLio.OBTARO.DataEntities.ReadingType;
using Route = TordeLio.OBTARO.DataEntities.Route;
using Stop = TordeLio.OBTARO.DataEntities.Stop;
using StopObject = TordeLio.OBTARO.DataEntities.StopObject;

namespace TordeLio.OBTAROModule.Workspace
{
    /// <summary>
    /// Binding proxy: a Freezable resource whose properties are bound in XAML, so converters,
    /// validation rules and template selectors can reach the view model, the current reading
    /// and its context through a ConverterParameter or a StaticResource.
    /// </summary>
    public class BindingProxy : Freezable
    {
        /// <summary>
        /// Freezable requires this factory. Clones and frozen copies start from the empty instance
        /// it returns and then copy each property across, so it must return a BindingProxy.
        /// </summary>
        protected override Freezable CreateInstanceCore() => new BindingProxy();

        /// <summary>
        /// Registers a plain, non-inheriting dependency property with no metadata. Its default is
        /// therefore the type's default: null for the reference types and DateTime.MinValue for
        /// ReadingDate.
        /// </summary>
        static DependencyProperty Reg<T>(string name) => DependencyProperty.Register(name, typeof(T), typeof(BindingProxy));

        public static readonly DependencyProperty WSVMProperty = Reg<WorkspaceViewViewModel>("WSVM");
        /// <summary>
        /// ChildReadingTypesConverter casts its parameter to BindingProxy and reads WSVM without
        /// checking it, so the binding must have set WSVM before that converter runs.
        /// </summary>
        public WorkspaceViewViewModel WSVM { get => (WorkspaceViewViewModel)GetValue(WSVMProperty); set => SetValue(WSVMProperty, value); }

        /// <summary>The input element (a list box or an attribute's control) the binding belongs to.</summary>
        public static readonly DependencyProperty InputEleProperty = Reg<FrameworkElement>("InputEle");
        public FrameworkElement InputEle { get => (FrameworkElement)GetValue(InputEleProperty); set => SetValue(InputEleProperty, value); }

        /// <summary>The element that holds the reading's attribute items.</summary>
        public static readonly DependencyProperty ReadingEleProperty = Reg<FrameworkElement>("ReadingEle");
        public FrameworkElement ReadingEle { get => (FrameworkElement)GetValue(ReadingEleProperty); set => SetValue(ReadingEleProperty, value); }

        public static readonly DependencyProperty AttributeProperty = Reg<AttributeInfo>("Attribute");
        public AttributeInfo Attribute { get => (AttributeInfo)GetValue(AttributeProperty); set => SetValue(AttributeProperty, value); }

        /// <summary>The reading entity (WellReading, CustomReading, ...) being shown.</summary>
        public static readonly DependencyProperty ReadingProperty = Reg<object>("Reading");
        /// <summary>
        /// Typed as object so one proxy can carry any reading entity; readers must cast it to the
        /// concrete type they expect.
        /// </summary>
        public object Reading { get => GetValue(ReadingProperty); set => SetValue(ReadingProperty, value); }

        public static readonly DependencyProperty ReadingTypeProperty = Reg<ReadingType>("ReadingType");
        public ReadingType ReadingType { get => (ReadingType)GetValue(ReadingTypeProperty); set => SetValue(ReadingTypeProperty, value); }

        public static readonly DependencyProperty ReadingTypeToAttrsProperty = Reg<Dictionary<Tuple<long, long>, List<AttributeInfo>>>("ReadingTypeToAttrs");
        /// <summary>
        /// Keyed by the same pair of longs as ReadingTypeToPicklists. Both properties hold the
        /// instance the binding supplied, not a copy.
        /// </summary>
        public Dictionary<Tuple<long, long>, List<AttributeInfo>> ReadingTypeToAttrs { get => (Dictionary<Tuple<long, long>, List<AttributeInfo>>)GetValue(ReadingTypeToAttrsProperty); set => SetValue(ReadingTypeToAttrsProperty, value); }

        public static readonly DependencyProperty ReadingTypeToPicklistsProperty = Reg<Dictionary<Tuple<long, long>, List<PickList>>>("ReadingTypeToPicklists");
        public Dictionary<Tuple<long, long>, List<PickList>> ReadingTypeToPicklists { get => (Dictionary<Tuple<long, long>, List<PickList>>)GetValue(ReadingTypeToPicklistsProperty); set => SetValue(ReadingTypeToPicklistsProperty, value); }

        /// <summary>The ReadingInfo holding the object's readings.</summary>
        public static readonly DependencyProperty ObjReadingProperty = Reg<object>("ObjReading");
        public object ObjReading { get => GetValue(ObjReadingProperty); set => SetValue(ObjReadingProperty, value); }

        public static readonly DependencyProperty ReadingDateProperty = Reg<DateTime>("ReadingDate");
        public DateTime ReadingDate { get => (DateTime)GetValue(ReadingDateProperty); set => SetValue(ReadingDateProperty, value); }

        public static readonly DependencyProperty SelectedRouteProperty = Reg<Route>("SelectedRoute");
        public Route SelectedRoute { get => (Route)GetValue(SelectedRouteProperty); set => SetValue(SelectedRouteProperty, value); }

        public static readonly DependencyProperty SelectedStopProperty = Reg<Stop>("SelectedStop");
        public Stop SelectedStop { get => (Stop)GetValue(SelectedStopProperty); set => SetValue(SelectedStopProperty, value); }

        public static readonly DependencyProperty SelectedStopObjectProperty = Reg<StopObject>("SelectedStopObject");
        /// <summary>
        /// SelectedRoute, SelectedStop and SelectedStopObject are independent values that nothing
        /// here keeps consistent, so each must be bound from the same selection source.
        /// </summary>
        public StopObject SelectedStopObject { get => (StopObject)GetValue(SelectedStopObjectProperty); set => SetValue(SelectedStopObjectProperty, value); }
    }
}
