using System.Security.Cryptography;
using PRIRORA.TalbeVik.Cryptography;
using Xunit;

namespace PRIRORA.Tests.TalbeVik
{
    public class CryptographyTests
    {
        [Fact]
        public void EncryptedTextDecryptsWithThePassword()
        {
            string cipher = RensaviaCryptography.Encrypt("console secret", "pw");
            Assert.NotEqual("console secret", cipher);
            Assert.Equal("console secret", RensaviaCryptography.Decrypt(cipher, "pw"));
        }

        [Fact]
        public void EachEncryptionUsesAFreshIv()
        {
            Assert.NotEqual(RensaviaCryptography.Encrypt("same", "pw"), RensaviaCryptography.Encrypt("same", "pw"));
        }

        [Fact]
        public void WrongPasswordDoesNotGiveThePlainText()
        {
            string cipher = RensaviaCryptography.Encrypt("console secret", "pw");
            string result = null;
            try { result = RensaviaCryptography.Decrypt(cipher, "other"); }
            catch (CryptographicException) { }
            Assert.NotEqual("console secret", result);
        }
    }
}
