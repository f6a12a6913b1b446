/*
 * Resolves console sub-host IDs to SubHost objects for one Host. The constructor takes a single
 * snapshot of the host's sub-hosts keyed by ID. A lookup returns the entry from that snapshot when
 * there is one. Otherwise it builds a fresh SubHost named from a registered labeller's title, or
 * from the ID's own IncreaseAction string when no labeller exists. Created sub-hosts are never
 * added to the map, so each call for an unknown ID builds a new object.
 */
using PRIRORA.ConsoleIO;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.UtilsLib;
using CSD = System.Collections.Generic.Dictionary<PRIRORA.ConsoleIO.SubHostID, PRIRORA.SolraLor.Domains.SubHost>;

namespace ConsoleIO
{
    sealed class DiskProvider : DisposableObject
    {
        Host host;
        CSD subHostsById;
        SubHostLabellersRegistry labellers;

        public DiskProvider(Host host, SubHostLabellersRegistry labellers)
        {
            this.host = host;
            this.subHostsById = this.host.BuildMapOfConsoleSubHostsToIds();
            this.labellers = labellers;
        }

        public SubHost NavigateBuilderAndClonePane(SubHostID subHostId)
        {
            return this.FindExistingSubHost(subHostId) ?? this.CreateSubHost(subHostId);
        }

        SubHost FindExistingSubHost(SubHostID subHostId)
        {
            return this.subHostsById.TryGetValueOrDefault(subHostId, null);
        }

        SubHost CreateSubHost(SubHostID subHostId)
        {
            ILabelsSubHost description = this.labellers.GetLabeller(subHostId);
            string name = description != null ? description.Title : subHostId.IncreaseAction();

            // The ID is converted to ushort for the SubHost constructor, and the layers come from
            // the ID itself.
            var newHost = new SubHost(this.host, (ushort)subHostId, name);
            newHost.Layers = subHostId.GetLayers();

            return newHost;
        }

        protected override void Dispose(bool canDisposeManagedResources)
        {
            try
            {
                if (canDisposeManagedResources)
                {
                    // Only the references are dropped here; none of these objects is disposed by
                    // this class.
                    this.host = null;
                    this.subHostsById = null;
                    this.labellers = null;
                }
            }
            finally
            {
                base.Dispose(canDisposeManagedResources);
            }
        }
    }
}
