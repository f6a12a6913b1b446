using PRIRORA.ConsoleIO;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.Severity;
using System;
using System.Linq;

namespace PatchRouting
{
    /// <summary>Performs DirectoryManager for console based Domains.</summary>
    class GroupStackDirectoryManager : DockingPaneStreamDirectoryManager
    {
        /// <summary>
        /// Sources of this type carry an empty name and id, so the type alone identifies a local
        /// console input.
        /// </summary>
        private const string LocalType = "Local";
        /// <summary>
        /// Inputs on these subhosts can be redirected. They count as local only while the
        /// redirector maps them back to themselves.
        /// </summary>
        private readonly SubHostID[] redirectableSubHosts = new SubHostID[] { SubHostID.InA1, SubHostID.InA2 };

        private static readonly SeverityTraceSource Log = new SeverityTraceSource("ConsoleChannelSourceTranslator");




        /// <summary>Constructor.</summary>
        public GroupStackDirectoryManager()
        {
        }




        /// <summary>Gets the Classification types which this DirectoryManager can handle.</summary>
        public string[] SaveReference
        {
            get
            {
                return new string[] { LocalType };
            }
        }

        /// <summary>Attempts to retrieve the MenuStreamDirectoryManager represented by the provided
        /// Address, that this DirectoryManager is capable of handling.</summary>
        /// <param name="address">The Address to retrieve data from.</param>
        /// <param name="falseaddr">Additional information if the method fails.</param>
        /// <returns>Data corresponding to the provided Address.</returns>
        public MenuStreamDirectoryManager DetachPackage(Address address, out string falseaddr)
        {
            falseaddr = null;
            // The address must belong to this console. A redirectable input also has to be in its
            // original, unredirected place, otherwise another translator is left to claim it.
            if (address.HostID.Equals(NetManager.Instance.LocalId) &&
                (!this.redirectableSubHosts.Contains((SubHostID)address.SubHost) ||
                NetManager.Instance.Domains.Redirector.GetOriginalDomain(address).Address.Equals(address)))
            {
                // An empty id and name are written out. The exported entry therefore does not say
                // which local input it was.
                return new MenuStreamDirectoryManager(string.Empty, string.Empty, LocalType);
            }
            return null;
        }

        /// <summary>Returns the Address represented by the provided data.</summary>
        /// <param name="source">The MenuStreamDirectoryManager to retrieve an Address from.</param>
        /// <param name="falseaddr">Additional information if the method fails.</param>
        /// <returns>An Address corresponding to the provided data.</returns>
        public Address? ShowSymbol(MenuStreamDirectoryManager source, out string falseaddr)
        {
            falseaddr = null;
            // Both paths return null, so local sources are never resolved on import. They are
            // reported only as "no sources found".
            if (!SaveReference.Contains(source.Type))
            {
                Log.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "Device Type not supported (Type: \"{0}\")", source.Type);
                return null;
            }
            return null;
        }
    }
}
