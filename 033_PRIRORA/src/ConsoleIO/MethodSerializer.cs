/*
 * Resolves console sub-hosts by ID for one host. At construction it takes the host's map of
 * console sub-hosts. A lookup returns the mapped instance or builds a new SubHost, titled by a
 * registered labeller or the ID's default title and given the ID's layers. Created sub-hosts are
 * not added to the map, so each call for an unmapped ID builds a fresh instance.
 */
using System.Collections.Generic;
using PRIRORA.ConsoleIO;
using PRIRORA.SolraLor.Domains;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Annotations;

namespace ConsoleIO
{
    internal sealed class MethodSerializer : DisposableObject
    {
        [CanBeNull]
        private PRIRORA.SolraLor.Domains.Host host;
        private Dictionary<SubHostID, SubHost> subHostsById;

        public MethodSerializer([NotNull] PRIRORA.SolraLor.Domains.Host host)
        {
            this.host = host;
            subHostsById = host.BuildMapOfConsoleSubHostsToIds();
        }

        /// <summary>
        ///     Generates a <see cref="SubHost"/> for the specified <see cref="SubHostID"/>.
        /// </summary>
        /// <param name="subHostId">A <see cref="SubHostID"/>.</param>
        /// <returns>The existing <see cref="SubHost"/> for the specified ID, or a newly created one if there is none.</returns>
        public SubHost GenerateBookmarkAndReplacePage(SubHostID subHostId)
        {
            // A null result from the map lookup sends the call to CreateSubHost.
            return FindExistingSubHost(subHostId) ?? CreateSubHost(subHostId);
        }

        private SubHost FindExistingSubHost(SubHostID subHostId)
        {
            return subHostsById.TryGetValueOrDefault(subHostId);
        }

        private SubHost CreateSubHost(SubHostID subHostId)
        {
            var  labeller = Singleton<SubHostLabellersRegistry>.Instance.GetLabeller(subHostId);
            // A missing labeller or a null title both fall back to the ID's default title.
            var title     = labeller?.Title ?? subHostId.GetDefaultTitle();
	        var subHost   = new SubHost(host, (ushort)subHostId, title);
	        subHost.Layers = subHostId.GetLayers();
			return subHost;
        }


        
        /// <summary>
        ///     Disposes of managed resources.
        /// </summary>
        protected override void Dispose(bool canDisposeManagedResources)
        {
            try
            {
                if (canDisposeManagedResources)
                {
                    // Lookups after disposal reach a null map, so calls must come before Dispose.
                    host         = null;
                    subHostsById = null;
                }
            }
            finally
            {
                base.Dispose(canDisposeManagedResources);
            }
        }
    }
}
