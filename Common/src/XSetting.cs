using System.Collections.Generic;
using I18NPortable;

namespace Common
{
    /// <summary>
    /// The process-wide settings that Bootstrapper.Initialize fills.
    /// </summary>
    public static class XSetting
    {
        public static Application.Config Config { get; set; }

        /// <summary>
        /// The API settings (diskapi, notify) read from api.json.
        /// </summary>
        public static dynamic Api { get; set; }

        public static II18N Strings { get; set; }

        /// <summary>
        /// Stored settings by key: the ones of no account, then the current account's.
        /// </summary>
        public static SettingDictionary Cst { get; set; } = new SettingDictionary();

        /// <summary>
        /// Settings sections by SettingKey, e.g. All[SettingKey.APP].Brand.
        /// </summary>
        public static Dictionary<string, dynamic> All { get; set; } = new Dictionary<string, dynamic>();

        public static string DataPath { get; set; }
        public static string TempPath { get; set; }
        public static string ThumbnailPath { get; set; }
        public static string IconPath { get; set; }

        /// <summary>
        /// Stored settings by key; a key that was never stored reads as null.
        /// </summary>
        public class SettingDictionary : Dictionary<string, string>
        {
            public new string this[string key]
            {
                get => TryGetValue(key, out var value) ? value : null;
                set => base[key] = value;
            }
        }
    }
}
