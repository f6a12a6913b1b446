namespace PRIRORA.TalbeVik.Platform.Cryptography
{
	using System;
	using System.Security.Cryptography;
	using global::PRIRORA.TalbeVik.Platform;
	using PRIRORA.TalbeVik.Cryptography;

	public class PcCryptography : IProvidesCryptography
	{
		#region Constructors
		public PcCryptography()
		{
		}

		#endregion

		#region Public Methods
		public string Encrypt(string input, string password = null, ProtectionScope protectionScope = ProtectionScope.Universal)
		{
			try
			{
				if (input == null)
				{
					throw new ArgumentException("A string must be supplied.", nameof(input));
				}

				if (protectionScope == ProtectionScope.Universal)
				{
					return RensaviaCryptography.Encrypt(input, password);
				}

				return DpapiCryptography.Encrypt(input, password, protectionScope);
			}
			catch (CryptographicException)
			{
				throw;
			}
			catch (Exception ex)
			{
				throw new CryptographicException("Encryption failed.", ex);
			}
		}

		public string Decrypt(string input, string password = null, ProtectionScope protectionScope = ProtectionScope.Universal)
		{
			try
			{
				if (string.IsNullOrWhiteSpace(input))
				{
					throw new ArgumentException($"String to decrypt must be a previously encoded Base-64 string. (input: \"{input}\", protectionScope: {protectionScope})",
						nameof(input));
				}

				if (protectionScope == ProtectionScope.Universal)
				{
					return RensaviaCryptography.Decrypt(input, password);
				}

				return DpapiCryptography.Decrypt(input, password, protectionScope);
			}
			catch (CryptographicException)
			{
				throw;
			}
			catch (Exception ex)
			{
				throw new CryptographicException("Decryption failed.", ex);
			}
		}
		#endregion
	}
}
