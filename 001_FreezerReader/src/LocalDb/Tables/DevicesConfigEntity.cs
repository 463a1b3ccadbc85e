/*
 * SQLite row of device connection and reading settings; ConnectHour is the primary key, so the
 * table keeps one row per distinct hour value.
 */
using SQLite;

namespace FreezerReader.LocalDb.Tables
{
    [Table("DevicesConfigEntity")]
    public class DevicesConfigEntity
    {
        [PrimaryKey]
        public byte ConnectHour { get; set; }
        public byte ConnectMin { get; set; }
        public int ReportsMask { get; set; }
        public int ConnectInterval { get; set; }
        public int ReadingInterval { get; set; }
    }
}
