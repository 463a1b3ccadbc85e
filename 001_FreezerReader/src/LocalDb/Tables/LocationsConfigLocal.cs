/*
 * SQLite row holding a location's address and optional coordinates, keyed by LocationId, with each
 * address column declared as 50 characters and ModuleId as 15.
 */
using SQLite;

namespace FreezerReader.LocalDb.Tables
{
    [Table("LocationsConfig")]
    public class LocationsConfigLocal
    {
        [PrimaryKey]
        public long LocationId { get; set; }
        [MaxLength(15)]
        public string ModuleId { get; set; }
        /// <summary>
        /// Latitude and Longitude are nullable, so a location can be saved without coordinates.
        /// </summary>
        public decimal? Latitude { get; set; }
        public decimal? Longitude { get; set; }
        [MaxLength(50)]
        public string StreetName { get; set; }
        [MaxLength(50)]
        public string Building { get; set; }
        [MaxLength(50)]
        public string Floor { get; set; }
        [MaxLength(50)]
        public string Locality { get; set; }
        [MaxLength(50)]
        public string ZipCode { get; set; }
        [MaxLength(50)]
        public string Country { get; set; }
        public int CurSubPage { get; set; }

    }
}
