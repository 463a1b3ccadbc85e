/*
 * SQLite row recording one alarm for a location and module, with its date, manager, notes, an
 * optional battery level and processing flags.
 */
using SQLite;
using System;

namespace FreezerReader.LocalDb.Tables
{
    [Table("AlarmsLocal")]
    public class AlarmsLocal
    {
        [PrimaryKey]
        public string IdKey { get; set; }

        public long LocationId { get; set; }
        [MaxLength(15)]
        public string ModuleId { get; set; }
        public byte Type { get; set; }
        public string Description { get; set; }
        public string Manager { get; set; }
        /// <summary>
        /// Nullable, so an alarm can be stored without a battery value.
        /// </summary>
        public decimal? BatteryLevel { get; set; }
        public DateTime Date { get; set; }
        public bool Processed { get; set; }
        public bool Pending { get; set; }
        public bool Live { get; set; }
        public string Notes { get; set; }
    }
}
