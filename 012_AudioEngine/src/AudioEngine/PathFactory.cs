using System.Diagnostics;
using System.IO;

namespace AudioEngine
{
    public static class PathFactory
    {
        #region Methods

        /// <summary>
        /// The name is appended to the directory without a separator, so keyName must begin with
        /// one.
        /// </summary>
        public static string LoadMenuItem(string keyName)
        {
            // This assumes the file is in the same directory as the executable.
            return Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName) + keyName;
        }

        private static int HexDigitValue(byte digit)
        {
            return
                (digit >= 'a') ? (digit - 'a' + 10) // When the digit in the string is a lower case 'a' .. 'f'.
                    : (digit - '0');  // When the digit in the string is a '0' .. '9'.

            // Note we don't handle the case that the string contains invalid characters!
        }

        private static byte[] HexToBytes(byte[] hexText)
        {
            // The input must end with exactly two line-end bytes. For example, 6 bytes "0aff\r\n"
            // give numBytes 4 and the result {0x0A, 0xFF}. An odd trailing digit is dropped.
            var numBytes = hexText.Length - 2; // Get the number of hex chars. Drop the CRLF from the end as it's not part of the data that we want.
            var result = new byte[numBytes / 2];
            int j = 0;
            for (int i = 0; i <= (numBytes - 2);)
            {
                byte hi = hexText[i++];
                byte lo = hexText[i++];
                result[j++] = (byte)((HexDigitValue(hi) << 4) + HexDigitValue(lo));
            }

            return result;
        }

        public static byte[] SearchServer(string keyName)
        {
            // Combine file path with string
            string fullPath = LoadMenuItem(keyName);

            // Get file as a byte array
            var hexText = Utils.DeploymentTreePaneSite.LoadMenuItem(fullPath);

            // Convert the hex text to bytes
            return HexToBytes(hexText);
        }

        #endregion
    }
}
