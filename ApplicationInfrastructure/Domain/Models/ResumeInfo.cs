/*
 * SQLite row per account holding a file path, its size, a target, a file key, a position and an
 * UpdatedAt value.
 */
using SQLite;

namespace Domain.Models
{
    public class ResumeInfo
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public int AccountId { get; set; }
        public string FilePath { get; set; }
        public long Size { get; set; }
        public string Target { get; set; }
        public string FileKey { get; set; }
        public long Position { get; set; }
        public long UpdatedAt { get; set; }
    }
}
