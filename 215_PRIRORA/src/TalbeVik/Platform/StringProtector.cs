using System;
using System.Security.Cryptography;
using System.Text;
using Options;
using PRIRORA.TalbeVik.Cryptography;
using PRIRORA.UtilsLib;

namespace PRIRORA.TalbeVik.Platform
{
    /// <summary>
    /// protects strings with the Windows data protection API,
    /// using an entropy derived from a per product family salt
    /// </summary>
    static class StringProtector
    {
        private static readonly byte[] salt; // salt for the entropy derivation, chosen by product family

        static StringProtector()
        {
            // The first family flag that is true decides the salt, so the order of checks matters
            // if more than one flag is set.
            if (Options.Options.IsBroadcastFamily)
            {
                salt = Encoding.UTF8.GetBytes("BROADCAST_FAMILY_SALT_PLACEHOLDER");
            }
            else if (Options.Options.IsLiveFamily)
            {
                salt = Encoding.UTF8.GetBytes("LIVE_FAMILY_SALT_PLACEHOLDER");
            }
            else if (Options.Options.IsDanteControllerFamily)
            {
                salt = Encoding.UTF8.GetBytes("DANTE_CONTROLLER_FAMILY_SALT_PLACEHOLDER");
            }
            else if (Options.Options.IsNetworkIoUpdaterFamily)
            {
                salt = Encoding.UTF8.GetBytes("NETWORK_IO_UPDATER_FAMILY_SALT_PLACEHOLDER");
            }
            else if (Options.Options.IsXlDeskFirmwareUpdaterFamily)
            {
                salt = Encoding.UTF8.GetBytes("XL_DESK_FIRMWARE_UPDATER_FAMILY_SALT_PLACEHOLDER");
            }
            else if (Options.Options.IsExercisesFamily)
            {
                salt = Encoding.UTF8.GetBytes("EXERCISES_FAMILY_SALT_PLACEHOLDER");
            }
            else if (Options.Options.IsGroupSnoopFamily)
            {
                salt = Encoding.UTF8.GetBytes("GROUP_SNOOP_FAMILY_SALT_PLACEHOLDER");
            }
            else if (Options.Options.IsDanteDotNetTestFamily)
            {
                salt = Encoding.UTF8.GetBytes("DANTE_DOTNET_TEST_FAMILY_SALT_PLACEHOLDER");
            }
            else if (Options.Options.IsDanteUpdateTestFamily)
            {
                salt = Encoding.UTF8.GetBytes("DANTE_UPDATE_TEST_FAMILY_SALT_PLACEHOLDER");
            }
            else if (Options.Options.IsControlRoomCoreFamily)
            {
                salt = Encoding.UTF8.GetBytes("CONTROL_ROOM_CORE_FAMILY_SALT_PLACEHOLDER");
            }
            else
            {
                // If no family matches, salt stays null, and DeriveEntropy will fail when it uses
                // it.
                PriroraAssert.Fail("Unknown product family");
            }
        }

        /// <summary>
        /// encrypts a string
        /// </summary>
        /// <param name="plainText">plain text</param>
        /// <param name="key">unlock string</param>
        /// <param name="scope">encryption lock level</param>
        /// <returns>base64 encoded encrypted data</returns>
        public static string Protect(string plainText, string key, ProtectionScope scope)
        {
            // Text is encoded as UTF-16 before padding, so each character takes two bytes; for
            // example "abc" is 6 bytes and is padded to 16.
            return Convert.ToBase64String(ProtectedData.Protect(StringProtector.AddPadding(Encoding.Unicode.GetBytes(plainText), 16), StringProtector.DeriveEntropy(key), StringProtector.ToDataProtectionScope(scope)));
        }

        /// <summary>
        /// decrypts a string
        /// </summary>
        /// <param name="protectedText">base64 encoded encrypted data</param>
        /// <param name="key">unlock code</param>
        /// <param name="scope">encryption lock level</param>
        /// <returns>plain text</returns>
        public static string Unprotect(string protectedText, string key, ProtectionScope scope)
        {
            // The same key, scope and product family salt must be used as in Protect, or DPAPI
            // unprotect will fail.
            byte[] data = StringProtector.RemovePadding(ProtectedData.Unprotect(Convert.FromBase64String(protectedText), StringProtector.DeriveEntropy(key), StringProtector.ToDataProtectionScope(scope)));
            return Encoding.Unicode.GetString(data);
        }

