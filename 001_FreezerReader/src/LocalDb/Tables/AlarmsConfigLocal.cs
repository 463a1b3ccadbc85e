/*
 * SQLite row for an alarm configuration tied to a location and module, carrying its timing values,
 * status flags and who last changed it.
 */
using SQLite;
using System;

namespace FreezerReader.LocalDb.Tables
{

    [Table("AlarmsConfig")]
    public class AlarmsConfigLocal
    {
        /// <summary>
        /// IdKey alone is the primary key, so rows sharing LocationId, ModuleId and Type can
        /// coexist as long as their keys differ.
        /// </summary>
        [PrimaryKey]
        public string IdKey { get; set; }

        public long LocationId { get; set; }
        /// <summary>
        /// MaxLength declares the ModuleId column as 15 characters in the schema sqlite-net
        /// creates.
        /// </summary>
        [MaxLength(15)]
        public string ModuleId { get; set; }
        public byte Type { get; set; }
        public string Description { get; set; }
        public int Period { get; set; }
        public short Counter { get; set; }
        public short Threshold { get; set; }
        public bool Active { get; set; }
        public bool Repeated { get; set; }
        public bool Report { get; set; }
        public bool Live { get; set; }
        public bool Processed { get; set; }
        public bool Pending { get; set; }
        public DateTime LastChangedDate { get; set; }
        public int UserIdChanged { get; set; }
        public string UserNameChanged { get; set; }
        public bool Changed { get; set; }
    }
}
