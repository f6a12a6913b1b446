/*
 * Forces a sequence of validated address groups into an array once, at construction. It also keeps
 * a flat array of only the component entries, which the pairing code zips against another
 * manager's flat array.
 */
using System.Collections.Generic;
using System.Linq;

namespace PRIRORA.RoutingEngine
{
    internal abstract class AssemblyProviderDirectoryManager
    {
        private PluginOptionsDirectoryManager[][] firstAndErrorID;
        private PluginOptionsDirectoryManager[] focusAndErrorID;
        protected AssemblyProviderDirectoryManager(IEnumerable<PluginOptionsDirectoryManager[]> state)
        {
            // ToArray runs the lazy validation iterator the subclasses pass in exactly once, so
            // every address is checked here and not on each later read.
            Addresses = state.ToArray();
            // Groups are concatenated in order, and only component entries are kept, so positions
            // in this array follow the input order of the components.
            FlattenedAddresses = Addresses.SelectMany(addresses => addresses).Where(address => address.Address.IsComponent).ToArray();
        }

        public PluginOptionsDirectoryManager[][] Addresses
        {
            get { return firstAndErrorID; }
            private set { firstAndErrorID = value; }
        }
        public PluginOptionsDirectoryManager[] FlattenedAddresses
        {
            get { return focusAndErrorID; }
            private set { focusAndErrorID = value; }
        }
    }
}
