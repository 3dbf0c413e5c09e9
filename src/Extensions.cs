/*
 * Helpers the demographics classes call: a file lock test and extension methods on arrays,
 * strings, dictionaries and lists.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace BRASATEC.Data.IO {
    public static class FileHelpers {
        /// <summary>
        /// Gets whether the file is held open elsewhere, so that it cannot be opened exclusively
        /// for reading, and for writing too when write is true.
        /// </summary>
        public static bool IsFileOpen(string path, bool write) {
            try {
                using(new FileStream(path, FileMode.Open, write ? FileAccess.ReadWrite : FileAccess.Read, FileShare.None))
                    return false;
            }
            catch(IOException) {
                return true;
            }
        }
    }

    public static class Extensions {
        /// <summary>
        /// Gets the items from start to the end of the array.
        /// </summary>
        public static T[] Subset<T>(this T[] array, int start) {
            return array.Subset(start, array.Length - start);
        }

        /// <summary>
        /// Gets count items beginning at start.
        /// </summary>
        public static T[] Subset<T>(this T[] array, int start, int count) {
            T[] subset = new T[count];
            Array.Copy(array, start, subset, 0, count);
            return subset;
        }

        /// <summary>
        /// Gets whether the text is a number written in the locale, or in the current culture when
        /// the locale is null.
        /// </summary>
        public static bool IsNumber(this string str, CultureInfo locale) {
            double d;
            return double.TryParse(str, NumberStyles.Float, locale ?? CultureInfo.CurrentCulture, out d);
        }

        public static bool IsIntegerGreaterThanZero(this string str) {
            int i;
            return int.TryParse(str, out i) && i > 0;
        }

        /// <summary>
        /// Gets whether every character is a letter or a digit.
        /// </summary>
        public static bool IsAlphaNumeric(this string str) {
            return str.All(char.IsLetterOrDigit);
        }

        /// <summary>
        /// Gets the values in the order of keys. A missing key throws when throwOnMissing is true
        /// and gives the default value otherwise.
        /// </summary>
        public static V[] GetValuesAsOrderedArray<K, V>(this Dictionary<K, V> dictionary, IEnumerable<K> keys, bool throwOnMissing) {
            return keys.Select(k => throwOnMissing || dictionary.ContainsKey(k) ? dictionary[k] : default(V)).ToArray();
        }

        /// <summary>
        /// Gets the index of the first item that matches, or -1.
        /// </summary>
        public static int IndexOf<T>(this List<T> list, Func<T, bool> match) {
            return list.FindIndex(x => match(x));
        }
    }
}
