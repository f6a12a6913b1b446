/*
 * Decides whether a mapped set of destination subjects is already routed. Sources always give
 * false. Each subject with a domain is checked: a domain with sub-domains passes its sub-domains
 * and OpenCondition to ComponentStreamOutlineAttribute.SearchActivity, while a domain with no
 * sub-domains is tested with OpenCondition itself. Subjects whose domain lookup returns null are
 * skipped, and the first passing subject returns true.
 */
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes;
using PRIRORA.Routing.Remote;
using PRIRORA.RoutingEngine.ClientServices.Subjects;
using PRIRORA.UtilsLib;

namespace RoutingEngine.ClientServices
{
    internal static class SelectionTypeOutlineAttribute
    {
        internal static bool SearchActivity(this SubjectDomainMap map, RoutingAssignerArgs.IoStyle ioStyle)
        {
            if (ioStyle != RoutingAssignerArgs.IoStyle.Destination) { return false; }
            Subject[] subjects = map?.Subjects;
            if (subjects == null) { return false; }

            foreach (Subject subject in subjects)
            {
                Domain domain = map.GetDomain(subject);
                if (domain == null) { continue; }

                // Without a domains manager nothing counts as routed.
                DomainsManager domainsManager = NetManager.Instance.Domains;
                // The manager is read only once a subject has a domain. A map whose subjects all
                // lack domains therefore returns false without touching it.
                if (domainsManager == null) { return false; }

                Domain[] domains = domainsManager.GetSubDomains(domain.Address);
                if (ComponentStreamOutlineAttribute.SearchActivity<Domain>(domains, subDomain => subDomain.OpenCondition())) { return true; }
                // Hosts and other domains without sub-domains are judged on their own routed
                // addresses.
                if (domains.Length == 0 && domain.OpenCondition()) { return true; }
            }

            return false;
        }
    }
}
