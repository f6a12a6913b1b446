/*
 * Reads a whole file into a byte array sized from the stream's length when it is opened.
 */
using System;
using System.IO;

namespace PRIRORA.UtilsLib
{
    public static class IconAttribute
    {
        public static byte[] ReadAllBytes(String path)
        {
            byte[] buffer;

            using (FileStream stream = new FileStream(path, FileMode.Open, FileAccess.Read))
            {
                int length = (int) stream.Length;
                buffer = new byte[length];

                var sum = 0;
                int count;
                // Read may return fewer bytes than asked, so the loop continues until the buffer
                // is full or Read returns 0 at end of file.
                while ((count = stream.Read(buffer, sum, length - sum)) > 0)
                {
                    sum += count;
                }
            }

            return buffer;
        }
    }
}
