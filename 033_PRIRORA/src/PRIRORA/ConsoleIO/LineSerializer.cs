/*
 * Resolves SubHost objects for sub-host IDs on one host. It first looks in a map built from the
 * host at construction. Otherwise it creates a new SubHost titled by the registered labeller, or
 * by the ID's default title when no labeller is registered.
 */
using System.Collections.Generic;

using PRIRORA.SolraLor.Domains;
using PRIRORA.UtilsLib;

namespace PRIRORA.ConsoleIO
{
    sealed class LineSerializer : DisposableObject
    {
        Host host;
        Dictionary<SubHostID, SubHost> consoleIds_To_Subhosts;

        public LineSerializer(Host host)
        {
            this.host = host;
            this.consoleIds_To_Subhosts = SubHostIdLookupExtensions.BuildMapOfConsoleSubHostsToIds(this.host);
        }

        /// <summary>
        /// The ?? falls through only when the map has no entry for the ID, and the newly built
        /// SubHost is not added to the map, so repeated calls create separate objects.
        /// </summary>
        public SubHost SelectSolutionAndClearServer(SubHostID subHostId)
        {
            return
                this.PreferenceSolution_And_ClearSubhost(subHostId) ??
                PreferenceSolution_And_ClearLayerization(subHostId);
        }

        SubHost PreferenceSolution_And_ClearSubhost(SubHostID subHostId)
        {
            return DictionaryHelperFunctions.TryGetValueOrDefault(this.consoleIds_To_Subhosts, subHostId, null);
        }

        SubHost PreferenceSolution_And_ClearLayerization(SubHostID subHostId)
        {
            ILabelsSubHost labeller = Singleton<SubHostLabellersRegistry>.Instance.GetLabeller(subHostId);
            string title = labeller != null ? labeller.Title : subHostId.GetDefaultTitle();

            var subhost = new SubHost(this.host, (ushort)subHostId, title);
            subhost.Layers = subHostId.GetLayers();

            return subhost;
        }

        /// <summary>
        /// Managed references are released only on explicit disposal, and the finally block makes
        /// sure the base class still runs its own disposal.
        /// </summary>
        protected override void Dispose(bool canDisposeManagedResources)
        {
            try
            {
                if (canDisposeManagedResources == true)
                {
                    this.host = null;
                    this.consoleIds_To_Subhosts = null;
                }
            }
            finally
            {
                base.Dispose(canDisposeManagedResources);
            }
        }
    }
}
