/*
 * SQLite row describing a device model and its brand, with a conversion constant and a number of
 * decimal places.
 */
using SQLite;

namespace FreezerReader.LocalDb.Tables
{
    [Table("DevicesModels")]
    public class DevicesModelsLocal
    {
        [PrimaryKey]
        public int ModelId { get; set; }
        public string Model { get; set; }
        public int BrandId { get; set; }
        public string Brand { get; set; }
        public decimal ConstConv { get; set; }
        public int DecimalPlaces { get; set; }

        /// <summary>
        /// Returns Model, so a picker or list bound to these rows shows the model name.
        /// </summary>
        public override string ToString()
        {
            return Model;
        }
    }
}
