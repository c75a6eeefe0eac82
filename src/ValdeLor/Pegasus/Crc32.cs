/*
 * Computes the standard reflected CRC-32 checksum (polynomial 0xEDB88320) with a 256-entry lookup
 * table built once per instance. Get folds a sequence through that table one byte at a time.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ValdeLor.Pegasus;

public class Crc32
{
    const uint s_generator = 0xEDB88320;
    readonly uint[] m_checksumTable;

    public Crc32()
    {
        // Entry i is the register after shifting byte value i through eight bit steps, xoring in
        // the generator whenever the bit shifted out is 1, so entry 0 stays 0.
        m_checksumTable =
            Enumerable.Range(0, 256).Select(i =>
            {
                uint checksumRegister = (uint)i;
                for (int bit = 0; bit < 8; bit++)
                {
                    checksumRegister = (checksumRegister & 1) != 0
                        ? s_generator ^ (checksumRegister >> 1)
                        : checksumRegister >> 1;
                }
                return checksumRegister;
            }).ToArray();
    }

    public uint Get<T>(IEnumerable<T> byteStream)
    {
        // The register starts at 0xFFFFFFFF and the result is inverted, so an empty sequence gives
        // 0. Each element goes through Convert.ToByte, so values outside 0 to 255 and non-numeric
        // types fail and are rewrapped.
        try
        {
            // Initialize.
            return ~byteStream.Aggregate(0xFFFFFFFF, (checksumRegister, currentByte) =>
                   (m_checksumTable[
                       (checksumRegister & 0xFF) ^
                       Convert.ToByte(currentByte)] ^ (checksumRegister >> 8)))
            ;
        }
        catch (FormatException exception)
        {
            // Could not cast to a byte.
            throw new Exception("Could not read the stream out as bytes.", exception);
        }
        catch (InvalidCastException exception)
        {
            // Could not cast to a byte.
            throw new Exception("Could not read the stream out as bytes.", exception);
        }
        catch (OverflowException exception)
        {
            // Could not cast to a byte.
            throw new Exception("Could not read the stream out as bytes.", exception);
        }
    }

}
