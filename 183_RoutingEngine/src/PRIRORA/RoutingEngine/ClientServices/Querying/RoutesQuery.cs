/*
 * Builds a tree of routing query results for the current subjects, with one node for each domain
 * along each subject's nesting chain. Run takes the subjects in the order QuerySubjects gives and
 * maps each to its original domain through the redirector. It then hands that domain to
 * AddDomainResult, which recurses up to the host-level ancestor first, so parent nodes exist
 * before children are attached. Nodes are matched by address text, so shared ancestors are created
 * once and reused. RunAndGetAddresses flattens the finished tree to the addresses of its most
 * nested nodes.
 */
namespace PRIRORA.RoutingEngine.ClientServices.Querying
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using PRIRORA.SolraLor;
    using PRIRORA.SolraLor.Domains;
    using PRIRORA.UtilsLib;
    using PRIRORA.NetworkTypes.RoutingAssignerArgs;
    using PRIRORA.Routing.Remote;
    using PRIRORA.RoutingEngine;

    public class RoutesQuery : Query
    {
        public RoutesQuery(QuerySubjects subjects, IRoutingContext router) : base(subjects, router)
        {

            PriroraAssert.Assert(subjects != null, "subjects is null");
        }
        internal static List<RoutingQueryResult> AddDomainResult(Domain domain, List<RoutingQueryResult> rootResults, QuerySubjects subjects)
        {
            PriroraAssert.Assert(domain != null, "domain is null");
            PriroraAssert.Assert(rootResults != null, "rootResults is null");
            Address address = domain.Address;
            // The recursion climbs the CreateNester chain until it reaches a host ID, whose node
            // goes straight into the root list. Each level returns its own Nested list, so every
            // call attaches its domain under its parent.
            List<RoutingQueryResult> siblings = address.IsHostID ? rootResults : AddDomainResult(DomainsManager.GetDomain(address.CreateNester()), rootResults, subjects);
            var addressText = address.ToString();
            // Matching on the address string removes duplicates: two subjects under the same
            // parent reuse one parent node instead of adding a second.
            RoutingQueryResult result = siblings.FirstOrDefault(existing => string.Equals(addressText, existing.AddressString));

            if (result == null)
            {
                result = QueryResultBuilder.BuildDomainResult(domain, new List<RoutingQueryResult>());
                QueryResultBuilder.ApplySubjectRouting(result, domain, subjects);
                siblings.Add(result);
            }

            // Returning Nested rather than the node itself lets the caller one level down add its
            // node as a child of this one.
            return result.Nested;
        }

        public override IList<RoutingQueryResult> Run()
        {
            if (!Subjects.Any)
            {
                return new RoutingQueryResult[0];
            }

            List<RoutingQueryResult> results = new List<RoutingQueryResult>();
            IEnumerable<Address> orderedSubjects = Subjects.GetOrderedAddresses();

            foreach (Address address in orderedSubjects)
            {
                // A subject with no original domain is skipped silently and adds nothing to the
                // tree.
                Domain domain = DomainsManager.Redirector.GetOriginalDomain(address);

                if (domain != null)
                {
                    AddDomainResult(domain, results, Subjects);
                }
            }

            return results;
        }

        public IEnumerable<Address> RunAndGetAddresses()
        {
            List<RoutingQueryResult> allnodes = new List<RoutingQueryResult>();

            foreach (RoutingQueryResult root in this.Run())
            {
                // Only the nodes returned by GetMostNestedChildren under each root contribute
                // addresses, so roots and intermediate parents are left out.
                allnodes.AddRange(root.Nested.GetMostNestedChildren(r => r.Nested));
            }

            Address[] result = new Address[allnodes.Count];
            for (int i = 0; i < allnodes.Count; i++)
            {
                result[i] = allnodes[i].GetAddress();
            }

            return result;
        }
    }
}
