using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace TordeLio.OBTARO.Common.Utils
{
    public static class HelperFunctions
    {
        /// <summary>
        /// UTF-8 text to Base64 (how saved passwords are kept).
        /// </summary>
        public static string Base64Encode(string plainText)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(plainText));
        }

        public static string Base64Decode(string base64EncodedData)
        {
            return Encoding.UTF8.GetString(Convert.FromBase64String(base64EncodedData));
        }

        /// <summary>
        /// Position of the first item matching the predicate, or -1.
        /// </summary>
        public static int IndexOf<T>(this IEnumerable<T> source, Func<T, bool> predicate)
        {
            int index = 0;
            foreach (var item in source)
            {
                if (predicate(item))
                {
                    return index;
                }
                index++;
            }
            return -1;
        }

        /// <summary>
        /// Removes every item matching the predicate from the collection.
        /// </summary>
        public static void RemoveAll<T>(this ICollection<T> source, Func<T, bool> predicate)
        {
            foreach (var item in source.Where(predicate).ToList())
            {
                source.Remove(item);
            }
        }
    }
}
