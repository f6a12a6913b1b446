using System;
using System.IO;

namespace AudioEngine
{
    /// <summary>
    /// Reads ascii hex firmware files and converts them to binary.
    /// </summary>
    public static class StreamConverter
    {
        /// <summary>
        /// Appends the given name to the directory of the running executable.
        /// </summary>
        /// <param name="fileName"></param>
        public static string DeployCommand ( string fileName )
        {
            // The directory name is concatenated without a separator, so fileName must begin with
            // a path separator to land inside the executable's folder.
            return Path.GetDirectoryName ( System.Diagnostics.Process.GetCurrentProcess ().MainModule.FileName ) + fileName;
        }

        /// <summary>
        /// Converts a hex byte into an int.
        /// </summary>
        /// <param name="hexDigit"></param>
        /// <returns></returns>
        private static int HexDigitValue ( byte hexDigit )
        {
            // Both lowercase 'a' to 'f' and uppercase 'A' to 'F' are treated as hex letters.
            if ( hexDigit >= 'a' )
                return 10 + ( hexDigit - 'a');

            if ( hexDigit >= 'A' )
                return 10 + ( hexDigit - 'A');

            return hexDigit - '0';
        }

        /// <summary>
        /// takes a byte 'asci hex' array and returns binary
        /// </summary>
        /// <param name="asciiHex"></param>
        /// <returns></returns>
        private static byte[] HexToBinary ( byte[] asciiHex )
        {
            // The last two bytes of the file are excluded from conversion, so a trailing
            // two-character line ending is not read as data.
            var count = asciiHex.Length - 2;

            // An odd remaining length rounds down; for example a 10-byte file leaves count 8 and
            // yields 4 output bytes.
            var returnValue = new byte[count/2];
            var j = 0;

            // Each pass consumes two characters, high nibble first; "3f" gives (3 << 4) + 15 = 63.
            for ( int i = 0; i <= count - 2; )
            {
                byte h = asciiHex[i++];
                byte l = asciiHex[i++];
                returnValue[j++] = (byte)( ( HexDigitValue ( h ) << 4 ) + HexDigitValue ( l ) );
            }

            return returnValue;
        }

        /// <summary>
        /// Read 020 file and convert to binary.
        /// </summary>
        /// <param name="fileName">File name relative to the executable's directory.</param>
        /// <returns></returns>
        public static byte[] PublishClient ( string fileName )
        {
            // Build the full path
            string configFile = DeployCommand ( fileName );
            // Read the file
            byte[] configFileBuff = Utils.FunctionProviderAspectToken.DeployCommand ( configFile );

            // Convert from ascii hex to binary
            return HexToBinary ( configFileBuff );
        }
    }
}
