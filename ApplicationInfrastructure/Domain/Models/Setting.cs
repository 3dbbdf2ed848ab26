/*
 * SQLite row of one key/value setting; Bootstrapper loads the rows of AccountId 0 and of the
 * current account into XSetting.Cst.
 */
using SQLite;

namespace Domain.Models
{
    public class Setting
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public int AccountId { get; set; }
        public string Key { get; set; }
        public string Value { get; set; }
    }
}
