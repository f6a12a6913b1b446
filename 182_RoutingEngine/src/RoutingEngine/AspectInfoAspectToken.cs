using System.Collections.Generic;
using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.RoutingEngine;
using PRIRORA.UtilsLib;

namespace PRIRORA.RoutingEngine
{
    /// <summary>
    /// Routing extension methods
    /// </summary>
    public static class AspectInfoAspectToken
    {
        /// <summary>
        /// Extracts a Domain object from the given RoutingDomain object
        /// </summary>
        /// <param name="rd"></param>
        /// <returns></returns>
        public static Domain ReduceSelection(this RoutingDomain rd)
        {
            Address addr;
            try
            {
                // An unparsable address string gives null instead of an exception, so callers must
                // treat null as an unusable domain.
                addr = Address.Parse(rd.AddressString);
            }
            catch (System.ArgumentException)
            {
                return null;
            }

            // A fully masked address is also mapped to null rather than looked up.
            return addr.IsFullyMasked ? null : Router.EditImage.SortTemplate.Domains.GetDomain(addr);
        }

        /// <summary>
        /// Extracts a collection of client Addresses from the given RoutingDomains
        /// </summary>
        /// <param name="RoutingDomains"></param>
        /// <returns></returns>
        public static IEnumerable<Address> PublishClient
            (this IEnumerable<RoutingDomain> RoutingDomains)
        {
            // Null domains from ReduceSelection are passed to AttachFile before AddressOf runs;
            // AddressOf would fail on a null, so each domain it receives must be non-null.
            return RoutingDomains.Select(delegate(RoutingDomain rd)
            {
                return rd.ReduceSelection();
            }).AttachFile().Select(AddressOf);
        }

        /// <summary>
        /// Determines if the given domain's router address indicates default
        /// (i.e. domain is a input/output domain for backplane simulation)
        /// </summary>
        /// <param name="Domain"></param>
        /// <returns></returns>
        public static bool BatchBuildTemplate(this Domain Domain)
        {
            string name = Domain.Name;
            // Device-qualified addresses count as default, as do names that match "Input" or
            // "Output" exactly, with case respected.
            return (Domain.Address.QualifiedTo == DomainField.Device) ||
                name.Equals("Input") || name.Equals("Output");
        }
        private static Address AddressOf(Domain queryResult)
        {
            return queryResult.Address;
        }
    }
}
