/*
 * SQLite row per account holding a file name, a type string and an UpdatedAt value.
 */
using SQLite;

namespace Domain.Models
{
    public class SyncStatus
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public int AccountId { get; set; }
        public string FileName { get; set; }
        public string Type { get; set; }
        public long UpdatedAt { get; set; }
    }
}
