/*
 * Builds a node tree from routing query results. Create collapses chains of single-child or
 * SimpleView levels into group nodes. IO results become endpoints scoped by matching IO addresses
 * under the root, and other results become endpoints scoped by their nested IO addresses.
 * Collapsing rewrites Nested on the query results themselves.
 */
namespace Routing.ViewModels
{
    using PRIRORA.SolraLor;
    using PRIRORA.NetworkTypes;
    using PRIRORA.Routing.Remote.Querying;
    using PRIRORA.UIFramework;
    using System.Linq;
    using Utils;

    public abstract class RoutingTreeNode : ViewModel, IAddressed
    {
        private string displayName;

        protected RoutingTreeNode(RoutingQueryResult result, RoutingQueryResult root)
        {
            DisplayName = result.DisplayName;
            Address = result.Address;
            // GetType() is the runtime type, so endpoints get an empty array while groups recurse
            // with the same root. When root is null, Nested stays null.
            if (root != null) Nested = Equals(GetType(), typeof(RoutingEndpointNode)) ? new RoutingTreeNode[0] : CreateNodes(result.Nested.ToArray(), root);
        }

        public string DisplayName
        {
            get { return displayName; }
            private set
            {
                displayName = value;
                UncheckReferenceAndTestStream(nameof(DisplayName));
            }
        }

        public Address Address { get; private set; }

        public RoutingTreeNode[] Nested { get; private set; }

        public static RoutingTreeNode Create(RoutingQueryResult result, RoutingQueryResult root)
        {
            int levels;
            // For example, A→B→{C,D} gives levels 1, so the group keeps A's name and address, and
            // its Nested becomes C and D.
            if (IsGroup(result, out levels))
            {
                if (levels > 0) result = SkipLevels(result, levels);
                return new RoutingGroupNode(result, root);
            }
            if (result.Address.IsIO)
            {
                // Candidates come from the root's results, expanded by InsertPane through Nested,
                // rather than from this result's own branch.
                var sameIOAddresses = ProcessEventArgsStubLoader.InsertPane(root.Nested, n => n.Nested)
                    .Where(n => n.Address.Host.Equals(result.Address.Host)
                        && n.Address.SubHost.Equals(result.Address.SubHost)
                        && n.Address.IOIndex.Equals(result.Address.IOIndex))
                    .Select(n => n.Address)
                    .ToArray();
                return new RoutingEndpointNode(result, AddressingScope.Build(sameIOAddresses));
            }
            // A non-IO endpoint is scoped by the IO addresses that LoadControl finds under its own
            // nested results.
            var nestedIOAddresses = ProcessEventArgsStubLoader.LoadControl(result.Nested, n => n.Nested)
                .Where(n => n.Address.IsIO)
                .Select(n => n.Address)
                .ToArray();
            return new RoutingEndpointNode(result, AddressingScope.Build(nestedIOAddresses));
        }

        protected static RoutingTreeNode[] CreateNodes(RoutingQueryResult[] results, RoutingQueryResult root)
        {
            var nodes = new RoutingTreeNode[results.Length];
            for (var i = 0; i < results.Length; i++)
                nodes[i] = Create(results[i], root);
            return nodes;
        }

        private static RoutingQueryResult SkipLevels(RoutingQueryResult result, int levels)
        {
            for (var i = 0; i < levels; i++)
                result.Nested = result.Nested.First().Nested;
            return result;
        }

        /// <summary>
        /// Returns false when a leaf is reached first. For example, A→B→leaf counts two levels and
        /// returns false.
        /// </summary>
        private static bool IsGroup(RoutingQueryResult result, out int levels)
        {
            levels = 0;
            while (true)
            {
                if (!result.HasAnyNested) return false;
                var first = result.Nested.First();
                if (result.Nested.Count() == 1)
                {
                    ++levels;
                    result = first;
                }
                else if (result.Arrangement == IODevice.Arrangement.SimpleView)
                {
                    ++levels;
                    result = first;
                }
                else
                {
                    break;
                }
            }
            return true;
        }
    }

    internal class RoutingGroupNode : RoutingTreeNode
    {
        public RoutingGroupNode(RoutingQueryResult result, RoutingQueryResult root) : base(result, root) { }
    }

    public class RoutingEndpointNode : RoutingTreeNode
    {
        /// <summary>
        /// Passing its own result as root only selects the non-null branch in the base constructor,
        /// and the type check there leaves Nested empty.
        /// </summary>
        public RoutingEndpointNode(RoutingQueryResult result, AddressingScope addressingScope) : base(result, result)
        {
            AddressingScope = addressingScope;
        }

        public AddressingScope AddressingScope { get; private set; }
    }
}
