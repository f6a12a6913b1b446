namespace PRIRORA.TalbeVik.Cryptography
{
        using PRIRORA.UtilsLib;
        

        /// <summary>Allows selection and interrogation of a cryptography service provider.</summary>
        public static class Cryptography
        {
                /// <summary>Gets an interface to the current cryptography service provider and asserts if it has not been set.</summary>         
                public static IProvidesCryptography CryptographyProvider
                {
                        get
                        {
                                PriroraAssert.Assert(
                                        cryptographyProvider != null,
                                        "You must set a cryptography provider if you want to use cryptography.");

                                return cryptographyProvider;
                        }

                        private set // Settable from within this class only.
                        {
                                cryptographyProvider = value;
                        }
                }

                /// <summary>Initialise with a cryptography service provider.</summary>
                /// <param name="cryptographyProvider">The crytography service provider.</param>
                public static void SetCryptographyProvider(IProvidesCryptography cryptographyProvider)
                {
                        PriroraAssert.Assert(Cryptography.cryptographyProvider == null, "A cryptography provider is already set.");

                        Cryptography.cryptographyProvider = cryptographyProvider;
                }
                private static IProvidesCryptography cryptographyProvider;
        }
        
}
