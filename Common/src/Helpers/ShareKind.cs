/*
 * Permission levels for a share: both directions, download only, or upload only; zero is not a
 * member.
 */
using System.ComponentModel;

namespace Common.Helpers
{
    public enum ShareKind
    {
        [Description("アップロード・ダウンロード許可")]
        ALL = 1,

        [Description("ダウンロードのみ許可")]
        ONLY_DOWNLOAD = 2,

        [Description("アップロードのみ許可")]
        ONLY_UPLOAD = 3
    }
}
