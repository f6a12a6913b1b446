/*
 * Resolves SubHostID values to SubHost objects for one host. The map built from the host at
 * construction is checked first. An id not in that map gets a new SubHost, titled by its
 * registered labeller or else by the id's default title, with layers taken from the id.
 */
using System.Collections.Generic;
using PRIRORA.ConsoleIO;
using PRIRORA.SolraLor.Domains;
using PRIRORA.UtilsLib;

namespace ConsoleIO
{
    internal sealed class DialogOptions : DisposableObject
    {
        private Host host;
        private Dictionary<SubHostID, SubHost> lookup;

        public DialogOptions(Host host)
        {
            this.host = host;
            lookup = host.BuildMapOfConsoleSubHostsToIds();
        }

        public SubHost Lookup(SubHostID id)
        {
            // Ids missing from the map get a fresh SubHost on every call, because the created
            // object is not added to lookup.
            return FindExisting(id) ?? CreateSubHost(id);
        }

        private SubHost FindExisting(SubHostID id)
        {
            return DictionaryHelperFunctions.TryGetValueOrDefault(lookup, id, null);
        }

        private SubHost CreateSubHost(SubHostID id)
        {
            var labeller = PRIRORA.UtilsLib.Singleton<PRIRORA.ConsoleIO.SubHostLabellersRegistry>.Instance.GetLabeller(id);
            var title = labeller != null ? labeller.Title : id.GetDefaultTitle();
            var cached = new SubHost(host, (ushort) id, title);
            cached.Layers = id.GetLayers();
            return cached;
        }

        /// <summary>
        /// References are dropped only on explicit disposal, and the finally block makes the base
        /// Dispose run on both paths.
        /// </summary>
        protected override void Dispose(bool canDisposeManagedResources)
        {
            try
            {
                if (!canDisposeManagedResources)
                    return;
                host = null;
                lookup = null;
            }
            finally
            {
                base.Dispose(canDisposeManagedResources);
            }
        }
    }
}
