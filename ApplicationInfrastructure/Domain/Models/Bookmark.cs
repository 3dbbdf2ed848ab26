/*
 * SQLite row holding one bookmarked file path for an account.
 */
using SQLite;

namespace Domain.Models
{
    public class Bookmark
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public int AccountId { get; set; }
        public string FilePath { get; set; }
    }
}
