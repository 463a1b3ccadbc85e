/*
 * Maps the SQLite table OrdersConfig, one row per order keyed by OrderId, combining the order's
 * type, status, assignment and dates with the client address, the sensor and its location, the
 * latest reading, notes and a few display fields.
 */
using SQLite;
using System;

namespace FreezerReader.LocalDb.Tables
{
    [Table("OrdersConfig")]
    public class OrdersConfigLocal
    {
        /* Order */
        [SQLite.PrimaryKey]
        public int OrderId { get; set; }

        public short TypeId { get; set; }

        public short StatusId { get; set; }

        public short Priority { get; set; }

        public int AssignedTo { get; set; }

        public string AssignedName { get; set; }

        /// <summary>
        /// Nullable, so a missing date is stored as NULL rather than as a default DateTime.
        /// </summary>
        public DateTime? AssignedDate { get; set; }

        public DateTime? UpdateDate { get; set; }

        public DateTime? DueDate { get; set; }

        /* Client */
        [MaxLength(200)]
        public string StreetName { get; set; }

        /// <summary>
        /// MaxLength only sets the declared column size; SQLite itself does not enforce the length.
        /// </summary>
        [MaxLength(200)]
        public string Building { get; set; }

        [MaxLength(50)]
        public string Floor { get; set; }

        [MaxLength(100)]
        public string Locality { get; set; }

        [MaxLength(20)]
        public string ZipCode { get; set; }

        [MaxLength(50)]
        public string Country { get; set; }

        /* Sensor */
        [MaxLength(15)]
        public string ModuleId { get; set; }

        public int SensorId { get; set; }

        public int ModelId { get; set; }

        public string Model { get; set; }

        public long? LocationId { get; set; }

        public int ZoneId { get; set; }

        public decimal? Latitude { get; set; }

        public decimal? Longitude { get; set; }

        public long? Reading { get; set; }

        [MaxLength(300)]
        public string Notes { get; set; }

        public bool Changed { get; set; }

        public string LocalId { get; set; }

        /// <summary>
        /// Stored as a string, unlike the DateTime columns above, so its format depends on the code
        /// that writes it.
        /// </summary>
        public string ReadingDate { get; set; }

        public string OrderType { get; set; }
        public string OrderTypeImage { get; set; }

        public string AssignedFont { get; set; }
    }
}
