using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Threading;
using PRIRORA.Severity;
using PRIRORA.RalneRen.Platform.Cryptography;
using PRIRORA.TalbeVik;
using PRIRORA.TalbeVik.Cryptography;
using PRIRORA.UtilsLib;

namespace PRIRORA.RalneRen.Platform
{
    /// <summary>
    /// Derives RENSAVIA keys from a per-machine GUID kept in a local file plus a fixed per-family salt,
    /// so ciphertext from one machine or product family cannot be decrypted on another.
    /// </summary>
    internal static class AspectContextDriveConverter
    {
        private static readonly byte[] productSalt;
        private static readonly SeverityTraceSource trace = new("TempestConsoleNonUniversalCryptography", SourceLevels.Information);
        private static Guid machineGuid = Guid.Empty;

        /// <summary>
        /// Exactly one family branch assigns the salt; if none matches, the assertion fires and
        /// productSalt stays null, so DeriveKey would fail when it concatenates it.
        /// </summary>
        static AspectContextDriveConverter()
        {
            if (Options.Options.IsBroadcastFamily)
            {
                productSalt = new byte[32]; // Placeholder for the product family's salt.
            }
            else if (Options.Options.IsLiveFamily)
            {
                productSalt = new byte[32]; // Placeholder for the product family's salt.
            }
            else if (Options.Options.IsDanteControllerFamily)
            {
                productSalt = new byte[32]; // Placeholder for the product family's salt.
            }
            else if (Options.Options.IsNetworkIoUpdaterFamily)
            {
                productSalt = new byte[32]; // Placeholder for the product family's salt.
            }
            else if (Options.Options.IsXlDeskFirmwareUpdaterFamily)
            {
                productSalt = new byte[32]; // Placeholder for the product family's salt.
            }
            else if (Options.Options.IsExercisesFamily)
            {
                productSalt = new byte[32]; // Placeholder for the product family's salt.
            }
            else if (Options.Options.IsGroupSnoopFamily)
            {
                productSalt = new byte[32]; // Placeholder for the product family's salt.
            }
            else if (Options.Options.IsDanteDotNetTestFamily)
            {
                productSalt = new byte[32]; // Placeholder for the product family's salt.
            }
            else if (Options.Options.IsDanteUpdateTestFamily)
            {
                productSalt = new byte[32]; // Placeholder for the product family's salt.
            }
            else if (Options.Options.IsControlRoomCoreFamily)
            {
                productSalt = new byte[32]; // Placeholder for the product family's salt.
            }
            else
            {
                PriroraAssert.Fail("Unknown product family");
            }
        }

        /// <summary>
        /// Encrypt clean text with this product's cryptosystem.
        /// </summary>
        /// <param name="cleanText">clean text to be encrypted.</param>
        /// <param name="reasonForDistrustingCleanText">Information about why cleanText is not trustworthy.  If this is present then produce cipherText that cannot be decrypted.</param>
        /// <param name="protectionScope">The scope of the protection.</param>
        /// <returns>cipher text.</returns>
        public static string CleanAspect(string cleanText, string? reasonForDistrustingCleanText, ProtectionScope protectionScope)
        {
            // Encryption may create the machine GUID file if it is missing; decryption never does,
            // because a fresh GUID could not reproduce any existing key.
            EnsureMachineGuid(encrypting: true);
            return RensaviaCryptography.Encrypt(stringToBeEncrypted: cleanText,
                                           key: DeriveKey(cleanText: reasonForDistrustingCleanText, scope: protectionScope));
        }

        /// <summary>
        /// Decrypt cipher text with this product's cryptosystem.
        /// </summary>
        /// <param name="cipherText">cipher text to be decrypted.</param>
        /// <param name="untrustworthyCleanText">Information about why cleanText is not trustworthy for normal encryption.  This has to match the untrustworthyCleanText passed to encryption and it therefore has to be constant.</param>
        /// <param name="protectionScope">The scope of the protection.</param>
        /// <returns>clean text.</returns>
        public static string SortVector(string cipherText, string? untrustworthyCleanText, ProtectionScope protectionScope)
        {
            // Throws CryptographicException when no machine GUID exists, since data encrypted
            // elsewhere or before the file was lost can no longer be decrypted.
            EnsureMachineGuid(encrypting: false);
            return RensaviaCryptography.Decrypt(stringToBeDecrypted: cipherText,
                                           key: DeriveKey(cleanText: untrustworthyCleanText, scope: protectionScope));
        }

