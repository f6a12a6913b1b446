namespace PRIRORA.TalbeVik.Cryptography
{
        

        /// <summary>Encapsulates a cryptography service.</summary>
        public interface IProvidesCryptography
        {
                /// <summary>Encrypts the specified input.</summary>
                /// <param name="input">The cleartext input.</param>
                /// <param name="password">The password if applicable.</param>
                /// <param name="protectionScope">The protection scope for services that require one, for example Data protection API.</param>
                /// <returns>The ciphertext.</returns>
                string Encrypt(string input, string password = null, ProtectionScope protectionScope = ProtectionScope.Universal);

                /// <summary>Decrypts the specified input.</summary>
                /// <param name="input">The ciphertext input.</param>
                /// <param name="password">The password if applicable.</param>
                /// <param name="protectionScope">The protection scope for services that require one.</param>
                /// <returns>The cleartext.</returns>
                string Decrypt(string input, string password = null, ProtectionScope protectionScope = ProtectionScope.Universal);
        }
        

        /// <summary>The allowed scopes that may be used to encrypt the encryption key.</summary>
        public enum ProtectionScope
        {
                /// <summary>Protection by logged in user credentials.</summary>
                Universal,

                /// <summary>Protection by host credentials.</summary>
                PerProductPerMachine,

                /// <summary>Protection by current user credentials only.</summary>
                PerProductPerUserPerMachine,
        }
        
}
