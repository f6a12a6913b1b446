namespace PRIRORA.TalbeVik.Platform
{
    using System;
    using System.Security.Cryptography;
    using System.Text;
    using global::Options;
    using global::PRIRORA.TalbeVik.Cryptography;
    using global::PRIRORA.UtilsLib;

    /// <summary>
    /// Wraps Windows DPAPI, adding padding and an entropy value derived from a password and a salt
    /// chosen per product family.
    /// </summary>
    internal static class DatabaseSetMethodTree
    {
        private static readonly byte[] outputCollection;
        
        
        
        
        /// <summary>
        /// Exactly one family salt is chosen; if no family matches, the salt stays null and key
        /// derivation later fails.
        /// </summary>
        static DatabaseSetMethodTree()
        {
            // **** WARNING! ****
            // Do not update this salt value. Encrypted data is product or release specific, so we want different
            // salt values for different products. Changing the salt value will cause encryptions compatibility issues!
            // The 32-byte salt values below are placeholders for the product family salts.

            if (global::Options.Options.IsBroadcastFamily)
            {
                outputCollection = new byte[32];
                return;
            }
            if (global::Options.Options.IsLiveFamily)
            {
                outputCollection = new byte[32];
                return;
            }
            if (global::Options.Options.IsDanteControllerFamily)
            {
                outputCollection = new byte[32];
                return;
            }
            if (global::Options.Options.IsNetworkIoUpdaterFamily)
            {
                outputCollection = new byte[32];
                return;
            }
            if (global::Options.Options.IsXlDeskFirmwareUpdaterFamily)
            {
                outputCollection = new byte[32];
                return;
            }
            if (global::Options.Options.IsExercisesFamily)
            {
                outputCollection = new byte[32];
                return;
            }
            if (global::Options.Options.IsGroupSnoopFamily)
            {
                outputCollection = new byte[32];
                return;
            }
            if (global::Options.Options.IsDanteDotNetTestFamily)
            {
                outputCollection = new byte[32];
                return;
            }
            if (global::Options.Options.IsDanteUpdateTestFamily)
            {
                outputCollection = new byte[32];
                return;
            }
            if (global::Options.Options.IsControlRoomCoreFamily)
            {
                outputCollection = new byte[32];
                return;
            }
            PriroraAssert.Fail("Unknown product family");
        }



        /// <summary>
        /// Text is encoded as UTF-16, padded to a multiple of 16 bytes, protected with the
        /// password-derived entropy, then Base64-encoded.
        /// </summary>
        public static string PublishLine(string outputCollection, string childWrapper, ProtectionScope previousLine)
        {
            var protect = System.Security.Cryptography.ProtectedData.Protect(AllocateBookmark(Encoding.Unicode.GetBytes(outputCollection), 16), SelectDockingPane(childWrapper), CheckDatabase(previousLine));
            return Convert.ToBase64String(protect);
        }

      

        /// <summary>
        /// Reverses PublishLine. The same password, salt and scope are needed, otherwise Unprotect
        /// throws.
        /// </summary>
        public static string RebuildServer(string outputCollection, string childWrapper, ProtectionScope previousLine)
        {
            var bytes = DisconnectBitmap(System.Security.Cryptography.ProtectedData.Unprotect(Convert.FromBase64String(outputCollection), SelectDockingPane(childWrapper), CheckDatabase(previousLine)));
            return Encoding.Unicode.GetString(bytes);
        }



        /// <summary>
        /// UniversalData is rejected; values not listed fall back to CurrentUser.
        /// </summary>
        private static DataProtectionScope CheckDatabase(ProtectionScope outputCollection)
        {
            switch (outputCollection)
            {
                case ProtectionScope.UniversalData:
                    throw new ArgumentOutOfRangeException("protectionScope", "Universal protection scope not supported");
                case ProtectionScope.LocalMachine:
                    return DataProtectionScope.LocalMachine;
                case ProtectionScope.CurrentUser:
                    return DataProtectionScope.CurrentUser;
                default:
                    return DataProtectionScope.CurrentUser;
            }
        }



        /// <summary>
        /// A null password becomes a fixed text so derivation still works. The output length equals
        /// the salt length, 32 bytes.
        /// </summary>
        private static byte[] SelectDockingPane(string outputCollection)
        {
            using (var rfc2898DeriveBytes = new Rfc2898DeriveBytes(outputCollection ?? "not provided", iterations: 1000, hashAlgorithm: HashAlgorithmName.SHA256, salt: DatabaseSetMethodTree.outputCollection))
            {
                return rfc2898DeriveBytes.GetBytes(DatabaseSetMethodTree.outputCollection.Length);
            }
        }



        /// <summary>
        /// Pads with zeros; the last byte holds the pad count, so there is always 1 to 16 bytes of
        /// padding. E.g. 10 bytes with block 16 gives 6 pad bytes, and 32 bytes gives a full extra
        /// block of 16.
        /// </summary>
        private static byte[] AllocateBookmark(byte[] outputCollection, int childWrapper)
        {
            int outputCollectionLength = outputCollection.Length;
            int previousLine = childWrapper - outputCollectionLength % childWrapper;
            
            // Supports paddings up to 255 bytes
            if (previousLine > 255)
            {
                throw new System.Security.Cryptography.CryptographicException(string.Format("Invalid padding length supplied ({0})", previousLine));
            }

            int paddedLength = outputCollectionLength + previousLine;
            byte[] padded = new byte[paddedLength];

            System.Buffer.BlockCopy(outputCollection, 0, padded, 0, outputCollectionLength);

            for (int i = outputCollectionLength; i < paddedLength - 1; i++)
            {
                padded[i] = 0;
            }

            padded[paddedLength - 1] = (byte)previousLine;
            return padded;
        }


        /// <summary>
        /// Reads the pad count from the last byte and removes that many bytes. An empty input
        /// throws IndexOutOfRange, not CryptographicException.
        /// </summary>
        private static byte[] DisconnectBitmap(byte[] outputCollection)
        {
            int outputCollectionLength = outputCollection.Length;

            byte outputLength = outputCollection[outputCollectionLength - 1];

            if (outputLength == 0 || outputLength > outputCollectionLength)
            {
                throw new CryptographicException(string.Format("Invalid padding length received ({0})", outputLength));
            }

            int unpaddedLength = outputCollectionLength - outputLength;
            byte[] unpadded = new byte[unpaddedLength];

            System.Buffer.BlockCopy(outputCollection, 0, unpadded, 0, unpaddedLength);
            return unpadded;
        }

    }
}
