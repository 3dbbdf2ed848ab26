/*
 * Codes for operation kinds, grouped by hundreds: single digits for file and folder actions, 101
 * and up for tickets, 201 for history, 301 for trash, 401 for account changes.
 */
using System.ComponentModel;

namespace Common.Helpers
{
    public enum Operation
    {
        // ファイル・フォルダ操作
        [Description("アップロード")]
        UPLOADEXT = 1,
        /// <summary>
        /// No member has value 2, so casting 2 to Operation yields an unnamed value.
        /// </summary>
        [Description("フォルダ作成")]
        MKDIR = 3,
        [Description("コピー")]
        COPY = 4,
        [Description("移動")]
        MOVE = 5,
        [Description("削除")]
        DELETE = 6,

        // チケット操作
        [Description("チケット発行/変更")]
        TIC_RELEASE = 101,
        [Description("チケット削除")]
        TIC_REMOVE = 102,

        // 更新履歴
        [Description("更新履歴上限数設定")]
        HIS_LIMIT = 201,
        [Description("更新履歴削除")]
        HIS_DELETE = 202,
        [Description("更新履歴巻き戻し")]
        HIS_RECOVERY = 203,

        // ゴミ箱
        [Description("完全削除")]
        TRS_TRUNCATE = 301,
        [Description("ゴミ箱から戻す")]
        TRS_RESTORE = 302,

        // アカウント情報
        [Description("パスワード変更")]
        CST_CHGPWD = 401,
        [Description("アカウント名変更")]
        CST_CHGACT = 402,
    }
}
