using System.Collections.Generic;
using System.Linq;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes;
using RoutingAssignerArgs = PRIRORA.NetworkTypes.RoutingAssignerArgs;

namespace PRIRORA.RoutingEngine.ClientServices.Querying;

public static class FilteringExtensions
{
    public static RoutingAssignerArgs.IoStyle ExtractCommonIoStyle(this IEnumerable<Domain> domains)
    {
        HashSet<RoutingAssignerArgs.IoStyle> hashSet = new HashSet<RoutingAssignerArgs.IoStyle>();
        foreach (Domain domain in domains)
        {
            RoutingAssignerArgs.IoStyle ioStyle = domain.Address.IOStyle;
            // The first domain's style becomes the reference; any later style that differs makes
            // the result None.
            if (hashSet.Count == 0)
            {
                hashSet.Add(ioStyle);
            }

            if (!hashSet.Contains(ioStyle))
            {
                return RoutingAssignerArgs.IoStyle.None;
            }
        }

        // An empty input has no style.
        return hashSet.FirstOrDefault();
    }

    /// <summary>
    /// Whether the domain stands in the domains manager, under its own address or as the domain
    /// it is aliasing.
    /// </summary>
    public static bool FilterAliasedIn(this Domain domain, DomainsManager domains)
    {
        if (domain == null)
        {
            return false;
        }

        return domains.GetDomain(domain.Address) != null
               || (domain.Aliasing != Domain.NoAlias && domains.GetDomain(domain.Aliasing) != null);
    }

    /// <summary>
    /// The domains that stand in the domains manager.
    /// </summary>
    public static IEnumerable<Domain> FilterAliasedIn(this IEnumerable<Domain> subjectDomains, DomainsManager domains)
    {
        return subjectDomains.Where(domain => domain.FilterAliasedIn(domains));
    }
}
