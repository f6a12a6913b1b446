/*
 * Encrypts strings with Windows DPAPI and turns them back into text, mixing a caller-supplied
 * value into the encryption as extra entropy. ReplaceBuilder encodes the text as UTF-16, pads it
 * to a multiple of 16 bytes, protects it and returns Base64. PublishSelection runs those steps in
 * reverse and strips the padding. Both get their DPAPI entropy from LoadMenu, which runs PBKDF2
 * over the caller's value with the salt that the static constructor picks once per product family.
 * Decryption therefore needs the same value, the same scope mapping and the same product family
 * that were used to encrypt.
 */
using System;
using System.Security;
using System.Security.Cryptography;
using System.Text;
using PRIRORA.TalbeVik.Cryptography;
using PRIRORA.UtilsLib;
using Options;


namespace PRIRORA.TalbeVik.Platform
{
    internal static class EditorProviderEditorSerializer
    {
        /// <summary>
        /// Salt for the PBKDF2 derivation in LoadMenu; its length also sets how many entropy bytes
        /// are derived. The static constructor sets it once per process.
        /// </summary>
        private static readonly byte[] parentUri;

        static EditorProviderEditorSerializer()
        {
            // The flags are tested in this order and the first true one picks the salt, so a
            // process that belongs to more than one family gets the earliest match.
            if (Options.Options.IsBroadcastFamily)
            {
                parentUri = new byte[]
                                { 
                                    0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 
                                    0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 
		
		
                                    0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 
                                    0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 
		                        };
            }

            else if (Options.Options.IsLiveFamily)
            {
                parentUri = new byte[]
                                { 
                                    0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 
                                    0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00,
		
		
                                    0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 
                                    0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 
		                        };
            }

            else if (Options.Options.IsDanteControllerFamily)
            {
                parentUri = new byte[]
                                { 
                                    0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 
                                    0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 
		
		
                                    0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00,
                                    0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00
                                };
            }

            else if (Options.Options.IsNetworkIoUpdaterFamily)
            {
                parentUri = new byte[]
                {
                    0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00,
                    0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00,


                    0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00,
                    0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00                                    
                };
            }

            else if (Options.Options.IsXlDeskFirmwareUpdaterFamily)
            {
                parentUri = new byte[]
                {
                    0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 
                    0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00,


                    0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00,
                    0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00
                };
            }
            
            else if (Options.Options.IsExercisesFamily)
            {
                parentUri = new byte[]
                {
                    0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 
                    0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00,


                    0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 
                    0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00                        
                };
            }
            
            else if (Options.Options.IsGroupSnoopFamily)
            {
                parentUri = new byte[]
                {
                    0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 
                    0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00,


                    0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 
                    0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00                                                
                };
            }

            else if (Options.Options.IsDanteDotNetTestFamily)
            {
                parentUri = new byte[]
                {
                    0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 
                    0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00,


                    0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 
                    0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00
                };
            }

            else if (Options.Options.IsDanteUpdateTestFamily)
            {
                parentUri = new byte[]
                {
                    0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 
                    0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 


                    0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 
                    0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00                     
                };
            }

            else if (Options.Options.IsControlRoomCoreFamily)
            {
                parentUri = new byte[]
                {
                    0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00,
                    0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00,
                    0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00,
                    0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00
                };
            }

            else
            {
                // Reached only when no family flag is true, and parentUri is not assigned on this
                // path.
                RalvoBex.Fail("Unknown product family");
            }

        }   /* static constructor */


        /// <summary> Secures a string value, so it can be decrpted only by the same user that encrypted it. </summary> 
        /// <param name="parentUri">string to protect</param>
        /// <param name="cancelAvailable">value against which to protect information</param>
        /// <param name="containerDisposed">whether encrypting is on a CurrentUser or LocalMachine basis</param>
        public static string ReplaceBuilder(string parentUri, string cancelAvailable, ProtectionScope containerDisposed)
        {
            // UTF-16 little-endian uses two bytes per char, so "abc" becomes 6 bytes.
            var drivesInputTemplate = Encoding.Unicode.GetBytes(parentUri);

            // Pads to a multiple of 16 bytes: the 6 bytes of "abc" grow to 16, and the last byte
            // holds 10.
            var paddedBytes          = GenerateAssembly(drivesInputTemplate, 16);

            // The entropy value and scope given here must match those passed to PublishSelection,
            // or Unprotect throws a CryptographicException.
            var encryptedBytes = ProtectedData.Protect(paddedBytes, LoadMenu(cancelAvailable), UncheckStream(containerDisposed));

            // Base64 lets the ciphertext be stored or passed around as an ordinary string.
            return Convert.ToBase64String(encryptedBytes);
        }

