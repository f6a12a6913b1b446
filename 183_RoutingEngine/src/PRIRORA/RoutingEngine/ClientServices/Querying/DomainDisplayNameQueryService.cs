/*
 * Answers client queries that turn domain addresses into display names, reading the current
 * domains through NetManager on every call. GetDomainDisplayNames names each given address
 * independently, while GetDomainDisplayNamesAtLevelOfAddress looks at where the address sits.
 * Under subhosts it walks the component tree, and elsewhere it climbs to the first contiguous row
 * of sibling domains and names the matching position in every sibling. Both entry points tag the
 * calling thread with a debug name for the duration and log any exception instead of letting it
 * reach the client.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.ServiceModel;
using System.Text;
using PRIRORA.ConsoleIO;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes;
using RoutingAssignerArgs = PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.NetworkUtils.Platform;
using PRIRORA.RemotingFramework;
using PRIRORA.Routing.Remote.Querying;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.RoutingEngine.ClientServices.Querying;

/// <summary>
/// A single instance serves every call, and the class keeps no instance state, only the static
/// fields below.
/// </summary>
[ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
public sealed class DomainDisplayNameQueryService : 
    KeepAliveService, 
    IDomainDisplayNameQueryService, 
    IKeepAlive
{
    private static readonly SeverityTraceSource Log = new SeverityTraceSource("DomainDisplayNameQueryService");
    /// <summary>
    /// Built once, when the type is first used, from the local host's address with subhost number
    /// 12; names under exactly this address are indexed by slot instead of IO index.
    /// </summary>
    private static readonly Address subHost12Address = new Address(new HostID(((Domain)Singleton<LocalHostProviderManager>.Instance.LocalHostProvider.LocalHost).Address.Host), 12);
    /// <summary>
    /// Domains nested under subhost 18 or 36 are handled like subhost domains and get component
    /// names.
    /// </summary>
    private static readonly Address subHost18Address = new Address(new HostID(((Domain)Singleton<LocalHostProviderManager>.Instance.LocalHostProvider.LocalHost).Address.Host), 18);
    private static readonly Address subHost36Address = new Address(new HostID(((Domain)Singleton<LocalHostProviderManager>.Instance.LocalHostProvider.LocalHost).Address.Host), 36);

    IEnumerable<string> IDomainDisplayNameQueryService.GetDomainDisplayNames(IEnumerable<Address> addresses)
    {
        try
        {
            // The debug name is cleared in the finally block on every exit path, including the
            // error path.
            ThreadManager.AddAndSetDebugName("DomainDisplayNameQueryService.GetDomainDisplayNames");
            // The iterator is lazy, so it is drained here, inside this catch and before the debug
            // name is cleared.
            return new List<string>(GetDomainDisplayNames(addresses));
        }
        catch (Exception ex)
        {
            Log.TraceEvent(TraceEventType.Error, 0,
                $"GetDomainDisplayNames: Encountered exception: {ex}");
        }
        finally
        {
            ThreadManager.ClearDebugName();
        }

        // After a logged exception this method returns an empty sequence, while the other entry
        // point returns null.
        return Array.Empty<string>();
    }

    IEnumerable<string> IDomainDisplayNameQueryService.GetDomainDisplayNamesAtLevelOfAddress(Address address,
        RoutingAssignerArgs.IoStyle ioStyle, Layers layers)
    {
        try
        {
            ThreadManager.AddAndSetDebugName(
                "DomainDisplayNameQueryService.GetDomainDisplayNamesAtLevelOfAddress");

            var domain = Domains.GetDomain(address);
            // An address with no known domain yields null rather than an empty sequence.
            if (domain == null)
            {
                return null;
            }

            if (domain.Address.IsSubHost || subHost18Address.Nests(domain.Address) ||
                subHost36Address.Nests(domain.Address))
            {
                return GetComponentDisplayNames(domain, ioStyle, layers);
            }

            // Starts from the domain's nester, because the requested domain itself is one member
            // of the row being looked for.
            var rowDomains = FindRowSubDomains(Domains.GetDomain(domain.Address.CreateNester()));
            if (rowDomains == null)
            {
                return null;
            }

            var domains = new List<Domain>();
            foreach (var rowDomain in rowDomains)
            {
                // Maps the requested address onto the same position inside each row sibling;
                // siblings that have no domain at that position are skipped.
                var superimposed = rowDomain.Address.SuperimposeOn(domain.Address);
                var superimposedDomain = Domains.GetDomain(superimposed);
                if (superimposedDomain == null)
                {
                    continue;
                }

                // Siblings with sub-domains contribute every sub-domain, and plain domains
                // contribute themselves.
                foreach (var subDomain in GetSubDomainsOrSelf(superimposedDomain))
                {
                    domains.Add(subDomain);
                }
            }

            return BuildDisplayNames(domains, typeof(Slot), layers);
        }
        catch (Exception ex)
        {
            Log.TraceEvent(TraceEventType.Error, 0,
                $"GetDomainDisplayNamesAtLevelOfAddress: Encountered exception: {ex}");
        }
        finally
        {
            ThreadManager.ClearDebugName();
        }

        return null;
    }

    private static IEnumerable<string> BuildDisplayNames(IEnumerable<Domain> domains, Type indexType,
        Layers layers)
    {
        var list = new List<string>();
        foreach (var domain in domains)
        {
            // A domain is kept only if it has every requested layer and is connected; for example,
            // with layers A|B a domain having only A gives A, not A|B, and is skipped.
            if ((domain.Layers & layers) != layers || !domain.IsConnected)
            {
                continue;
            }

            var domainName = DomainDisplayNameGenerator.BuildPhysicalDomainName(domain.Address, false)?.DomainName;
            if (domainName == null)
            {
                continue;
            }

            // Any index type other than Io or Slot leaves the index part empty.
            string text = string.Empty;
            if (indexType == typeof(Io))
            {
                text = domainName.IOIndex;
            }
            else if (indexType == typeof(Slot))
            {
                text = domainName.Slot;
            }

            string component = domainName.Component;
            var stringBuilder = new StringBuilder(text);
            // The name is the index followed by a space and the component, or the index alone when
            // the component is empty, for example "3" plus "Left" gives "3 Left".
            if (!component.Equals(string.Empty))
            {
                stringBuilder = stringBuilder.Append(" ").Append(component);
            }

            list.Add(stringBuilder.ToString());
        }

        return list;
    }

    private static IEnumerable<string> GetDomainDisplayNames(IEnumerable<Address> addresses)
    {
        PriroraAssert.Assert(addresses != null);
        foreach (Address item in addresses)
        {
            // Addresses that produce no name are dropped, so the result can be shorter than the
            // input and positions need not line up.
            var domainName = DomainDisplayNameGenerator.BuildPhysicalDomainName(item, true);
            var text = domainName?.DisplayDomainName();
            if (text == null)
            {
                continue;
            }

            yield return text;
        }
    }

    private static IEnumerable<string> GetComponentDisplayNames(Domain root, RoutingAssignerArgs.IoStyle ioStyle,
        Layers layers)
    {
        var list = new List<Domain>();
        var queue = new Queue<Domain>();
        // Walks breadth first, root included, so names come out level by level; only components
        // with the requested IO style are collected.
        queue.Enqueue(root);
        while (queue.Count > 0)
        {
            var domain = queue.Dequeue();
            if (domain.Address.IsComponent && domain.Address.IOStyle == ioStyle)
            {
                list.Add(domain);
            }

            if (domain is IHasSubDomains hasSubDomains)
            {
                foreach (var item in hasSubDomains.SubDomains)
                {
                    queue.Enqueue(item);
                }
            }
        }

        if (subHost12Address.Equals(root.Address))
        {
            return BuildDisplayNames(list, typeof(Slot), layers);
        }

        return BuildDisplayNames(list, typeof(Io), layers);
    }

    private static IEnumerable<Domain> FindRowSubDomains(Domain start)
    {
        Domain domain = start;
        IEnumerable<Domain> enumerable = null;
        // Climbs through nesters until it reaches a domain whose sub-domains are arranged
        // contiguously and returns those sub-domains; it returns null once a domain without
        // sub-domains is reached, including when GetDomain yields null.
        while (domain is IHasSubDomains hasSubDomains)
        {
            if (hasSubDomains.ArrangementOfSubDomains.Equals(PRIRORA.NetworkTypes.IODevice.Arrangement.Contiguous))
            {
                enumerable = hasSubDomains.SubDomains;
                break;
            }
            domain = Domains.GetDomain(domain.Address.CreateNester());
        }
        return enumerable;
    }

    private static IEnumerable<Domain> GetSubDomainsOrSelf(Domain domain)
    {
        if (domain is not IHasSubDomains hasSubDomains)
        {
            yield return domain;
            yield break;
        }
        foreach (Domain item in hasSubDomains.SubDomains)
        {
            yield return item;
        }
    }

    /// <summary>
    /// Read on each use, so every query sees the domains manager NetManager holds at that moment.
    /// </summary>
    private static DomainsManager Domains => NetManager.Instance.Domains;

    /// <summary>
    /// Exported as IDescribesService so a MEF container can find the descriptor that pairs this
    /// class with its service contract.
    /// </summary>
    [Export(typeof(IDescribesService))]
    private class ServiceDescription :
        ServiceDescriptor<DomainDisplayNameQueryService, IDomainDisplayNameQueryService>
    {
    }
}
