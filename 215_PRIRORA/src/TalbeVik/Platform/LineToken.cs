/*
 * Turns a string into a Base64 token protected by Windows DPAPI (ProtectedData), and turns such a
 * token back into the string. Protection encodes the text as UTF-16, pads it to a multiple of 16
 * bytes, and protects it with entropy derived by PBKDF2 from the shared secret and a salt that the
 * static constructor picks once per product family. Reversal runs the same steps backwards. The
 * same secret, scope and product family are needed to get the value back.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using PRIRORA.TalbeVik.Cryptography;
using PRIRORA.UtilsLib;


namespace PRIRORA.TalbeVik.Platform
{
    /// <summary>
    /// Protects strings by making use of ProtectedData.
    /// </summary>
    internal static class LineToken
    {
        /// <summary>
        /// Set once per process by the static constructor; its length also sets how many entropy
        /// bytes GetSecretKey derives.
        /// </summary>
        private static readonly byte[] Salt;

        /// <summary>
        /// The family flags are tested in this order and the first match wins; if none matches,
        /// PriroraAssert.Fail is called and no salt is assigned here.
        /// </summary>
        static LineToken()
        {
            if (Options.Options.IsBroadcastFamily)
            {
                Salt = new byte[32]; // BROADCAST_SALT_PLACEHOLDER
            }
            else if (Options.Options.IsLiveFamily)
            {
                Salt = new byte[32]; // LIVE_SALT_PLACEHOLDER
            }
            else if (Options.Options.IsDanteControllerFamily)
            {
                Salt = new byte[32]; // CONTROLLER_SALT_PLACEHOLDER
            }
            else if (Options.Options.IsNetworkIoUpdaterFamily)
            {
                Salt = new byte[32]; // NETWORK_IO_UPDATER_SALT_PLACEHOLDER
            }
            else if (Options.Options.IsXlDeskFirmwareUpdaterFamily)
            {
                Salt = new byte[32]; // XL_DESK_FIRMWARE_UPDATER_SALT_PLACEHOLDER
            }
            else if (Options.Options.IsExercisesFamily)
            {
                Salt = new byte[32]; // EXERCISES_SALT_PLACEHOLDER
            }
            else if (Options.Options.IsGroupSnoopFamily)
            {
                Salt = new byte[32]; // GROUP_SNOOP_SALT_PLACEHOLDER
            }
            else if (Options.Options.IsDanteDotNetTestFamily)
            {
                Salt = new byte[32]; // DOTNET_TEST_SALT_PLACEHOLDER
            }
            else if (Options.Options.IsDanteUpdateTestFamily)
            {
                Salt = new byte[32]; // UPDATE_TEST_SALT_PLACEHOLDER
            }
            else if (Options.Options.IsControlRoomCoreFamily)
            {
                Salt = new byte[32]; // CONTROL_ROOM_CORE_SALT_PLACEHOLDER
            }
            else
            {
                PriroraAssert.Fail("Unknown product family");
            }
        }

        public static string ExitDatabase(string cleanValue, string sharedSecret, ProtectionScope protectionScope)
        {
            byte[] bytes = Encoding.Unicode.GetBytes(cleanValue);
            // Padding always adds 1 to 16 bytes, e.g. "abc" is 6 UTF-16 bytes and becomes 16, so
            // even an empty string produces a full block.
            byte[] padded = AddPKCS7Padding(bytes, 16);

            byte[] data = ProtectedData.Protect(padded, GetSecretKey(sharedSecret), GetDataProtectionScope(protectionScope));
            return Convert.ToBase64String(data);
        }

        public static string GenerateProcess(string protectedValue, string sharedSecret, ProtectionScope protectionScope)
        {
            // Convert throws FormatException for text that is not valid Base64, and Unprotect
            // throws CryptographicException when the secret, scope, user or machine differ from
            // those used to protect.
            byte[] bytes = Convert.FromBase64String(protectedValue);

            byte[] unprotected = ProtectedData.Unprotect(bytes, GetSecretKey(sharedSecret), GetDataProtectionScope(protectionScope));

            byte[] unpadded = RemovePKCS7Padding(unprotected);
            string result = Encoding.Unicode.GetString(unpadded);

            return result;
        }

        private static DataProtectionScope GetDataProtectionScope(ProtectionScope protectionScope)
        {
            // Universal scope is rejected, Machine maps to LocalMachine, and every other value,
            // including undefined ones, falls to CurrentUser.
            switch (protectionScope)
            {
                case ProtectionScope.UniversalProtectionScope:
                    throw new ArgumentOutOfRangeException("protectionScope", "Universal protection scope not supported");

                case ProtectionScope.MachineProtectionScope:
                    return DataProtectionScope.LocalMachine;

                default:
                    return DataProtectionScope.CurrentUser;
            }
        }

        private static byte[] GetSecretKey(string sharedSecret)
        {
            // A null secret is replaced by the fixed text "not provided", so null and that text
            // derive the same key; derivation is PBKDF2 with SHA-256 and 1000 iterations.
            using (Rfc2898DeriveBytes key = new Rfc2898DeriveBytes(sharedSecret ?? "not provided", Salt, 1000, HashAlgorithmName.SHA256))
            {
                // Returns as many bytes as the salt holds, 32 for every family set above.
                return key.GetBytes(Salt.Length);
            }
        }

        private static byte[] AddPKCS7Padding(byte[] data, int desiredBlockSize)
        {
            int dataLength = data.Length;
            // A whole block is added when the length is already a multiple: 32 bytes gives
            // padLength 16 and 48 bytes out, while 10 bytes gives 6 and 16 out.
            int padLength = desiredBlockSize - dataLength % desiredBlockSize;

            if (padLength > byte.MaxValue)
            {
                throw new CryptographicException(string.Format("Invalid padding length supplied ({0})", padLength));
            }

            int destinationLength = dataLength + padLength;
            byte[] destination = new byte[destinationLength];
            Buffer.BlockCopy(data, 0, destination, 0, dataLength);

            // The filler bytes are zeros; only the final byte records the pad length.
            for (int i = dataLength; i < destinationLength - 1; ++i)
            {
                destination[i] = 0;
            }

            destination[destinationLength - 1] = (byte)padLength;

            return destination;
        }

        private static byte[] RemovePKCS7Padding(byte[] data)
        {
            int dataLength = data.Length;
            // Only this last byte is read; the filler bytes before it are not checked.
            byte padLength = data[dataLength - 1];

            // Rejects a pad length of zero or one longer than the array, e.g. a last byte of 20 in
            // a 16-byte array.
            if (padLength == 0 || padLength > dataLength)
            {
                throw new CryptographicException(string.Format("Invalid padding length received ({0})", padLength));
            }

            int destinationLength = dataLength - padLength;
            byte[] destination = new byte[destinationLength];
            Buffer.BlockCopy(data, 0, destination, 0, destinationLength);

            return destination;
        }
    }
}
