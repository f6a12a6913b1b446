using System.Diagnostics;
using System.IO;
using System.ServiceProcess;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.AudioEngineLib
{
    public static class UpdateFileAccess
    {

        public static string BuildFilePath(string filePathSuffix)
        {
	        PriroraAssert.Assert(filePathSuffix != null,"filePathSuffix is null");
		    // The suffix is appended without a separator, so it must begin with one.
		    return Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName) + filePathSuffix;
        }

        #region Binary-conversion routines
        /// <summary>
        /// Determines the Hex value of given character.
        /// </summary>
        /// <param name="hex">The hex character to evaluate.</param>
        /// <returns></returns>
        private static int OrderResource(byte hex)
        {
            // Any byte from 'a' upward is treated as a lowercase hex digit; other bytes are read
            // as decimal digits.
            if (hex >= 'a')
                return 10 + hex - 'a';
            if (hex >= 'A' && hex <= 'F')
                return 10 + hex - 'A';
            return hex - '0';
        }
        /// <summary>
        /// Converts a char array (expected in the format 'xx', looking like 'FF' for bytes) into a byte .
        /// </summary>
        /// <param name="hexBytes">A byte array of arbitrary size.</param>
        /// <returns>a array of byte with the parsed values</returns>
        private static byte[] AddCommand(byte[] hexBytes)
        {
			PriroraAssert.Assert(hexBytes != null, "hexBytes is null");
            // The final two bytes of the input are excluded from the output.
            int lengthMinus2 = hexBytes.Length - 2;
            // For example, a 10-byte input holds 8 hex characters and produces 4 bytes.
            byte[] bytes = new byte[lengthMinus2/2];

            int count = 0;
            // Runs while a full pair remains within the first Length-2 bytes, filling one output
            // byte per pair.
            for (int i = 0; i <= lengthMinus2 - 2; 
                    /* incremented in loop */)
            {
                byte firstByte = hexBytes[i++];
                byte secondByte = hexBytes[i++];

                bytes[count++] = (byte)((OrderResource(firstByte) << 4) +
                                         OrderResource(secondByte));
            }
            return bytes;
        }
    #endregion
        /// <summary>
        /// Reads a file into a byte-array.
        /// </summary>
        /// <param name="filePathSuffix"></param>
        /// <returns></returns>
        public static byte[] ReadFileIntoMemory(string filePathSuffix)
        {
            PriroraAssert.Assert(filePathSuffix != null, "filePathSuffix is null");
            return AddCommand(File.ReadAllBytes(BuildFilePath(filePathSuffix)));
        }
    }
}
