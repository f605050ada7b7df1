/*
 * Computes the standard reflected CRC-32 as a HashAlgorithm. The static constructor builds a
 * 256-entry lookup table once, Initialize sets the register to all ones, HashCore folds in each
 * byte through the table, and HashFinal inverts the register and returns it most significant byte
 * first. For example, the ASCII bytes of "123456789" give CB F4 39 26.
 */
using System.Security.Cryptography;

namespace Checksum
{
    /// <summary>
    /// CRC-32 (reflected polynomial 0xEDB88320) as a hash algorithm. The hash is the CRC in
    /// big-endian byte order.
    /// </summary>
    public class Crc32 : HashAlgorithm
    {
        const uint poly = 0xEDB88320;
        static uint[] table;
        private uint crc;

        /// <summary>
        /// Entry i is byte i run through eight shift-and-XOR steps, so HashCore handles a whole
        /// byte with one lookup.
        /// </summary>
        static Crc32()
        {
            table = new uint[256];

            for (uint i = 0; i < 256; ++i)
            {
                uint temp = i;

                for (int j = 8; j > 0; --j)
                {
                    if ((temp & 1) != 0)
                    {
                        temp = (temp >> 1) ^ poly;
                    }
                    else
                    {
                        temp >>= 1;
                    }
                }

                table[i] = temp;
            }
        }

        public Crc32()
        {
            HashSizeValue = 32;
            Initialize();
        }

        public override void Initialize()
        {
            crc = 0xFFFFFFFF;
        }

        protected override void HashCore(byte[] array, int ibStart, int cbSize)
        {
            for (int i = ibStart; i < ibStart + cbSize; i++)
            {
                // The register's low byte XOR the input byte picks the entry. The register then
                // shifts right by eight, so bits enter least significant first.
                crc = (crc >> 8) ^ table[(crc ^ array[i]) & 0xFF];
            }
        }

        protected override byte[] HashFinal()
        {
            uint value = ~crc;
            return new byte[] { (byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value };
        }
    }
}
