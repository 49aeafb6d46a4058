// Stand-in for AutoMapper's old static API (Mapper.CreateMap / Mapper.Map), which no served AutoMapper package
// still has. Maps properties by name (ignoring case) with simple value conversion, plus ForMember/MapFrom
// and AfterMap, as the RestAPI (007) calls them; and the ToNullSafeString extension the Workspace (013) imports
// from AutoMapper.Internal.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;

namespace AutoMapper
{
    public interface IMemberConfigurationExpression<TSource>
    {
        void MapFrom<TMember>(Func<TSource, TMember> sourceMember);
    }

    public interface IMappingExpression<TSource, TDestination>
    {
        IMappingExpression<TSource, TDestination> ForMember(Expression<Func<TDestination, object>> destinationMember,
            Action<IMemberConfigurationExpression<TSource>> memberOptions);
        IMappingExpression<TSource, TDestination> AfterMap(Action<TSource, TDestination> afterFunction);
    }

    public static class Mapper
    {
        static readonly ConcurrentDictionary<(Type, Type), TypeMap> maps = new ConcurrentDictionary<(Type, Type), TypeMap>();

        /// <summary>Registers (or replaces) the map from TSource to TDestination.</summary>
        public static IMappingExpression<TSource, TDestination> CreateMap<TSource, TDestination>()
        {
            var map = new TypeMap<TSource, TDestination>();
            maps[(typeof(TSource), typeof(TDestination))] = map;
            return map;
        }

        public static TDestination Map<TSource, TDestination>(TSource source)
        {
            return (TDestination)MapObject(source, typeof(TSource), typeof(TDestination));
        }

        static object MapObject(object source, Type sourceType, Type destinationType)
        {
            if (!maps.TryGetValue((sourceType, destinationType), out var map))
                throw new InvalidOperationException($"Missing map from {sourceType} to {destinationType}. Create it with Mapper.CreateMap.");
            return source == null ? null : map.Map(source);
        }

        internal static object Convert(object value, Type destType, string member)
        {
            if (value == null)
                return destType.IsValueType && Nullable.GetUnderlyingType(destType) == null ? Activator.CreateInstance(destType) : null;
            if (destType.IsInstanceOfType(value)) return value;
            var target = Nullable.GetUnderlyingType(destType) ?? destType;
            try
            {
                if (target.IsEnum)
                    return value is string s ? Enum.Parse(target, s, true) : Enum.ToObject(target, value);
                if (maps.ContainsKey((value.GetType(), destType)))
                    return MapObject(value, value.GetType(), destType);
                if (target == typeof(string)) return System.Convert.ToString(value, CultureInfo.InvariantCulture);
                if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(target))
                {
                    if (value is string text && text.Length == 0 && target != destType) return null;
                    return System.Convert.ChangeType(value, target, CultureInfo.InvariantCulture);
                }
            }
            catch (Exception ex)
            {
                throw new InvalidOperationException($"Cannot map member {member} from {value.GetType()} to {destType}.", ex);
            }
            throw new InvalidOperationException($"Cannot map member {member} from {value.GetType()} to {destType}.");
        }
    }

    abstract class TypeMap
    {
        public abstract object Map(object source);
    }

    class TypeMap<TSource, TDestination> : TypeMap, IMappingExpression<TSource, TDestination>
    {
        readonly Dictionary<string, Func<TSource, object>> custom = new Dictionary<string, Func<TSource, object>>();
        readonly List<Action<TSource, TDestination>> afterMaps = new List<Action<TSource, TDestination>>();

        class MemberOptions : IMemberConfigurationExpression<TSource>
        {
            public Func<TSource, object> From;
            public void MapFrom<TMember>(Func<TSource, TMember> sourceMember) { From = s => sourceMember(s); }
        }

        public IMappingExpression<TSource, TDestination> ForMember(Expression<Func<TDestination, object>> destinationMember,
            Action<IMemberConfigurationExpression<TSource>> memberOptions)
        {
            var body = destinationMember.Body is UnaryExpression u ? u.Operand : destinationMember.Body;
            var name = ((MemberExpression)body).Member.Name;
            var options = new MemberOptions();
            memberOptions(options);
            if (options.From != null) custom[name] = options.From;
            return this;
        }

        public IMappingExpression<TSource, TDestination> AfterMap(Action<TSource, TDestination> afterFunction)
        {
            afterMaps.Add(afterFunction);
            return this;
        }

        public override object Map(object source)
        {
            var src = (TSource)source;
            var dest = Activator.CreateInstance<TDestination>();
            var sourceProps = source.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.CanRead && p.GetIndexParameters().Length == 0).ToList();
            foreach (var prop in typeof(TDestination).GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                if (!prop.CanWrite || prop.GetSetMethod() == null || prop.GetIndexParameters().Length > 0)
                    continue;
                object value;
                if (custom.TryGetValue(prop.Name, out var from))
                    value = from(src);
                else
                {
                    var sp = sourceProps.FirstOrDefault(p => p.Name == prop.Name)
                             ?? sourceProps.FirstOrDefault(p => string.Equals(p.Name, prop.Name, StringComparison.OrdinalIgnoreCase));
                    if (sp == null) continue;
                    value = sp.GetValue(source);
                }
                prop.SetValue(dest, Mapper.Convert(value, prop.PropertyType, prop.Name));
            }
            foreach (var after in afterMaps) after(src, dest);
            return dest;
        }
    }
}

namespace AutoMapper.Internal
{
    public static class PrimitiveExtensions
    {
        /// <summary>The value's text, or null for a null value (instead of a NullReferenceException).</summary>
        public static string ToNullSafeString(this object value)
        {
            return value == null ? null : value.ToString();
        }
    }
}
