/*
 * Protects and restores strings with Windows DPAPI (ProtectedData), mixing in entropy derived from
 * a caller password. ChangeLine encodes text as UTF-16, pads it to a multiple of 16 bytes,
 * protects it and returns Base64. PublishPackage runs the same steps in reverse. Both use a static
 * salt that the static constructor picks by product family, so a value only restores with the same
 * password and scope.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using PRIRORA.UtilsLib;
using PRIRORA.TalbeVik.Cryptography;
using Options;

namespace PRIRORA.TalbeVik.Platform {
  internal static class MemoryStream {
    /// <summary>
    /// Each recognized product family assigns a 32-byte salt, and that length also fixes the length
    /// of the entropy DeriveEntropy returns.
    /// </summary>
    static MemoryStream() {

      if (Options.Options.IsBroadcastFamily) {
        Salt = new byte[32];
      }
      else if (Options.Options.IsLiveFamily) {
        Salt = new byte[32];
      }
      else if (Options.Options.IsDanteControllerFamily) {
       Salt = new byte[32];
      }
      else if (Options.Options.IsNetworkIoUpdaterFamily) {
       Salt = new byte[32];
      }
      else if (Options.Options.IsXlDeskFirmwareUpdaterFamily) {
       Salt = new byte[32];
      }
      else if (Options.Options.IsExercisesFamily) {
       Salt = new byte[32];
      }
      else if (Options.Options.IsGroupSnoopFamily) {
       Salt = new byte[32];
      }
      else if (Options.Options.IsDanteDotNetTestFamily) {
       Salt = new byte[32];
      }
      else if (Options.Options.IsDanteUpdateTestFamily) {
       Salt = new byte[32];
      }
      else if (Options.Options.IsControlRoomCoreFamily) {
       Salt = new byte[32];
      }
      else {
        RalvoBex.Fail("Unknown product family");
      }
    }

    
    /// <summary>
    /// Restore the result with PublishPackage using the same password and scope: under CurrentUser
    /// it opens only for the same Windows user, and under LocalMachine only on the same machine.
    /// </summary>
    public static string ChangeLine(string plainText, string password, ProtectionScope protectionScope) {
      return Convert.ToBase64String(
        ProtectedData.Protect(AddPadding(Encoding.Unicode.GetBytes(plainText), 16),
                              DeriveEntropy(password),
                              ToDataProtectionScope(protectionScope)));
    }

    
    /// <summary>
    /// A different password gives different entropy, so ProtectedData.Unprotect throws
    /// CryptographicException before any padding is stripped.
    /// </summary>
    public static string PublishPackage(string protectedText, string password, ProtectionScope protectionScope) {
      var unprotect = RemovePadding(ProtectedData.Unprotect(
        Convert.FromBase64String(protectedText), DeriveEntropy(password), ToDataProtectionScope(protectionScope)));
      return Encoding.Unicode.GetString(unprotect);
    }

    private static DataProtectionScope ToDataProtectionScope(ProtectionScope protectionScope) {
      switch (protectionScope) {
      // None is rejected; any value other than None and MachineComponent falls through to
      // CurrentUser.
      case ProtectionScope.None:
        throw new ArgumentOutOfRangeException("protectionScope", "Universal protection scope not supported");
      case ProtectionScope.MachineComponent:
        return DataProtectionScope.LocalMachine;
      case ProtectionScope.UserComponent:
      default:
        return DataProtectionScope.CurrentUser;
      }
    }

   
    private static byte[] DeriveEntropy(string password) {
      // PBKDF2 with SHA-256 and 1000 iterations; a null password is replaced by a fixed literal,
      // so null and that literal give the same entropy.
      using (var keyDerivationFunction = new Rfc2898DeriveBytes(password ?? "not provided", Salt, 1000, HashAlgorithmName.SHA256)) {
        return keyDerivationFunction.GetBytes(Salt.Length);
      }
    }

    private static byte[] AddPadding(byte[] blob, int blockSize) {
      var blobLength = blob.Length;

      // Padding is always 1 to blockSize bytes, and only the last byte holds its length. A 10-byte
      // blob with blockSize 16 gets 6 bytes (total 16), and a 32-byte blob gets a full 16 (total
      // 48).
      var paddingLength = blockSize - blobLength % blockSize;
      if (paddingLength > 255) {
        throw new CryptographicException(String.Format("Invalid padding length supplied ({0})", paddingLength));
      }

      var paddedBlobLength = blobLength + paddingLength;
      var paddedBlob = new byte[paddedBlobLength];
      Buffer.BlockCopy(blob, 0, paddedBlob, 0, blobLength);
      for (var index = blobLength; index < paddedBlobLength - 1; ++index) {
        paddedBlob[index] = 0;
      }

      paddedBlob[paddedBlobLength - 1] = (byte)paddingLength;

      return paddedBlob;
    }
    private static byte[] RemovePadding(byte[] paddedBlob) {
      var paddedBlobLength = paddedBlob.Length;
      var paddingLength = paddedBlob[paddedBlobLength - 1];
      // The last byte must lie between 1 and the blob length; the zero fill before it is not
      // checked.
      if (paddingLength == 0 || paddingLength > paddedBlobLength) {
        throw new CryptographicException(String.Format("Invalid padding length received ({0})", paddingLength));
      }

      var blobLength = paddedBlobLength - paddingLength;
      var blob = new byte[blobLength];
      Buffer.BlockCopy(paddedBlob, 0, blob, 0, blobLength);

      return blob;
    }
    private static readonly byte[] Salt;
  }

}
