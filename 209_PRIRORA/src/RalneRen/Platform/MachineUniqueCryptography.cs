using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Threading;
using System.Xml.Serialization;
using PRIRORA.RalneRen.Platform.Cryptography;
using PRIRORA.TalbeVik;
using PRIRORA.TalbeVik.Cryptography;
using PRIRORA.UtilsLib;

namespace PRIRORA.RalneRen.Platform
{
    /// <summary>
    /// Provides methods for encryption and decryption using a unique key per machine and product.
    /// </summary>
    /// <remarks>
    /// This implementation generates a machine-specific GUID and inserts it
    /// into the salt used to generate the key. Although the GUID is the same for all
    /// products running on a given machine, the PBKDF2 used must include a product-specific
    /// salt so that the generated key is different for each product.
    /// </remarks>
    internal static class MachineUniqueCryptography
    {
        private static readonly Byte[] subKeyPrefix;
        private static Guid machineGuid = Guid.Empty;

        static MachineUniqueCryptography()
        {
            if (Options.Options.IsBroadcastFamily)
            {
                subKeyPrefix = new Byte[] { 0x01, 0x01, 0x01, 0x01, 0x01, 0x01, 0x01, 0x01, 0x01, 0x01, 0x01, 0x01, 0x01, 0x01, 0x01, 0x01, 0x01, 0x01, 0x01, 0x01, 0x01, 0x01, 0x01, 0x01, 0x01, 0x01, 0x01, 0x01, 0x01, 0x01, 0x01, 0x01 };
            }
            else if (Options.Options.IsLiveFamily)
            {
                subKeyPrefix = new Byte[] { 0x02, 0x02, 0x02, 0x02, 0x02, 0x02, 0x02, 0x02, 0x02, 0x02, 0x02, 0x02, 0x02, 0x02, 0x02, 0x02, 0x02, 0x02, 0x02, 0x02, 0x02, 0x02, 0x02, 0x02, 0x02, 0x02, 0x02, 0x02, 0x02, 0x02, 0x02, 0x02 };
            }
            else if (Options.Options.IsDanteControllerFamily)
            {
                subKeyPrefix = new Byte[] { 0x03, 0x03, 0x03, 0x03, 0x03, 0x03, 0x03, 0x03, 0x03, 0x03, 0x03, 0x03, 0x03, 0x03, 0x03, 0x03, 0x03, 0x03, 0x03, 0x03, 0x03, 0x03, 0x03, 0x03, 0x03, 0x03, 0x03, 0x03, 0x03, 0x03, 0x03, 0x03 };
            }
            else if (Options.Options.IsNetworkIoUpdaterFamily)
            {
                subKeyPrefix = new Byte[] { 0x04, 0x04, 0x04, 0x04, 0x04, 0x04, 0x04, 0x04, 0x04, 0x04, 0x04, 0x04, 0x04, 0x04, 0x04, 0x04, 0x04, 0x04, 0x04, 0x04, 0x04, 0x04, 0x04, 0x04, 0x04, 0x04, 0x04, 0x04, 0x04, 0x04, 0x04, 0x04 };
            }
            else if (Options.Options.IsXlDeskFirmwareUpdaterFamily)
            {
                subKeyPrefix = new Byte[] { 0x05, 0x05, 0x05, 0x05, 0x05, 0x05, 0x05, 0x05, 0x05, 0x05, 0x05, 0x05, 0x05, 0x05, 0x05, 0x05, 0x05, 0x05, 0x05, 0x05, 0x05, 0x05, 0x05, 0x05, 0x05, 0x05, 0x05, 0x05, 0x05, 0x05, 0x05, 0x05 };
            }
            else if (Options.Options.IsExercisesFamily)
            {
                subKeyPrefix = new Byte[] { 0x06, 0x06, 0x06, 0x06, 0x06, 0x06, 0x06, 0x06, 0x06, 0x06, 0x06, 0x06, 0x06, 0x06, 0x06, 0x06, 0x06, 0x06, 0x06, 0x06, 0x06, 0x06, 0x06, 0x06, 0x06, 0x06, 0x06, 0x06, 0x06, 0x06, 0x06, 0x06 };
            }
            else if (Options.Options.IsGroupSnoopFamily)
            {
                subKeyPrefix = new Byte[] { 0x07, 0x07, 0x07, 0x07, 0x07, 0x07, 0x07, 0x07, 0x07, 0x07, 0x07, 0x07, 0x07, 0x07, 0x07, 0x07, 0x07, 0x07, 0x07, 0x07, 0x07, 0x07, 0x07, 0x07, 0x07, 0x07, 0x07, 0x07, 0x07, 0x07, 0x07, 0x07 };
            }
            else if (Options.Options.IsDanteDotNetTestFamily)
            {
                subKeyPrefix = new Byte[] { 0x08, 0x08, 0x08, 0x08, 0x08, 0x08, 0x08, 0x08, 0x08, 0x08, 0x08, 0x08, 0x08, 0x08, 0x08, 0x08, 0x08, 0x08, 0x08, 0x08, 0x08, 0x08, 0x08, 0x08, 0x08, 0x08, 0x08, 0x08, 0x08, 0x08, 0x08, 0x08 };
            }
            else if (Options.Options.IsDanteUpdateTestFamily)
            {
                subKeyPrefix = new Byte[] { 0x09, 0x09, 0x09, 0x09, 0x09, 0x09, 0x09, 0x09, 0x09, 0x09, 0x09, 0x09, 0x09, 0x09, 0x09, 0x09, 0x09, 0x09, 0x09, 0x09, 0x09, 0x09, 0x09, 0x09, 0x09, 0x09, 0x09, 0x09, 0x09, 0x09, 0x09, 0x09 };
            }
            else if (Options.Options.IsControlRoomCoreFamily)
            {
                subKeyPrefix = new Byte[] { 0x0A, 0x0A, 0x0A, 0x0A, 0x0A, 0x0A, 0x0A, 0x0A, 0x0A, 0x0A, 0x0A, 0x0A, 0x0A, 0x0A, 0x0A, 0x0A, 0x0A, 0x0A, 0x0A, 0x0A, 0x0A, 0x0A, 0x0A, 0x0A, 0x0A, 0x0A, 0x0A, 0x0A, 0x0A, 0x0A, 0x0A, 0x0A };
            }
            else
            {
                PriroraAssert.Fail("Unknown product family");
            }
        }

