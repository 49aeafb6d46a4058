/*
 * Builds, once per pair of type arguments, the list of public instance properties that T1 and T2
 * share by exact name, pairing T1's property with T2's.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TordeLio.OBTARO.DataEntities;
using System.Reflection;

namespace TordeLio.OBTARO.DAL
{
    public static class ClassPropertyUtils<T1, T2>
    {
        static ClassPropertyUtils()
        {
            BindingFlags flags = BindingFlags.Public | BindingFlags.Instance;
            PropertyMap = typeof(T1).GetProperties(flags)
                                        .Join(typeof(T2).GetProperties(flags), f => f.Name, t => t.Name, (f, t) => Tuple.Create(f, t)).ToArray();
        }

        public static IEnumerable<Tuple<PropertyInfo, PropertyInfo>> PropertyMap { get; set; }
    }
}