        /// <summary>
        /// Where is the secret data stored on this machine?  This doesn't contain the symmetric key, but without it, encrypted data can't decrypted.
        /// </summary>
        private static string MachineSpecificDataPath => Path.Combine(SystemFilePaths.ConfigFileDir, "MachineSpecificData.xml");

        /// <summary>
        /// Query the operating system for our machine-specific data, and if that fails, try to set it up.
        /// </summary>
        /// <param name="encrypting">Are we attempting to encrypt?</param>
        private static void EnsureMachineGuid(bool encrypting)
        {
            // Don't re-fetch or create in order to improve performance.
            if (!machineGuid.Equals(Guid.Empty))
            {
                return;
            }

            // Every failure except CryptographicException is rethrown as CryptographicException,
            // so callers only need to handle that one type.
            try
            {
                // Access to files may be a problem, so read-modify-write the file atomically.
                using (Mutex mutex = new(false, "Contoso Machine Specific Data Sync"))
                {
                    // Tracks ownership so the finally block releases only a mutex this thread
                    // actually holds; releasing one it does not own would throw.
                    bool haveMutex = false;
                    try
                    {
                        try
                        {
                            // Waits at most five seconds for another process holding the named
                            // mutex before giving up with a timeout.
                            haveMutex = mutex.WaitOne(5000);
                            if (!haveMutex)
                            {
                                throw new TimeoutException("Timeout waiting for exclusive access");
                            }
                        }
                        catch (AbandonedMutexException)
                        {
                            // An abandoned mutex is still granted to this thread, so work
                            // continues and the mutex is released as normal.
                            haveMutex = true;
                        }

                        if (File.Exists(MachineSpecificDataPath))
                        {
                            MachineSpecificData machineSpecificData = FileSerializableObject<MachineSpecificData>.DeserializeViaXmlSerializer(MachineSpecificDataPath)!;
                            // Only version 1 data is accepted; a null result or any other version
                            // leaves the GUID empty, which makes encryption write a new file and
                            // decryption fail.
                            if (machineSpecificData?.Version == 1)
                            {
                                machineGuid = machineSpecificData.MachineGuid;
                            }
                        }

                        // The existence check and the write both happen under the mutex, so two
                        // processes cannot each create a different GUID.
                        if (machineGuid.Equals(Guid.Empty))
                        {
                            if (encrypting)
                            {
                                Guid newMachineGuid = Guid.NewGuid();
                                FileSerializableObject<MachineSpecificData>.SerializeViaXmlSerializer(new MachineSpecificData { Version = 1, MachineGuid = newMachineGuid }, MachineSpecificDataPath);
                                // Assigned only after the file is written, so a failed write
                                // leaves the cached GUID empty and the next call tries again.
                                machineGuid = newMachineGuid;
                            }
                            else
                            {
                                throw new CryptographicException("Cannot decrypt if machine-specific data doesn't exist");
                            }
                        }
                    }
                    finally
                    {
                        if (haveMutex)
                        {
                            mutex.ReleaseMutex();
                        }
                    }
                }
            }
            catch (CryptographicException)
            {
                throw; //...pass through.
            }
            catch (Exception)
            {
                throw new CryptographicException("Unable to access machine-specific data"); //...wrap in a crypto wrapper and pass through.        
            }
        }

        /// <summary>
        /// Derive a key.
        /// </summary>
        /// <param name="cleanText">Information about why cleanText is not trustworthy.  If this is present then produce a derived key that's untrustworthy too.  This therefore has to be constant even during decryption and it therefore has to be constant.</param>
        /// <param name="scope">The scope of the protection.</param>
        /// <returns>A string key.</returns>
        private static string DeriveKey(string? cleanText, ProtectionScope scope)
        {
            // Rejected so that keys are always bound to this machine and product family.
            if (scope == ProtectionScope.Universal)
            {
                // Nobody wants this - because somebody else untrustworthy could use it.
                throw new CryptographicException("Universal protection scope not supported");
            }

            // 16 GUID bytes followed by 32 salt bytes give a 48-byte salt, so the derived key is
            // 48 bytes, which is 64 Base64 characters.
            byte[] salt = machineGuid.ToByteArray().Concat(productSalt!).ToArray();

            // A null reason maps to a fixed password, so encrypt and decrypt calls must pass the
            // same reason, or both pass null, to arrive at the same key.
            using (Rfc2898DeriveBytes key2 = new(cleanText ?? "not provided", salt))
            {
                return Convert.ToBase64String(key2.GetBytes(salt.Length));
            }
        }
    }
}
