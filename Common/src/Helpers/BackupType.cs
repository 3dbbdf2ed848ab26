/*
 * Distinguishes manual from automatic backups, each member carrying a display label in its
 * Description attribute.
 */
using System.ComponentModel;

namespace Common.Helpers
{
    public enum BackupType
    {
        [Description("手動")]
        MANUAL = 1,
        [Description("自動")]
        AUTO = 2,
    }
}
