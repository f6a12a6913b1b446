using System.Collections.Concurrent;
using System.Collections.Generic;
using PRIRORA.RoutingEngine.ClientServices;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes;
using PRIRORA.Routing.Remote.Querying;
using PRIRORA.UtilsLib;

namespace PRIRORA.RoutingEngine.ClientServices.Querying
{
    /// <summary>
    /// Extensions to make it easier to work with Domain/DomainGroup/RoutingQueryResults.
    /// </summary>
    public static class ResultExtensions
    {
        /// <summary>
        /// Domains with one of these exact names can be collapsed. The match is case-sensitive.
        /// </summary>
        private static readonly HashSet<string> collapsibleDomainNames =
            new HashSet<string>
            {
                "Audio",
                "Gpi",
                "Input",
                "Output"
            };

		/// <summary>
		/// Indicates whether the domain is collapsible.
		/// </summary>
		/// <returns><c>true</c>, if collapsible, <c>false</c> otherwise.</returns>
		/// <param name="domain">Domain to check.</param>
		public static bool IsCollapsible(this Domain domain)
		{
			PriroraAssert.Assert (domain != null, "domain != null");
			bool isNamedDomain = collapsibleDomainNames.Contains (domain.Name);
			// When the DatabaseInfoDirectoryManager.ConnectToolbox flag is set, no domain is
			// collapsible. Otherwise a domain is collapsible if it is qualified to SourceGroup or
			// has one of the listed names.
			if (!DatabaseInfoDirectoryManager.ConnectToolbox)
			{
				// The non-short-circuit | is used here; both operands are already computed bools,
				// so the result is the same as with ||.
				return domain.Address.QualifiedTo == DomainField.SourceGroup | isNamedDomain;
			}
			return false;
		}

		/// <summary>
		/// Builds a query result from a domain group.
		/// </summary>
		/// <returns>the result</returns>
		/// <param name="domainGroup">the domain group</param>
		/// <param name="nestedResults">the nested results of the domain group</param>
		public static RoutingQueryResult BuildQueryResult(this DomainGroup domainGroup,
			List<RoutingQueryResult> nestedResults)
		{
			PriroraAssert.Assert (domainGroup != null, "domainGroup != null");
			// A group result carries no real address, so FullyMasked marks it as a container. It
			// is always shown online, visible and complete, and its collapsible setting follows
			// the same flag as IsCollapsible.
			return new RoutingQueryResult
			{
				Address = Address.FullyMasked,
				DisplayName = domainGroup.Name,
				IoStyle = RoutingAssignerArgs.IoStyle.Input,
				IsOnline = true,
				IsCollapsible = !DatabaseInfoDirectoryManager.ConnectToolbox,
				IsHidden = false,
				ArrangementOfNested = IODevice.Arrangement.List,
				Nested = nestedResults,
				IsComplete = true
			};
		}
	}
}
