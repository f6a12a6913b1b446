/*
 * Reads a whole file into a byte array sized from the file's length when it is opened.
 */
#region usings

using System.IO;

#endregion

namespace PRIRORA.UtilsLib
{
    public partial class FileHelper
    {
        #region Methods

        /// <summary>
        ///     Gets the binary contents of the file.
        /// </summary>
        public static byte[] ReadAllBytes(string path)
        {
            byte[] buffer;

            using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read))
            {
                int length = (int) stream.Length;
                buffer = new byte[length];

                int read;
                // Read may return fewer bytes than requested, so reading repeats at the advancing
                // offset until it returns 0, at the end of the file or when the buffer is full.
                int offset = 0;

                while ((read = stream.Read(buffer, offset, length - offset)) > 0) offset += read;
            }

            return buffer;
        }

        #endregion
    }
}
