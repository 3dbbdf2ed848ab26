// Stand-in for the I18NPortable package (not served here): the II18N string indexer the code
// reads, over one locale's key/value table.
using System.Collections.Generic;

namespace I18NPortable
{
    public interface II18N
    {
        string this[string key] { get; }
    }

    public class I18N : II18N
    {
        private readonly IDictionary<string, string> _strings;

        public I18N(IDictionary<string, string> strings)
        {
            _strings = strings;
        }

        /// <summary>
        /// A key with no text gives the key itself, so a missing string shows where it is used.
        /// </summary>
        public string this[string key] => key != null && _strings.TryGetValue(key, out var value) ? value : key;
    }
}