        /// <summary>
        /// Encrypts the specified value using the specified passphrase and scope.
        /// </summary>
        /// <param name="value">The value to encrypt.</param>
        /// <param name="passphrase">The passphrase to encrypt with, or NULL to use the default passphrase.</param>
        /// <param name="scope">The encryption scope to use.</param>
        /// <returns>The encrypted value.</returns>
        /// <exception cref="CryptographicException">If the universal encryption scope is specified, or machine-specific
        /// data does not exist and is not generatable.</exception>
        public static String Encrypt(String value, String passphrase, ProtectionScope scope)
        {
            // first make sure machine guid is generated, because if encrypt is called before decrypt
            // then it won't be generated until after the first encrypt; subsequent encrypt/decrypt calls then fail
            AcquireMachineGuid(true);

            return RensaviaCryptography.Encrypt(value, GenerateRensaviaKey(passphrase, scope));
        }

        /// <summary>
        /// Decrypts the specified value using the specified passphrase and scope.
        /// </summary>
        /// <param name="value">The value to decrypt.</param>
        /// <param name="passphrase">The passphrase to decrypt with, or NULL to use the default passphrase.</param>
        /// <param name="scope">The encryption scope to use.</param>
        /// <returns>The decrypted value.</returns>
        /// <exception cref="CryptographicException">If the universal encryption scope is specified, or machine-specific
        /// data does not exist.</exception>
        public static String Decrypt(String value, String passphrase, ProtectionScope scope)
        {
            AcquireMachineGuid(false);

            return RensaviaCryptography.Decrypt(value, GenerateRensaviaKey(passphrase, scope));
        }

        private static String MachineSpecificDataFilePath => Path.Combine(SystemFilePaths.ConfigFileDir, "MachineSpecificData.xml");

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Re-thrown as another exception type.")]
        private static void AcquireMachineGuid(Boolean generate)
        {
            if (!machineGuid.Equals(Guid.Empty)) return; // already gotten (or generated) for this machine

            try
            {
                // use a node-wide mutex to synchronize get/generate of machine specific data
                using (var mutex = new Mutex(false, "PrivoLin Machine Specific Data Sync"))
                {
                    var mutexAcquired = false;
                    try
                    {
                        try
                        {
                            mutexAcquired = mutex.WaitOne(5000, false);
                            if (!mutexAcquired) throw new TimeoutException("Timeout waiting for exclusive access");
                        }
                        catch (AbandonedMutexException)
                        {
                            // ok, just means another process/thread terminated while holding this mutex, but even then we still gained access to it
                            mutexAcquired = true;
                        }

                        // does machine specific data file already exist?
                        if (File.Exists(MachineSpecificDataFilePath))
                        {
                            // deserialize existing machine-specific data
                            MachineSpecificData msd = FileSerializableObject<MachineSpecificData>.DeserializeViaXmlSerializer(MachineSpecificDataFilePath);
                            if (msd != null)
                            {
                                if (msd.Version == 1)
                                {
                                    machineGuid = msd.MachineGuid;
                                }
                            }
                        }

                        // didn't already exist but are we allowed to generate it?
                        if (machineGuid.Equals(Guid.Empty))
                        {
                            if (generate)
                            {
                                // generate new machine specific guid
                                machineGuid = System.Guid.NewGuid();

                                var msd = new MachineSpecificData { Version = 1, MachineGuid = machineGuid };
                                FileSerializableObject<MachineSpecificData>.SerializeViaXmlSerializer(msd, MachineSpecificDataFilePath);
                            }
                            else
                            {
                                throw new CryptographicException("Cannot decrypt if machine-specific data doesn't exist");
                            }
                        }
                    }
                    finally
                    {
                        if (mutexAcquired) mutex.ReleaseMutex();
                    }
                }
            }
            catch (CryptographicException)
            {
                throw;
            }
            catch (Exception)
            {
                throw new CryptographicException("Unable to access machine-specific data");
            }
        }

        private static String GenerateRensaviaKey(String passphrase, ProtectionScope scope)
        {
            if (scope == ProtectionScope.Universal)
                throw new CryptographicException("Universal protection scope not supported");
            else
            {
                var salt = machineGuid.ToByteArray().Concat(subKeyPrefix).ToArray();
                using (var key = new Rfc2898DeriveBytes(passphrase ?? "not provided", salt))
                {
                    return Convert.ToBase64String(key.GetBytes(salt.Length));
                }
            }
        }
    }
}
