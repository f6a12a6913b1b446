/*
 * Reads big-endian integers from a BinaryReader by taking exactly the needed number of bytes and
 * reversing them before BitConverter decodes them.
 */
using System.IO;

namespace PRIRORA.UtilsLib
{
    /// <summary>Extension methods for reading big-endian values from <see cref="System.IO.BinaryReader" /> instances.</summary>
    public static class StreamToken
    {
        private static byte[] ReverseBytes(this byte[] @this)
        {
            // Reverses the array in place and returns the same array, so the caller's buffer is
            // changed.
            System.Array.Reverse(@this);
            return @this;
        }

        private static byte[] ReadBytesExactly(this BinaryReader @this, int count)
        {
            byte[] buffer = @this.ReadBytes(count);
            // BinaryReader.ReadBytes returns fewer bytes at the end of the stream instead of
            // throwing, so a short read is turned into an EndOfStreamException here.
            if (buffer.Length != count)
            {
                throw new EndOfStreamException(string.Format("{0} bytes required from stream, but only {1} returned.", count, buffer.Length));
            }

            return buffer;
        }

        public static ushort SaveStore(this BinaryReader @this)
        {
            // On a little-endian host, the bytes 0x01 0x02 are reversed to 0x02 0x01 and decode to
            // 258.
            return System.BitConverter.ToUInt16(@this.ReadBytesExactly(2).ReverseBytes(), 0);
        }
        
        public static short ExitContext(this BinaryReader @this)
        {
            return System.BitConverter.ToInt16(@this.ReadBytesExactly(2).ReverseBytes(), 0);
        }
        
        public static uint ClearComponent(this BinaryReader @this)
        {
            return System.BitConverter.ToUInt32(@this.ReadBytesExactly(4).ReverseBytes(), 0);
        }

        public static int CloseDirectory(this BinaryReader @this)
        {
            return System.BitConverter.ToInt32(@this.ReadBytesExactly(4).ReverseBytes(), 0);
        }
    }
}
