/*
 * Names the top-level storage folders; each member's Description holds that folder's path with a
 * leading slash, readable through reflection.
 */
using System.ComponentModel;

namespace Common.Helpers
{
    public enum DiskFolder
    {
        /// <summary>
        /// BACKUP is zero, so an unset DiskFolder defaults to it.
        /// </summary>
        [Description("/Backup")]
        BACKUP = 0,
        [Description("/Documents")]
        DOCUMENTS = 1,
        [Description("/Movies")]
        MOVIES = 2,
        [Description("/Music")]
        MUSIC = 3,
        [Description("/Photos")]
        PHOTOS = 4,
        [Description("/Sync")]
        SYNC = 5,
    }
}
