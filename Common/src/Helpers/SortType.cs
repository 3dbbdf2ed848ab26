/*
 * Holds three enums, for edit state and for the sort keys of file lists and trash lists, each
 * member with a display label.
 */
using System.ComponentModel;

namespace Common.Helpers
{
    public enum EditStatus
    {
        [Description("変更済み")]
        YES = 1,
        /// <summary>
        /// NO is zero, so an unset EditStatus reads as NO.
        /// </summary>
        [Description("変更なし")]
        NO = 0,
    }

    public enum SortType
    {
        [Description("名前")]
        NAME = 0,
        [Description("更新日時")]
        DATE = 1,
        [Description("サイズ")]
        SIZE = 2,
        [Description("ファイル種別")]
        TYPE = 3
    }

    public enum TrashSortType
    {
        [Description("名前")]
        NAME = 0,
        [Description("削除日")]
        DATE = 1
    }
}
