using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Collections.Generic;
using PRIRORA.SolraLor.Domains;

namespace PRIRORA.ConsoleIO
{
    /// <summary>
    /// Utility extensions to map <see cref="SubHostID"/>s to instance references.
    /// </summary>
    public static class SubHostIdLookupExtensions
    {
        /// <summary>
        /// Produces a dictionary that maps a host's sub host domains by sub host ID.
        /// </summary>
        /// <param name="hostDomain">The host instance.</param>
        /// <returns>Instance references.</returns>
        public static Dictionary<SubHostID, SubHost> BuildMapOfConsoleSubHostsToIds(this Host hostDomain)
        {
            // Assumes every sub domain is a SubHost whose Index is a SubHostID value. Any other
            // domain type makes the cast throw, and two sub hosts with the same index make
            // ToDictionary throw.
            return hostDomain.SubDomains.Cast<SubHost>().ToDictionary(sh => (SubHostID)sh.Index, sh => sh);
        }
    }
}
