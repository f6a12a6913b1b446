using System.Collections.Generic;
using System.Diagnostics;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.Severity;

namespace PRIRORA.ConsoleIO.Control
{
    /// <summary>
    /// Provides a way to determine the different <see cref="Domain"/>s that can be controlled on some <see cref="Address"/>.
    /// </summary>
    public static class ControllableDomainsLookup
    {
        private static readonly SeverityTraceSource Log = new SeverityTraceSource("ConsoleRouting.ParameterControl.ControllableDomainsLookup");

        /// <summary>
        /// Returns the <see cref="Domain"/>s available for <paramref name="address"/> (and, if it is not a host address, the domain of its host as well).
        /// </summary>
        /// <param name="address">Select <see cref="Domain"/>(s) at this <see cref="Address"/>.</param>
        public static IEnumerable<Domain> GetControllableDomains(Address address)
        {
            // A missing domain is logged and ends the sequence empty, so callers never see a null
            // entry.
            Domain domain = CoreComponentsImporter.DomainsManager.GetDomain(address);
            if (domain == null)
            {
                Log.TraceEvent(TraceEventType.Warning, 0, "No domain is registered at {0}.", address);
                yield break;
            }
            yield return domain;
            // For a non-host address the host's domain comes second; a host that is not registered
            // is left out without a warning.
            if (!address.IsHostID)
            {
                Domain host = CoreComponentsImporter.DomainsManager.GetDomain(new Address(address.HostID));
                if (host != null)
                {
                    yield return host;
                }
            }
        }
    }
}
