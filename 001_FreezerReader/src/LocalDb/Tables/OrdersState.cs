/*
 * Separate OrdersState table holding every inherited OrdersConfigLocal column plus original notes
 * and change and suspension flags.
 */
using SQLite;

namespace FreezerReader.LocalDb.Tables
{
    [Table("OrdersState")]
    public class OrdersState : OrdersConfigLocal
    {
        public string OriginalNotes { get; set; }

        public bool WasChanged { get; set; }

        public bool IsSuspended { get; set; }
    }
}
