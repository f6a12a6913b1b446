/*
 * Maps a subhost id to a SubHost on a given host. The constructor builds a dictionary of the
 * host's existing console subhosts keyed by id. GetSubHost returns the matching entry, or else
 * builds a new SubHost titled from the registered labeller or the id's default title. Disposal
 * drops the references to the host and the dictionary.
 */
using System.Collections.Generic;
using PRIRORA.ConsoleIO;
using PRIRORA.SolraLor.Domains;
using PRIRORA.UtilsLib;

namespace ConsoleIO
{
    /// <summary>
    /// Provides support for mapping a subhost type to a subhost instance
    /// </summary>
    internal sealed class SubHostResolver : DisposableObject
    {
        #region Fields

        private Host host;

        private Dictionary<SubHostID, SubHost> subHostsById;

        #endregion Fields

        #region Constructors

        public SubHostResolver(Host host)
        {
            this.host = host;

            // The map is built once here, so subhosts added to the host afterwards are not found
            // by the lookup.
            subHostsById = SubHostIdLookupExtensions.BuildMapOfConsoleSubHostsToIds(this.host);
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// Gets an instance of subHost that maps to a given console subhost type.
        /// </summary>
        public SubHost GetSubHost(SubHostID subHostId)
        {
            // Ids missing from the map get a freshly built SubHost on every call, because the new
            // instance is never stored in the dictionary.
            return FindSubHost(subHostId) ?? CreateSubHost(subHostId);
        }

        #endregion Methods

        #region Private methods

        private SubHost FindSubHost(SubHostID subHostId)
        {
            return this.subHostsById.TryGetValueOrDefault(subHostId, null);
        }

        private SubHost CreateSubHost(SubHostID subHostId)
        {
            var label = Singleton<SubHostLabellersRegistry>.Instance.GetLabeller(subHostId);

            // A registered labeller's title takes precedence; otherwise the id supplies its own
            // default title.
            var title = label != null ? label.Title : subHostId.GetDefaultTitle();
            
            // The id is cast to ushort as the subhost's numeric identifier on the host.
            var subhost = new SubHost(host, (ushort)subHostId, title);

            subhost.Layers = subHostId.GetLayers();

            return subhost;
        }

        #endregion Private methods

        #region DisposableObject overrides

        /// <summary>
        /// Only the references are cleared; the host and its subhosts are left untouched, and the
        /// base disposal runs even if clearing throws.
        /// </summary>
        protected override void Dispose(bool canDisposeManagedResources)
        {
            try
            {
                if (canDisposeManagedResources)
                {
                    host = null;
                    subHostsById = null;
                }
            }
            finally
            {
                base.Dispose(canDisposeManagedResources);
            }
        }

        #endregion DisposableObject overrides
    }
}
