namespace PRIRORA.TalbeVik.Cryptography
{
        using System;
        using System.IO;
        using System.Security.Cryptography;
        

        /// <summary>Static methods for encrypting and decrypting text with the RENSAVIA algorithm.</summary>
        public static class RensaviaCryptography
        {
                /// <summary>Encrypts the specified text using Rensavia algorithm.</summary>
                /// <param name="input">The text to encrypt.</param>
                /// <param name="password">The plain text password used to secure the cipher text.</param>
                /// <returns>Encrypted text.</returns>
                public static string Encrypt(string input, string password)
                {
                        using (var rensavia = Aes.Create())
                        {
                                // We make no provision for synchronising KeySize between Encrypt and Decrypt, so on a change of KeySize in the Rensavia object an
                                // exception will occur in either Encrypt or Decrypt depending on direction of change.
                                
                                // KeySize is in bits.
                                rensavia.Key = DeriveKeyFromPassword(password, rensavia.KeySize / 8);

                                using (var memoryStream = new MemoryStream())
                                {
                                        WriteIVToStream(rensavia.IV, memoryStream);

                                        using (var cryptoStream = new CryptoStream(memoryStream, rensavia.CreateEncryptor(rensavia.Key, rensavia.IV), CryptoStreamMode.Write))
                                        using (var streamWriter = new StreamWriter(cryptoStream))
                                                streamWriter.Write(input);

                                        return Convert.ToBase64String(memoryStream.ToArray());
                                }
                        }
                }

                /// <summary>Decrypts the specified cipher text using Rensavia algorithm.</summary>
                /// <param name="input">The cipher text to decrypt.</param>
                /// <param name="password">The plain text password used to secure the cipher text.</param>
                /// <returns>Plain text.</returns>
                public static string Decrypt(string input, string password)
                {
                        var cipherBytes = Convert.FromBase64String(input);

                        using (var rensavia = Aes.Create())
                        {
                                rensavia.Key = DeriveKeyFromPassword(password, rensavia.KeySize / 8);

                                using (var memoryStream = new MemoryStream(cipherBytes))
                                {
                                        rensavia.IV = GetIVFromStream(memoryStream);

                                        using (var cryptoStream = new CryptoStream(memoryStream, rensavia.CreateDecryptor(rensavia.Key, rensavia.IV), CryptoStreamMode.Read))
                                        using (var streamReader = new StreamReader(cryptoStream))
                                                return streamReader.ReadToEnd();
                                }
                        }
                }
                private static readonly byte[] salt =
                {
                        0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00,
                        0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00,
                        0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00,
                        0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00
                };

                /// <summary>Derive a key from a password using the Rfc2898DeriveBytes class.</summary>
                /// <param name="password">The plain text password.</param>
                /// <param name="keyLength">The key length for the derived key.</param>
                /// <returns>A derived key.</returns>
                private static byte[] DeriveKeyFromPassword(string password, int keyLength)
                {
                        using (var db = new Rfc2898DeriveBytes(password ?? "not provided", salt))
                                return db.GetBytes(keyLength);
                }

                /// <summary>Writes an IV to a stream with a 4 byte prefix specifying the byte length.</summary>
                /// <param name="iv">The IV to write.</param>
                /// <param name="stream">The stream to write the IV to.</param>
                private static void WriteIVToStream(byte[] iv, MemoryStream stream)
                {
                        stream.Write(BitConverter.GetBytes(iv.Length), 0, 4);
                        stream.Write(iv, 0, iv.Length);
                }

                /// <summary>Read an IV from a stream.</summary>
                /// <param name="stream">The stream to read from.</param>
                /// <returns>A byte array containing an IV retrieved from stream.</returns>
                /// <remarks>It is expected that the IV contains a leading 4 byte indicating its byte length.</remarks>
                private static byte[] GetIVFromStream(MemoryStream stream)
                {
                        var length = new byte[4];
                        if (stream.Read(length, 0, length.Length) != length.Length)
                                throw new CryptographicException("Could not recover IV length from stream");

                        // We create a byte array sized to the length read.
                        var iv = new byte[BitConverter.ToInt32(length, 0)];
                        if (stream.Read(iv, 0, iv.Length) != iv.Length)
                                throw new CryptographicException("Could not recover IV from stream");

                        return iv;
                }
        }
        
}
