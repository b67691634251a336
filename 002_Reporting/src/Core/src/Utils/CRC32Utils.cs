/*
 * Each instance builds the byte lookup table in its constructor, and ComputeChecksumHex then folds
 * data through it, so one instance can serve many calls.
 */
namespace Lanvevo.AntiMalware.Core.Utils
{
    /// <summary>
    /// CRC-32 (IEEE 802.3, reflected polynomial 0xEDB88320).
    /// </summary>
    public class CRC32Utils
    {
        private readonly uint[] table = new uint[256];

        public CRC32Utils()
        {
            for (uint i = 0; i < 256; i++)
            {
                var entry = i;
                for (int bit = 0; bit < 8; bit++)
                {
                    entry = (entry & 1) != 0 ? (entry >> 1) ^ 0xEDB88320 : entry >> 1;
                }

                table[i] = entry;
            }
        }

        public string ComputeChecksumHex(byte[] data)
        {
            var crc = 0xFFFFFFFF;
            foreach (var b in data)
            {
                crc = (crc >> 8) ^ table[(crc ^ b) & 0xFF];
            }

            // The result is inverted and written as eight uppercase hex digits: empty data gives
            // 00000000, and ASCII 123456789 gives CBF43926.
            return (~crc).ToString("X8");
        }
    }
}