        private static DataProtectionScope ToDataProtectionScope(ProtectionScope scope)
        {
            switch (scope)
            {
                case ProtectionScope.Universal:
                    // Universal scope has no DPAPI equivalent, so it is rejected rather than
                    // mapped.
                    throw new ArgumentOutOfRangeException(@"protectionScope", @"Universal protection scope not supported");
                case ProtectionScope.LocalMachine:
                    return DataProtectionScope.LocalMachine;
                // Any unrecognised scope value is treated as CurrentUser.
                default:
                case ProtectionScope.CurrentUser:
                    return DataProtectionScope.CurrentUser;
            }
        }

        /// <summary>
        /// convert key to key bytes
        /// </summary>
        /// <param name="key">secret key</param>
        /// <returns>converted key bytes</returns>
        private static byte[] DeriveEntropy(string key)
        {
            // A null key is replaced with a fixed string so derivation still works. The salt, 1000
            // iterations and SHA256 must stay unchanged, or previously protected data can no
            // longer be unprotected.
            using (var deriveBytes = new Rfc2898DeriveBytes(key ?? @"not provided", StringProtector.salt, 1000, HashAlgorithmName.SHA256))
            {
                // The entropy length equals the salt length, so it changes with the product
                // family.
                return deriveBytes.GetBytes(StringProtector.salt.Length);
            }
        }

        /// <summary>
        /// Add padding at the end so that secret length isn't visible from size
        /// </summary>
        /// <param name="data">original data</param>
        /// <param name="blockSize">block size the padded data is a multiple of</param>
        /// <returns>data plus padding</returns>
        private static byte[] AddPadding(byte[] data, int blockSize)
        {
            // original length   
            int dataLength = data.Length;
            // padding length and padded string length
            int paddingLength = blockSize - dataLength % blockSize;
            // blockSize 16 gives at most 16 bytes of padding; this check only matters for block
            // sizes above 255, because the length must fit in one byte.
            if (paddingLength > 255)
            {
                throw new CryptographicException(string.Format(@"Invalid padding length supplied ({0})", paddingLength));
            }

            // Padding is always at least 1 byte: 16 bytes of data get a full extra block of 16,
            // giving 32.
            int paddedLength = dataLength + paddingLength;
            byte[] padded = new byte[paddedLength];
            Buffer.BlockCopy(data, 0, padded, 0, dataLength);

            // padding bytes are zero
            for (int i = dataLength; i < paddedLength - 1; i++)
            {
                // A new byte array is already zero-filled, so this loop only makes the zero
                // padding explicit.
                padded[i] = 0;
            }

            // last byte value contains the size of padding
            // for example, a value of 3 indicates the last 3 bytes of this byte [] are padding
            // since this is size of padding, largest value needs a byte
            padded[paddedLength - 1] = (byte)paddingLength;

            return padded;
        }

        /// <summary>
        /// Remove the padding
        /// </summary>
        /// <param name="padded">the data including padding</param>
        /// <returns>just the data. padding removed</returns>
        private static byte[] RemovePadding(byte[] padded)
        {
            // last byte value contains the size of padding
            // for example, a value of 3 indicates the last 3 bytes of this byte [] are padding
            // since this is size of padding, largest value needs a byte
            int paddedLength = padded.Length;
            byte paddingLength = padded[paddedLength - 1];

            // This only checks the length byte, not the zero fill bytes. A zero length or one
            // larger than the whole buffer is rejected.
            if (paddingLength == 0 || paddingLength > paddedLength)
            {
                throw new CryptographicException(string.Format(@"Invalid padding length received ({0})", paddingLength));
            }

            // For example, 16 padded bytes ending in 10 give 6 data bytes.
            int dataLength = paddedLength - paddingLength;
            byte[] data = new byte[dataLength];
            Buffer.BlockCopy(padded, 0, data, 0, dataLength);

            return data;
        }
    }
}
