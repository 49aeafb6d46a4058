using System;

namespace TordeLio.OBTARO.Common.Utils
{
    public static class EnumUtils
    {
        /// <summary>
        /// Parses a given string value to a enumerated type
        /// </summary>
        public static TEnum ParseEnum<TEnum>(this string value, bool ignoreCase = true) where TEnum : struct, IComparable, IFormattable, IConvertible
        {
            //There is no such constraint in C#7.3 to use only Enums in the generics constaint, so explicitly throwing the exception from itself
            if (!typeof(TEnum).IsEnum)
            {
                // The constraint cannot require an enum, so other value types are rejected here at
                // run time.
                throw new ArgumentException("TEnum must be an enumerated type");
            }
            if (String.IsNullOrEmpty(value))
            {
                // Empty and unparsable input both return default(TEnum), the value 0, which cannot
                // be told apart from a real member with that value.
                return default(TEnum);
            }
            TEnum obj;
            if (Enum.TryParse(value, ignoreCase, out obj))
            {
                return obj;
            }
            return default(TEnum);
        }
    }
}
