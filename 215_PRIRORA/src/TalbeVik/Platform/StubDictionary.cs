using System;
using System.Security.Cryptography;
using System.Text;
using Options;
using PRIRORA.TalbeVik.Cryptography;
using PRIRORA.UtilsLib;

namespace PRIRORA.TalbeVik.Platform
{
    static class StubDictionary
    {
        #region Constructor using the static initializer

        // Static constructor to initialize the salt
        static StubDictionary()
        {
            // The salt depends on the product family. Data protected under one family's salt won't
            // derive the same entropy under another.
            if (Options.Options.IsBroadcastFamily)
            {
                _salt = new byte[32]; // BROADCAST_FAMILY_SALT placeholder
            }
            else if (Options.Options.IsLiveFamily)
            {
                _salt = new byte[32]; // LIVE_FAMILY_SALT placeholder
            }
            else if (Options.Options.IsDanteControllerFamily)
            {
                _salt = new byte[32]; // DANTE_CONTROLLER_FAMILY_SALT placeholder
            }
            else if (Options.Options.IsNetworkIoUpdaterFamily)
            {
                _salt = new byte[32]; // NETWORK_IO_UPDATER_FAMILY_SALT placeholder
            }
            else if (Options.Options.IsXlDeskFirmwareUpdaterFamily)
            {
                _salt = new byte[32]; // XL_DESK_FIRMWARE_UPDATER_FAMILY_SALT placeholder
            }
            else if (Options.Options.IsExercisesFamily)
            {
                _salt = new byte[32]; // EXERCISES_FAMILY_SALT placeholder
            }
            else if (Options.Options.IsGroupSnoopFamily)
            {
                _salt = new byte[32]; // GROUP_SNOOP_FAMILY_SALT placeholder
            }
            else if (Options.Options.IsDanteDotNetTestFamily)
            {
                _salt = new byte[32]; // DANTE_DOTNET_TEST_FAMILY_SALT placeholder
            }
            else if (Options.Options.IsDanteUpdateTestFamily)
            {
                _salt = new byte[32]; // DANTE_UPDATE_TEST_FAMILY_SALT placeholder
            }
            else if (Options.Options.IsControlRoomCoreFamily)
            {
                _salt = new byte[32]; // CONTROL_ROOM_CORE_FAMILY_SALT placeholder
            }
            else
            {
                // If no family matches, _salt stays null and later key derivation fails.
                RalvoBex.Fail("Unknown product family");
            }

        }

        readonly static byte[] _salt;

        #endregion

        #region Creation

        public static string GenerateTemplate(String plainText, string password, ProtectionScope protectionScope)
        {
            var plainBytes = Encoding.Unicode.GetBytes(plainText);
            // The text is padded to a 16-byte multiple before protection, and the final byte
            // records the pad length.
            var plainPaddedBytes = PadPlainText(plainBytes, 16);

            // The password is not a key. It only becomes the extra entropy passed to DPAPI, so the
            // same password, scope and salt are needed to unprotect.
            var protectedBytes = ProtectedData.Protect(plainPaddedBytes, password.ToBinarySalt(), protectionScope.ToDataProtectionScope());
            var protectedString = Convert.ToBase64String(protectedBytes);
            return protectedString;
        }

        /// <summary>
        /// Reverses GenerateTemplate: Base64, then unprotect, then strip the pad, then UTF-16
        /// decode.
        /// </summary>
        public static string ShowDomain(String protectedText, string password, ProtectionScope protectionScope)
        {
            var protectedBytes = Convert.FromBase64String(protectedText);
            var plainPaddedBytes = ProtectedData.Unprotect(protectedBytes, password.ToBinarySalt(), protectionScope.ToDataProtectionScope());
            var plainBytes= UnPadPlainText(plainPaddedBytes);
            var result = Encoding.Unicode.GetString(plainBytes);
            return result;
        }

        static DataProtectionScope ToDataProtectionScope(this ProtectionScope protectionScope)
        {
            switch (protectionScope)
            {
                case ProtectionScope.Universal:
                    throw new ArgumentOutOfRangeException("protectionScope", "Universal protection scope not supported");
                case ProtectionScope.Machine:
                    return DataProtectionScope.LocalMachine;
                case ProtectionScope.User:
                // Any value other than Universal or Machine falls back to per-user protection.
                default:
                    return DataProtectionScope.CurrentUser;
            }
        }

        static byte[] ToBinarySalt(this string password)
        {
            // A null password is replaced by a fixed string so derivation still succeeds. The
            // result is as long as the salt, 32 bytes here.
            using (var derivedBytes = new Rfc2898DeriveBytes(password ?? "not provided", _salt, 1000, HashAlgorithmName.SHA256))
            {
                return derivedBytes.GetBytes(_salt.Length);
            }
        }

        static byte[] PadPlainText(byte[] input, int blockSize)
        {
            int inputLength = input.Length;
            // Padding is always 1 to blockSize, never 0. Even-length input still gains a full
            // block: 32 bytes gives padding 16 and 48 bytes of output, and 10 bytes gives padding
            // 6.
            int padding = blockSize - (inputLength % blockSize);

            // The pad length must fit in the single length byte.
            if (padding > 255)
            {
                throw new CryptographicException(string.Format("Invalid padding length supplied ({0})", padding));
            }

            int paddedOutputLength = inputLength + padding;
            byte[] paddedOutput = new byte[paddedOutputLength];
            Buffer.BlockCopy(input, 0, paddedOutput, 0, inputLength);

            for (int i = inputLength; i < paddedOutputLength - 1; ++i)
            {
                paddedOutput[i] = 0;
            }

            paddedOutput[paddedOutputLength - 1] = (byte)padding;
            return paddedOutput;
        }

        static byte[] UnPadPlainText(byte[] input)
        {
            var inputLength = input.Length;
            var padding = input[inputLength - 1];
            // Rejects a zero or oversized length byte, which means the data was not padded by
            // PadPlainText. Empty input throws on the index.
            if (padding == 0 || padding > inputLength)
            {
                throw new CryptographicException(string.Format("Invalid padding length received ({0})", padding));
            }

            var outputLength = inputLength - padding;
            var output = new byte[outputLength];
            Buffer.BlockCopy(input, 0, output, 0, outputLength);

            return output;
        }

        #endregion // Creation
    }

}
