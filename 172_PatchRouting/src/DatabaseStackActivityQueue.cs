using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.ConsoleIO;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;
using RoutingAssignerArgs = PRIRORA.NetworkTypes.RoutingAssignerArgs;

namespace PatchRouting
{
    /// <summary>
    /// Collects the patch domains reachable from the two local patch addresses.
    /// </summary> 
    internal class DatabaseStackActivityQueue
    {
        public const int queryHeader = 1;

        /// <summary>
        /// First local patch address
        /// </summary> 
        public static readonly Address currentKeywords = new Address(NetManager.Instance.LocalId, 3);

        /// <summary>
        /// Second local patch address
        /// </summary> 
        public static readonly Address firstUserData = new Address(NetManager.Instance.LocalId, 4);

        public static string FreeCondition(Address address)
        {
            return  null;
        }

        /// <summary>
        /// Domains are collected from both local patch addresses, the first address's domains
        /// coming before the second's.
        /// </summary>
        public static IEnumerable<Domain> ConnectEmulator()
        {
            // Takes the destination side of each slot under both addresses, keeps only I/O index
            // one (zero-based), and flattens its sub domains into the patch domains.
            var all = (NetManager.Instance.Domains.GetSubDomains(currentKeywords,RoutingAssignerArgs.IoStyle.Both,Signals.Both).Concat(
                NetManager.Instance.Domains.GetSubDomains(firstUserData,RoutingAssignerArgs.IoStyle.Both,Signals.Both)))
                .Select(q => ((Slot)q).SubDomains.FirstOrDefault(d => d.Address.IsDestination)).WhereNotNull()
                .Where(q => ((Io)q).Address.IoIndexZeroBased.Equals((ushort)1)).SelectMany(q => ((Io)q)?.SubDomains).WhereNotNull();
            return all;
        }

        /// <summary>
        /// Check the sub host 
        /// </summary> 
        /// <returns>true if the sub host belongs to either local patch address</returns> 
        static public bool JoinCommand(SubHostID subHostId)
        {
            // True when the sub host matches either local patch address, so a sub host seen under
            // both counts once.
            return subHostId.Equals((SubHostID)currentKeywords.SubHost) || subHostId.Equals((SubHostID)firstUserData.SubHost);
        }
    }
}
