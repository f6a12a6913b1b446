using System;
using System.Security.Cryptography;
using System.Text;
using Options;
using PRIRORA.UtilsLib;
using PRIRORA.TalbeVik.Cryptography;

namespace PRIRORA.TalbeVik.Platform
{
    internal static class XmlFileToken
    {
        private static readonly byte[] SaltBytes;

        static XmlFileToken()
        {
            if (Options.Options.IsBroadcastFamily)
            {
                // Placeholder salt; supply the real value.
                SaltBytes = new byte[32];
            }
            else if (Options.Options.IsLiveFamily)
            {
                // Placeholder salt; supply the real value.
                SaltBytes = new byte[32];
            }
            else if (Options.Options.IsDanteControllerFamily)
            {
                // Placeholder salt; supply the real value.
                SaltBytes = new byte[32];
            }
            else if (Options.Options.IsNetworkIoUpdaterFamily)
            {
                // Placeholder salt; supply the real value.
                SaltBytes = new byte[32];
            }
            else if (Options.Options.IsXlDeskFirmwareUpdaterFamily)
            {
                // Placeholder salt; supply the real value.
                SaltBytes = new byte[32];
            }
            else if (Options.Options.IsExercisesFamily)
            {
                // Placeholder salt; supply the real value.
                SaltBytes = new byte[32];
            }
            else if (Options.Options.IsGroupSnoopFamily)
            {
                // Placeholder salt; supply the real value.
                SaltBytes = new byte[32];
            }
            else if (Options.Options.IsDanteDotNetTestFamily)
            {
                // Placeholder salt; supply the real value.
                SaltBytes = new byte[32];
            }
            else if (Options.Options.IsDanteUpdateTestFamily)
            {
                // Placeholder salt; supply the real value.
                SaltBytes = new byte[32];
            }
            else if (Options.Options.IsControlRoomCoreFamily)
            {
                // Placeholder salt; supply the real value.
                SaltBytes = new byte[32];
            }
            else
            {
                PriroraAssert.Fail("Unknown product family");
            }
        }

        public static string Encrypt(string plainText, string password, ProtectionScope protectionScope)
        {
            return Convert.ToBase64String(ProtectedData.Protect(AddPadding(Encoding.Unicode.GetBytes(plainText), 16), DeriveEntropy(password), ToDataProtectionScope(protectionScope)));
        }

        public static string Decrypt(string cipherText, string password, ProtectionScope protectionScope)
        {
            var bytes = RemovePadding(ProtectedData.Unprotect(Convert.FromBase64String(cipherText), DeriveEntropy(password), ToDataProtectionScope(protectionScope)));
            return Encoding.Unicode.GetString(bytes);
        }

        private static DataProtectionScope ToDataProtectionScope(ProtectionScope protectionScope)
        {
            switch (protectionScope)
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

        private static byte[] DeriveEntropy(string password)
        {
            using (var rfc2898DeriveBytes = new Rfc2898DeriveBytes(password ?? "not provided", SaltBytes, 1000, HashAlgorithmName.SHA256))
            {
                return rfc2898DeriveBytes.GetBytes(SaltBytes.Length);
            }
        }

        private static byte[] AddPadding(byte[] data, int blockSize)
        {
            var num = data.Length;
            var num2 = blockSize - num % blockSize;
            if (num2 > 255)
            {
                throw new CryptographicException($"Invalid padding length supplied ({num2})");
            }
            var num3 = num + num2;
            var array = new byte[num3];
            Buffer.BlockCopy(data, 0, array, 0, num);
            for (var i = num; i < num3 - 1; i++)
            {
                array[i] = 0;
            }
            array[num3 - 1] = (byte)num2;
            return array;
        }

        private static byte[] RemovePadding(byte[] data)
        {
            var num = data.Length;
            var b = data[num - 1];
            if (b == 0 || b > num)
            {
                throw new CryptographicException($"Invalid padding length received ({b})");
            }
            var num2 = num - b;
            var array = new byte[num2];
            Buffer.BlockCopy(data, 0, array, 0, num2);
            return array;
        }
    }
}
