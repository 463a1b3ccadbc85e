/*
 * SQLite row holding one alarm configuration, keyed by its Type byte, so the table keeps at most
 * one row per alarm type.
 */
using SQLite;

namespace FreezerReader.LocalDb.Tables
{
    [Table("AlarmsConfigEntity")]
    public class AlarmsConfigEntity
    {
        [PrimaryKey]
        public byte Type { get; set; }
        public int AlarmsMask { get; set; }
        public string Description { get; set; }
        public bool Repeat { get; set; }
        public int Period { get; set; }
        public short Counter { get; set; }
        public short Threshold { get; set; }
    }
}
