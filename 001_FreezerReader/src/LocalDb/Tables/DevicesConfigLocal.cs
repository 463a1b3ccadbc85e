/*
 * SQLite row holding a location's device settings: module and model, daily connect hour and
 * minute, connect and reading intervals, a reports mask, and change-tracking fields.
 */
using SQLite;
using System;

namespace FreezerReader.LocalDb.Tables
{
    [Table("DevicesConfig")]
    public class DevicesConfigLocal
    {
        /// <summary>
        /// LocationId is the key, so each location has at most one device configuration row.
        /// </summary>
        [PrimaryKey]
        public long LocationId { get; set; }
        [MaxLength(15)]
        public string ModuleId { get; set; }
        [MaxLength(15)]
        public string Model { get; set; }
        public byte ConnectHour { get; set; }
        public byte ConnectMin { get; set; }
        public int ConnectInterval { get; set; }
        public int ReadingInterval { get; set; }
        public int ReportsMask { get; set; }
        public DateTime LastChangedDate { get; set; }
        public int UserIdChanged { get; set; }
        public string UserNameChanged { get; set; }
        public bool Active { get; set; }
        public bool Changed { get; set; }
        public bool Pending { get; set; }
    }
}
