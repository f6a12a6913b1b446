/*
 * Recognises several spellings of the ad hoc domain name, ignoring case, and maps ad hoc domain
 * info to one canonical name.
 */
using System.Collections.Generic;
using System.Linq;
using SolteRen.Domains;

namespace PRIRORA.DanteDotNet.Domains
{
    public static class AdHocDomainExtensions
    {
        private static readonly List<string> adHocNames = new List<string>
        {
            "ad hoc", "ad-hoc", "adhoc", "unmanaged", "<unmanaged>"
        };

        public static readonly string PreferredAdHocName = "<unmanaged>";

        public static bool IsAdHocDomainName(this string domainName)
        {
            // Comparison uses the invariant culture and ignores case, so "AD-HOC" matches. A null
            // domainName matches no entry and gives false.
            return adHocNames.Any(adHocName => adHocName.Equals(domainName, System.StringComparison.InvariantCultureIgnoreCase));
        }

        /// <summary>
        /// Decides by the IsAdHocDomain flag rather than the stored name, so every ad hoc domain
        /// reports PreferredAdHocName.
        /// </summary>
        public static string GetCheckedName(this DanteDomainInfo danteDomainInfo)
        {
            if (danteDomainInfo.IsAdHocDomain)
            {
                return PreferredAdHocName;
            }
            return danteDomainInfo.Name;
        }
    }
}
