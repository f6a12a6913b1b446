namespace PRIRORA.UtilsLib
{
    #region Using Directives

    using System.IO;

    #endregion

    /// <summary>
    /// Utility method to read a stream to the end.
    /// </summary>
    public static class FileReader
    {
        /// <summary>
        /// The read to end.
        /// </summary>
        /// <param name="fileName">
        /// The name of the file to read from.
        /// </param>
        /// <returns>
        /// Whole contents of the file.
        /// </returns> 
        /// 
        /// <exception cref="IOException">
        /// Whenever an IO exception is thrown by the framework
        /// </exception>
        public static byte[] ReadToEnd(string fileName)
        {
            byte[] buffer;
            using (var stream = new FileStream(fileName, FileMode.Open, FileAccess.Read))
            {
                // The cast truncates files of 2 GB or more, so only smaller files are read
                // correctly.
                int length = (int)stream.Length;
                buffer = new byte[length];
                int read;
                int sum = 0;
                // Read may return fewer bytes than asked, so the loop continues until it returns
                // 0; if the file shrinks meanwhile, the tail of the buffer stays zero.
                while ((read = stream.Read(buffer, sum, length - sum)) > 0)
                {
                    sum += read;
                }
            }

            return buffer;
        }
    }
}
