namespace PRIRORA.TalbeVik.Platform
{
	using System;
	using System.Security.Cryptography;
	using System.Text;
	using Options;
	using PRIRORA.TalbeVik.Cryptography;
	using PRIRORA.UtilsLib;

	internal static class DpapiCryptography
	{
		#region Constants
		private const int PaddingLength = 16;
		#endregion

		#region Static Fields
		private static readonly byte[] SaltValue;
		#endregion

		#region Constructors
		static DpapiCryptography()
		{
			if (Options.IsBroadcastFamily)
			{
				// Placeholder: product-specific 32-byte salt
				SaltValue = new byte[32];
			}
			else if (Options.IsLiveFamily)
			{
				// Placeholder: product-specific 32-byte salt
				SaltValue = new byte[32];
			}
			else if (Options.IsDanteControllerFamily)
			{
				// Placeholder: product-specific 32-byte salt
				SaltValue = new byte[32];
			}
			else if (Options.IsNetworkIoUpdaterFamily)
			{
				// Placeholder: product-specific 32-byte salt
				SaltValue = new byte[32];
			}
			else if (Options.IsXlDeskFirmwareUpdaterFamily)
			{
				// Placeholder: product-specific 32-byte salt
				SaltValue = new byte[32];
			}
			else if (Options.IsExercisesFamily)
			{
				// Placeholder: product-specific 32-byte salt
				SaltValue = new byte[32];
			}
			else if (Options.IsGroupSnoopFamily)
			{
				// Placeholder: product-specific 32-byte salt
				SaltValue = new byte[32];
			}
			else if (Options.IsDanteDotNetTestFamily)
			{
				// Placeholder: product-specific 32-byte salt
				SaltValue = new byte[32];
			}
			else if (Options.IsDanteUpdateTestFamily)
			{
				// Placeholder: product-specific 32-byte salt
				SaltValue = new byte[32];
			}
			else if (Options.IsControlRoomCoreFamily)
			{
				// Placeholder: product-specific 32-byte salt
				SaltValue = new byte[32];
			}
			else
			{
                PriroraAssert.Fail("Unknown product family");
			}
		}
		#endregion

		#region Public Methods 

		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope",
			Justification = "Would have to create a temporary variable")]
		public static string Encrypt(string input, string password, ProtectionScope protectionScope)
		{
			return Convert.ToBase64String(
				ProtectedData.Protect(AppendPadding(Encoding.Unicode.GetBytes(input), PaddingLength), DeriveKey(password), ConvertScope(protectionScope)));
		}

		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope",
			Justification = "Would have to create a temporary variable")]
		public static string Decrypt(string input, string password, ProtectionScope protectionScope)
		{
			var unprotectedBytes =
				RemovePadding(ProtectedData.Unprotect(Convert.FromBase64String(input), DeriveKey(password), ConvertScope(protectionScope)));
			return Encoding.Unicode.GetString(unprotectedBytes);
		}
		#endregion

		#region Other Methods
		private static DataProtectionScope ConvertScope(ProtectionScope protectionScope)
		{
			switch (protectionScope)
			{
				case ProtectionScope.Universal:
					throw new ArgumentOutOfRangeException(nameof(protectionScope), "Universal protection scope not supported");
				case ProtectionScope.PerProductPerMachine:
					return DataProtectionScope.LocalMachine;
				default:
					return DataProtectionScope.CurrentUser;
			}
		}

		private static byte[] DeriveKey(string password)
		{
			using (var key = new Rfc2898DeriveBytes(password ?? "not provided", SaltValue, 1000, HashAlgorithmName.SHA256))
			{
				return key.GetBytes(SaltValue.Length);
			}
		}

		private static byte[] AppendPadding(byte[] originalBytes, int paddingModulus)
		{
			int originalLength = originalBytes.Length;
			int paddingLength = paddingModulus - originalLength % paddingModulus;
			if (paddingLength > 0xff)
			{
				throw new CryptographicException($"Invalid padding length supplied ({paddingLength})");
			}

			int totalLength = originalLength + paddingLength;
			var paddedBytes = new byte[totalLength];
			Buffer.BlockCopy(originalBytes, 0, paddedBytes, 0, originalLength);
			for (int i = originalLength; i < totalLength - 1; i++)
			{
				paddedBytes[i] = 0;
			}

			paddedBytes[totalLength - 1] = (byte)paddingLength;
			return paddedBytes;
		}

		private static byte[] RemovePadding(byte[] paddedBytes)
		{
			int originalLength = paddedBytes.Length;
			byte paddingLength = paddedBytes[originalLength - 1];
			if (paddingLength == 0 || paddingLength > originalLength)
			{
				throw new CryptographicException($"Invalid padding length received ({paddingLength})");
			}

			int actualLength = originalLength - paddingLength;
			var byteArray = new byte[actualLength];
			Buffer.BlockCopy(paddedBytes, 0, byteArray, 0, actualLength);
			return byteArray;
		}
		#endregion
	}
}
