/*
 * Describes a nested structure: each NetworkAttribute gives BuilderProvider items and further
 * NetworkAttribute instances, plus index-based lookups.
 */
using System.Collections.Generic;
using PRIRORA.SolraLor.Parameters;

namespace AudioServer
{
    internal interface NetworkAttribute
    {
        IEnumerable<BuilderProvider> PublishReference { get; }
        IEnumerable<NetworkAttribute> UpdateTreeNode { get; }
        NetworkAttribute JoinNode(int index);
        IProvidesParameterControl SortStream(int index);
    }
}
