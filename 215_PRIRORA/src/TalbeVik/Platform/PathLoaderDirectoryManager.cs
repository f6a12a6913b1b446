using System.Security.Cryptography;
using System.Text;
using Options;
using PRIRORA.TalbeVik.Cryptography;
using PRIRORA.UtilsLib;

namespace PRIRORA.TalbeVik.Platform
{
	// Provides methods to protect and unprotect a string. 
	internal static class PathLoaderDirectoryManager
    {
        // Needs to be the same on all PRIRORA products
        private static readonly byte[] Salt;

        /// <summary>
        /// Exactly one family flag picks the salt; the checks run in this order, so the first true
        /// flag wins.
        /// </summary>
        static PathLoaderDirectoryManager()
        {
            if (Options.Options.IsBroadcastFamily)
            {
                Salt = new byte[32]; // placeholder: broadcast family salt
            }
            else if (Options.Options.IsLiveFamily)
            {
                Salt = new byte[32]; // placeholder: live family salt
            }
            else if (Options.Options.IsDanteControllerFamily)
            {
                Salt = new byte[32]; // placeholder: controller family salt
            }
            else if (Options.Options.IsNetworkIoUpdaterFamily)
            {
                Salt = new byte[32]; // placeholder: network I/O updater family salt
            }
            else if (Options.Options.IsXlDeskFirmwareUpdaterFamily)
            {
                Salt = new byte[32]; // placeholder: desk firmware updater family salt
            }
            else if (Options.Options.IsExercisesFamily)
            {
                Salt = new byte[32]; // placeholder: exercises family salt
            }
            else if (Options.Options.IsGroupSnoopFamily)
            {
                Salt = new byte[32]; // placeholder: group snoop family salt
            }
            else if (Options.Options.IsDanteDotNetTestFamily)
            {
                Salt = new byte[32]; // placeholder: .NET test family salt
            }
            else if (Options.Options.IsDanteUpdateTestFamily)
            {
                Salt = new byte[32]; // placeholder: update test family salt
            }
            else if (Options.Options.IsControlRoomCoreFamily)
            {
                Salt = new byte[32]; // placeholder: control room core family salt
            }
            else
            {
                // With no family matched Salt stays null, and deriving entropy from it later will
                // fail.
                PriroraAssert.Fail("Unknown product family");
            }
        }

		/// <summary>
		/// Encrypts the supplied data.
		/// </summary>
		/// <param name="dataToEncrypt">Data to encrypt.</param>
		/// <param name="optionalEntropy">Optional entropy that is required to decrypt the data subsequently.</param>
		/// <param name="protectionScope">Protection scope.</param>
		public static string ReplaceDomain(string dataToEncrypt, string optionalEntropy, ProtectionScope protectionScope)
		{
			// Encrypt the data
			byte[] cipherText = ProtectedData.Protect(AddPadding(Encoding.Unicode.GetBytes(dataToEncrypt), 16), CreateEntropy(optionalEntropy), ToDataProtectionScope(protectionScope));
			// Return a base 64 string
			return System.Convert.ToBase64String(cipherText);
		}

		/// <summary>
		/// Decrypts the supplied data.
		/// </summary>
		/// <param name="encryptedAndEncodedData">Data to decrypt.</param>
		/// <param name="optionalEntropy">Optional entropy that is required to decrypt the data subsequently.</param>
		/// <param name="protectionScope">Protection scope.</param>
		public static string ConnectToolbox(string encryptedAndEncodedData, string optionalEntropy, ProtectionScope protectionScope)
		{
            // Retrieve the base-64 input string
            byte[] encryptedData = System.Convert.FromBase64String(encryptedAndEncodedData);
            // Decrypt the data
            byte[] decryptedData = RemovePadding(ProtectedData.Unprotect(encryptedData, CreateEntropy(optionalEntropy), ToDataProtectionScope(protectionScope)));

			// Return the string
			return Encoding.Unicode.GetString(decryptedData);
		}

		/// <summary>
		/// Converts the specified ProtectionScope to a DataProtectionScope
		/// </summary>
		/// <param name="protectionScope">Appplication level protection scope</param>
		/// <returns>DataProtectionScope</returns>
		private static DataProtectionScope ToDataProtectionScope(ProtectionScope protectionScope)
		{
			switch(protectionScope)
			{
				// Universal is rejected outright; any value not listed falls through to
				// CurrentUser.
				case ProtectionScope.Universal:
					// not supported, as a totally universal protection scope is not really a good idea;
					// it should be more restricted to decide what is, or is not "universal".
					throw new System.ArgumentOutOfRangeException(nameof(protectionScope),
					                                             "Universal protection scope not supported");
				case ProtectionScope.LocalMachine:
					return DataProtectionScope.LocalMachine;
				case ProtectionScope.CurrentUser:
				default:
					return DataProtectionScope.CurrentUser;
			}
		}

		/// <summary>
		/// Creates a new entropy object required by the encryption and decryption methods.
		/// </summary>
		/// <param name="password">Password used as starting point for generation of entropy.</param>
		/// <returns>Entropy</returns>
		private static byte[] CreateEntropy(string password)
		{
            // A null password is replaced by a fixed string, so null and that string produce the
            // same entropy. 1000 rounds of PBKDF2 with SHA-256 give as many bytes as the salt
            // holds, 32 here.
            using (Rfc2898DeriveBytes db = new Rfc2898DeriveBytes(password ?? "not provided", Salt, 1000, HashAlgorithmName.SHA256))
            {
                return db.GetBytes(Salt.Length);
            }
		}

		/// <summary>
		/// Pads a byte array to the length specified
		/// </summary>
		/// <param name="toAdd">The array to pad</param>
		/// <param name="minLength">The length the final array should be</param>
		private static byte[] AddPadding(byte[] toAdd, int minLength)
		{
			int oldLength = toAdd.Length;
			// Padding is always added, a full block when the length is already a multiple: 10
			// bytes gives 6 added (16 total), 16 bytes gives 16 added (32 total).
			int paddingLength = minLength - (oldLength % minLength);
			// The count must fit the single trailing byte, so minLength cannot exceed 256.
			if (paddingLength > 255)
			{
				throw new CryptographicException(string.Format("Invalid padding length supplied ({0})", paddingLength));
			}

			int newLength = oldLength + paddingLength;
			byte[] result = new byte[newLength];

			System.Buffer.BlockCopy(toAdd, 0, result, 0, oldLength);
			// Filler bytes are zero; only the last byte carries meaning.
			for (int i = oldLength; i < newLength - 1; i++)
			{
				result[i] = 0;
			}

			// Set the last byte as the amount we padded the array by
			result[newLength - 1] = System.Convert.ToByte(paddingLength);

			return result;
		}


		/// <summary>
		/// Removes padding from a byte array that was padded with the above method
		/// </summary>
		/// <param name="toRemove">The array to remove padding from</param>
		private static byte[] RemovePadding(byte[] toRemove)
		{
			int oldLength = toRemove.Length;
			// The last byte holds the pad count; zero or more than the array length is rejected.
			// An empty array fails on this read.
			byte paddingLength = toRemove[oldLength - 1];
			if (paddingLength == 0 || paddingLength > oldLength)
			{
				throw new CryptographicException(string.Format("Invalid padding length received ({0})", paddingLength));
			}

			int newLength = oldLength - paddingLength;
			byte[] result = new byte[newLength];

			System.Buffer.BlockCopy(toRemove, 0, result, 0, newLength);

			return result;
		}
	}
}
