/*
 * Adds a key lookup that ignores case for string keys and falls back to the dictionary's own
 * lookup for every other key type.
 */
using System.Collections.Generic;
using System.Linq;

namespace Common.Helpers
{
    public static class DictionaryHelper
    {
        public static bool ContainsKeyIgnoreCase<TKey, TValue>(
                 this Dictionary<TKey, TValue> dictionary, TKey key)
        {
            if (key is string keyString)
            {
                // This scans all keys one by one, ignoring the dictionary's comparer, so the cost
                // grows with the dictionary's size.
                return dictionary.Keys.OfType<string>()
                    .Any(k => string.Equals(k, keyString,
                        System.StringComparison.InvariantCultureIgnoreCase));
            }

            return dictionary.ContainsKey(key);
        }
    }
}
