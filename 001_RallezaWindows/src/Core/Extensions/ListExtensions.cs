/*
 * Gathers collection helpers for splitting lists and dictionaries into fixed-size chunks and for
 * ordering file-keyed dictionaries by a timestamp parsed from the key. It also covers filtering
 * out nulls, removing items that match a predicate, and adding or removing many items on a hash
 * set at once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

namespace Ralleza.Windows.Core.Extensions
{
    public static class ListExtensions
    {
        /// <summary>
        /// Items are numbered in order and grouped by index divided by chunkSize, so 7 items with
        /// chunkSize 3 give chunks of 3, 3 and 1, while a chunkSize of zero throws
        /// DivideByZeroException on non-empty input.
        /// </summary>
        public static List<List<T>> ChunkBy<T>(this List<T> source, int chunkSize)
        {
            return source
                .Select((x, i) => new { Index = i, Value = x })
                .GroupBy(x => x.Index / chunkSize)
                .Select(x => x.Select(v => v.Value).ToList())
                .ToList();
        }

        /// <summary>
        /// Chunks follow the dictionary's enumeration order, and each chunk is rebuilt as a
        /// dictionary of its own.
        /// </summary>
        public static List<Dictionary<TKey, TValue>> ChunkBy<TKey, TValue>(this Dictionary<TKey, TValue> source, int chunkSize)
        {
            return source
                .Select((x, i) => new { Index = i, Value = x })
                .GroupBy(x => x.Index / chunkSize)
                .Select(x => x.Select(v => v.Value).ToDictionary(i => i.Key, i => i.Value))
                .ToList();
        }

        /// <summary>
        /// Keys that fail to parse sort as DateTime.MinValue and so come first, and the result is a
        /// new dictionary built in the sorted order.
        /// </summary>
        public static Dictionary<string, TData> OrderDataByDateCreation<TData>(this Dictionary<string, TData> source)
        {
            return source.OrderBy(x => DateFromFileName(x.Key)).ToDictionary(x => x.Key, x => x.Value);
        }

        /// <summary>
        /// Yields lazily, and the constraints limit T to reference types that have a parameterless
        /// constructor.
        /// </summary>
        public static IEnumerable<T> RemoveNull<T>(this IEnumerable<T> src) where T : class, new()
        {
            return src.Where(x => x != null);
        }

        /// <summary>
        /// Matches are copied to an array first, so the collection is not changed while it is being
        /// enumerated.
        /// </summary>
        public static void RemoveAll<T>(this ICollection<T> src, Func<T, bool> predicate)
        {
            if (!src.Any())
            {
                return;
            }
            foreach (var item in src.Where(predicate).ToArray())
            {
                src.Remove(item);
            }
        }

        /// <summary>
        /// Reads the text between the first and second underscore of the name, with the extension
        /// removed, as a Windows file time. For "shot_133000000000000000.png" it parses
        /// 133000000000000000 and converts that to a UTC DateTime. Any failure, such as no
        /// underscore or non-numeric text, gives DateTime.MinValue.
        /// </summary>
        private static DateTime DateFromFileName(string name)
        {
            try
            {
                return DateTime.FromFileTimeUtc(long.Parse(Path.GetFileNameWithoutExtension(name).Split('_')[1]));
            }
            catch
            {
                return DateTime.MinValue;
            }
        }

        /// <summary>
        /// Items that are not in the set are ignored, and AddRange likewise skips items that are
        /// already present.
        /// </summary>
        public static void RemoveRange<T>(this HashSet<T> set, IEnumerable<T> ts)
        {
            foreach (var t in ts)
            {
                set.Remove(t);
            }
        }

        public static void AddRange<T>(this HashSet<T> set, IEnumerable<T> ts)
        {
            foreach (var t in ts)
            {
                set.Add(t);
            }
        }
    }
}
