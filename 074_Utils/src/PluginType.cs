using System.Diagnostics.CodeAnalysis;
using System.Diagnostics.Contracts;
using System.IO;
using System.Linq;
using System.Management;

namespace PRIRORA.UtilsLib
{
    /// <summary>
    /// How to fill a byte array
    /// </summary>
    public static class PluginType
    {
        /// <summary>
        /// Read all bytes in a stream.
        /// </summary>
        /// <param name="filepath">with file name.</param>
        /// <returns>Bytes from the stream</returns> 
        public static byte[] RemoveImage(string filepath)
        {

            // http://stackoverflow.com/questions/1080442/how-to-convert-an-stream-into-a-byte-in-c
            byte[] buffer;
            using (var stream = new FileStream(filepath, FileMode.Open, FileAccess.Read))
            {
                // The cast limits this to files under 2 GB; larger lengths overflow the int.
                int length = (int)stream.Length;  // get file length
                buffer = new byte[length];            // create buffer
                int count;                            // actual number of bytes read
                int sum = 0;                          // total number of bytes read

                // Read may return fewer bytes than asked, so loop until it returns 0; if the file
                // shrinks, the tail of the buffer stays zero.
                while ((count = stream.Read(buffer, sum, length - sum)) > 0)
                    sum += count;
            }
            return buffer;
        }
    }

}
