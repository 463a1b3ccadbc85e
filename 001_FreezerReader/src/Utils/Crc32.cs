/*
 * Computes the standard CRC-32 from a 256-entry table built once. Each entry is its byte after
 * eight shift-and-xor steps. Compute folds in one byte per step, starting from all ones.
 */
namespace FreezerReader.Utils
{
    // CRC-32/IEEE (reflected polynomial 0xEDB88320), as in zip and Ethernet
    public static class Crc32
    {
        private static readonly uint[] table = CreateTable();

        private static uint[] CreateTable()
        {
            var result = new uint[256];
            for (uint i = 0; i < 256; i++)
            {
                uint c = i;
                for (int k = 0; k < 8; k++)
                {
                    c = (c & 1) != 0 ? 0xEDB88320 ^ (c >> 1) : c >> 1;
                }
                result[i] = c;
            }
            return result;
        }

        public static int Compute(byte[] data, int offset, int count)
        {
            uint crc = 0xFFFFFFFF;
            for (int i = offset; i < offset + count; i++)
            {
                crc = table[(crc ^ data[i]) & 0xFF] ^ (crc >> 8);
            }
            // The final inversion gives the standard value, returned as the same bits in an int.
            // The check value 0xCBF43926 for "123456789" comes out negative.
            return unchecked((int)~crc);
        }
    }
}
