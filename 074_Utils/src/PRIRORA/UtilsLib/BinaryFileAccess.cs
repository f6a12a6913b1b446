/*
 * Reads a whole file into a byte array sized from the stream length at the time the file is
 * opened.
 */
using System.IO;

namespace PRIRORA.UtilsLib
{
    public static class BinaryFileAccess
    {
        public static byte[] ReadFileIntoMemory(string path)
        {
            byte[] bits;

            using (FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read))
            {
                int bytes = (int)fs.Length;

                bits = new byte[bytes];
                int totalBytesRead = 0;
                int bytesRead;
                
                // Read may return fewer bytes than requested, so the offset advances until Read
                // returns 0. This happens once the array is full or the file ends early.
                while ((bytesRead = fs.Read(bits, totalBytesRead, bytes - totalBytesRead)) > 0)
                    totalBytesRead += bytesRead;
            }

            return bits;
        }
    }
}
