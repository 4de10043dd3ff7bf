/*
 * Adds a dictionary lookup that falls back to the type's default value instead of throwing.
 */
using System.Collections.Generic;

namespace Ralleza.Windows.Core.Extensions
{
    static class DictionaryExtensions
    {
        public static TValue TryGetValueOrDefault<TKey, TValue>(
            this IReadOnlyDictionary<TKey, TValue> dict, TKey key)
        {
            // A null dictionary also yields the default, so callers can skip their own null check.
            if (dict == null)
                return default(TValue);

            // A missing key returns default(TValue), such as 0 for int or null for reference
            // types, and this can't be told apart from a stored default.
            if (dict.TryGetValue(key, out var data))
                return data;
            return default(TValue);
        }
    }
}
