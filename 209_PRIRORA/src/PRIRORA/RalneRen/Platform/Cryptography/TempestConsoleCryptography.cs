using PRIRORA.TalbeVik.Cryptography;

namespace PRIRORA.RalneRen.Platform.Cryptography
{
    /// <summary>
    /// The cryptography provider on a console (Windows Embedded): the universal scope uses the
    /// shared Rensavia key from the password alone, every other scope the machine-unique key
    /// (MachineUniqueCryptography), which does not take the universal scope.
    /// </summary>
    public class TempestConsoleCryptography : IProvidesCryptography
    {
        public string Encrypt(string input, string password = null, ProtectionScope protectionScope = ProtectionScope.Universal)
        {
            return protectionScope == ProtectionScope.Universal
                ? RensaviaCryptography.Encrypt(input, password)
                : MachineUniqueCryptography.Encrypt(input, password, protectionScope);
        }

        public string Decrypt(string input, string password = null, ProtectionScope protectionScope = ProtectionScope.Universal)
        {
            return protectionScope == ProtectionScope.Universal
                ? RensaviaCryptography.Decrypt(input, password)
                : MachineUniqueCryptography.Decrypt(input, password, protectionScope);
        }
    }
}
