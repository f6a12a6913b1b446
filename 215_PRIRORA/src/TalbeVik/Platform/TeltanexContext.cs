namespace PRIRORA.TalbeVik.Platform
{
	using System;
	using System.Security.Cryptography;
	using System.Text;

	using PRIRORA.TalbeVik.Cryptography;

	using PRIRORA.UtilsLib;

	/// <summary>
	/// Provides a simple wrapper around one of the Windows CryptoAPI calls.
	/// </summary>
	/// <remarks>
	/// <para>
	/// Most clients will only need to use the static methods; there is no
	/// need to create an instance of this class.
	/// </para>
	/// </remarks>
	internal static class TeltanexContext
	{
		/// <summary>
		/// Used to derive the encryption key for this application.
		/// </summary>
		private static readonly byte[] DeriveKey;

		/// <summary>
		/// Initializes the <see cref="TeltanexContext"/> class.
		/// </summary>
		static TeltanexContext()
		{
			// Each product family sets its own DeriveKey. That key is the PBKDF2 salt, and its
			// length (32) sets the size of the derived entropy. Data protected by one family
			// cannot be decrypted by another.
			if (Options.Options.IsBroadcastFamily)
			{
				DeriveKey = new byte[32];
			}
			else if (Options.Options.IsLiveFamily)
			{
				DeriveKey = new byte[32];
			}
			else if (Options.Options.IsDanteControllerFamily)
			{
				DeriveKey = new byte[32];
			}
			else if (Options.Options.IsNetworkIoUpdaterFamily)
			{
				DeriveKey = new byte[32];
			}
			else if (Options.Options.IsXlDeskFirmwareUpdaterFamily)
			{
				DeriveKey = new byte[32];
			}
			else if (Options.Options.IsExercisesFamily)
			{
				DeriveKey = new byte[32];
			}
			else if (Options.Options.IsGroupSnoopFamily)
			{
				DeriveKey = new byte[32];
			}
			else if (Options.Options.IsDanteDotNetTestFamily)
			{
				DeriveKey = new byte[32];
			}
			else if (Options.Options.IsDanteUpdateTestFamily)
			{
				DeriveKey = new byte[32];

			}
			else if (Options.Options.IsControlRoomCoreFamily)
			{
				DeriveKey = new byte[32];
			}
			else
			{
				PriroraAssert.Fail("Unknown product family");
			}
		}

		/// <summary>
		/// The block size required by the encryption algorithm.
		/// </summary>
		private const int BlockSize = 16;

		/// <summary>
		/// Encrypts a piece of text with the product specific key.
		/// </summary>
		/// <param name="input">The text to encrypt.</param>
		/// <param name="salt">Distinct input to the password derivation function.</param>
		/// <param name="scope">Whether sharing this data is restricted to the same account, or to the same computer.</param>
		/// <returns>The encrypted text, which can be passed to <see cref="Decrypt" /> to transform it back to clear text.</returns>
		public static string Encrypt(string input, string salt, ProtectionScope scope)
		{
			// The text is encoded as UTF-16, so the byte count is always even. The bytes are
			// padded before DPAPI protects them, and Decrypt strips the padding after
			// unprotecting.
			return Convert.ToBase64String(
				ProtectedData.Protect(
					PadCleartext(Encoding.Unicode.GetBytes(input), TeltanexContext.BlockSize),
					DeriveCryptoSalt(salt),
					DeriveScope(scope)
				));
		}

		/// <summary>
		/// Decrypts a chunk of encrypted text.
		/// </summary>
		/// <param name="input">The ciphertext to decrypt.</param>
		/// <param name="salt">Distinct input to the password derivation function.</param>
		/// <param name="scope">Whether sharing this data is restricted to the same account, or to the same computer.</param>
		/// <returns>The clear text version of the input ciphertext.</returns>
		public static string Decrypt(string input, string salt, ProtectionScope scope)
		{
			// The salt and scope must match the ones used in Encrypt, otherwise Unprotect throws a
			// CryptographicException.
			byte[] paddedCleartext = ProtectedData.Unprotect(Convert.FromBase64String(input), DeriveCryptoSalt(salt), DeriveScope(scope));
			byte[] cleartext = StripPadding(paddedCleartext);

			return Encoding.Unicode.GetString(cleartext);
		}

		/// <summary>
		/// Maps our constant onto the constant used by CryptoAPI.
		/// </summary>
		/// <param name="scope">The scope to be converted.</param>
		/// <returns>The equivalent API scope.</returns>
		private static DataProtectionScope DeriveScope(ProtectionScope scope)
		{
			switch (scope)
			{
				case ProtectionScope.Universal:
					// DPAPI can only bind data to a user or to a machine, so there is no mapping
					// for Universal.
					throw new ArgumentOutOfRangeException("protectionScope", "Universal protection scope not supported");
				case ProtectionScope.UserAccount:
					return DataProtectionScope.CurrentUser;
				case ProtectionScope.Computer:
					return DataProtectionScope.LocalMachine;
				default:                    // any other value is treated as UserAccount
					return DataProtectionScope.CurrentUser;
			}
		}

		/// <summary>
		/// Derives the CryptoAPI salt value i.e. entropy used to encrypt the data.
		/// </summary>
		/// <param name="salt">Caller-specified input value to be used fo derive the crypto salt value.</param>
		/// <remarks>The supplied salt is combined with the product key using PBKDF2 (HMAC-SHA256)
		/// to produce a value of the product key's length.
		/// </remarks>
		/// <returns>A byte array suitable for passing to <see cref="ProtectedData.Protect" />.</returns>
		private static byte[] DeriveCryptoSalt(string salt)
		{
			// A null salt is replaced by a fixed string, so null and that literal derive the same
			// entropy. Changing the string, the iteration count (1000) or the hash makes
			// previously stored ciphertext undecryptable.
			using (var rfc2898 = new Rfc2898DeriveBytes(salt ?? "not provided", DeriveKey, 1000, HashAlgorithmName.SHA256))
			{
				return rfc2898.GetBytes(TeltanexContext.DeriveKey.Length);
			}
		}

		/// <summary>
		/// Pads the cleartext as required by the encryption algorithm.
		/// </summary>
		/// <remarks>
		/// Padding is always added; if the cleartext is already a multiple of the block size,
		/// then a whole block is appended. This ensures that the pad length can always be
		/// deduced from the cipher text.
		/// </remarks>
		/// <param name="cleartext">Clear text input to be padded.</param>
		/// <param name="blockSize">Required block size.</param>
		/// <returns>The cleartext plus padding.</returns>
		private static byte[] PadCleartext(byte[] cleartext, int blockSize)
		{
			int clearLength = cleartext.Length;
			// padLength is always between 1 and blockSize. For example, 10 bytes get 6 bytes of
			// padding to reach 16, and 16 bytes get a whole extra block to reach 32. The check
			// below can only trip if blockSize is above 255.
			int padLength = blockSize - clearLength % blockSize;

			if (padLength > 255)
			{
				throw new CryptographicException(string.Format("Invalid padding length supplied ({0})", padLength));
			}

			int paddedLength = clearLength + padLength;
			byte[] padded = new byte[paddedLength];

			// copy the clear text across
			Buffer.BlockCopy(cleartext, 0, padded, 0, clearLength);

			// fill the pad with zeros; except last character
			for (int i = clearLength; i < paddedLength - 1; i++)
			{
				padded[i] = 0;
			}

			// last char is the pad length
			padded[paddedLength - 1] = (byte)padLength;

			return padded;
		}

		/// <summary>
		/// STRIPs the padding from the cleartext.
		/// </summary>
		/// <param name="paddedCleartext">The padded cleartext.</param>
		/// <returns>The cleartext version.</returns>
		private static byte[] StripPadding(byte[] paddedCleartext)
		{
			int paddedLength = paddedCleartext.Length;
            byte padLength = paddedCleartext[paddedLength - 1];

			// Only the final length byte is validated, not the zero bytes before it. A length
			// larger than the buffer would otherwise make the copy fail.
			if (padLength == 0 || padLength > paddedLength)
			{
				throw new CryptographicException(string.Format("Invalid padding length received ({0})", padLength));
			}

			int clearLength = paddedLength - padLength;
			byte[] cleartext = new byte[clearLength];

			Buffer.BlockCopy(paddedCleartext, 0, cleartext, 0, clearLength);

			return cleartext;
		}
	}
}
