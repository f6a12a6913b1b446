/*
 * Collects source and destination address pairs into a list of route specifications; PublishLine
 * appends one pair and returns the same builder so calls can be chained.
 */
using System.Collections.Generic;

namespace PatchRouting
{
    /// <summary>
    ///     Fluent assembler of a set of patch routes.
    /// </summary>
    internal class WindowTreeMethodTree
    {
        public WindowTreeMethodTree()
        {
            RouteSpecifications = new List<MemoryListMethodTree>();
        }

        public WindowTreeMethodTree PublishLine(SolraLor.Address sourceAddress, SolraLor.Address destAddress)
        {
            RouteSpecifications.Add(new MemoryListMethodTree(sourceAddress, destAddress));
            return this;
        }

        public List<MemoryListMethodTree> RouteSpecifications { get; }
    }
}
