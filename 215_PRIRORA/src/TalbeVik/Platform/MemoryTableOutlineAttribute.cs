using System;
using System.Security.Cryptography;
using System.Text;
using PRIRORA.TalbeVik.Cryptography;
using PRIRORA.UtilsLib;

namespace PRIRORA.TalbeVik.Platform
{
    /// <summary>
    /// Wraps Windows data protection with product-specific entropy. Values protected by one product
    /// family, secret or scope cannot be unprotected with another.
    /// </summary>
    static class MemoryTableOutlineAttribute
    {
        #region Fields

        // Product-specific salt used to derive the entropy for the data protection.
        private static readonly byte[] Salt;

        #endregion
        
        /// <summary>
        /// The salt is chosen once per process from the product family. Stored values depend on it,
        /// so changing a family's salt makes earlier protected data unreadable.
        /// </summary>
        static MemoryTableOutlineAttribute()
        {
            if (Options.Options.IsBroadcastFamily)
            {
                Salt = Encoding.ASCII.GetBytes("PLACEHOLDER_SALT_BROADCAST______");
            }
            else if (Options.Options.IsLiveFamily)
            {
                Salt = Encoding.ASCII.GetBytes("PLACEHOLDER_SALT_LIVE___________");
            }
            else if (Options.Options.IsDanteControllerFamily)
            {
                Salt = Encoding.ASCII.GetBytes("PLACEHOLDER_SALT_CONTROLLER_____");
            }
            else if (Options.Options.IsNetworkIoUpdaterFamily)
            {
                Salt = Encoding.ASCII.GetBytes("PLACEHOLDER_SALT_NETWORKIO______");
            }
            else if (Options.Options.IsXlDeskFirmwareUpdaterFamily)
            {
                Salt = Encoding.ASCII.GetBytes("PLACEHOLDER_SALT_XLDESK_________");
            }
			else if (Options.Options.IsExercisesFamily)
			{
				Salt = Encoding.ASCII.GetBytes("PLACEHOLDER_SALT_EXERCISES______");
            }
            else if (Options.Options.IsGroupSnoopFamily)
            {
                Salt = Encoding.ASCII.GetBytes("PLACEHOLDER_SALT_GROUPSNOOP_____");
            }
            else if (Options.Options.IsDanteDotNetTestFamily)
            {
                Salt = Encoding.ASCII.GetBytes("PLACEHOLDER_SALT_DOTNETTEST_____");
            }
            else if (Options.Options.IsDanteUpdateTestFamily)
            {
                Salt = Encoding.ASCII.GetBytes("PLACEHOLDER_SALT_UPDATETEST_____");
            }
            else if (Options.Options.IsControlRoomCoreFamily)
            {
                Salt = Encoding.ASCII.GetBytes("PLACEHOLDER_SALT_CONTROLROOM____");
            }
            else
            {
                RalvoBex.Fail("Unknown product family");
            }
        }
        /// <summary>
        /// Protects the specified string using the specified protection scope, using Base64 encoding for the string.
        /// </summary>
        /// <param name="value">Input string to protect.</param>
        /// <param name="secret">Optional string used to derive the secret key.</param>
        /// <param name="scope">Protection scope for the encryption.</param>
        /// <returns>Protected string, Base64 encoded.</returns>
        public static string ReplacePage(string value, string secret, ProtectionScope scope)
        {
            // Text is encoded as UTF-16 and padded to 16 bytes before protection. For example,
            // "abc" is 6 bytes and is padded to 16 bytes whose last byte is 10.
            return Convert.ToBase64String(
                ProtectedData.Protect(
                    Pad(Encoding.Unicode.GetBytes(value), 16),
                    DeriveEntropy(secret),
                    ToDataProtectionScope(scope)));
        }

