/*
 * A stored account row with its name and password; Bootstrapper takes the row whose IsCurrent is 1
 * as the current account.
 */
using SQLite;

namespace Domain.Models
{
    public class Account
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public string Name { get; set; }
        public string Password { get; set; }
        public int IsCurrent { get; set; }
    }
}
