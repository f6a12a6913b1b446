/*
 * Built once by composition, it looks up the local host's domain, casts it to Host and hands it to
 * the tree factory, exposing the resulting tree through TestStream.
 */
using System.ComponentModel.Composition;
using PRIRORA.RoutingEngine;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;

namespace ConsoleRouting
{
    /// <summary>
    /// Handles local projects
    /// </summary>
    [Export]
    sealed class ProjectTree
    {
        readonly ToolbarStackRegistryTree tree;

        [ImportingConstructor]
        ProjectTree
            ([Import] NetManager netManager,
             [Import] ToolbarStackRegistryTree.BookmarkHelperRegistryTree treeFactory)
        {
            // The as-cast yields null if the domain is not a Host, and that null is passed to the
            // factory.
            var domain
                = netManager.Domains.GetDomain(new Address(id: netManager.LocalID))
                  as Host;

            this.tree = treeFactory.TestStream(domain);
        }

        public ToolbarStackRegistryTree TestStream { get { return tree; } }
    }
}
