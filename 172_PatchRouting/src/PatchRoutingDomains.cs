using System.Linq;
using PRIRORA.UtilsLib;

namespace PatchRouting
{
    /// <summary>
    /// Provides the Io domains used by the PatchRouting assembly
    /// </summary>
    internal class PatchRoutingDomains
    {
        /// <summary>
        /// The Source Domain arg for subscribing
        /// </summary>
        public const int SourceDomainArg = 1;

        /// <summary>
        /// The Io Address of sub host 3
        /// </summary>
        public static readonly PRIRORA.SolraLor.Address FirstSubHostAddress = new PRIRORA.SolraLor.Address(PRIRORA.SolraLor.NetManager.Instance.LocalId, 3);

        /// <summary>
        /// The Io Address of sub host 4
        /// </summary>
        public static readonly PRIRORA.SolraLor.Address SecondSubHostAddress = new PRIRORA.SolraLor.Address(PRIRORA.SolraLor.NetManager.Instance.LocalId, 4);

        /// <summary>
        /// Gets a name for the specified address
        /// </summary>
        /// <returns>Always null.</returns>
        public static string GetAddressName(PRIRORA.SolraLor.Address address)
        {
            // No address is ever resolved to a name here.
            return null;
        }

        /// <summary> Loads the domains behind the destination Ios of both sub hosts. </summary>
        /// <returns> The sub domains of the destination Ios with index 1. </returns>
        public static System.Collections.Generic.IEnumerable<PRIRORA.SolraLor.Domains.Domain> GetDestinationDomains()
        {
            // The subdomains come from both sub hosts in turn. In each slot only the first
            // destination Io is taken, and only if its zero-based index is 1. The Io's own
            // subdomains are then flattened into one list.
            return PRIRORA.SolraLor.NetManager.Instance.Domains.GetSubDomains(
                PatchRoutingDomains.FirstSubHostAddress,
                PRIRORA.NetworkTypes.RoutingAssignerArgs.IoStyle.CurrentSource)
                        .Concat(PRIRORA.SolraLor.NetManager.Instance.Domains.GetSubDomains(
                            PatchRoutingDomains.SecondSubHostAddress,
                            PRIRORA.NetworkTypes.RoutingAssignerArgs.IoStyle.CurrentSource))
                        .Select(slot => ((PRIRORA.SolraLor.Domains.Slot)slot).SubDomains.FirstOrDefault(domain => domain.Address.IsDestination))
                        .WhereNotNull()
                        .Where(io => ((PRIRORA.SolraLor.Domains.Io)io).Address.IoIndexZeroBased == 1)
                        .SelectMany(io => ((PRIRORA.SolraLor.Domains.Io)io)?.SubDomains)
                        .WhereNotNull();
        }

        /// <summary> Gets a value indicating whether or not a sub host is a PatchRouting sub host. </summary>
        /// <param name="subHost"> The sub host. </param>
        /// <returns> <c>true</c> if the sub host is one of the PatchRouting sub hosts, otherwise <c>false</c>. </returns>
        public static bool IsPatchRoutingSubHost(PRIRORA.ConsoleIO.SubHostID subHost)
        {
            // Only the sub host parts are compared. The local id in the stored addresses plays no
            // part.
            return subHost.Equals(FirstSubHostAddress.SubHost)
                                                            || subHost.Equals(SecondSubHostAddress.SubHost);
        }
    }
}
