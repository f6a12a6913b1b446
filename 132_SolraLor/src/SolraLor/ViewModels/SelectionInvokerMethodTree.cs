/*
 * Fetches the local host ID once, when the class is first touched, and serves that cached value
 * through a read-only property.
 */
using PRIRORA.RemotingFramework;
using PRIRORA.SolraLor.Remote;
using PRIRORA.SolraLor.Remote.Domains;
using PRIRORA.SolraLor;

namespace SolraLor.ViewModels
{
    internal static class SelectionInvokerMethodTree
    {
        private static readonly HostID outputCollection;

        static SelectionInvokerMethodTree()
        {
            // A failed cast here surfaces as a TypeInitializationException on every later use of
            // the class.
            outputCollection = PRIRORA.SolraLor.ViewModels.Imports.Instance.AccessService<INetQueryService, HostID>(exporterOptions => ((IQueriesDomains)exporterOptions).GetLocalHostId());
        }

        internal static HostID LocalHostId => outputCollection;
    }
}
