/*
 * Reads storage sizes from a dynamic object's lowercase maxsize, usesize, realsize and trashsize
 * members and derives history size, free size and usage rates from them.
 */
namespace Common.Models
{
    public class StorageInfo
    {
        #region Methods

        public static StorageInfo Parse(dynamic storageInfo)
        {
            StorageInfo dataInfo = new StorageInfo();
            // Each long.Parse throws if that member's text is not a whole number.
            dataInfo.MaxSize = long.Parse(storageInfo.maxsize);
            dataInfo.UsedSize = long.Parse(storageInfo.usesize);
            dataInfo.RealSize = long.Parse(storageInfo.realsize);
            dataInfo.TrashSize = long.Parse(storageInfo.trashsize);
            return dataInfo;
        }
        #endregion

        #region Propertise
        public long MaxSize { get; set; }
        public long UsedSize { get; set; }
        public long RealSize { get; set; }
        public long TrashSize { get; set; }
        public long HistorySize => UsedSize - RealSize - TrashSize;
        public long FreeSize => MaxSize - UsedSize;
        /// <summary>
        /// A zero MaxSize gives 0 instead of dividing, so FreeRate becomes 1. For example, MaxSize
        /// 200 and UsedSize 50 give 0.25 and FreeRate 0.75.
        /// </summary>
        public float UsedRate => MaxSize == 0 ? 0f : (float)UsedSize / MaxSize;
        public float FreeRate => 1f - UsedRate;
        #endregion
    }
}
