using System;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;

namespace TordeLio.OBTARO.Common.Utils
{
    public static class ObjReflectionHelper
    {
        /// <summary>
        /// Sets the value of the object to the objects properties using the details provided.
        /// </summary>
        /// <param name="target">The target object for which the property should be set</param>
        /// <param name="propertyName">Name of the property to be set from the target object</param>
        /// <param name="propertyValue">Value to be set for the property</param>
        public static void SetValueFromObject(this object target, string propertyName, object propertyValue)
        {
            try
            {
                // The lookup ignores case. An unknown property gives null here, and the resulting
                // exception is swallowed, so the call does nothing.
                var name = target.GetType().GetProperty(propertyName, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
                var propType = name.PropertyType;
                // Convert.ChangeType cannot target Nullable<T>, so the value is converted to the
                // underlying type. Null into a nullable property sets null.
                if (propType.IsGenericType && propType.GetGenericTypeDefinition().Equals(typeof(Nullable<>)))
                {
                    if (propertyValue == null)
                    {
                        name.SetValue(target, null, null);
                        return;
                    }

                    var nullableConverter = new NullableConverter(name.PropertyType);
                    propType = nullableConverter.UnderlyingType;
                }

                // A failed conversion is swallowed and leaves the property unchanged. Example:
                // "12" into an int? property sets 12.
                name.SetValue(target, Convert.ChangeType(propertyValue, propType), null);
            }
            catch (Exception)
            {
                // Throwing an exception when a field is not available is not a good idea.
            }
        }

        /// <summary>
        /// Retrieves the value for the property from the given object.
        /// </summary>
        /// <param name="target">Target object instance for the property</param>
        /// <param name="propertyName">Name of the property for which the value should be retrieved</param>
        /// <returns>The value of the property for the object if one exists, null, otherwise</returns>
        public static object GetValueForProperty(this object target, string propertyName)
        {
            try
            {
                // A null target, unknown property or throwing getter all return null, which looks
                // the same as a null value.
                return target.GetType()
                    .GetProperty(propertyName, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase)
                    .GetValue(target);
            }
            catch (Exception)
            {
            }

            return null;
        }

        /// <summary>
        /// IdentifiesIF the 2 given reference objects are equal.
        /// </summary>
        public static Boolean IsValuesEqual(this object target, object value)
        {
            try
            {
                if ((target == null || target == "") && (value == null || value == ""))
                {
                    return true;
                }
                if ((target != null && target != "") && (value == null) || ((target == null || target == "") && (value != null || value != "")))
                {
                    return false;
                }
                // Compares ToString() text, lower-cased with the current culture, so 5 and "5"
                // count as equal.
                if (target.ToString().ToLower().Equals(value.ToString().ToLower()))
                {
                    return true;
                }

            }
            catch (Exception ex)
            {

                Logger.Log(ex.ToString(), System.Diagnostics.EventLogEntryType.Information);
            }
            return false;
        }

        /// <summary>
        /// Extension method used to deep copy the objects
        /// </summary>
        public static T DeepCopy<T>(this T other)
        {
            // Round-trips through DataContractSerializer. Only members in T's data contract are
            // copied, and errors are not caught.
            using (MemoryStream ms = new MemoryStream())
            {
                DataContractSerializer serializer = new DataContractSerializer(typeof(T));
                serializer.WriteObject(ms, other);
                // Rewind so reading starts at the serialized data.
                ms.Position = 0;
                return (T)serializer.ReadObject(ms);
            }
        }
    }
}
