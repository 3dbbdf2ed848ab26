/*
 * SQLite row tying an account to a local path, with a schedule given as week, hour and minute
 * values.
 */
using SQLite;

namespace Domain.Models
{
    public class Backup
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public int AccountId { get; set; }
        public string LocalPath { get; set; }
        public int ScheduleWeek { get; set; }
        public int ScheduleHour { get; set; }
        public int ScheduleMinute { get; set; }
    }
}
