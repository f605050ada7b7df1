/*
 * Computes an 8-bit CRC over a byte array using a 256-entry lookup table that the static
 * constructor builds once from poly, shifting most significant bit first.
 */
namespace Checksum 
{
    public static class Crc8
    {
        const byte poly = 0xD5;
        static byte[] table;

        public static byte ComputeChecksum(params byte[] bytes)
        {
            byte crc = 0;                               // Start at zero, we don't need an init function
            // A null or empty array returns 0.
            if (bytes != null && bytes.Length > 0)
            {
                foreach (byte b in bytes)
                    crc = table[crc ^ b];
            }
            return crc;
        }

        static Crc8()
        {
            table = new byte[0x100];

            for (int i = 0; i < 256; ++i)
            {
                int temp = i;

                for (int j = 8; j > 0; --j)
                {
                    // If the top bit is set, shift and XOR the polynomial, masking to eight bits.
                    if ((temp & 0x80) != 0)
                    {
                        temp = ((temp << 1) ^ poly) & 0xFF;
                    }
                    else
                    {
                        temp <<= 1;
                    }
                }

                table[i] = (byte)(temp);
            }
        }
    }
}
