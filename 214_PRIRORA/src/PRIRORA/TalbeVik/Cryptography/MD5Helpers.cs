/*
 * Computes MD5 digests of byte arrays or of strings. A string is first encoded as UTF-8 without a
 * byte order mark, then hashed, and the 16-byte digest is returned as a 32-character uppercase
 * hexadecimal string.
 */
namespace PRIRORA.TalbeVik.Cryptography
{
        using System;
        using System.Globalization;
        using System.Security.Cryptography;
        using System.Text;
        

        public static class MD5Helpers
        {
                public static byte[] ComputeHash(byte[] input)
                {
                        // A new MD5 instance is created and disposed on each call, so no hashing
                        // state is shared between calls.
                        using (var md5 = MD5.Create())
                        {
                                return md5.ComputeHash(input);
                        }
                }

                public static string ComputeHash(string input)
                {
                        // By setting UTF-8 Encoding's `encoderShouldEmitUTF8Identifier` constructor parameter to `false` we
                        // cause `GetBytes` to omit the byte order mark; see:
                        // https://msdn.microsoft.com/en-us/library/system.text.encoding.utf8.aspx
                        byte[] inputBytes = new UTF8Encoding(false).GetBytes(input);

                        return ToHexadecimalString(ComputeHash(inputBytes));
                }

                public static string ToHexadecimalString(byte[] input)
                {
                        StringBuilder stringBuilder = new StringBuilder();

                        // Each byte becomes exactly two characters, for example 0x0A gives "0A",
                        // and an empty array yields an empty string.
                        Array.ForEach(input, b => stringBuilder.Append(b.ToString("X2", CultureInfo.InvariantCulture))); // Uppercase hexadecimal.
                        
                        return stringBuilder.ToString();
                }
        }
        
}
