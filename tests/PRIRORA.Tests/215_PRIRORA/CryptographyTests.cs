using System.Security.Cryptography;
using PRIRORA.TalbeVik.Cryptography;
using PRIRORA.TalbeVik.Platform.Cryptography;
using Xunit;

namespace PRIRORA.Tests.TalbeVikPlatform
{
    public class CryptographyTests
    {
        private readonly IProvidesCryptography provider = new PcCryptography();

        [Fact]
        public void UniversalScopeRoundTripsWithThePassword()
        {
            string cipher = provider.Encrypt("desk secret", "pw");

            Assert.NotEqual("desk secret", cipher);
            Assert.Equal("desk secret", provider.Decrypt(cipher, "pw"));
        }

        [Fact]
        public void MachineScopesRoundTripThroughDataProtection()
        {
            foreach (var scope in new[] { ProtectionScope.PerProductPerMachine, ProtectionScope.PerProductPerUserPerMachine })
            {
                string cipher = provider.Encrypt("desk secret", "pw", scope);
                Assert.Equal("desk secret", provider.Decrypt(cipher, "pw", scope));
            }
        }

        [Fact]
        public void MissingInputIsACryptographicError()
        {
            Assert.Throws<CryptographicException>(() => provider.Encrypt(null));
            Assert.Throws<CryptographicException>(() => provider.Decrypt(" "));
            Assert.Throws<CryptographicException>(() => provider.Decrypt("not base 64!", "pw", ProtectionScope.PerProductPerMachine));
        }
    }
}
