/*
 * Photos table rows keyed by unique file path, each linked to an order, with a saved flag.
 */
using SQLite;

namespace FreezerReader.LocalDb.Tables
{
    [Table("Photos")]
    public class PhotoRaw
    {
        [PrimaryKey]
        public string Path { get; set; }

        public int OrderId { get; set; }

        public bool Saved { get; set; }
    }
}
