/*
 * Builds the destination-side address set used in pairing by running a NodeInfoDirectoryManager's
 * validation over the given addresses.
 */
using System.Collections.Generic;
using PRIRORA.SolraLor;
using PRIRORA.UtilsLib;

namespace PRIRORA.RoutingEngine {
    internal sealed class MenuItemTokenDirectoryManager : AssemblyProviderDirectoryManager {
        public MenuItemTokenDirectoryManager(NodeInfoDirectoryManager callReference, IEnumerable<Address> stackInstance)
            : base(callReference.ProcessContextAndReplaceDomain(stackInstance)) {
        }
    }
}
