namespace PQA_PC
{
    /// <summary>
    /// CRC-32 as the STM32 CRC unit computes it: polynomial 0x04C11DB7, initial value 0xFFFFFFFF,
    /// fed 32-bit little-endian words MSB first, no reflection, no final XOR. The meter's files carry it.
    /// </summary>
    public static class Stm32Crc
    {
        public static uint Compute(byte[] data)
        {
            uint crc = 0xFFFFFFFF;
            for (int i = 0; i + 3 < data.Length; i += 4)
            {
                crc ^= (uint)(data[i] | data[i + 1] << 8 | data[i + 2] << 16 | data[i + 3] << 24);
                for (int b = 0; b < 32; b++)
                    crc = (crc & 0x80000000) != 0 ? (crc << 1) ^ 0x04C11DB7 : crc << 1;
            }
            return crc;
        }
    }
}
