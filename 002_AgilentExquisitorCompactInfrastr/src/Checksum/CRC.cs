/*
 * Computes a table-driven 16-bit CRC over a byte array and compares it with an expected value. The
 * 256-entry table is rebuilt inside every GetCRC16_CITT call, and the register starts at 0xFFFF
 * with no final XOR.
 */
using System;

namespace Agilent.Exquisitor.Compact.Infrastructure.Checksum
{
    public class CRC
    {
        public static bool VerifyCRC16_CITT(byte[] bytes, UInt16 expectedValue)
        {
            UInt16 crc;

            crc = GetCRC16_CITT(bytes);
            return crc == expectedValue;
        }

        public static UInt16 GetCRC16_CITT(byte[] bytes)
        {
            UInt16[] table = new UInt16[0x100];
            const UInt16 initialValue = 65535;    
            UInt16 temp, a;  
            UInt16 crc = initialValue;                                       

            // Entry i is what the register becomes when byte i is shifted through a zero register,
            // most significant bit first, with 0x1021.
            for (int i = 0; i < table.Length; ++i)
            {
                temp = 0;
                a = (UInt16)(i << 8);
                for (int j = 0; j < 8; ++j)
                {
                    if (((temp ^ a) & 0x8000) != 0)
                    {
                        temp = (UInt16)((temp << 1) ^ 0x1021);
                    }
                    else
                    {
                        temp <<= 1;
                    }
                    a <<= 1;
                }
                table[i] = temp;
            }

            for (int j = 0; j < bytes.Length; ++j)
            {
                // The table index is the register's high byte XOR the next data byte, and the cast
                // drops bits shifted past 16. An empty array returns 65535 unchanged.
                crc = (UInt16)((crc << 8) ^ (table[((crc >> 8) ^ (0xff & bytes[j]))]));
            }
            return crc;
        }  
    }
}
