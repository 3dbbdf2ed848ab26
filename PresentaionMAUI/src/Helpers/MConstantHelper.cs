/*
 * Holds constants shared by the view models and helpers. They cover identifiers for menu, help,
 * action, upload and detail list items, keys for stored menu and notification state, prefixes and
 * a date pattern for naming captured files, icon resource names, and a double-tap guard interval.
 */
namespace Presentaion.MAUI.Helpers
{
    /// <summary>
    /// 共通設定クラス。
    /// </summary>
    public class MConstantHelper
    {
        // MenuVModel：項目リスト種別。
        public const string MENUV_MNITEM_T = "TRUSH";
        public const string MENUV_MNITEM_S = "SETTING";
        public const string MENUV_MNITEM_H = "HELP";
        // HelpVModel：項目リスト種別。
        public const string HELPV_MNITEM_I = "INFO";
        public const string HELPV_MNITEM_P = "POLICY";
        // MainVModel：操作種別。
        public const string MAINV_ACTTYP_O = "SIGNOUT";
        public const string MAINV_ACTTYP_C = "CHANGE";
        // FileVModel：アップロード項目リスト種別。
        public const string FILEV_ADDTYP_F = "FOLDER";
        public const string FILEV_ADDTYP_C = "CAMERA";
        public const string FILEV_ADDTYP_U = "UPLOAD";
        // FileVModel：詳細項目リスト種別。
        public const string FILEV_MORTYP_D = "DELETE";
        public const string FILEV_MORTYP_S = "SHORTCUT";

        // 環境変数：メニュー表示状態。
        public const string IMKEY_MENURLD = "MENURLD";
        public const string IMKEY_MENURLD_A = "MENURLD-A";
        // 環境変数：通知有無。
        public const string IMKEY_NOTIFY = "NOTIFY";
        public const string IMKEY_NOTIFY_A = "NOTIFY-A";

        // ファイル名称プリフィクス。
        public const string PREFIX_IMG = "IMG_";
        public const string PREFIX_VID = "VID_";
        // ファイル名称用日付形式。
        public const string DATE_PATTERN_FILENAME = "yyyyMMdd_HHmmss";

        // アイコン：アイコンファイル名称。
        public const string ICON_DELETE = "filled_delete";
        public const string ICON_SHARE = "filled_share";
        public const string ICON_LIST = "filled_list";
        public const string ICON_EDIT = "filled_edit";
        public const string ICON_COPY = "filled_content_copy";
        public const string ICON_SORT_NAME = "filled_text_fields";
        public const string ICON_SORT_DATE = "filled_schedule";
        public const string ICON_SORT_SIZE = "filled_sort";
        public const string ICON_SORT_TYPE = "filled_insert_drive_file";
        /// <summary>
        /// IconHelper.GetFileIcon returns this for directories, adding "_dark" under a dark theme.
        /// </summary>
        public const string ICON_FOLDER = "outline_folder";
        public const string ICON_PICKER = "filled_perm_device_information";
        public const string ICON_PHOTO = "outline_photo_camera";
        public const string ICON_VIDEO = "outline_videocam";

        // 処理設定：画面遷移禁止。
        public const int DOUBLE_TAP_PROHIBITED_INTERVAL = 500;
    }
}
