/*
 * Tells files from folders; no member is zero, so default(NodeType) matches neither.
 */
using System.ComponentModel;

namespace Common.Helpers
{
    public enum NodeType
    {
        [Description("ファイル")]
        FILE = 1,
        [Description("フォルダ")]
        FOLDER = 2
    }
}