        /// <summary>
        /// Unprotects the specified string using the specified protection scope, using Base64 encoding for the input string.
        /// </summary>
        /// <param name="value">Input string to unprotect. Must be Base64 encoded.</param>
        /// <param name="secret">Optional string used to derive the secret key.</param>
        /// <param name="scope">Protection scope for the encryption.</param>
        /// <returns>Unprotected string.</returns>
        public static string ShowNetwork(string value, string secret, ProtectionScope scope)
        {
            // This reverses ReplacePage step by step and needs the same secret and scope. Input
            // that is not valid Base64, or data protected under another user or machine, throws.
            var unprotectedData = Unpad(
                ProtectedData.Unprotect(
                    Convert.FromBase64String(value),
                    DeriveEntropy(secret),
                    ToDataProtectionScope(scope)));
            return Encoding.Unicode.GetString(unprotectedData);
        }

        /// <summary>
        /// Converts a <see cref="ProtectionScope"/> to <see cref="DataProtectionScope"/>.
        /// </summary>
        private static DataProtectionScope ToDataProtectionScope(ProtectionScope scope)
        {
            switch (scope)
            {
                case ProtectionScope.UserAccount:
                    return DataProtectionScope.CurrentUser;
                case ProtectionScope.ServiceAccount:
                    return DataProtectionScope.LocalMachine;
                case ProtectionScope.Universal:
                    // The Universal scope is rejected, and any other unlisted value falls back to
                    // the per-user scope.
                    throw new ArgumentOutOfRangeException("protectionScope", "Universal protection scope not supported");
                default:
                    return DataProtectionScope.CurrentUser;
            }
        }
        
        /// <summary>
        /// Derives a secret key from the provided string and the product salt.
        /// </summary>
        /// <param name="secret">Optional string to derive the secret key. Not secure.</param>
        /// <returns>Derived key.</returns>
        private static byte[] DeriveEntropy(string secret)
        {
            //APPROVED #CA5379
            using (var pbkdf2 = new Rfc2898DeriveBytes(secret ?? @"not provided", Salt, 1000, HashAlgorithmName.SHA256))
            {
                // The entropy has the same length as the salt and uses PBKDF2 with SHA-256 and
                // 1000 iterations. A null secret uses a fixed fallback text, so null and that text
                // give the same entropy. Changing any of these parameters invalidates stored
                // values.
                return pbkdf2.GetBytes(Salt.Length);
            }
        }

        /// <summary>
        /// PKCS7 padding.
        /// </summary>
        /// <param name="data">Array of bytes to pad.</param>
        /// <param name="blockSize">Value to pad the array to.</param>
        /// <returns>Padded array.</returns>
        private static byte[] Pad(byte[] data, int blockSize)
        {
            // description of pkcs7 padding here <http://tools.ietf.org/html/rfc5652#page14>
            var dataLenth = data.Length;
            // The result is always between 1 and blockSize, so a full block still gains a whole
            // extra block. For example, 32 bytes gain 16 and become 48. A length over 255 can
            // occur only with a block size above 255.
            var paddingLength = blockSize - dataLenth % blockSize;
            if (paddingLength > 255)
            {
                throw new CryptographicException(string.Format(@"Invalid padding length supplied ({0})", paddingLength));
            }
            var paddedLength = dataLenth + paddingLength;
            var paddedData = new byte[paddedLength];

            Buffer.BlockCopy(data, 0, paddedData, 0, dataLenth);

            for (var i = dataLenth; i < paddedLength - 1; ++i)
            {
                paddedData[i] = 0;
            }
            // Only the last byte records the padding length, and Unpad reads only that byte.
            paddedData[paddedLength - 1] = (byte)paddingLength;

            return paddedData;
        }

        /// <summary>
        /// PKCS7 unpadding.
        /// </summary>
        /// <param name="data">Array of bytes to unpad.</param>
        /// <returns>Unpadded array.</returns>
        private static byte[] Unpad(byte[] data)
        {
            var dataLength = data.Length;
            // The last byte must be between 1 and the data length or the data is rejected. An
            // empty array fails on this index.
            var paddingLength = (int)data[dataLength - 1];
            //data has no padding
            if (paddingLength == 0 || paddingLength > dataLength)
            {
                throw new CryptographicException(string.Format(@"Invalid padding length received ({0})", paddingLength));
            }
            var unpaddedLength = dataLength - paddingLength;
            var unpaddedData = new byte[unpaddedLength];

            Buffer.BlockCopy(data, 0, unpaddedData, 0, unpaddedLength);

            return unpaddedData;
        }
    }
}
