/*
 * SQLite row for a cached file path; UpdatedAt defaults to local time in ticks when the object is
 * created.
 */
using SQLite;

namespace Domain.Models
{
    public class CacheInfo
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public string FilePath { get; set; }
        public long UpdatedAt { get; set; } = System.DateTime.Now.Ticks;
    }
}
