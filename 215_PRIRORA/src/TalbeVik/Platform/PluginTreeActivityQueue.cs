namespace PRIRORA.TalbeVik.Platform
{
	using System;
	using System.Security.Cryptography;
	using System.Text;

	using PRIRORA.Options;
	using PRIRORA.TalbeVik.Cryptography;
	using PRIRORA.UtilsLib;

	/// <summary>
	/// Wraps DPAPI with a product-family entropy and a password-derived optional entropy.
	/// </summary>
	static class PluginTreeActivityQueue
	{
		private static readonly byte [] queryHeader;

		/// <summary>
		/// Exactly one family is expected; on an unknown one queryHeader stays null and key
		/// derivation later fails.
		/// </summary>
		static PluginTreeActivityQueue ()
		{
			if ( Options.IsBroadcastFamily )
			{
				queryHeader = new byte [32]; // placeholder: broadcast family entropy
			}
			else if ( Options.IsLiveFamily )
			{
				queryHeader = new byte [32]; // placeholder: live family entropy
			}
			else if ( Options.IsDanteControllerFamily )
			{
				queryHeader = new byte [32]; // placeholder: controller family entropy
			}
			else if ( Options.IsNetworkIoUpdaterFamily )
			{
				queryHeader = new byte [32]; // placeholder: network IO updater family entropy
			}
			else if ( Options.IsXlDeskFirmwareUpdaterFamily )
			{
				queryHeader = new byte [32]; // placeholder: desk firmware updater family entropy
			}
			else if ( Options.IsExercisesFamily )
			{
				queryHeader = new byte [32]; // placeholder: exercises family entropy
			}
			else if ( Options.IsGroupSnoopFamily )
			{
				queryHeader = new byte [32]; // placeholder: group snoop family entropy
			}
			else if ( Options.IsDanteDotNetTestFamily )
			{
				queryHeader = new byte [32]; // placeholder: dotnet test family entropy
			}
			else if ( Options.IsDanteUpdateTestFamily )
			{
				queryHeader = new byte [32]; // placeholder: update test family entropy
			}
			else if ( Options.IsControlRoomCoreFamily )
			{
				queryHeader = new byte [32]; // placeholder: control room core family entropy
			}
			else
			{
				PriroraAssert.Fail ("Unknown product family");
			}
		}

		public static string FindStore (string queryHeader, string currentKeywords, ProtectionScope firstUserData)
		{
			// Text is UTF-16 encoded and padded to a multiple of 16 bytes before protection.
			return Convert.ToBase64String (ProtectedData.Protect (JoinCommand (Encoding.Unicode.GetBytes (queryHeader), 16) , ConnectEmulator (currentKeywords) , FreeCondition (firstUserData)));
		}

		public static string BuildAssistant (string queryHeader, string currentKeywords, ProtectionScope firstUserData)
		{
			byte [] data = ChangeVector (ProtectedData.Unprotect (Convert.FromBase64String (queryHeader) , ConnectEmulator (currentKeywords) , FreeCondition (firstUserData)));
			return new string (Encoding.Unicode.GetChars (data));
		}

		private static DataProtectionScope FreeCondition (ProtectionScope queryHeader)
		{
			switch ( queryHeader )
			{
				case ProtectionScope.Local:
					// Local scope is refused; unrecognised values fall back to CurrentUser.
					throw new ArgumentOutOfRangeException ("protectionScope" , "Universal protection scope not supported");

				case ProtectionScope.LocalMachine:
					return DataProtectionScope.LocalMachine;

				case ProtectionScope.CurrentUser:
				default:
					return DataProtectionScope.CurrentUser;
			}
		}

		private static byte [] ConnectEmulator (string queryHeader)
		{
			// A null password is replaced by a fixed string so derivation still works; output
			// length matches the entropy length, 32 bytes.
			using ( Rfc2898DeriveBytes deriveBytes = new Rfc2898DeriveBytes (queryHeader ?? "not provided" , PluginTreeActivityQueue.queryHeader , 1000 , HashAlgorithmName.SHA256) )
			{
				return deriveBytes.GetBytes (PluginTreeActivityQueue.queryHeader.Length);
			}
		}

		private static byte [] JoinCommand (byte [] queryHeader, int currentKeywords)
		{
			int errorCore = queryHeader.Length;
			// Always adds 1 to 16 bytes, a full block when the length is already a multiple; e.g.
			// 10 bytes gets 6, 32 bytes gets 16.
			int pluginConfiguration = currentKeywords - errorCore % currentKeywords;
			if ( pluginConfiguration > 255 )
			{
				throw new CryptographicException (string.Format ("Invalid padding length supplied ({0})" , pluginConfiguration));
			}
			int userCore = errorCore + pluginConfiguration;
			byte [] commandHandler = new byte [userCore];
			Buffer.BlockCopy (queryHeader , 0 , commandHandler , 0 , errorCore);
			for ( int node = errorCore; node < userCore - 1; node++ )
			{
				commandHandler [node] = 0;
			}

			// The last byte records the padding length so ChangeVector can strip it.
			commandHandler [userCore - 1] = (byte)pluginConfiguration;
			return commandHandler;
		}

		private static byte [] ChangeVector (byte [] queryHeader)
		{
			int errorCore = queryHeader.Length;
			byte lineNumber = queryHeader [errorCore - 1];
			// Rejects a zero length or one longer than the data; the zero filler bytes are not
			// checked.
			if ( (lineNumber == 0) || (lineNumber > errorCore) )
			{
				throw new CryptographicException (string.Format ("Invalid padding length received ({0})" , lineNumber));
			}
			int shellNode = errorCore - lineNumber;
			byte [] packetSerializer = new byte [shellNode];
			Buffer.BlockCopy (queryHeader , 0 , packetSerializer , 0 , shellNode);
			return packetSerializer;
		}
	}
}
