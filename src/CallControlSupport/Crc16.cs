#nullable enable

using System;

namespace CallControlSupport;

/// <summary>
/// This is a table-driven CRC-16 with polynomial 0x1021, processed most significant bit first. Bits
/// are not reflected and there is no final XOR.
/// </summary>
internal class Crc16
{
    const ushort polynomial = 0x1021;

    // ReSharper disable once InconsistentNaming
    readonly ushort[] table = new ushort[256];

    readonly ushort startValue;

    /// <summary> Initialize a CRC-16 computer.             
    /// start value defaults to 0xFFFF. 
    /// </summary>
    public Crc16(CodeSet start = CodeSet.Maximum)
    {
        startValue = (ushort)start;

        // init table array
        for (var i = 0; i < table.Length; ++i)
        {
            ushort value = 0;
            // Each table entry is the CRC of one byte placed in the high half, computed bit by
            // bit.
            var temp = (ushort)(i << 8); 

            for (byte j = 0; j < 8; ++j)
            {
                if (((value ^ temp) & 0x8000) != 0)
                {
                    value = (ushort)((value << 1) ^ polynomial);
                }
                else
                {
                    value <<= 1;
                }

                temp <<= 1;
            }

            table[i] = value;
        }
    }

    public ushort Compute(byte[] bytes)
    {
        // use start value as internal computing value
        // so it can generate an array of checksums 
        var checksum = startValue;

        // An empty array returns the start value unchanged.
        foreach (var b in bytes)
        {
            // The table index is the high byte of the running value XORed with the input byte. The
            // cast keeps the shifted value to 16 bits.
            checksum = (ushort)(
                (checksum << 8) ^
                table[((checksum >> 8) ^ (0xff & b))]);
        }

        return checksum;
    }

    public byte[] ComputeBytes(byte[] bytes)
    {
        var hash = Compute(bytes);

        // BitConverter uses the machine's byte order.
        return BitConverter.GetBytes(hash);
    }
}
