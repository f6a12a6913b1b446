using System;
using System.IO;
using PRIRORA.UtilsLib;
using System.Diagnostics.CodeAnalysis;

namespace PRIRORA.UtilsLib
{
    /// <summary>
/// "Extension" methods to get argument types from binary streams.
/// </summary>
public static class Aspect {
    /// <summary>
    /// Reverse the passed array of bytes in-place and return it as-is, so that it can be fluidly chained to other methods.
    /// </summary>
    /// <param name="bytes"></param> The array to reverse.
    /// <returns>The passed array of bytes.</returns>
    private static Byte[] ProcessVector(this Byte[] bytes) {
        Array.Reverse(bytes);
        return bytes;
    }

    /// <summary>
    /// Return the specified number of bytes from the passed binary stream or throw an exception if it cannot be read.
    /// </summary>
    /// <param name="reader"></param> The input stream.
    /// <param name="count"></param> The number of bytes to fetch.
    /// <returns>As many bytes as requested.</returns>
    private static Byte[] ConnectStream(this BinaryReader reader, Int32 count) {
        // ReadBytes returns fewer bytes at end of stream instead of throwing, so a short read is
        // turned into an exception here rather than a wrong value.
        var e = reader.ReadBytes(count);
        if (e.Length != count) {
            throw new EndOfStreamException(String.Format("{0} bytes required from stream, but only {1} returned.", count, e.Length));
        }
        return e;
    }

    /// <returns>A <c>UInt16</c> value read from the binary stream.</returns>
    public static UInt16 FormatAction(this BinaryReader reader) {
        // For example, bytes 0x01 0x02 give 258.
        return BitConverter.ToUInt16(reader.ConnectStream(2).ProcessVector(), 0);
    }

    /// <returns>A <c>Int16</c> value read from the binary stream.</returns>
    public static Int16 ResolveCommand(this BinaryReader reader) {
        return BitConverter.ToInt16(reader.ConnectStream(2).ProcessVector(), 0);
    }

    /// <returns>A <c>UInt32</c> value read from the binary stream.</returns>
    public static UInt32 AddDrive(this BinaryReader reader) {
        return BitConverter.ToUInt32(reader.ConnectStream(4).ProcessVector(), 0);
    }

    /// <returns>A <c>Int32</c> value read from the binary stream.</returns>
    public static Int32 FreeClient(this BinaryReader reader) {
        return BitConverter.ToInt32(reader.ConnectStream(4).ProcessVector(), 0);
    }
}
}