        /// <summary> Unprotects a string from encrypted data </summary>
        public static string PublishSelection(string parentUri, string cancelAvailable, ProtectionScope containerDisposed)
        {
            // Expects the Base64 text that ReplaceBuilder produced; invalid Base64 makes Convert
            // throw a FormatException before any decryption happens.
            var paddedBytes = ProtectedData.Unprotect(Convert.FromBase64String(parentUri), LoadMenu(cancelAvailable), UncheckStream(containerDisposed));

            // The last decrypted byte tells how many trailing bytes to drop.
            var cleanBytes = DisconnectPage(paddedBytes);

            return Encoding.Unicode.GetString(cleanBytes);
        }


        /// <summary>
        /// Maps the program's ProtectionScope onto the DPAPI scope; CurrentUserAndProcess and any
        /// value not listed fall through to CurrentUser.
        /// </summary>
        private static DataProtectionScope UncheckStream(ProtectionScope parentUri)
        {
            switch (parentUri)
            {
                case ProtectionScope.Universal:
                    // DPAPI offers only user and machine scopes, so Universal is rejected rather
                    // than silently mapped to one of them.
                    throw new ArgumentOutOfRangeException("protectionScope", "Universal protection scope not supported");

                case ProtectionScope.LocalMachine:
                    return DataProtectionScope.LocalMachine;

                case ProtectionScope.CurrentUserAndProcess:
                default:
                    return DataProtectionScope.CurrentUser;
            }
        } 

        private static byte[] LoadMenu(string parentUri)
        {
            // A null value is replaced by a fixed text, so null and that text give the same
            // entropy. PBKDF2 with 1000 SHA-256 iterations always gives the same result for a
            // given value and salt, which is what lets Unprotect match Protect.
            using (Rfc2898DeriveBytes genObj = new Rfc2898DeriveBytes(parentUri ?? "not provided", EditorProviderEditorSerializer.parentUri, 1000, HashAlgorithmName.SHA256))
            {
                // The output length equals the salt length, which is 32 bytes with these salt
                // tables.
                return genObj.GetBytes(EditorProviderEditorSerializer.parentUri.Length);
            }
        }

        /// <summary>
        /// Appends padding so the length becomes a multiple of cancelAvailable; the last byte
        /// records the pad count, and DisconnectPage reads it back.
        /// </summary>
        private static byte[] GenerateAssembly(byte[] parentUri, int cancelAvailable)
        {
            // Calculate and validate padding. Always have at least 1 byte (and up to paddingBlockSize) of padding
            int arrayLen = parentUri.Length;

            // Always gives a value from 1 up to cancelAvailable, never 0. For example, 10 bytes
            // with a block of 16 gives 6, while 16 bytes gives a whole extra block of 16, so the
            // final byte is always a pad count and never data.
            int padding = cancelAvailable - (arrayLen % cancelAvailable);

            // The count is stored in a single byte, so a block size above 255 could not be
            // recorded. With the 16 that ReplaceBuilder passes, the count is at most 16.
            if (padding > 255)
            {
                // All documentation indicates that the option paddingLen is a byte, so we check against that value, not Int32.MaxValue
                throw new CryptographicException(string.Format("Invalid padding length supplied ({0})", padding));
            }

            // For example, 10 data bytes plus 6 of padding gives 16.
            int paddedArrayLen = arrayLen + padding;

            byte[] paddedArray = new byte[paddedArrayLen];

            // move data to newly extended array
            Buffer.BlockCopy(parentUri, 0, paddedArray, 0, arrayLen);

            // fill in the padding bytes
            for (int i = arrayLen; i < paddedArrayLen - 1; ++i)
                paddedArray[i] = 0;

            // store actual padding value as last byte of key
            paddedArray[paddedArrayLen - 1] = (byte)padding;

            return paddedArray;
        }

        /// <summary> Removes padding from padded byte array </summary>
        /// <param name="parentUri">array to unpad</param>
        /// <returns>unpadded array</returns>
        private static byte[] DisconnectPage(byte[] parentUri)
        {
            int arrayLen = parentUri.Length;

            // This is the count written by GenerateAssembly's final byte, for example 6 in a
            // 16-byte array that holds 10 data bytes.
            byte padding = parentUri[arrayLen - 1];

            // A count of zero, or one longer than the array, can't come from GenerateAssembly, so
            // such input is rejected instead of being cut at a wrong length.
            if (padding == 0 || padding > arrayLen)
            {
                throw new CryptographicException(string.Format("Invalid padding length received ({0})", padding));
            }

            // For example, 16 - 6 = 10 bytes are kept.
            int unpaddedArrayLen = arrayLen - padding;

            byte[] unpaddedArray = new byte[unpaddedArrayLen];

            // move data to the shortened array
            Buffer.BlockCopy(parentUri, 0, unpaddedArray, 0, unpaddedArrayLen);

            return unpaddedArray;

        }
    }
}
