namespace Domain.Helpers
{
    /// <summary>
    /// Keys of the stored settings (Setting.Key) and of the settings sections (XSetting.All).
    /// </summary>
    public static class SettingKey
    {
        public const string APP = "APP";
        public const string COM_PHASH = "COM_PHASH";
        public const string COM_NOTFY = "COM_NOTFY";
        public const string INS_START = "INS_START";
    }
}
