using System;
using System.Security.Cryptography;
using System.Text;

using PRIRORA.TalbeVik.Cryptography;

using PRIRORA.UtilsLib;

namespace PRIRORA.TalbeVik.Platform
{
    static class StubConverterDriveConverter
    {
        private static readonly byte[] Salt;

        static StubConverterDriveConverter()
        {
            // The first matching family wins; the salt decides the derived entropy, so changing it
            // or the order makes earlier protected text unreadable.
            if(Options.Options.IsBroadcastFamily)
            {
                Salt = Encoding.ASCII.GetBytes("BROADCAST_FAMILY_SALT_PLACEHOLDER");
            }
            else if(Options.Options.IsLiveFamily)
            {
                Salt = Encoding.ASCII.GetBytes("LIVE_FAMILY_SALT_PLACEHOLDER");
            }
            else if(Options.Options.IsDanteControllerFamily)
            {
                Salt = Encoding.ASCII.GetBytes("DANTE_CONTROLLER_FAMILY_SALT_PLACEHOLDER");
            }
            else if(Options.Options.IsNetworkIoUpdaterFamily)
            {
                Salt = Encoding.ASCII.GetBytes("NETWORK_IO_UPDATER_FAMILY_SALT_PLACEHOLDER");
            }
            else if(Options.Options.IsXlDeskFirmwareUpdaterFamily)
            {
                Salt = Encoding.ASCII.GetBytes("XL_DESK_FIRMWARE_UPDATER_FAMILY_SALT_PLACEHOLDER");
            }
            else if(Options.Options.IsExercisesFamily)
            {
                Salt = Encoding.ASCII.GetBytes("EXERCISES_FAMILY_SALT_PLACEHOLDER");
            }
            else if(Options.Options.IsGroupSnoopFamily)
            {
                Salt = Encoding.ASCII.GetBytes("GROUP_SNOOP_FAMILY_SALT_PLACEHOLDER");
            }
            else if(Options.Options.IsDanteDotNetTestFamily)
            {
                Salt = Encoding.ASCII.GetBytes("DANTE_DOTNET_TEST_FAMILY_SALT_PLACEHOLDER");
            }
            else if(Options.Options.IsDanteUpdateTestFamily)
            {
                Salt = Encoding.ASCII.GetBytes("DANTE_UPDATE_TEST_FAMILY_SALT_PLACEHOLDER");
            }
            else if(Options.Options.IsControlRoomCoreFamily)
            {
                Salt = Encoding.ASCII.GetBytes("CONTROL_ROOM_CORE_FAMILY_SALT_PLACEHOLDER");
            }
            else
            {
                // If no family matches, Salt stays null and SettingsKey will fail when it is used.
                PriroraAssert.Fail("Unknown product family");
            }
        }

        /// <summary>
        /// Output is DPAPI-protected, padded UTF-16 text in Base64; only UnProtectString with the
        /// same entropy, scope and salt, and the same user or machine per scope, can read it back.
        /// </summary>
        public static string ProtectString(string plainText, string entropy, ProtectionScope protectionScope)
        {
            // Convert the data to a byte array.
            byte[] toEncrypt = Encoding.Unicode.GetBytes(plainText);

            // make it a multiple of 16 bytes as a work around of for ProtectData on windows7x86
            toEncrypt = PadBytes(toEncrypt, 16);

            // Encrypt the data.
            byte[] encrypted = ProtectedData.Protect(toEncrypt, SettingsKey(entropy), RequiredProtectionScope(protectionScope));

            // Return the encrypted data as Convert64 string.
            return Convert.ToBase64String(encrypted);
        }

        // must be the exact opposite of whatever the ProtectString does
        public static string UnProtectString(string protectText, string entropy, ProtectionScope protectionScope)
        {
            // Convert the Convert64 string to byte array
            byte[] toDecrypt = Convert.FromBase64String(protectText);

            // Decrypt the data
            byte[] unProtectedBytes = UnPadBytes(ProtectedData.Unprotect(toDecrypt, SettingsKey(entropy), RequiredProtectionScope(protectionScope)));

            // Convert the data to a string.
            return Encoding.Unicode.GetString(unProtectedBytes);
        }

        /// <summary>
        /// Unknown scope values fall back to CurrentUser.
        /// </summary>
        private static DataProtectionScope RequiredProtectionScope(ProtectionScope protectionScope)
        {
            switch(protectionScope)
            {
                case ProtectionScope.Universal:
                    throw new ArgumentOutOfRangeException("protectionScope", "Universal protection scope not supported");
                case ProtectionScope.LocalMachine:
                    return DataProtectionScope.LocalMachine;
                case ProtectionScope.CurrentUser:
                default:
                    return DataProtectionScope.CurrentUser;
            }
        }

        // make it a multiple of 16 bytes as a work around of for ProtectData on windows7x86
        private static byte[] PadBytes(byte[] content, int multiple)
        {
            int contentLength = content.Length;

            // PKCS5Padding
            int padLength = multiple - (contentLength % multiple);

            // With a multiple of 16 this check never triggers; the length must fit in the final
            // single byte.
            if(padLength > 0xFF)
            {
                throw new CryptographicException(String.Format("Invalid padding length supplied ({0})", padLength));
            }

            int paddedLength = contentLength + padLength;
            byte[] paddedContent = new byte[paddedLength];

            Buffer.BlockCopy(content, 0, paddedContent, 0, contentLength);

            // padding channel bytes set to 0 (not required but sort of conforms to PKCS#5 Padding scheme)
            for(int i = contentLength; i < (paddedLength - 1); ++i)
            {
                paddedContent[i] = (byte) 0;
            }

            // last byte is the padding channel length
            paddedContent[paddedLength - 1] = (byte) padLength;

            return paddedContent;
        }

        private static byte[] UnPadBytes(byte[] content)
        {
            int paddedLength = content.Length;

            // An empty array throws here because index -1 is out of range.
            byte padLength = content[paddedLength - 1];

            // Only the length byte is checked, not the zero bytes before it.
            if(padLength == 0 || padLength > paddedLength)
            {
                throw new CryptographicException(String.Format("Invalid padding length received ({0})", padLength));
            }

            // strip off the padding
            int contentLength = paddedLength - padLength;
            byte[] unpaddedContent = new byte[contentLength];

            Buffer.BlockCopy(content, 0, unpaddedContent, 0, contentLength);
            return unpaddedContent;
        }

        /// <summary>
        /// PBKDF2 with SHA-256 and 1000 iterations; a null password uses a fixed fallback, and the
        /// output is as long as the salt, so a 30-byte salt gives 30 bytes of entropy.
        /// </summary>
        private static byte[] SettingsKey(string pass)
        {
            using (var deriveBytes = new Rfc2898DeriveBytes(pass ?? "not provided", Salt, 0x3E8, HashAlgorithmName.SHA256))
            {
                return deriveBytes.GetBytes(Salt.Length);
            }
        }

    }
}
