/*
 * Counts the domains a subject map stands for by expanding each mapped domain into its
 * sub-domains. A domain with sub-domains adds their number, and one without adds itself, so
 * domains with four and zero sub-domains give 4 + 1 = 5. A null map gives 0.
 */
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes;
using PRIRORA.RoutingEngine.ClientServices.Subjects;
using PRIRORA.Routing.Remote;
using PRIRORA.RoutingEngine;
using PRIRORA.UtilsLib;

namespace RoutingEngine.ClientServices {
	internal static class DomainsManagerExtensions 
    {
        public static ushort CountAssociatedDomains(this DomainsManager domainsManager, SubjectDomainMap subjectDomainMap) {
            if (subjectDomainMap == null) {
                return 0;
            }

            ushort count = 0;
            foreach (Domain domain in subjectDomainMap.Domains) {
                Domain[] subDomains = domainsManager.GetSubDomains(domain.Address, RoutingAssignerArgs.IoStyle.Undecided, Signals.None);
                count += (ushort) (subDomains.Length != 0 ? subDomains.Length : 1);
            }

            return count;
        }
	}
}
